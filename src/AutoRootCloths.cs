/// <summary>
/// Keeps a worn cloth under its body slot of the player's rig.
/// </summary>
public class AutoRootCloths : AutoRoot
{
}
