using System.Drawing;
using System.Runtime.CompilerServices;

namespace Cavemen
{

    /// <summary>
    /// The visible portion of the viewport window.
    /// </summary>
    public sealed class Viewport
    {
        private Point vPosition;
        private Size vSize;
        private ViewportMoveData viewportMoveDataCache = new ViewportMoveData(Point.Empty, Point.Empty);
        private ViewportResizeData viewportResizeDataCache = new ViewportResizeData(Size.Empty, Size.Empty);

        /// <summary>
        /// The position of the upper-left corner of the rectangle.
        /// </summary>
        public Point Position
        {
            get { return vPosition; }
            set
            {
                // The same event data object is filled again on every move, so handlers should
                // copy what they need.
                if (OnViewportMove != null && vPosition != value)
                {
                    // Filled before the field changes, so OldPosition still holds the previous
                    // position.
                    viewportMoveDataCache.SetData(vPosition, value);
                    // The field is updated before the event is raised, so handlers that read
                    // Position see the new value.
                    vPosition = value;
                    OnViewportMove(this, viewportMoveDataCache);
                }
                else
                {
                    vPosition = value;
                }
            }
        }

        /// <summary>
        /// The dimensions of the rectangle.
        /// </summary>
        public Size Size
        {
            get { return vSize; }
            set
            {
                if (OnViewportResize != null && vSize != value)
                {
                    // Filled before the field changes, so OldSize still holds the previous size.
                    viewportResizeDataCache.SetData(vSize, value);
                    // The field is updated before the event is raised, so handlers that read Size
                    // see the new value.
                    vSize = value;
                    OnViewportResize(this, viewportResizeDataCache);
                }
                else
                {
                    vSize = value;
                }
            }
        }

        /// <summary>
        /// The gets or sets the bounds of the viewport.
        /// </summary>
        public Rectangle Rectangle
        {
            get
            {
                return new Rectangle(vPosition.X, vPosition.Y, vSize.Width, vSize.Height);
            }
            set
            {
                // Both fields are applied before any event is raised, so a move handler already
                // sees the new size.
                bool movedFlag = false;
                bool sizedFlag = false;

                // Position changed?
                if (vPosition != value.Location)
                {
                    movedFlag = true;
                    viewportMoveDataCache.SetData(vPosition, value.Location);
                    vPosition = value.Location;
                }

                // Size changed?
                if (vSize != value.Size)
                {
                    sizedFlag = true;
                    viewportResizeDataCache.SetData(vSize, value.Size);
                    vSize = value.Size;
                }

                // A move is always reported before a resize when both change in one assignment.
                if (OnViewportMove != null)
                {
                    if (movedFlag)
                    {
                        OnViewportMove(this, viewportMoveDataCache);
                    }
                }
              
                if (OnViewportResize != null)
                {
                    if (sizedFlag)
                    {
                        OnViewportResize(this, viewportResizeDataCache);
                    }
                }
            }
        }

        /// <summary>
        /// A viewport has moved from one position to another.
        /// </summary>
        public event ViewportMoveDelegate OnViewportMove;
        
        /// <summary>
        /// A viewport has resized from one area to another.
        /// </summary>
        public event ViewportResizeDelegate OnViewportResize;
    }
}
