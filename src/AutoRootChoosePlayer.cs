/// <summary>
/// Keeps the chosen skin model under the player's rig.
/// </summary>
public class AutoRootChoosePlayer : AutoRoot
{
}
