using System.Drawing;

using Cavemen.Engine;

namespace Cavemen
{
	// Data for the Camera so that the move and resize events are distiguishable from Menu to World movement and resize events. 
	public class CameraMoveData
	{
		public CameraMoveData(Point oldPos, Point newPos)
		{
			this.oldPos		= oldPos;
			this.newPos		= newPos;
		}

		/// <summary>
		/// Empty constructor lets one object be reused through SetData instead of allocating each
		/// event.
		/// </summary>
		internal CameraMoveData()
		{
		}

		private Point oldPos;
		private Point newPos;

		public Point OldPosition
		{
			get { return this.oldPos;	}
		}

		public Point NewPosition
		{
			get { return this.newPos;	}
		}

		/// <summary>
		/// Overwrites both positions at once, so the pair always belongs to the same move.
		/// </summary>
		internal void SetData(Point oldPos, Point newPos)
		{
			this.oldPos		= oldPos;
			this.newPos		= newPos;
		}
	}

	// Data for the Camera so that the move and resize events are distiguishable from Menu to World movement and resize events. 
	public class CameraResizeData
	{
		public CameraResizeData(Size oldSize, Size newSize)
		{
			this.oldSize	= oldSize;
			this.newSize	= newSize;
		}

		internal CameraResizeData()
		{
		}

		private Size oldSize;
		private Size newSize;

		public Size OldSize
		{
			get { return this.oldSize;	}
		}

		public Size NewSize
		{
			get { return this.newSize;	}
		}

		/// <summary>
		/// Overwrites both sizes at once, so the pair always belongs to the same resize.
		/// </summary>
		internal void SetData(Size oldSize, Size newSize)
		{
			this.oldSize	= oldSize;
			this.newSize	= newSize;
		}
	}

}
