/*
 * Wraps a GDI+ Font so the engine can pass fonts around; CGraphics reads the internal actualFont
 * when drawing or measuring text.
 */
using System;
using System.Drawing;

namespace Cavemen.Engine
{
	/// <summary>
	/// Represents a font family along with its style and size.
	/// </summary>
	public class CFont : IDisposable
	{
		/// <summary>
		/// Created once in the constructor and never replaced, and Name, Size and Style read
		/// straight through to it.
		/// </summary>
		internal Font actualFont = null;
		
		/// <summary>
		/// Gets the font family name for this font object.
		/// </summary>
		public string Name { get { return actualFont.Name; } }
		
		/// <summary>
		/// Gets the size of this font object.
		/// </summary>
		public float Size { get { return actualFont.Size; } }
		
		/// <summary>
		/// Gets the style of this font object.
		/// </summary>
		public FontStyle Style { get { return actualFont.Style; } }

		/// <summary>
		/// Creates a new instance of the CFont class with the specified font family name, size and style.
		/// </summary>
		/// <param name="name">The font family name for the desired Font.</param>
		/// <param name="size">The size for the new Font.</param>
		/// <param name="style">The style for the new Font.</param>
		public CFont(string name, float size, FontStyle style) {
			// GDI+ substitutes another family when name is not installed, so Name reports the
			// family actually used.
			actualFont = new Font(name, size, style);
		}

		/// <summary>
		/// Frees resources used by this object.
		/// </summary>
		~CFont() {
			actualFont.Dispose();
		}
		
		/// <summary>
		/// Frees resources used by this object.
		/// </summary>
		public void Dispose() {
			actualFont.Dispose();
		}
	}
}
