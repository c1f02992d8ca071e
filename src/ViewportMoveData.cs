using System.Drawing;
using System.Runtime.CompilerServices;

namespace Cavemen
{
    /// <summary>
    /// Describes a viewport that has moved from one position to another.
    /// </summary>
    public class ViewportMoveData
    {
        private Point oldPos;
        private Point newPos;

        /// <summary>
        /// The old position of the viewport, in screen coordinates.
        /// </summary>
        public Point OldPosition
        {
            get { return oldPos; }
        }

        /// <summary>
        /// The new position of the viewport, in screen coordinates.
        /// </summary>
        public Point NewPosition
        {
            get { return newPos; }
        }

        public ViewportMoveData(Point oldPos,
            Point newPos)
        {
            this.oldPos = oldPos;
            this.newPos = newPos;
        }

        /// <summary>
        /// Leaves both positions at (0,0) until SetData fills them.
        /// </summary>
        internal ViewportMoveData()
        {
        }

        /// <summary>
        /// Sets the data manually.  This is done so an instance can be reused in a
        /// soft-caching mechanism.
        /// </summary>
        /// <param name="oldPos">The old position.</param>
        /// <param name="newPos">The new position.</param>
        internal void SetData(Point oldPos,
            Point newPos)
        {
            // This overwrites a shared instance, so a subscriber that kept a reference sees the
            // newer values.
            this.oldPos = oldPos;
            this.newPos = newPos;
        }
    }
}
