/*
 * Callback signatures that pass a camera along with its move or resize data.
 */
namespace Cavemen
{
    public delegate void CameraMoveDelegate(Camera camera, CameraMoveData data);
    public delegate void CameraResizeDelegate(Camera camera, CameraResizeData data);
}
