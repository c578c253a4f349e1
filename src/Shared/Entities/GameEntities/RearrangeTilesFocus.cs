namespace Fenvivel.Shared.Entities.GameEntities
{
    /// <summary>
    /// Default is 0, which is also the enum's default value.
    /// </summary>
    public enum RearrangeTilesFocus
    {
        Default,
        Food,
        Timber,
        Gold
    }
}
