/*
 * Kinds of fit: none, user, automatic, or settlement.
 */
namespace VolCurveManager.Enums
{
    public enum FitType
    {
        None,
        User,
        Autofit,
        Settlement
    }
}
