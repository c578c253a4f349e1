namespace Fenvivel.Shared.Entities.GameEntities
{
    /// <summary>
    /// Start is 0, so an unset AICivState field reads as Start. A new AI civilization is
    /// Experimenting (looking for land to settle) and has no state yet (None) until it founds a
    /// city, so both names mean Start.
    /// </summary>
    public enum AICivState
    {
        Start,
        Experimenting = Start,
        None = Start,
        Peace,
        War
    }
}
