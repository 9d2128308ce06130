/*
 * Enum values cast to int select each gas's slot in gas arrays.
 */
namespace VptServer.Classes
{
    public enum Gas
    {
        oxygen,
        carbondioxide
    }
}
