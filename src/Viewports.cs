/*
 * Callback signatures that pass a viewport along with its move or resize data.
 */
namespace Cavemen
{
    public delegate void ViewportMoveDelegate(Viewport viewport, ViewportMoveData data);
    public delegate void ViewportResizeDelegate(Viewport viewport, ViewportResizeData data);
}
