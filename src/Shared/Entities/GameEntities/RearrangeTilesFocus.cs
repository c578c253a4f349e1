namespace Fenvivel.Shared.Entities.GameEntities
{
    /// <summary>
    /// Default is 0, which is also the enum's default value. Balanced is the same focus: tiles
    /// ordered by their DefaultFocusYield.
    /// </summary>
    public enum RearrangeTilesFocus
    {
        Default,
        Balanced = Default,
        Food,
        Timber,
        Gold
    }
}
