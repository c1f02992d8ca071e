/*
 * Wraps a GDI+ Graphics created from either a CBitmap's underlying Bitmap or a Control, and draws
 * CBitmap images, text and filled rectangles through it. Images that are views onto another bitmap
 * are drawn by mapping their rectangle into the shared root Bitmap. Two flags mirror the current
 * clip so that repeated Clip and ResetClip calls skip redundant GDI+ work. The flags stay accurate
 * only while clipping goes through this class.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cavemen.Engine
{
	/// <summary>
	/// Abstracts drawing functionality based on a bitmap or control.
	/// </summary>
	public class CGraphics : IDisposable
	{
		private Graphics actualGraphics = null;
		private object drawTarget = null;
		private bool isClipInfinite = true;
		private bool isClipEmpty = false;
		/// <summary>
		/// One brush is shared by every instance and recoloured before each fill or text call, so
		/// its color lasts only until the next such call on any instance.
		/// </summary>
		private static SolidBrush fillBrush = new SolidBrush(Color.White);
		
		/// <summary>
		/// Gets or sets the surface that gets drawn onto.  Can be a Control or CBitmap.
		/// </summary>
		public object Target { get { return drawTarget; } set { drawTarget = value; actualGraphics.Dispose(); if(drawTarget is CBitmap) { actualGraphics = Graphics.FromImage(((CBitmap)drawTarget).actualBitmap); } else if(drawTarget is Control) { actualGraphics = ((Control)drawTarget).CreateGraphics(); } else { throw new InvalidOperationException("Attempting to set an invalid CGraphic.Target ("+value.GetType().FullName+"). Supported Types are CBitmap and Control."); } } }

		/// <summary>
		/// Sets the clipping region for the surface that will be drawn on.
		/// </summary>
		public CRegion Clip {
			set
			{
                // An infinite region resets the clip only when one is in effect, so redundant
                // assignments cost nothing.
                if(value.isInfinite)
                {
                    if(!this.isClipInfinite)
                    {
                        this.actualGraphics.ResetClip();
                        this.isClipInfinite = true;
                        this.isClipEmpty = false; 
                    }
                }
                else if(value.isEmpty)
                {
                    // An empty region is applied once. Later empty assignments are skipped because
                    // nothing can be drawn until the clip changes again.
                    if(!this.isClipEmpty)
                    {
                        this.actualGraphics.Clip = value.actualRegion;
                        this.isClipInfinite = false;
                        this.isClipEmpty = true;
                    }                    
                }
				else
				{
                	// Any other region is always applied, since two finite regions can differ.
                	this.actualGraphics.Clip = value.actualRegion;
                    this.isClipInfinite = false;
                    this.isClipEmpty = false;
				}
			}
		}

		/// <summary>
		/// Construction goes through FromImage or FromControl. The clip flags start as infinite,
		/// matching a fresh Graphics.
		/// </summary>
		private CGraphics(CBitmap target) {
			drawTarget = target;
			actualGraphics = Graphics.FromImage(target.actualBitmap);
		}
		
		private CGraphics(Control target) {
			drawTarget = target;
			actualGraphics = target.CreateGraphics();
		}

		/// <summary>
		/// Frees resources used by this object.
		/// </summary>
		~CGraphics() {
			actualGraphics.Dispose();
		}


		/// <summary>
		/// Creates a CGraphics object from a CBitmap.
		/// </summary>
		/// <param name="target">The target CBitmap.</param>
		/// <returns>The created CGraphics.</returns>
		static public CGraphics FromImage(CBitmap target) {
			return new CGraphics(target);
		}
		
		/// <summary>
		/// Creates a CGraphics object from a Control.
		/// </summary>
		/// <param name="target">The target Control.</param>
		/// <returns>The created CGraphics.</returns>
		static public CGraphics FromControl(Control target) {
			return new CGraphics(target);
		}
		
		/// <summary>
		/// Clears this graphics process and populates the target surface with the desired bitmap.
		/// </summary>
		/// <param name="color">A Color structure that represents the background color of the desired bitmap.</param>
		public void Clear(Color color) {
			actualGraphics.Clear(color);
		}
		
		/// <summary>
		/// Draws an image to the main surface of this CGraphics instance at the point specified.
		/// </summary>
		/// <param name="image">The image to draw.</param>
		/// <param name="dstX">The X coordinate where the image will drawn.</param>
		/// <param name="dstY">The Y coordinate where the image will drawn.</param>
		public void DrawImage(CBitmap image, int dstX, int dstY) {
			if(image.paletteEntry == null) {
				// Draws the whole image at its natural size, with imageAttributes applying the
				// color key when transparency is on.
				actualGraphics.DrawImage(image.actualBitmap, new Rectangle(dstX, dstY, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, image.imageAttributes);
			} else {
				CPaletteEntry pe = image.paletteEntry;
				// For a view, the source rectangle is its Extents on the shared root Bitmap, drawn
				// unscaled at the destination.
				Rectangle rect = new Rectangle(dstX, dstY, pe.Extents.Width, pe.Extents.Height);
				actualGraphics.DrawImage(image.actualBitmap, rect, pe.Extents.X, pe.Extents.Y, rect.Width, rect.Height, GraphicsUnit.Pixel, image.imageAttributes);
			}
		}

		/// <summary>
		/// Draws a portion of an image to the main surface of this CGraphics instance at the point specified.
		/// Also clips off things that extend past the main surface.
		/// </summary>
		/// <param name="image">The image to draw.</param>
		/// <param name="destRect">The rectangle on the target where the image will be drawn.</param>
		/// <param name="srcX">The X coordinate of the source rectangle.</param>
		/// <param name="srcY">The Y coordinate of the source rectangle.</param>
		/// <param name="srcWidth">The width of the source rectangle.</param>
		/// <param name="srcHeight">The height of the source rectangle.</param>
		public void DrawImage(CBitmap image, Rectangle destRect, int srcX, int srcY, int srcWidth, int srcHeight) {
			if(image.paletteEntry == null) {
				actualGraphics.DrawImage(image.actualBitmap, destRect, srcX, srcY, srcWidth, srcHeight, GraphicsUnit.Pixel, image.imageAttributes);
			} else { 
				// Source coordinates are relative to the view. They are shifted into the root and
				// then cut down to the view's Extents, so pixels outside the view's rectangle are
				// not shown.
				Rectangle srcRect = new Rectangle(srcX+image.paletteEntry.Extents.X, srcY+image.paletteEntry.Extents.Y, srcWidth, srcHeight);
				srcRect.Intersect(image.paletteEntry.Extents);

				if(srcRect.Width > 0 && srcRect.Height > 0) {
					// Shrinks and shifts the destination in the same proportion the source lost.
					// Example: a view 16 wide, srcX 0, srcWidth 20 and a destRect width of 40 give
					// a srcRect width of 16. destRect width then becomes round(16/20*40) = 32, and
					// X is unchanged.
					destRect.X += (int)Math.Round(((float)(srcRect.X - (srcX + image.paletteEntry.Extents.X)) / (float)srcWidth) * destRect.Width);
					destRect.Y += (int)Math.Round(((float)(srcRect.Y - (srcY + image.paletteEntry.Extents.Y)) / (float)srcHeight) * destRect.Height);
					destRect.Width = (int)Math.Round(((float)srcRect.Width / (float)srcWidth) * destRect.Width);
					destRect.Height = (int)Math.Round(((float)srcRect.Height / (float)srcHeight) * destRect.Height);
				}
				actualGraphics.DrawImage(image.actualBitmap, destRect, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel, image.imageAttributes);
			}
		}

		/// <summary>
		/// Draws the specified text string at the specified location with the specified Brush and Font objects.
		/// </summary>
		/// <param name="s">String to draw.</param>
		/// <param name="font">Font that defines the text format of the string.</param>
		/// <param name="color">Brush that determines the color and texture of the drawn text.</param>
		/// <param name="x">The x-coordinate of the upper-left corner of the drawn text.</param>
		/// <param name="y">The y-coordinate of the upper-left corner of the drawn text.</param>
		public void DrawString(string s, CFont font, Color color, float x, float y) {
			fillBrush.Color = color;
			actualGraphics.DrawString(s, font.actualFont, fillBrush, x, y);
		}
		
		/// <summary>
		/// Fills the interior of a rectangle with a specified color.
		/// </summary>
		/// <param name="color">The color to fill the rectangle with.</param>
		/// <param name="rect">The rectangle to be filled.</param>
		public void FillRectangle(Color color, Rectangle rect) {
			fillBrush.Color = color;
			actualGraphics.FillRectangle(fillBrush, rect);
		}
		
		/// <summary>
		/// Frees resources used by this object.
		/// </summary>
		public void Dispose() {
			actualGraphics.Dispose();
		}
		
		/// <summary>
		/// Measures the specified string when drawn with the specified Font.
		/// </summary>
		/// <param name="sValue">String to measure.</param>
		/// <param name="font">The font to use for the measurements.</param>
		public SizeF MeasureString(string sValue, CFont font) {
			return actualGraphics.MeasureString(sValue, font.actualFont);
		}
		
		/// <summary>
		/// Resets the clip region of this graphics process back to infinite.
		/// </summary>
		public void ResetClip() {
			// Makes the same transition as assigning an infinite region to Clip, and skips the
			// GDI+ call when no clip is in effect.
			if(!isClipInfinite) {
                actualGraphics.ResetClip();
                isClipInfinite = true;
                isClipEmpty = false;
            }
		}
	}
}
