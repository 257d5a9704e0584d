/*
 * Rebinds an armor mesh's skin bones to the bones with the same names under a player's Hips, so
 * the armor deforms with that player's skeleton. The player reference is network-synced. Binding
 * runs in Start if the player is already set, and again from the sync hook whenever a non-null
 * player arrives.
 */
using Mirror;
using UnityEngine;

public class ArmurSetHips : NetworkBehaviour
{
    [SerializeField] GameObject GoToSetHip;

    [SyncVar(hook = nameof(SetRootBone))]
    public GameObject player;

    void Start()
    {
        if (player != null)
            SetBones();
    }

    private void SetBones()
    {
        SkinnedMeshRenderer skinnedMeshRenderer = GoToSetHip.GetComponent<SkinnedMeshRenderer>();
        if (skinnedMeshRenderer != null)
        {

            Transform[] newBones = new Transform[skinnedMeshRenderer.bones.Length];

            for (int i = 0; i < skinnedMeshRenderer.bones.Length; i++)
            {
                // For each armor bone, every transform under Hips is scanned and the last name
                // match wins; a bone with no match stays null in newBones.
                Transform[] transformPlayer = player.GetComponent<PlayerController>().Hips.GetComponentsInChildren<Transform>();
                foreach (Transform _bone in transformPlayer)
                {
                    if (_bone.name == skinnedMeshRenderer.bones[i].name)
                    {
                        newBones[i] = _bone;
                    }
                }
            }
            // The whole array is assigned back, because editing elements of the array returned by
            // bones does not change the renderer.
            skinnedMeshRenderer.bones = newBones;
        }
    }

    public void SetRootBone(GameObject _old, GameObject _new)
    {
        if (_new != null)
        {
            SetBones();
        }
    }
}
