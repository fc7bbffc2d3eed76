namespace Assets.Utilities.AssetsReferences.ReferenceTypes
{
    // Only imported by the game; keeps the namespace declared.
    internal static class NamespacePlaceholder
    {
    }
}
