/*
 * Names the patient body positions; the numbering starts at 1, not 0.
 */
namespace VirtualPatient.Classes.Internal
{
    enum BodyPosition
    {
        vertical = 1,
        horizonstalsuppine = 2,
        leftside = 3,
        rightside = 4,
        horizontalbelly = 5,
        headdown = 6
    }
}
