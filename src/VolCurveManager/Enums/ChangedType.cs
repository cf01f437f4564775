/*
 * Direction of a change, with fixed integer codes from zero to two.
 */
namespace VolCurveManager.Enums
{
    public enum ChangedType
    {
        Par = 0,
        Up = 1,
        Down = 2
    }
}
