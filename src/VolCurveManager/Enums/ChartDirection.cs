/*
 * Four chart navigation actions: zoom in, zoom out, pan left, pan right.
 */
namespace VolCurveManager.Enums
{
    public enum ChartDirection
    {
        ZoomIn,
        ZoomOut,
        PanLeft,
        PanRight
    }
}
