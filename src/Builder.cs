/*
 * Runs a networked building mode for the local player. Each frame Update casts a ray from the
 * screen centre, keeps a preview copy of the selected prefab under the hit point, and snaps it to
 * join children of pieces already built. Placement needs two flags: canBePlaced, which
 * CheckIfBuildable resets and the AttachPrefab helpers then change, and canBeCraft, which
 * CraftTheComponent sets from the inventory. A left click with both set removes the resources and
 * sends the CreateBuilding command to spawn the piece on the server; a middle click sends
 * CmdDestroyBuilding. GetPos picks the final position: attachPoint first, then floorPosition, then
 * the hit point plus prefabPosition.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

public class Builder : NetworkBehaviour
{
    /// <summary>
    /// Offset choices for the preview. CENTER adds no offset; the corners add half the mesh bounds
    /// along z and/or x and go round the piece: CORNER1 +z, CORNER2 +z+x, CORNER3 +x, CORNER4 -z+x,
    /// CORNER5 -z, CORNER6 -z-x, CORNER7 -x, CORNER8 +z-x.
    /// </summary>
    public enum center
    {
        CENTER,
        CORNER1,
        CORNER2,
        CORNER3,
        CORNER4,
        CORNER5,
        CORNER6,
        CORNER7,
        CORNER8,
    }

    /// <summary>
    /// Vertical offset choices: BASE adds nothing, UP lowers the preview by half its mesh height,
    /// DOWN raises it by half its mesh height.
    /// </summary>
    public enum height
    {
        BASE,
        UP,
        DOWN,
    }

    [SyncVar]
    private int prefabId;

    /// <summary>
    /// Element 0 becomes basePrefab in OnStartClient, so an empty list makes that indexing throw.
    /// </summary>
    [SerializeField]
    public List<GameObject> prefabList = new List<GameObject>();

    /// <summary>
    /// Its name is used as the key into ScriptableDictionnary and is sent to CreateBuilding, so
    /// prefab names must match dictionary keys.
    /// </summary>
    public GameObject basePrefab;
    [SerializeField]
    private PlayerInventory playerInventory;

    [SerializeField]
    private Material BuildableMaterial;

    [SerializeField]
    private Material NotBuildableMaterial;

    /// <summary>
    /// Preview instance. DrawFalsePrefab creates it on first use, and it is destroyed when the
    /// selected prefab changes or building mode ends.
    /// </summary>
    private GameObject falsePrefab;
    [SerializeField]
    public GameObject BuildingManager;
    [SerializeField]
    private LayerMask buildableLayer;
    [SerializeField]
    private LayerMask buildingComponentLayer;

    [System.NonSerialized]
    public bool buildingMode;

    private bool canBePlaced = true;

    private buildingComponent.buildingComponentType hittedBuildingType;
    private buildingComponent.buildingComponentType previewBuildingType;
    private Vector3 prefabPosition;
    /// <summary>
    /// Absolute position taken from a named join child. Vector3.zero also means that no join was
    /// found, so GetPos skips this value when it is zero.
    /// </summary>
    private Vector3 floorPosition;
    private Quaternion prefabRotation;

    private Ray ray;
    private RaycastHit hit;
    /// <summary>
    /// Join child on the hit building that the preview snaps to. It carries over between frames
    /// until AttachPrefab drops it, a piece is placed, or the prefab or mode changes.
    /// </summary>
    private Transform attachPoint;

    /// <summary>
    /// Maximum length of the placement raycast in Update.
    /// </summary>
    [SerializeField]
    private float distanceBuildable;

    [SerializeField]
    private GameObject vfxDestruction;

    public height newheight;
    public center newPoint;

    GameObject nearestBuildingComponent;

    public List<RequiredItem> requiredItems;

    private bool haveAllItems = false;

    private bool canBeCraft = false;

    private void Start()
    {
    }

    /// <summary>
    /// Runs on each client when the object starts. It finds the manager object by name; the preview
    /// is parented under it, so a scene without that object breaks DrawFalsePrefab.
    /// </summary>
    override public void OnStartClient()
    {
        playerInventory = GetComponent<PlayerInventory>();
        BuildingManager = GameObject.Find("@BuildingManager");
        basePrefab = prefabList[0];
        buildingMode = false;
        falsePrefab = null;
        attachPoint = null;
        newPoint = center.CENTER;
        newheight = height.BASE;
    }

    /// <summary>
    /// Computes prefabPosition from the world-space bounds of the first MeshRenderer in the
    /// prefab's children. Example: bounds 4 x 3 x 2 (x, y, z) with UP and CORNER2 gives (2, -1.5,
    /// 1). The default branches only run for enum values outside the declared names; they reset the
    /// field to its neutral value.
    /// </summary>
    private void SetNewControlPoint(GameObject _prefab)
    {
        prefabPosition = new Vector3(0, 0, 0);
        switch (newheight)
        {
            case height.UP:
                prefabPosition.y = -(_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.y / 2);
                break;
            case height.DOWN:
                prefabPosition.y = _prefab.GetComponentInChildren<MeshRenderer>().bounds.size.y / 2;
                break;
            case height.BASE:
                break;
            default:
                newheight = height.BASE;
                break;
        }
        switch (newPoint)
        {
            case center.CORNER1:
                prefabPosition.z = _prefab.GetComponentInChildren<MeshRenderer>().bounds.size.z / 2;
                break;
            case center.CORNER2:
                prefabPosition.z = _prefab.GetComponentInChildren<MeshRenderer>().bounds.size.z / 2;
                prefabPosition.x = _prefab.GetComponentInChildren<MeshRenderer>().bounds.size.x / 2;
                break;
            case center.CORNER3:
                prefabPosition.x = _prefab.GetComponentInChildren<MeshRenderer>().bounds.size.x / 2;
                break;
            case center.CORNER4:
                prefabPosition.z = -(_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.z / 2);
                prefabPosition.x = _prefab.GetComponentInChildren<MeshRenderer>().bounds.size.x / 2;
                break;
            case center.CORNER5:
                prefabPosition.z = -(_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.z / 2);
                break;
            case center.CORNER6:
                prefabPosition.z = -(_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.z / 2);
                prefabPosition.x = -(_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.x / 2);
                break;
            case center.CORNER7:
                prefabPosition.x = -(_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.x / 2);
                break;
            case center.CORNER8:
                prefabPosition.z = _prefab.GetComponentInChildren<MeshRenderer>().bounds.size.z / 2;
                prefabPosition.x = -(_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.x / 2);
                break;
            case center.CENTER:
                break;
            default:
                newPoint = center.CENTER;
                break;
        }
    }

    /// <summary>
    /// Adds to the yaw only. Example: yaw 90 and -45 gives 45.
    /// </summary>
    private void SetNewRotation(float _rotation)
    {
        var eulerRotation = prefabRotation.eulerAngles;
        prefabRotation = Quaternion.Euler(new Vector3(eulerRotation.x, eulerRotation.y + _rotation, eulerRotation.z));
    }

    /// <summary>
    /// Picks the corner from the rounded hit normal. The z tests run after the x tests, so a
    /// diagonal normal (0.7, 0, 0.7), which rounds to (1, 0, 1), first picks CORNER3 and ends as
    /// CORNER1. Clearing floorPosition makes GetPos use attachPoint or the hit point plus the new
    /// offset.
    /// </summary>
    private void ChangeControlPoint()
    {
        floorPosition = Vector3.zero;
        Vector3Int normal = Vector3Int.RoundToInt(hit.normal.normalized);
        if (normal.x > 0)
        {
            newPoint = center.CORNER3;
        }
        else if (normal.x < 0)
        {
            newPoint = center.CORNER7;
        }
        if (normal.z > 0)
        {
            newPoint = center.CORNER1;
        }
        else if (normal.z < 0)
        {
            newPoint = center.CORNER5;
        }

        if (normal.x == 0 && normal.z == 0)
        {
            newPoint = center.CENTER;
        }


        // A flat face (y == 0) and an upward face both give DOWN; only a downward face gives UP.
        if (hit.normal.y > 0)
        {
            newheight = height.DOWN;
        }
        else if (hit.normal.y < 0)
        {
            newheight = height.UP;
        }
        else
        {
            newheight = height.DOWN;
        }
        SetNewControlPoint(falsePrefab);
    }

    /// <summary>
    /// Searches only the direct children of _nearestPoint, and the first exact name match wins. On
    /// a miss it clears floorPosition and returns false.
    /// </summary>
    public bool SearchJoinPosition(Transform _nearestPoint, string _positionTypeNeeded)
    {
        foreach (Transform child in _nearestPoint)
        {
            if (child.name == _positionTypeNeeded)
            {
                floorPosition = child.position;
                return true;
            }
        }
        floorPosition = Vector3.zero;
        return false;
    }
    /// <summary>
    /// Finds the direct child of the hit object nearest the hit point; on a tie the first child is
    /// kept. Inside that child it looks for a FloorPosition join. Only the accepted hit types can
    /// set canBePlaced to true here. Without children, nearestPoint stays null and floorPosition is
    /// not changed.
    /// </summary>
    private void ChangeControlPointFloorFoundation()
    {
        double minorDistance = double.MaxValue;
        Transform nearestPoint = null;
        prefabPosition = Vector3.zero;
        foreach (Transform child in hit.collider.gameObject.transform)
        {
            double currentDistance = Vector3.Distance(child.position, hit.point);
            if (minorDistance > currentDistance)
            {
                minorDistance = currentDistance;
                nearestPoint = child;
            }
        }
        if (nearestPoint != null && previewBuildingType == buildingComponent.buildingComponentType.floorFoundation)
        {
            if (hittedBuildingType == buildingComponent.buildingComponentType.floorFoundation 
                || hittedBuildingType == buildingComponent.buildingComponentType.wall 
                || hittedBuildingType == buildingComponent.buildingComponentType.wallWindow 
                || hittedBuildingType == buildingComponent.buildingComponentType.wallDoor)
            {
                if (SearchJoinPosition(nearestPoint.transform, "FloorPosition"))
                {
                    canBePlaced = true;
                }
            }
        }
        if (nearestPoint != null && previewBuildingType == buildingComponent.buildingComponentType.floor)
        {
            if (hittedBuildingType == buildingComponent.buildingComponentType.floor
                || hittedBuildingType == buildingComponent.buildingComponentType.wall
                || hittedBuildingType == buildingComponent.buildingComponentType.wallWindow
                || hittedBuildingType == buildingComponent.buildingComponentType.wallDoor)
            {
                if (SearchJoinPosition(nearestPoint.transform, "FloorPosition"))
                {
                    canBePlaced = true;
                }
            }
        }
        // The preview's position is the one DrawFalsePrefab set earlier in this frame. If it lies
        // more than 2 units from the aimed point, the join is dropped and placement is blocked.
        if (Vector3.Distance(falsePrefab.transform.position, hit.point) > 2)
        {
            floorPosition = Vector3.zero;
            canBePlaced = false;
        }
    }
    /// <summary>
    /// Same nearest-child search as for floors, but it looks for a WallPosition join. The caller
    /// only comes here when the hit piece is a wall-like type.
    /// </summary>
    private void ChangeControlPointWall()
    {
        double minorDistance = double.MaxValue;
        Transform nearestPoint = null;
        foreach (Transform child in hit.collider.gameObject.transform)
        {
            double currentDistance = Vector3.Distance(child.position, hit.point);
            if (minorDistance > currentDistance)
            {
                minorDistance = currentDistance;
                nearestPoint = child;
            }
        }
        floorPosition = Vector3.zero;
        if (nearestPoint != null)
        {
            if (SearchJoinPosition(nearestPoint, "WallPosition"))
            {
                canBePlaced = true;
            }
        }
        if (Vector3.Distance(falsePrefab.transform.position, hit.point) > 2)
        {
            floorPosition = Vector3.zero;
            canBePlaced = false;
        }
    }
    /// <summary>
    /// Snaps roofs through a StairRoofPosition join on the nearest child of any of the listed hit
    /// types. Other hit types leave canBePlaced as CheckIfBuildable set it.
    /// </summary>
    private void ChangeControlPointTiltedRoof()
    {
        floorPosition = Vector3.zero;
        double minorDistance = double.MaxValue;
        Transform nearestPoint = null;
        prefabPosition = Vector3.zero;
        foreach (Transform child in hit.collider.gameObject.transform)
        {
            double currentDistance = Vector3.Distance(child.position, hit.point);
            if (minorDistance > currentDistance)
            {
                minorDistance = currentDistance;
                nearestPoint = child;
            }
        }
        if (nearestPoint != null)
        {
            if (hittedBuildingType == buildingComponent.buildingComponentType.wall
                || hittedBuildingType == buildingComponent.buildingComponentType.wallWindow
                || hittedBuildingType == buildingComponent.buildingComponentType.wallDoor
                || hittedBuildingType == buildingComponent.buildingComponentType.tiltedRoof
                || hittedBuildingType == buildingComponent.buildingComponentType.wallAngle
                || hittedBuildingType == buildingComponent.buildingComponentType.floorFoundation
                || hittedBuildingType == buildingComponent.buildingComponentType.floor)
            {
                if (SearchJoinPosition(nearestPoint, "StairRoofPosition"))
                {
                    canBePlaced = true;
                }
            }
        }
        if (Vector3.Distance(falsePrefab.transform.position, hit.point) > 2)
        {
            floorPosition = Vector3.zero;
            canBePlaced = false;
        }
    }
    /// <summary>
    /// Snaps a window to a wallWindow or a door to a wallDoor and copies the hit collider's yaw.
    /// canBePlaced becomes true for either wall type, even when the preview and wall types do not
    /// match; floorPosition then stays zero and the preview follows the hit point.
    /// </summary>
    private void ChangeControlPointDoorWindow()
    {
        floorPosition = Vector3.zero;
        double minorDistance = double.MaxValue;
        Transform nearestPoint = null;
        prefabPosition = Vector3.zero;

        foreach (Transform child in hit.collider.gameObject.transform)
        {
            double currentDistance = Vector3.Distance(child.position, hit.point);
            if (minorDistance > currentDistance)
            {
                minorDistance = currentDistance;
                nearestPoint = child;
            }
        }
        // Turns off the collider on the preview's first child. The preview must have at least one
        // child with a Collider, or this line throws.
        falsePrefab.transform.GetChild(0).GetComponent<Collider>().enabled = false;
        if (nearestPoint != null)
        {
            if (hittedBuildingType == buildingComponent.buildingComponentType.wallWindow
                || hittedBuildingType == buildingComponent.buildingComponentType.wallDoor)
            {
                if (nearestPoint != null
                    && previewBuildingType == buildingComponent.buildingComponentType.window
                    && hittedBuildingType == buildingComponent.buildingComponentType.wallWindow)
                {
                    SearchJoinPosition(nearestPoint, "WindowPosition");
                    Vector3 eulerRotation = prefabRotation.eulerAngles;
                    prefabRotation = Quaternion.Euler(new Vector3(eulerRotation.x, hit.collider.transform.rotation.eulerAngles.y, eulerRotation.z));
                }
                else if (nearestPoint != null
                        && previewBuildingType == buildingComponent.buildingComponentType.door
                        && hittedBuildingType == buildingComponent.buildingComponentType.wallDoor)
                {
                    SearchJoinPosition(nearestPoint, "DoorPosition");
                    Vector3 eulerRotation = prefabRotation.eulerAngles;
                    prefabRotation = Quaternion.Euler(new Vector3(eulerRotation.x, hit.collider.transform.rotation.eulerAngles.y, eulerRotation.z));
                }
                canBePlaced = true;
            }
        }
        // Doors and windows allow 3 units between the preview and the hit point, instead of 2.
        if (Vector3.Distance(falsePrefab.transform.position, hit.point) > 3)
        {
            floorPosition = Vector3.zero;
            canBePlaced = false;
        }
    }
    /// <summary>
    /// Raises the preview by half of its first child's mesh height, measured from the hit point,
    /// and clears any join position.
    /// </summary>
    private void ChangeControlPointOnSimpleObject()
    {
        floorPosition = Vector3.zero;
        prefabPosition = Vector3.zero;
        prefabPosition.y = falsePrefab.transform.GetChild(0).GetComponent<MeshRenderer>().bounds.size.y / 2;
        // The first child's collider is turned off only when that child is on the Interactable
        // layer.
        if (falsePrefab.transform.GetChild(0).gameObject.layer == LayerMask.NameToLayer("Interactable"))
        {
            falsePrefab.transform.GetChild(0).GetComponent<Collider>().enabled = false;
        }
    }

    /// <summary>
    /// Q and E turn the preview in steps of 45 degrees; Q has priority if both keys are pressed in
    /// the same frame.
    /// </summary>
    private void ChangeRotation()
    {
        if (Keyboard.current.qKey.wasPressedThisFrame)
        {
            SetNewRotation(-45f);
        }
        else if (Keyboard.current.eKey.wasPressedThisFrame)
        {
            SetNewRotation(45f);
        }
    }

    /// <summary>
    /// Example: attachPoint at (1, 0, 2) with prefabPosition (0, 1.5, 0) gives (1, 1.5, 2). Without
    /// an attachPoint, a nonzero floorPosition is used as it is, with no offset added.
    /// </summary>
    private Vector3 GetPos(Vector3 _hit)
    {
        if (attachPoint)
        {
            return attachPoint.position + prefabPosition;
        }
        else if (floorPosition != Vector3.zero)
        {
            return floorPosition;
        }
        else
        {
            return _hit + prefabPosition;
        }
    }
    /// <summary>
    /// The first call instantiates the preview. The offset is set only when the prefab has a
    /// buildingComponent whose type is not itemComponent or craftingTable. Later calls only move
    /// and turn it. The material is painted here with last frame's flags and again in
    /// CraftTheComponent.
    /// </summary>
    private void DrawFalsePrefab(Vector3 _hit)
    {
        if (falsePrefab == null)
        {
            falsePrefab = Instantiate(basePrefab, GetPos(_hit), prefabRotation, BuildingManager.transform);
            ChangeBuidableMaterial();
            if (falsePrefab.TryGetComponent(out buildingComponent build) && build.componentType != buildingComponent.buildingComponentType.itemComponent && build.componentType != buildingComponent.buildingComponentType.craftingTable)
            {
                SetNewControlPoint(falsePrefab);
            }
        }
        else
        {
            falsePrefab.transform.position = GetPos(_hit);
            falsePrefab.transform.rotation = prefabRotation;
            ChangeBuidableMaterial();
        }
        falsePrefab.name = "BuildingPreview";
        // Requires a SoundBuild component on the prefab root.
        falsePrefab.GetComponent<SoundBuild>().isPreview = true;
    }


    /// <summary>
    /// Tag pairing rule: BuildingA joins BuildingB in either order, and BuildingC and BuildingD
    /// each join only their own tag.
    /// </summary>
    private bool CanAttach(GameObject _attach1, GameObject _attach2)
    {
        if ((_attach1.CompareTag("BuildingA") && _attach2.CompareTag("BuildingB")) || (_attach2.CompareTag("BuildingA") && _attach1.CompareTag("BuildingB")))
        {
            return true;
        }
        if (_attach1.CompareTag("BuildingC") && _attach2.CompareTag("BuildingC"))
        {
            return true;
        }
        if (_attach1.CompareTag("BuildingD") && _attach2.CompareTag("BuildingD"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sends the preview to the snapping helper for its type. Wall types are handled only when the
    /// hit collider has a buildingComponent. On a floor they use tagged join points plus the
    /// normal-based offset; on another wall they use WallPosition joins.
    /// </summary>
    private void AttachPrefab()
    {
        bool hittedIsBuilding = hit.collider.gameObject.TryGetComponent<buildingComponent>(out var hittedBuilding);

        if (previewBuildingType == buildingComponent.buildingComponentType.floorFoundation || previewBuildingType == buildingComponent.buildingComponentType.floor)
        {
            ChangeControlPointFloorFoundation();
        }
        else if ((previewBuildingType == buildingComponent.buildingComponentType.wall
                || previewBuildingType == buildingComponent.buildingComponentType.wallWindow
                || previewBuildingType == buildingComponent.buildingComponentType.wallDoor
                || previewBuildingType == buildingComponent.buildingComponentType.wallAngle)
                && hittedIsBuilding)
        {
            if (hittedBuilding.componentType == buildingComponent.buildingComponentType.floorFoundation
                || hittedBuilding.componentType == buildingComponent.buildingComponentType.floor)
            {
                floorPosition = Vector3.zero;
                TryToAttachPreview();
                ChangeControlPoint();
            }
            else if ((hittedBuilding.componentType == buildingComponent.buildingComponentType.wall || hittedBuilding.componentType == buildingComponent.buildingComponentType.wallWindow || hittedBuilding.componentType == buildingComponent.buildingComponentType.wallDoor || hittedBuilding.componentType == buildingComponent.buildingComponentType.wallAngle))
            {
                ChangeControlPointWall();
            }

        }
        else if (previewBuildingType == buildingComponent.buildingComponentType.tiltedRoof)
        {
            ChangeControlPointTiltedRoof();
        }
        else if (previewBuildingType == buildingComponent.buildingComponentType.window
                || previewBuildingType == buildingComponent.buildingComponentType.door)
        {
            ChangeControlPointDoorWindow();
        }
        else if (previewBuildingType == buildingComponent.buildingComponentType.itemComponent
                || previewBuildingType == buildingComponent.buildingComponentType.craftingTable || previewBuildingType == buildingComponent.buildingComponentType.bed)
        {
            ChangeControlPointOnSimpleObject();
        }

        // An attachPoint more than 0.5 units from the aimed point is released, and placement is
        // blocked for this frame.
        if (attachPoint && Vector3.Distance(attachPoint.position, hit.point) > 0.5f)
        {
            attachPoint = null;
            canBePlaced = false;
        }
    }

    /// <summary>
    /// Only hits on the Building layer are considered. Each pair of direct children of the hit
    /// object and the preview is tested; a pair closer than 0.5 units with matching tags sets
    /// attachPoint. A later match overwrites an earlier one, so the last matching pair wins.
    /// </summary>
    private void TryToAttachPreview()
    {
        if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Building"))
        {
            for (int i = 0; i < hit.collider.gameObject.transform.childCount; i++)
            {
                for (int j = 0; j < falsePrefab.transform.childCount; j++)
                {
                    var point1 = hit.collider.gameObject.transform.GetChild(i);
                    var point2 = falsePrefab.transform.GetChild(j);
                    if (Vector3.Distance(point1.position, point2.position) < 0.5f && CanAttach(point1.gameObject, point2.gameObject))
                    {
                        attachPoint = point1;
                        if (previewBuildingType == buildingComponent.buildingComponentType.wall
                            || previewBuildingType == buildingComponent.buildingComponentType.wallWindow
                            || previewBuildingType == buildingComponent.buildingComponentType.wallDoor)
                        {
                            if (hittedBuildingType == buildingComponent.buildingComponentType.floorFoundation
                                    || hittedBuildingType == buildingComponent.buildingComponentType.floor)
                            {
                                Vector3 eulerRotation = prefabRotation.eulerAngles;
                                // The int cast truncates the yaw. A yaw read back as 89.99 becomes
                                // 89 and falls to the final branch (+45), not the 90 branch.
                                // Example: yaw 90 with rotationJoinedGameObject 0 gives yaw 90.
                                int rotation = (int)hit.collider.transform.rotation.eulerAngles.y;
                                if (rotation == 0 || rotation == 180)
                                {
                                    prefabRotation = Quaternion.Euler(new Vector3(eulerRotation.x, point1.GetComponent<BuildingJoin>().rotationJoinedGameObject, eulerRotation.z));
                                }
                                else if (rotation == 90 || rotation == 270)
                                {
                                    prefabRotation = Quaternion.Euler(new Vector3(eulerRotation.x, point1.GetComponent<BuildingJoin>().rotationJoinedGameObject + 90, eulerRotation.z));
                                }
                                else if (rotation == 135 || rotation == 315)
                                {
                                    prefabRotation = Quaternion.Euler(new Vector3(eulerRotation.x, point1.GetComponent<BuildingJoin>().rotationJoinedGameObject - 90 + 45, eulerRotation.z));
                                }
                                else
                                {
                                    prefabRotation = Quaternion.Euler(new Vector3(eulerRotation.x, point1.GetComponent<BuildingJoin>().rotationJoinedGameObject + 45, eulerRotation.z));
                                }
                            }

                        }
                        canBePlaced = true;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Rebuilds the vector and quaternion from their parts and passes them to CreateBuilding. The
    /// quaternion fields are set as given and are not normalized.
    /// </summary>
    public void LoadBuildingCMD(float vx, float vy, float vz, string name, float qx, float qy, float qz, float qw)
    {
        Debug.Log("LoadBuildingCMD");
        Vector3 Posision = new Vector3();
        Posision.x = vx;
        Posision.y = vy;
        Posision.z = vz;
        Quaternion Rotation = new Quaternion();
        Rotation.x = qx;
        Rotation.y = qy;
        Rotation.z = qz;
        Rotation.w = qw;
        CreateBuilding(Posision, name, Rotation);
    }

    /// <summary>
    /// Runs on the server. Names missing from the dictionary, or not marked buildable, are ignored.
    /// The spawned piece records this player's object in bComponent, which CmdDestroyBuilding later
    /// checks. It is spawned with client ownership, and that ownership is then removed at once.
    /// </summary>
    [Command]
    public void CreateBuilding(Vector3 _hit, string _nameOfBuilding, Quaternion _rotation)
    {
        if (!ScriptableDictionnary.Instance.itemDictionnary.TryGetValue(_nameOfBuilding, out Item building) || !building.isBuildable)
        {
            return;
        }
        GameObject newbuildingComponent = Instantiate(ScriptableDictionnary.Instance.itemDictionnary[_nameOfBuilding].prefab, _hit, _rotation);
        newbuildingComponent.GetComponent<buildingComponent>().bComponent = gameObject;
        newbuildingComponent.GetComponent<buildingComponent>().buildingComponentName = _nameOfBuilding;
        NetworkServer.Spawn(newbuildingComponent, connectionToClient);
        newbuildingComponent.GetComponent<NetworkIdentity>().RemoveClientAuthority();
    }

    /// <summary>
    /// Runs on the server. It exits unless the netId is spawned and has a buildingComponent. A
    /// piece with an owner recorded in bComponent can only be removed by that same player. Pieces
    /// with no owner recorded can be removed by anyone.
    /// </summary>
    [Command]
    private void CmdDestroyBuilding(uint _netId)
    {
        if (!NetworkServer.spawned.TryGetValue(_netId, out NetworkIdentity targetIdentity)
            || targetIdentity == null
            || !targetIdentity.TryGetComponent(out buildingComponent building)
            || (building.bComponent != null && building.bComponent != gameObject))
        {
            return;
        }
        // Chests and beds get their own cleanup before destruction; the effect spawns at the
        // piece's position before it is destroyed.
        if (building.componentType == buildingComponent.buildingComponentType.itemComponent && targetIdentity.TryGetComponent(out ChestInventory chestInventory))
        {
            chestInventory.CmdDestroyChest();
        }
        else if (building.componentType == buildingComponent.buildingComponentType.bed && targetIdentity.TryGetComponent(out BuildingObjectInteraction bedScript))
        {
            bedScript.resetRespawn();
        }
        CmdSpawnVFXDestruction(targetIdentity.transform.position);
        NetworkServer.Destroy(targetIdentity.gameObject);
    }
    /// <summary>
    /// Server-only. The effect is halved in size and then spawned to clients.
    /// </summary>
    [Server]
    private void CmdSpawnVFXDestruction(Vector3 position)
    {
        GameObject go = Instantiate(vfxDestruction, position, Quaternion.identity);
        scaleVFX(go);
        NetworkServer.Spawn(go);
    }
    /// <summary>
    /// Halves the root's scale and its first child's scale. Example: (2, 2, 2) becomes (1, 1, 1).
    /// The prefab needs at least one child.
    /// </summary>
    private void scaleVFX(GameObject _go)
    {
        Vector3 scaleOfGo = _go.transform.localScale;
        scaleOfGo /= 2;
        _go.transform.localScale = scaleOfGo;
        scaleOfGo = _go.transform.GetChild(0).localScale;
        scaleOfGo /= 2;
        _go.transform.GetChild(0).localScale = scaleOfGo;
    }

    /// <summary>
    /// Only the local player's instance handles input. The call order matters: CheckIfBuildable
    /// overwrites canBePlaced, AttachPrefab then changes it again, and CraftTheComponent sets
    /// canBeCraft and repaints with both final flags.
    /// </summary>
    private void Update()
    {
        if (!isLocalPlayer)
            return;

        if (buildingMode)
        {
            ray = Camera.main.ScreenPointToRay(new Vector2(Camera.main.scaledPixelWidth / 2, Camera.main.scaledPixelHeight / 2));
            Vector3 mousePosition = Mouse.current.position.ReadValue();
            mousePosition.y /= 3;

            if (Physics.Raycast(ray, out hit, distanceBuildable, buildableLayer))
            {
                // hittedBuildingType changes only when the hit collider has a buildingComponent;
                // otherwise it keeps the value from an earlier hit.
                if (hit.collider.TryGetComponent(out buildingComponent buildingCompoenent))
                {
                    hittedBuildingType = buildingCompoenent.componentType;
                }
                DrawFalsePrefab(hit.point);
                previewBuildingType = falsePrefab.GetComponent<buildingComponent>().componentType;
                CheckIfBuildable();

                AttachPrefab();
                CraftTheComponent();
                // After a placement attachPoint is cleared, so the next preview must snap again.
                if (Mouse.current.leftButton.wasPressedThisFrame && canBePlaced && canBeCraft && GetComponent<PlayerController>().IsNotInPauseOrInventory())
                {
                    UseResourcesTobuild();
                    CreateBuilding(GetPos(hit.point), basePrefab.name, prefabRotation);

                    attachPoint = null;
                }
            }
            if (Mouse.current.middleButton.wasPressedThisFrame && GetComponent<PlayerController>().IsNotInPauseOrInventory())
            {
                // hit.collider is null when the raycast missed, so this check blocks a destroy
                // call when nothing is aimed at.
                if (hit.collider && hit.collider.gameObject.layer == LayerMask.NameToLayer("Building"))
                {
                    CmdDestroyBuilding(hit.collider.gameObject.GetComponent<NetworkIdentity>().netId);
                }
            }
            ChangeRotation();
        }
    }

    /// <summary>
    /// Root MeshRenderer bounds are used for structural pieces and first-child bounds for items,
    /// crafting tables and beds. OverlapBox takes half extents, so size / 4 tests a box half the
    /// size of the bounds. Example: bounds 4 x 2 x 4 give a 2 x 1 x 2 box. Windows and doors ignore
    /// overlaps.
    /// </summary>
    private void CheckIfBuildable()
    {
        Vector3 boxSize;
        if (previewBuildingType != buildingComponent.buildingComponentType.itemComponent
            && previewBuildingType != buildingComponent.buildingComponentType.craftingTable
            && previewBuildingType != buildingComponent.buildingComponentType.bed)
        {
            boxSize = falsePrefab.GetComponent<MeshRenderer>().bounds.size;
        }
        else
        {
            boxSize = falsePrefab.transform.GetChild(0).GetComponent<MeshRenderer>().bounds.size;
        }

        Collider[] objectsCollided = Physics.OverlapBox(falsePrefab.transform.position, boxSize / 4, falsePrefab.transform.rotation, buildingComponentLayer);
        if (objectsCollided.Length > 0 && (previewBuildingType != buildingComponent.buildingComponentType.window && previewBuildingType != buildingComponent.buildingComponentType.door))
        {
            canBePlaced = false;
        }
        else
        {
            canBePlaced = true;
        }

        // A piece marked needFoundation is blocked here, and only a snap in AttachPrefab can allow
        // it again. If basePrefab.name is not a dictionary key, the indexer throws.
        if (ScriptableDictionnary.Instance.itemDictionnary[basePrefab.name].needFoundation)
        {
            canBePlaced = false;
        }
    }

    /// <summary>
    /// Stops at the first item that is missing or short. An empty requiredItems list counts as
    /// craftable.
    /// </summary>
    private void CraftTheComponent()
    {
        haveAllItems = true;
        for (int j = 0; j < requiredItems.Count; j++)
        {
            haveAllItems = playerInventory.isInventoryContainsItemWithAmount(ScriptableDictionnary.Instance.itemDictionnary[requiredItems[j].Name], requiredItems[j].Amout);
            if (!haveAllItems)
                break;
        }
        if (!haveAllItems)
        {
            canBeCraft = false;
            ChangeBuidableMaterial();
            return;
        }
        canBeCraft = true;
        ChangeBuidableMaterial();
    }

    /// <summary>
    /// Removes every required amount. Update only calls this after CraftTheComponent confirmed the
    /// amounts in the same frame.
    /// </summary>
    private void UseResourcesTobuild()
    {
        for (int j = 0; j < requiredItems.Count; j++)
        {
            playerInventory.RemoveItem(ScriptableDictionnary.Instance.itemDictionnary[requiredItems[j].Name], requiredItems[j].Amout);
        }
    }

    /// <summary>
    /// Paints the root Renderer if there is one; otherwise it paints each direct child's Renderer.
    /// Deeper children keep their materials.
    /// </summary>
    private void ChangeBuidableMaterial()
    {
        if (canBePlaced && canBeCraft)
        {
            if (falsePrefab.GetComponent<Renderer>())
            {
                falsePrefab.GetComponent<Renderer>().material = BuildableMaterial;
            }
            else
            {

                foreach (Transform child in falsePrefab.transform)
                {
                    if (child.GetComponent<Renderer>())
                    {
                        child.GetComponent<Renderer>().material = BuildableMaterial;
                    }
                }
            }
        }
        else
        {
            if (falsePrefab.GetComponent<Renderer>())
            {
                falsePrefab.GetComponent<Renderer>().material = NotBuildableMaterial;
            }
            else
            {

                foreach (Transform child in falsePrefab.transform)
                {
                    if (child.GetComponent<Renderer>())
                    {
                        child.GetComponent<Renderer>().material = NotBuildableMaterial;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so falsePrefab is not nulled here. Once it is
    /// destroyed, Unity's null comparison makes DrawFalsePrefab create a new preview from the new
    /// prefab. buildingMode always ends true.
    /// </summary>
    public void SetCurrentBuildingPrefab(GameObject _prefabSelectedBuilding, List<RequiredItem> _requiredItems)
    {
        attachPoint = null;
        Destroy(falsePrefab);
        buildingMode = false;
        basePrefab = _prefabSelectedBuilding;
        buildingMode = true;
        requiredItems = _requiredItems;
    }
    /// <summary>
    /// Nulls falsePrefab right away, so the preview is no longer used even before the deferred
    /// Destroy completes.
    /// </summary>
    public void LeaveBuildingMode()
    {
        attachPoint = null;
        Destroy(falsePrefab);
        falsePrefab = null;
        buildingMode = false;
    }
}
