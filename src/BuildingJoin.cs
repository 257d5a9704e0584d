using Mirror;
using UnityEngine;

/// <summary>
/// Holds only a rotation value; Start and Update do nothing.
/// </summary>
public class BuildingJoin : MonoBehaviour
{
    public int rotationJoinedGameObject;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
