using UnityEngine;

/// <summary>
/// Root of the local player's UI: holds the player it shows and the UI itself.
/// </summary>
public class UIManager : MonoBehaviour
{
    public static UIManager _instance;

    public GameObject player;
    public GameObject playerUI;

    void Awake()
    {
        _instance = this;
        playerUI = gameObject;
    }

    public void SetPlayer(GameObject _player)
    {
        player = _player;
    }
}
