namespace Assets.Game.Scripts.Utilities
{
    /// <summary>
    /// The build indices of the game's scenes.
    /// </summary>
    public enum GameScenes
    {
        LoadingScreen = 0,
        Game = 1,
        Tutorials = 2
    }
}
