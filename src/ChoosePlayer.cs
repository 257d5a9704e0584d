/*
 * Lets the local player pick a skin and replicates it. Start sends the local pick to the server,
 * which accepts it only as a valid index into prefabsSkinPlayer. The synced value's hook then
 * swaps the model on every client. It destroys the first grandchild under the first child,
 * instantiates the chosen prefab there, gives it the player root and passes its Animator to
 * PlayerController.
 */
using Mirror;
using UnityEngine;

public enum ChooseSkinPlayer
{
    NONE = -1,
    DOGGO,
    RABBIT,
    MONKEY,
    FELINE
}

public class ChoosePlayer : NetworkBehaviour
{
    [SerializeField]
    [SyncVar(hook = nameof(SetSkinPlayer))]
    ChooseSkinPlayer playerSkin = ChooseSkinPlayer.NONE;

    [SerializeField]
    public ChooseSkinPlayer choosePlayerSkin;

    [SerializeField]
    GameObject[] prefabsSkinPlayer;

    void Start()
    {
        if (isLocalPlayer) CmdSetSkinPlayer(choosePlayerSkin);
    }

    /// <summary>
    /// The synced skin reads as -1 (NONE) until the server accepts a pick.
    /// </summary>
    public int GetSkinPlayer() => (int)playerSkin;
    public int GetChoosenSkinPlayer() => (int)choosePlayerSkin;
    /// <summary>
    /// No range check is done here; an out-of-range pick is rejected later by the server command.
    /// </summary>
    public void SetSkinPlayer(int _index)
    {
        choosePlayerSkin = (ChooseSkinPlayer)_index;
    }

    [Command]
    void CmdSetSkinPlayer(ChooseSkinPlayer choosePlayerSkin)
    {
        if (!IsValidSkinIndex((int)choosePlayerSkin))
            return;
        playerSkin = choosePlayerSkin;
    }

    private bool IsValidSkinIndex(int _index)
    {
        return prefabsSkinPlayer != null && _index >= 0 && _index < prefabsSkinPlayer.Length;
    }

    void SetSkinPlayer(ChooseSkinPlayer old, ChooseSkinPlayer _new)
    {
        // Checks the synced field itself, so NONE or a bad index leaves the current model in
        // place.
        if (!IsValidSkinIndex((int)playerSkin))
            return;

        Destroy(transform.GetChild(0).GetChild(0).gameObject);

        GameObject skin = Instantiate(prefabsSkinPlayer[(int)playerSkin], transform.GetChild(0));
        skin.GetComponent<AutoRootChoosePlayer>().player = base.gameObject.transform.root.gameObject;
        base.gameObject.GetComponent<PlayerController>().SetAnimator(skin.GetComponent<Animator>());
    }
}
