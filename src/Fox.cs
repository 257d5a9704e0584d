/// <summary>
/// A fox: wanders inside its spawner's radius and flees from the player that alerted it, as a goat does.
/// Its kills count as "Fox": IA and Spawner look for a Fox before they look for a Goat.
/// </summary>
public class Fox : Goat
{
}
