/*
 * Opens the demo-end menu when the UIManager's player raises OnDeadBoss on its PlayerHability;
 * Start makes the subscription.
 */
using UnityEngine;

public class DemoEnd : MonoBehaviour
{
    [SerializeField] private GameObject demoEndMenu;
    private PlayerHability playerHability;

    private void Start()
    {
        playerHability = UIManager._instance.player.GetComponent<PlayerHability>();
        playerHability.OnDeadBoss += OnDeadBoss;
    }

    private void OnDeadBoss()
    {
        if (!demoEndMenu.activeSelf) 
            demoEndMenu.SetActive(true);
    }
}
