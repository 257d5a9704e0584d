/// <summary>
/// Build indexes of the game's scenes.
/// </summary>
public enum SceneIndexes
{
    MainMenu = 1,
    InGame = 2
}
