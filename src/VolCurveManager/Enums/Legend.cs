/*
 * Legend entries with fixed integer codes from zero to six.
 */
namespace VolCurveManager.Enums
{
    public enum Legend
    {
        Auto = 0,
        MIV = 1,
        SIV = 2,
        BIV = 3,
        Settle = 4,
        User = 5,
        Historical = 6
    }
}
