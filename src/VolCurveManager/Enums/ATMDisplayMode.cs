/*
 * Lists the two ATM display modes compared by ATMDisplayModeBooleanConverter.
 */
namespace VolCurveManager.Enums
{
    public enum ATMDisplayMode
    {
        None,
        Percentage
    }
}
