namespace Fenvivel.Shared.Entities.GameEntities
{
    /// <summary>
    /// Player is 0, so an unset PlayerType field reads as Player.
    /// </summary>
    public enum PlayerType
    {
        Player,
        AI
    }
}
