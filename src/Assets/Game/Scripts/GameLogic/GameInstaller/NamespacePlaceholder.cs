namespace Assets.Game.Scripts.GameLogic.GameInstaller
{
    // Only imported by the game; keeps the namespace declared.
    internal static class NamespacePlaceholder
    {
    }
}
