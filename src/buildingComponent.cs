/*
 * A networked building piece that carries its type and name. Once bComponent is set, the piece is
 * parented under the @BuildingManager object, both in Start and through the SyncVar hook. Doors
 * and windows enable the collider on their first child in Start. Other types enable their own
 * collider when the client starts. The server also sends a one-time RPC that enables the root
 * collider.
 */
using UnityEngine;
using Mirror;


public class buildingComponent : NetworkBehaviour
{
    /// <summary>
    /// A one-shot flag: the server's Update sends the RPC on the first frame it is false, then sets
    /// it so the RPC does not repeat.
    /// </summary>
    public bool isBuild;
    public string buildingComponentName;

    [SyncVar(hook = nameof(SetInChild))] public GameObject bComponent;

    public buildingComponentType componentType;

    public enum buildingComponentType
    {
        floorFoundation,
        wall,
        wallWindow,
        wallDoor,
        roof,
        window,
        door,
        itemComponent,
        wallAngle,
        tiltedRoof,
        craftingTable,
        floor,
        bed
    }

    void Start()
    {
        if (bComponent != null)
        {
            GameObject buildingManager = GameObject.Find("@BuildingManager");

            transform.parent = buildingManager.transform;
        }

        if (componentType == buildingComponentType.door || componentType == buildingComponentType.window)
        {
            // Doors and windows keep their collider on the first child, not on the root.
            transform.GetChild(0).GetComponent<Collider>().enabled = true;
        }
    }


    public override void OnStartClient()
    {
        if (componentType != buildingComponentType.door && componentType != buildingComponentType.window)
        {
            transform.GetComponent<Collider>().enabled = true;
        }
    }


    void Update()
    {
        if (!isServer)
            return;

        if (!isBuild)
        {
            RpcUpdateBuilding();

            isBuild = true;
        }
    }

    [ClientRpc]
    void RpcUpdateBuilding()
    {
        // The check skips pieces that have no collider on the root object.
        if (GetComponent<Collider>())
        {
            GetComponent<Collider>().enabled = true;
        }
    }

    void SetInChild(GameObject _old, GameObject _new)
    {
        if (_new != null)
        {
            transform.parent = GameObject.Find("@BuildingManager").transform;
            return;
        }

        transform.parent = null;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Building"))
        {
            Debug.Log("En collision avec:" + other.gameObject.name);
        }
    }
}
