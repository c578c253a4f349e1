namespace Fenvivel.Shared.Entities.GameEntities
{
    /// <summary>
    /// Player is 0, so an unset PlayerType field reads as Player. Human is the same local
    /// human player under the name most of the code uses.
    /// </summary>
    public enum PlayerType
    {
        Player,
        Human = Player,
        AI
    }
}
