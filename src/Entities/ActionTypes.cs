/*
 * Action kinds; Dig is zero, so an unset field reads Dig.
 */
namespace Fenvivel.Entities
{
    public enum ActionTypes
    {
        Dig,
        Place,
        Hit
    }
}
