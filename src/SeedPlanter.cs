/*
 * Lets the local player place and remove building pieces over the network. While building mode is
 * on (toggled with B), each frame a ray from the screen centre looks for a spot on the buildable
 * layers. A transparent preview of the selected prefab follows that spot and snaps to a compatible
 * attach point on a nearby building. A left click asks the server to spawn the piece there, and a
 * middle click asks it to destroy the building under the ray. Numpad keys choose the prefab from
 * prefabList.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class SeedPlanter : NetworkBehaviour
{
    [SerializeField] GameObject basePrefab;
    [SerializeField] private List<GameObject> prefabList = new List<GameObject>();
    [SerializeField] private Material transparentMaterial;
    /// <summary>
    /// Local preview object that is never network-spawned; DrawFalsePrefab creates it when it is
    /// missing.
    /// </summary>
    private GameObject falsePrefab;

    [SerializeField] GameObject BuildingManager;
    [SerializeField] LayerMask buildableLayer;

    [System.NonSerialized] public bool buldingMode;

    /// <summary>
    /// Offset added to every placement position by GetPos; prefabRotation is applied to both the
    /// preview and the spawned piece.
    /// </summary>
    private Vector3 prefabPosition;
    private Quaternion prefabRotation;
    /// <summary>
    /// Kept as fields so that AttachPrefab, the middle-click check and OnDrawGizmos can read the
    /// latest raycast.
    /// </summary>
    Ray ray;
    RaycastHit hit;

    /// <summary>
    /// A child transform of an existing building that the preview snaps to; null means the piece
    /// goes at the ray hit instead.
    /// </summary>
    Transform attachPoint;

    [SerializeField] float distanceBuildable;

    /// <summary>
    /// With no snap, a hit at (2,0,3) and an offset of (0,0.5,0) give (2,0.5,3); while snapped, the
    /// hit point is ignored.
    /// </summary>
    Vector3 GetPos(Vector3 _hit)
    {
        if (attachPoint)
        {
            return attachPoint.position + prefabPosition;
        }
        return _hit + prefabPosition;
    }

    private void Start()
    {
        // Looked up by name on every instance, including the server's copy, where CmdPlantSeed
        // parents new pieces under it.
        BuildingManager = GameObject.Find("@BuildingManager");
    }

    void DrawFalsePrefab(Vector3 _hit)
    {
        // The preview is built once and then only moved, until ChangePrefab or the B key destroys
        // it.
        if (falsePrefab == null)
        {
            falsePrefab = Instantiate(basePrefab, GetPos(_hit), prefabRotation, BuildingManager.transform);
            // If the root has no Renderer, every direct child is expected to have one, because
            // each child's Renderer gets the transparent material.
            if (falsePrefab.GetComponent<Renderer>())
                falsePrefab.GetComponent<Renderer>().material = transparentMaterial;
            else
            for (int i = 0; i < falsePrefab.transform.childCount; i++)
            {
                falsePrefab.transform.GetChild(i).gameObject.GetComponent<Renderer>().material = transparentMaterial;
            }
        }
        else
        {
            falsePrefab.transform.position = GetPos(_hit);
            falsePrefab.transform.rotation = prefabRotation;
        }
    }

    /// <summary>
    /// Allowed pairs are A with B in either order, C with C, and D with D; for example, A with A
    /// returns false.
    /// </summary>
    bool CanAttach(GameObject _attach1, GameObject _attach2)
    {        
        if((_attach1.CompareTag("BuildingA") && _attach2.CompareTag("BuildingB")) || (_attach2.CompareTag("BuildingA") && _attach1.CompareTag("BuildingB")))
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
    /// Compares every child of the hit building with every child of the preview. Any pair that is
    /// closer than 0.5 units and has compatible tags becomes the attach point, and the last such
    /// pair in loop order wins.
    /// </summary>
    void AttachPrefab()
    {
        if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Building"))
        {
            for (int i = 0; i < hit.collider.gameObject.transform.childCount; i++)
            {
                for (int j = 0; j < falsePrefab.transform.childCount; j++)
                {
                    Transform _target = hit.collider.gameObject.transform.GetChild(i);
                    Transform _falsePrefabPoint = falsePrefab.transform.GetChild(j);

                    if(Vector3.Distance(_target.position, _falsePrefabPoint.position) <0.5f)
                    {
                        
                        if(CanAttach(_target.gameObject, _falsePrefabPoint.gameObject))
                        {
                            attachPoint = _target;
                        }
                        
                    }
                }
            }
        }
        // Releases the snap once the aiming point drifts more than 0.5 units from it, even when
        // the current hit is not a building.
        if(attachPoint && Vector3.Distance(attachPoint.position, hit.point) > 0.5f)
        {
            attachPoint = null;
        }
    }

    /// <summary>
    /// Numpad N selects prefabList[N-1], so the list needs at least N entries. The preview is
    /// destroyed so that a preview of the new prefab is built on the next frame. Only the lowest
    /// numbered key pressed in a frame is handled.
    /// </summary>
    void ChangePrefab()
    {
        if (Keyboard.current.numpad1Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[0];
            buldingMode = true;
            return;
        }

        if (Keyboard.current.numpad2Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[1];
            buldingMode = true;
            return;
        }

        if (Keyboard.current.numpad3Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[2];
            buldingMode = true;
            return;
        }

        if (Keyboard.current.numpad4Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[3];
            buldingMode = true;
            return;
        }

        if (Keyboard.current.numpad5Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[4];
            buldingMode = true;
            return;
        }

        if (Keyboard.current.numpad6Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[5];
            buldingMode = true;
            return;
        }

        if (Keyboard.current.numpad7Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[6];
            buldingMode = true;
            return;
        }

        if (Keyboard.current.numpad8Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[7];
            buldingMode = true;
            return;
        }

        if (Keyboard.current.numpad9Key.wasPressedThisFrame)
        {
            attachPoint = null;
            Destroy(falsePrefab);
            buldingMode = false;
            basePrefab = prefabList[8];
            buldingMode = true;
            return;
        }
    }

    private void Update()
    {
        // Only the owning client reads input and drives the preview.
        if (!isLocalPlayer)
            return;

        if (buldingMode)
        {
            // Aims through the centre of the screen, not through the mouse cursor.
            ray = Camera.main.ScreenPointToRay(new Vector2(Camera.main.scaledPixelWidth / 2, Camera.main.scaledPixelHeight / 2));
            Vector3 mousePos = Mouse.current.position.ReadValue();
            mousePos.y /= 3;

            if (Physics.Raycast(ray, out hit, distanceBuildable, buildableLayer))
            {
                DrawFalsePrefab(hit.point);
                AttachPrefab();
                if (Mouse.current.leftButton.wasPressedThisFrame)
                {
                    // IndexOf returns -1 when the current prefab is not in the list, and the
                    // server then uses its own basePrefab.
                    CmdPlantSeed(GetPos(hit.point), prefabList.IndexOf(basePrefab), prefabRotation);
                    attachPoint = null;
                }
            }
            if (Mouse.current.middleButton.wasPressedThisFrame)
            {
                if (hit.collider && hit.collider.gameObject.layer == LayerMask.NameToLayer("Building"))
                    CmdDestroyBuilding(hit.collider.gameObject);
            }

            ChangePrefab();            
        }

        // This runs after the building block, so pressing B while building ends the mode in the
        // same frame. falsePrefab is cleared so that a new preview is made next time.
        if (buldingMode)
        {
            if (Keyboard.current.bKey.wasPressedThisFrame)
            {
                attachPoint = null;
                Destroy(falsePrefab);
                falsePrefab = null;
                buldingMode = false;
            }
        }
        else
        {
            if (Keyboard.current.bKey.wasPressedThisFrame)
            {
                buldingMode = true;
            }
        }
    }

    [Command]
    void CmdPlantSeed(Vector3 _position, int _prefabIndex, Quaternion _rotation)
    {
        // Runs on the server with the index sent by the client; a negative index selects the
        // server's basePrefab.
        GameObject _newBuild = Instantiate(_prefabIndex < 0 ? basePrefab : prefabList[_prefabIndex], _position, _rotation, BuildingManager.transform);

        // Enables the collider only on the placed copy, so later raycasts can hit the piece.
        _newBuild.GetComponent<Collider>().enabled = true;
        NetworkServer.Spawn(_newBuild, connectionToClient);
        // The piece is spawned for the caller's connection and then loses that authority, which
        // leaves it server-controlled.
        _newBuild.GetComponent<NetworkIdentity>().RemoveClientAuthority();
    }   

    [Command]
    void CmdDestroyBuilding(GameObject _building)
    {
        // The server checks the layer again and destroys the piece only if it has no
        // buildingComponent, its bComponent is unset, or bComponent is this player's object.
        if (_building.layer == LayerMask.NameToLayer("Building")
            && (!_building.TryGetComponent(out buildingComponent piece) || piece.bComponent == null || piece.bComponent == gameObject))
            NetworkServer.Destroy(_building);
    }

    /// <summary>
    /// Play-mode debug drawing: a red ray shows the build reach and a blue line shows the normal at
    /// the last hit. The sphere marks the stored hit whenever the ray strikes anything at any
    /// distance or layer.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!Application.isPlaying)
            return;

        Vector3 mousePos = Mouse.current.position.ReadValue();
        mousePos.y /= 3;

        Gizmos.color = Color.red;
        Gizmos.DrawRay(ray.origin, ray.direction * distanceBuildable);

        Gizmos.color = Color.blue;
        Gizmos.DrawRay(hit.point, hit.normal * distanceBuildable);
        if (Physics.Raycast(ray))
        {
            Gizmos.DrawSphere(hit.point, 0.2f);
        }
    }
}
