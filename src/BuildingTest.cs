/*
 * Lets the local player place and remove networked building pieces. While building mode is on
 * (toggled with P), each frame casts a ray from the screen centre against buildableLayer. On a hit
 * it shows a transparent preview of the selected prefab, snaps it to a matching child transform of
 * the hit building, and offsets it by an amount taken from the hit normal and the preview's mesh
 * bounds. Left click sends the position, prefabList index and rotation to the server, which
 * instantiates and spawns the piece; middle click asks the server to destroy the hit building. Q/E
 * rotate by 45 degrees and numpad 1–9 pick the prefab.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

public class BuildingTest : NetworkBehaviour
{
    private enum height
    {
        BASE, UP, DOWN
    }


    private enum center
    {
        CENTER, CORNER1, CORNER2, CORNER3, CORNER4, CORNER5, CORNER6, CORNER7, CORNER8
    }
    
    private GameObject basePrefab;
    [SerializeField] private Material transparentMaterial;
    /// <summary>
    /// The preview instance; null means the next DrawFalsePrefab call builds a new one.
    /// </summary>
    private GameObject falsePrefab;
    [SerializeField] private GameObject BuildingManager;
    [SerializeField] private List<GameObject> prefabList = new List<GameObject>();
    [SerializeField] private LayerMask buildableLayer;

    [System.NonSerialized]
    public bool buldingMode;
    /// <summary>
    /// Offset added to the hit point or attach point, rebuilt by SetNewControlPoint.
    /// </summary>
    private Vector3 prefabPosition;
    private Quaternion prefabRotation;
    private Ray ray;
    /// <summary>
    /// Shared by Update, AttachPrefab, ChangeControlPoint and the destroy check; it keeps the
    /// result of the latest raycast.
    /// </summary>
    private RaycastHit hit;

    /// <summary>
    /// Child transform of a placed building that the preview snaps to; null means the preview
    /// follows the raw hit point.
    /// </summary>
    private Transform attachPoint;
    [SerializeField] private float distanceBuildable;

    private height newheight;
    private center newPoint;


    void Start()
    {
        BuildingManager = GameObject.Find("@BuildingManager");
        basePrefab = prefabList[0];
        buldingMode = false;
        falsePrefab = null;
        attachPoint = null;
        newPoint = center.CENTER;
        newheight = height.BASE;
    }

    /// <summary>
    /// Rebuilds prefabPosition from zero. It first sets a vertical half-height per newheight, then
    /// half-depth and half-width along z and x per newPoint, using the world-space bounds of the
    /// first MeshRenderer found on the prefab or its children. Example: bounds 2x4x6 with UP and
    /// CORNER4 give (1, -2, -3).
    /// </summary>
    void SetNewControlPoint(GameObject _prefab)
    {
        prefabPosition = new Vector3(0,0,0);
        switch (newheight)
        {
            case height.UP:
                prefabPosition.y = -_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.y / 2;
                break;
            case height.DOWN:
                prefabPosition.y = _prefab.GetComponentInChildren<MeshRenderer>().bounds.size.y / 2;
                break;
            case  height.BASE:
                break;
            default:
                newheight = height.BASE;
                break;
        }
        
        switch (newPoint)
        {
            case center.CENTER:
                break;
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
                prefabPosition.z = -_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.z / 2;
                prefabPosition.x = _prefab.GetComponentInChildren<MeshRenderer>().bounds.size.x / 2;
                break;
            case center.CORNER5:
                prefabPosition.z = -_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.z / 2;
                break;
            case center.CORNER6:
                prefabPosition.z = -_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.z / 2;
                prefabPosition.x = -_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.x / 2;
                break;
            case center.CORNER7:
                prefabPosition.x = -_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.x / 2;
                break;
            case center.CORNER8:
                prefabPosition.z = _prefab.GetComponentInChildren<MeshRenderer>().bounds.size.z / 2;
                prefabPosition.x = -_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.x / 2;
                break;
            default:
                newPoint = center.CENTER;
                break;
        }
    }
    /// <summary>
    /// Adds _rotation degrees around y to the stored Euler angles, so repeated presses accumulate:
    /// two E presses give 90.
    /// </summary>
    void SetNewRotation(float _rotation)
    {
        Vector3 Angles = prefabRotation.eulerAngles;
        prefabRotation = Quaternion.Euler(new Vector3(Angles.x, Angles.y+_rotation,Angles.z));
    }

    void ChangeControlPoint()
    {
        
        // Rounding maps the normal onto whole axes. The z checks run after the x checks, so a
        // normal like (0.8, 0, 0.6), which rounds to (1, 0, 1), ends on CORNER1 rather than
        // CORNER3. Only CENTER, CORNER1, CORNER3, CORNER5 and CORNER7 are chosen here.
        Vector3Int normal = Vector3Int.RoundToInt(hit.normal.normalized);
        if (normal.x > 0)
        {
            newPoint = center.CORNER3;
        }else if (normal.x < 0)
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
        
        // Floors and ceilings, whose rounded normal has no x or z, keep the preview centred.
        if (normal.x == 0 && normal.z==0)
        {
            newPoint = center.CENTER;
        }
        
        // The raw y is tested, not the rounded one, so any upward tilt selects DOWN, which raises
        // the preview by half its height.
        if (hit.normal.y > 0)
        {
            newheight = height.DOWN;
        }else if (hit.normal.y < 0)
        {
            newheight = height.UP;
        }
        else
        {
            newheight = height.BASE;
        }

        // Needs falsePrefab to exist; Update calls DrawFalsePrefab first in the same frame.
        SetNewControlPoint(falsePrefab);
    }
    void ChangeRotation()
    {
        // Q is checked first, so it wins if both keys go down in one frame.
        if (Keyboard.current.qKey.wasPressedThisFrame)
        {
            SetNewRotation(-45);
        }else if (Keyboard.current.eKey.wasPressedThisFrame)
        {
            SetNewRotation(45);
        }
    }
    Vector3 GetPos(Vector3 _hit)
    {
        // A snapped attach point takes priority over the hit point; the offset is added either
        // way. Example: attach at (0, 1, 0) with offset (0, 0.5, 0) gives (0, 1.5, 0).
        if (attachPoint)
        {
            return attachPoint.position +prefabPosition;
        }
        else
        {
            return _hit +prefabPosition;
        }
    }
    

    void DrawFalsePrefab(Vector3 _hit)
    {
        if (falsePrefab == null)
        {
            // The first call creates the preview under BuildingManager and swaps in the
            // transparent material. It does this on the root renderer or, if there is none, on
            // direct children only, not deeper descendants.
            falsePrefab = Instantiate(basePrefab, GetPos(_hit), prefabRotation, BuildingManager.transform);
            if (falsePrefab.GetComponent<Renderer>())
            {
                falsePrefab.GetComponent<Renderer>().material = transparentMaterial;
            }
            else
            {
                for (int i = 0; i < falsePrefab.transform.childCount; i++)
                {
                    if (falsePrefab.transform.GetChild(i).gameObject.GetComponent<Renderer>())
                    falsePrefab.transform.GetChild(i).gameObject.GetComponent<Renderer>().material =
                        transparentMaterial;
                }
            }
            SetNewControlPoint(falsePrefab);
        }
        else
        {
            // Later calls only move and rotate the existing preview.
            falsePrefab.transform.position = GetPos(_hit);
            falsePrefab.transform.rotation = prefabRotation;
        }
    }

    bool CanAttach(GameObject _attach1,GameObject _attach2)
    {
        // The pairing is symmetric: A fits B in either order, C fits C and D fits D. Any other tag
        // pair is rejected.
        if (_attach1.CompareTag("BuildingA") && _attach2.CompareTag("BuildingB") || _attach2.CompareTag("BuildingA") && _attach1.CompareTag("BuildingB"))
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
    
    void AttachPrefab()
    {
        // Compares every child of the hit building with every child of the preview. When several
        // pairs are within 0.5 units and compatible, the last one found becomes attachPoint.
        if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Building"))
        {
            for (int i = 0; i < hit.collider.gameObject.transform.childCount; i++)
            {
                for (int j = 0; j < falsePrefab.transform.childCount; j++)
                {
                    Transform attach1 = hit.collider.gameObject.transform.GetChild(i);
                    Transform attach2 = falsePrefab.transform.GetChild(j);
                    if (Vector3.Distance(attach1.position, attach2.position) < .5f && CanAttach(attach1.gameObject,attach2.gameObject))
                    {
                        attachPoint = attach1;
                    }
                }
            }

        }
        // attachPoint is not cleared when no pair matches; it is dropped only once the hit point
        // moves more than 0.5 units from it.
        if (attachPoint)
        {
            if (Vector3.Distance(attachPoint.position, hit.point) > .5f)
            {
                attachPoint = null;
            }
        }
    }
    void ChangePrefab()
    {
        
        // Numpad N selects prefabList[N-1], so the list needs at least N entries. The old preview
        // is destroyed and the snap cleared; after the destruction Unity's null check on
        // falsePrefab succeeds, so DrawFalsePrefab rebuilds the preview from the new prefab.
        if (Keyboard.current.numpad1Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[0];
            buldingMode = true;
        }else if (Keyboard.current.numpad2Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[1];
            buldingMode = true;
        }else if (Keyboard.current.numpad3Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[2];
            buldingMode = true;
        }else if (Keyboard.current.numpad4Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[3];
            buldingMode = true;
        }else if (Keyboard.current.numpad5Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[4];
            buldingMode = true;
        }else if (Keyboard.current.numpad6Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[5];
            buldingMode = true;
        }else if (Keyboard.current.numpad7Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[6];
            buldingMode = true;
        }else if (Keyboard.current.numpad8Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[7];
            buldingMode = true;
        }else if (Keyboard.current.numpad9Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[8];
            buldingMode = true;
        }
    }


    /// <summary>
    /// Runs on the server with the index the client sent. It puts the piece on the Building layer
    /// so raycasts and AttachPrefab treat it as a building, and enables its collider. It spawns it
    /// owned by the caller, then removes that authority. The prefab needs a Collider and a
    /// NetworkIdentity.
    /// </summary>
    [Command]
    void CreateBuilding(Vector3 _position, int _prefabIndex, Quaternion _rotation)
    {
        GameObject building = Instantiate(prefabList[_prefabIndex], _position, _rotation, BuildingManager.transform);
        building.layer = LayerMask.NameToLayer("Building");
        building.GetComponent<Collider>().enabled = true;
        attachPoint = null;
        NetworkServer.Spawn(building, connectionToClient);
        building.GetComponent<NetworkIdentity>().RemoveClientAuthority();
    }

    [Command]
    void CmdDestroyBuilding(GameObject _building)
    {
        if (_building.layer == LayerMask.NameToLayer("Building")
            && (!_building.TryGetComponent(out buildingComponent piece) || piece.bComponent == null || piece.bComponent == gameObject))
        {
            NetworkServer.Destroy(_building);
        }
    }

    private void Update()
    {
        if (!isLocalPlayer)
            return;

        if (buldingMode)
        {
            // The ray goes from the centre of the screen, not from the mouse position.
            ray = Camera.main.ScreenPointToRay(new Vector2(Camera.main.scaledPixelWidth / 2, Camera.main.scaledPixelHeight / 2));
            Vector3 mousePos = Mouse.current.position.ReadValue();
            mousePos.y /= 3;
            if (Physics.Raycast(ray, out hit, distanceBuildable, buildableLayer))
            {
                // Order matters: the preview is placed or created first, then AttachPrefab checks
                // its children, then ChangeControlPoint reads falsePrefab.
                DrawFalsePrefab(hit.point);
                AttachPrefab();
                ChangeControlPoint();
                if (Mouse.current.leftButton.wasPressedThisFrame && isLocalPlayer)
                {
                    CreateBuilding(GetPos(hit.point), prefabList.IndexOf(basePrefab), prefabRotation);
                }
            }
            if (Mouse.current.middleButton.wasPressedThisFrame && hit.collider != null && hit.collider.gameObject.layer == LayerMask.NameToLayer("Building"))
            {
                CmdDestroyBuilding(hit.collider.gameObject);
            }
            
            ChangeRotation();
            ChangePrefab();
        }
        // The P check sits in an if/else, so one press toggles the mode only once per frame.
        // Leaving the mode destroys the preview and clears its reference.
        if (buldingMode)
        {
            if (Keyboard.current.pKey.wasPressedThisFrame)
            {
                attachPoint = null;
                Destroy(falsePrefab);
                falsePrefab = null;
                buldingMode = false;
            }
        }
        else
        {
            if (Keyboard.current.pKey.wasPressedThisFrame)
            {
                buldingMode = true;
            }
        }
    }

    /// <summary>
    /// In play mode, draws the last ray in red, the last hit normal in blue and a sphere at the
    /// last hit point.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!Application.isPlaying) return;

        Vector3 mousePos = Mouse.current.position.ReadValue();
        mousePos.y /= 3;
        
        Gizmos.color = Color.red;
        Gizmos.DrawRay(ray.origin, ray.direction*distanceBuildable);
        
        Gizmos.color = Color.blue;
        Gizmos.DrawRay(hit.point,hit.normal*distanceBuildable);
        if (Physics.Raycast(ray))
        {
            Gizmos.DrawSphere(hit.point,.2f);
        }
    }
}
