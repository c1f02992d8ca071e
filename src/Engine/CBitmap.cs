/*
 * Wraps a GDI+ Bitmap together with the ImageAttributes used for color-key transparency, and can
 * also act as a view onto a rectangle of another bitmap. A view shares the root Bitmap, reports
 * the size of its rectangle and offsets pixel coordinates into that rectangle. CGraphics reads the
 * internal fields to draw either kind. Only instances that own their Bitmap dispose it.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using Cavemen;

namespace Cavemen.Engine
{
	/// <summary>
	/// Represents an image, along with its pixels.
	/// </summary>
	public class CBitmap : IDisposable
	{
		/// <summary>
		/// Shared with the root bitmap when paletteEntry is set; otherwise owned by this instance.
		/// </summary>
		internal Bitmap actualBitmap = null;
		internal ImageAttributes imageAttributes = new ImageAttributes();
		private bool isTransparent = false;
		private Color transparentColor = Color.White;
		/// <summary>
		/// A non-null value marks this instance as a view, and size and pixel access then go
		/// through its Extents.
		/// </summary>
		internal CPaletteEntry paletteEntry = null;
		private bool bitmapDisposed = false;
		
		/// <summary>
		/// Gets a value indicating whether or not this bitmap has been disposed.
		/// </summary>
		public bool Disposed { get { return bitmapDisposed; } }
		
		/// <summary>
		/// Gets the height of this bitmap.
		/// </summary>
		public int Height { get { if(paletteEntry == null) { return actualBitmap.Height; } else { return paletteEntry.Extents.Height; } } }
		
		/// <summary>
		/// Gets the width of this bitmap.
		/// </summary>
		public int Width  { get { if(paletteEntry == null) { return actualBitmap.Width; } else { return paletteEntry.Extents.Width; } } }
		
		/// <summary>
		/// Gets the size of this bitmap.
		/// </summary>
		public Size Size  { get { if(paletteEntry == null) { return actualBitmap.Size; } else { return paletteEntry.Extents.Size; } } }

		/// <summary>
		/// Gets of sets a value indicating whether or not transparency is enabled for this bitmap.
		/// </summary>
		public bool Transparent {
			get { return isTransparent; }
			// Reapplies the color key only when the flag actually changes, so setting the same
			// value twice leaves imageAttributes untouched.
			set { 
				if(isTransparent != value) {
					isTransparent = value;
					if(isTransparent) {
						imageAttributes.SetColorKey(transparentColor, transparentColor);
					} else {
						imageAttributes.ClearColorKey();
					}
				}
			}
		}

		/// <summary>
		/// Gets of sets the color to use for transparency.
		/// </summary>
		public Color TransparentColor {
			get { return transparentColor; }
			// The new color reaches imageAttributes only while transparency is on. Otherwise it is
			// stored and applied when Transparent is later set to true.
			set {
				transparentColor = value;
				if(isTransparent) {
					imageAttributes.SetColorKey(transparentColor, transparentColor);
				}
			}
		}

		/// <summary>
		/// Creates a new Cavemen Bitmap instance from a file.
		/// </summary>
		/// <param name="filename">The filename from which to load the bitmap.</param>
		public CBitmap(string filename) {
			actualBitmap = new Bitmap(filename);
		}
		
		/// <summary>
		/// Creates a new Cavemen Bitmap instance from a stream.
		/// </summary>
		/// <param name="stream">The stream from which to load the bitmap.</param>
		public CBitmap(Stream stream) {
			actualBitmap = new Bitmap(stream);
		}
		
		/// <summary>
		/// Creates a new Cavemen Bitmap instance.
		/// </summary>
		/// <param name="width">The width of the bitmap.</param>
		/// <param name="height">The height of the bitmap.</param>
		public CBitmap(int width, int height) {
			actualBitmap = new Bitmap(width, height);
		}

		/// <summary>
		/// Creates a new Cavemen Bitmap instance that is a palette entry from another bitmap.
		/// </summary>
		/// <param name="paletteBitmap">The bitmap from which this bitmap will be a palette entry of.</param>
		/// <param name="extents">The area on the palettized bitmap that will be used when drawing.</param>
		public CBitmap(CBitmap paletteBitmap, Rectangle extents) {
			// Walks up a chain of views to the bitmap that owns the pixels, adding up the offsets,
			// so the new entry never points at another view. Example: extents at (5,5) on a view
			// whose own extents start at (10,20) become (15,25) on the root.
			CBitmap p = paletteBitmap;
			while(p.paletteEntry != null) {
				extents.X += p.paletteEntry.Extents.X;
				extents.Y += p.paletteEntry.Extents.Y;
				p = p.paletteEntry.PaletteBitmap;
			}
			actualBitmap = p.actualBitmap;
			paletteEntry = new CPaletteEntry(p, extents);
		}
		
		/// <summary>
		/// Internal use only. Used for tricky conversions to a CBitmap.
		/// </summary>
		public CBitmap(Bitmap gdiBitmap) {
			actualBitmap = gdiBitmap;
		}
		
		/// <summary>
		/// Frees resources used by this object.
		/// </summary>
		~CBitmap() {
			if(paletteEntry == null && actualBitmap != null) {
				actualBitmap.Dispose();
			}
		}
		
		/// <summary>
		/// Frees resources used by this object.
		/// </summary>
		public void Dispose() {
			// Sets the flag first. The per-instance imageAttributes is always released, while a
			// view leaves the shared Bitmap to its owner.
			bitmapDisposed = true;
			imageAttributes.Dispose();
			if(paletteEntry == null) {
				actualBitmap.Dispose();
			}
		}

		/// <summary>
		/// Gets the pixel color at the specific coordinate.
		/// </summary>
		/// <param name="x">The X coordinate.</param>
		/// <param name="y">The Y coordinate.</param>
		public Color GetPixel(int x, int y) {
			if(paletteEntry == null) {
				return actualBitmap.GetPixel(x, y);
			} else {
				// View coordinates are shifted into the root bitmap. Only the root bitmap's bounds
				// are enforced by GetPixel, not the view's width and height.
				x += paletteEntry.Extents.X;
				y += paletteEntry.Extents.Y;
				return actualBitmap.GetPixel(x, y);
			}
		}
		
		/// <summary>
		/// Sets the pixel at the specified coordinate to the specified color.
		/// </summary>
		/// <param name="x">The X coordinate.</param>
		/// <param name="y">The Y coordinate.</param>
		/// <param name="color">The new color.</param>
		public void SetPixel(int x, int y, Color color) {
			if(paletteEntry == null) {
				actualBitmap.SetPixel(x, y, color);
			} else {
				// Uses the same offset as GetPixel, so a view writes into the shared root bitmap,
				// and the change is seen through the root and every view on it.
				x += paletteEntry.Extents.X;
				y += paletteEntry.Extents.Y;
				actualBitmap.SetPixel(x, y, color);
			}
		}

		/// <summary>
		/// Sets the color to use for transparency on this bitmap.
		/// </summary>
		/// <param name="color">The color to use for transparency.</param>
		public void SetTransparentColor(Color color) {
			// Unlike the Transparent setter, this always reapplies the key, even when transparency
			// was already on.
			isTransparent = true;
			transparentColor = color;
			imageAttributes.SetColorKey(color, color);
		}

		/// <summary>
		/// Converts a <see cref="CBitmap"/> to its actual underlying System.Drawing.Bitmap object.
		/// </summary>
		/// <param name="cbitmap">The <see cref="CBitmap"/> to convert</param>
		/// <returns>The underlying System.Drawing.Bitmap object</returns>
		public static explicit operator Bitmap(CBitmap cbitmap) {
			// For a view this returns the whole shared root Bitmap, not just the view's rectangle.
			return cbitmap.actualBitmap;
		}
	}
}
