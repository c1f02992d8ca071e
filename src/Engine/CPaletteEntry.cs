/*
 * Pairs a root bitmap with the rectangle of it that a view CBitmap draws and reads pixels from.
 */
using System.Drawing;

namespace Cavemen.Engine
{
	public class CPaletteEntry
	{
		public Rectangle Extents;
		public CBitmap PaletteBitmap = null;

		public CPaletteEntry(CBitmap paletteBitmap, Rectangle extents) {
			PaletteBitmap = paletteBitmap;
			Extents = extents;
		}
	}
}
