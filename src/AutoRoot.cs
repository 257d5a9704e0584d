using UnityEngine;

/// <summary>
/// Keeps an object spawned on a player (the item in hand) under the part of the player's rig where the
/// server put it, with the same local position and rotation.
/// </summary>
public class AutoRoot : MonoBehaviour
{
    public GameObject player;

    private string rigPath;
    private Vector3 localPosition;
    private Quaternion localRotation;

    void Start()
    {
        if (player == null || transform.parent == null)
            return;
        rigPath = PathFrom(player.transform, transform.parent);
        localPosition = transform.localPosition;
        localRotation = transform.localRotation;
    }

    void LateUpdate()
    {
        if (player == null || rigPath == null)
            return;
        Transform rig = rigPath == "" ? player.transform : player.transform.Find(rigPath);
        if (rig != null && transform.parent != rig)
        {
            transform.SetParent(rig, false);
            transform.localPosition = localPosition;
            transform.localRotation = localRotation;
        }
    }

    private static string PathFrom(Transform _root, Transform _part)
    {
        string path = "";
        for (Transform t = _part; t != null && t != _root; t = t.parent)
        {
            path = path == "" ? t.name : t.name + "/" + path;
        }
        return path;
    }
}
