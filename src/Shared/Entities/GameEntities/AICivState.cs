namespace Fenvivel.Shared.Entities.GameEntities
{
    /// <summary>
    /// Start is 0, so an unset AICivState field reads as Start.
    /// </summary>
    public enum AICivState
    {
        Start,
        Peace,
        War
    }
}
