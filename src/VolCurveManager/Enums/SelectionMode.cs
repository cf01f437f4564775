/*
 * Selection modes: none, or selection by time.
 */
namespace VolCurveManager.Enums
{
    public enum SelectionMode
    {
        None,
        Time
    }
}
