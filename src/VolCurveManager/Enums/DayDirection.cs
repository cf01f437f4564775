/*
 * Whether a day step is added or subtracted.
 */
namespace VolCurveManager.Enums
{
    public enum DayDirection
    {
        Add,
        Subtract
    }
}
