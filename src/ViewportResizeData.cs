using System.Drawing;

namespace Cavemen
{
    /// <summary>
	/// Describes a viewport that has resized from one area to another.
	/// </summary>
	public class ViewportResizeData
	{
		private Size oldSize;
		private Size newSize;

		/// <summary>
		/// The old size of the viewport, in screen coordinates.
		/// </summary>
		public Size OldSize
		{
			get { return oldSize; }
		}

		/// <summary>
		/// The new size of the viewport, in screen coordinates.
		/// </summary>
		public Size NewSize
		{
			get { return newSize; }
		}
		
		public ViewportResizeData(Size oldSize,
								 Size newSize)
		{
			this.oldSize = oldSize;
			this.newSize = newSize;
		}

		/// <summary>
		/// Leaves both sizes at 0x0 until SetData fills them.
		/// </summary>
		internal ViewportResizeData()
		{
		}
		
		/// <summary>
		/// Sets the data manually.  This is done so an instance can be reused in a
		/// soft-caching mechanism.
		/// </summary>
		/// <param name="oldSize">The old size.</param>
		/// <param name="newSize">The new size.</param>
		internal void SetData(Size oldSize,
							 Size newSize)
		{
			// This overwrites a shared instance, so a subscriber that kept a reference sees the
			// newer values.
			this.oldSize = oldSize;
			this.newSize = newSize;
		}
    }
}
