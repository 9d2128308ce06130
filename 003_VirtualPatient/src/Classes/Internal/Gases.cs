/*
 * Lists the gas species as enum members, numbered from 0 in the order they are declared.
 */
namespace VirtualPatient.Classes.Internal
{
    enum Gases
    {
        vapour,
        oxygen,
        carbondioxide,
        nitrogen,
        anesthetic
    }

}
