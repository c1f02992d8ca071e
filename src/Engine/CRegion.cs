using System;
using System.Drawing;

namespace Cavemen.Engine
{
	/// <summary>
	/// Wrapper class around System.Drawing.Region.
	/// </summary>
	public class CRegion : IDisposable
	{
		/// <summary>
		/// Region always stays allocated; the flags track emptiness and infiniteness separately
		/// because Region itself is not queried for them.
		/// </summary>
		internal Region actualRegion = null;
		internal bool isInfinite = false;
		internal bool isEmpty = true;
		
		/// <summary>
		/// Is this region infinite?
		/// </summary>
		public bool Infinite { get { return isInfinite; } }
		/// <summary>
		/// Is this region empty?
		/// </summary>
		public bool Empty { get { return isEmpty; } }

		/// <summary>
		/// Create an empty region.
		/// </summary>
		public CRegion()
		{
			actualRegion = new Region();
			actualRegion.MakeEmpty();
		}

		/// <summary>
		/// The finalizer disposes again even after Dispose, since Dispose does not suppress
		/// finalization.
		/// </summary>
		~CRegion()
		{
			actualRegion.Dispose();
		}

		/// <summary>
		/// Makes the region infinite ( region will always be visible ).
		/// </summary>
		public void MakeInfinite()
		{
            actualRegion.MakeInfinite();
			isInfinite = true;
			isEmpty = false;
		}

		/// <summary>
		/// Makes the region empty ( region will never be visible ).
		/// </summary>
		public void MakeEmpty()
		{
			actualRegion.MakeEmpty();
			isInfinite = false;
			isEmpty = true;
		}

		/// <summary>
		/// Union this region with the given rectangle.
		/// </summary>
		/// <param name="rect">Rectangle to union with.</param>
		public void Union(Rectangle rect)
		{
			// Any union with a rectangle marks the region non-empty, even a zero-sized rectangle.
			isEmpty = false;
			actualRegion.Union(rect);
		}

		/// <summary>
		/// Union this region with another CRegion.
		/// </summary>
		/// <param name="other"></param>
		public void Union(CRegion other)
		{
			// Skipping an empty other keeps this region's isEmpty flag unchanged.
			if(other.isEmpty == true)
			{
				return;
			}
			isEmpty = false;
			actualRegion.Union(other.actualRegion);
			// Infinite spreads through a union, but a union never clears it.
			if(other.isInfinite == true)
			{
				isInfinite = true;
			}
		}

		/// <summary>
		/// Make this region an exact copy of another region.
		/// </summary>
		public void Copy(CRegion other)
		{
            isEmpty = other.isEmpty;
			isInfinite = other.isInfinite;
			// The old Region is disposed before the clone replaces it, so a copy owns its own
			// Region and never shares one with other.
			actualRegion.Dispose();
			actualRegion = other.actualRegion.Clone();
		}

		/// <summary>
		/// Cleanly remove this region from memory.
		/// </summary>
		public void Dispose()
		{
			actualRegion.Dispose();
		}
	}
}
