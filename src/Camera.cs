using System.Drawing;
using System.Runtime.CompilerServices;

namespace Cavemen
{
    /// <summary>
    /// The visible portion of the camera window.
    /// </summary>
    public sealed class Camera
    {
        private Point cPosition;
        private Size cSize;
        private CameraMoveData cameraMoveDataCache = new CameraMoveData(Point.Empty, Point.Empty);
        private CameraResizeData cameraResizeDataCache = new CameraResizeData(Size.Empty, Size.Empty);

        /// <summary>
        /// The position of the upper-left corner of the rectangle.
        /// </summary>
        public Point Position
        {
            get { return cPosition; }
            set
            {
                // The same event data object is filled again on every move, so a handler that
                // keeps it will see its values change on the next move. Handlers should copy what
                // they need.
                if (OnCameraMove != null && cPosition != value)
                {
                    // The data is filled before the field changes, so OldPosition still captures
                    // the previous position.
                    cameraMoveDataCache.SetData(cPosition, value);
                    // The field is updated before the event is raised, so handlers that read
                    // Position see the new value.
                    cPosition = value;
                    OnCameraMove(this, cameraMoveDataCache);
                }
                else
                {
                    // When nobody is subscribed or the value is unchanged, the position is stored
                    // and no event is raised.
                    cPosition = value;
                }
            }
        }

        /// <summary>
        /// The dimensions of the rectangle.
        /// </summary>
        public Size Size
        {
            get { return cSize; }
            set
            {
                if (OnCameraResize != null && cSize != value)
                {
                    cameraResizeDataCache.SetData(cSize, value);
                    cSize = value;
                    OnCameraResize(this, cameraResizeDataCache);
                }
                else
                {
                    cSize = value;
                }
            }
        }

        /// <summary>
        /// The gets or sets the bounds of the camera.
        /// </summary>
        public Rectangle Rectangle
        {
            get
            {
                return new Rectangle(cPosition.X, cPosition.Y, cSize.Width, cSize.Height);
            }
            set
            {
                // Both fields are applied before any event is raised, so a move handler already
                // sees the new size.
                bool movedFlag = false;
                bool sizedFlag = false;

                // Position changed?
                if (cPosition != value.Location)
                {
                    movedFlag = true;
                    cameraMoveDataCache.SetData(cPosition, value.Location);
                    cPosition = value.Location;
                }

                // Size changed?
                if (cSize != value.Size)
                {
                    sizedFlag = true;
                    cameraResizeDataCache.SetData(cSize, value.Size);
                    cSize = value.Size;
                }

                // A move is always reported before a resize when both change in one assignment.
                if (OnCameraMove != null)
                {
                    if (movedFlag)
                    {
                        OnCameraMove(this, cameraMoveDataCache);
                    }
                }

                if (OnCameraResize != null)
                {
                    if (sizedFlag)
                    {
                        OnCameraResize(this, cameraResizeDataCache);
                    }
                }
            }
        }

        /// <summary>
        /// A camera has moved from one position to another.
        /// </summary>
        public event CameraMoveDelegate OnCameraMove;
        
        /// <summary>
        /// A camera has resized from one area to another.
        /// </summary>
        public event CameraResizeDelegate OnCameraResize;
    }
}
