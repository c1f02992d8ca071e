using System.Drawing;
using Cavemen.Engine;

namespace Cavemen
{
	/// <summary>
	/// Menu item showing one line of text rendered to a bitmap that is rebuilt when text or colour
	/// changes.
	/// </summary>
	public class CLabelMenuItem : CMenuItem
	{
		#region Properties
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				// Skips rebuilding the bitmap when the value is unchanged.
				if (text == value) return;
				text = value;
				CreateTextBitmap();
			}
		}

		public Color TextColor
		{
			get
			{
				return textColor;
			}
			set
			{
				if (textColor == value) return;
				textColor = value;
				CreateTextBitmap();
			}
		}
		#endregion

		#region Fields
		private CLabelMenuItemConfig labelMenuItemConfig = null;
		private string text = "";
		private CBitmap textBitmap = null;
		private Color textColor = Color.White;
		#endregion

		public CLabelMenuItem(CLabelMenuItemConfig config) : base(config)
		{
			// Clear colour chosen in CreateTextBitmap is shown transparent.
			UseAutoTransparency = true;

			labelMenuItemConfig = config;
			text = config.Text;
			textColor = config.Color;
			// Requires config.cFont, so CacheResources must have run first.
			CreateTextBitmap();
		}

		private void CreateTextBitmap()
		{
			// clean up the current bitmap if we have one
			DisposeBitmap(ref textBitmap);

			string t = text;
			// Null text renders as empty.
			if (text == null) t = "";

			// get the size of the text based on the font
			Size size = CGame.Instance.RenderSystem.MeasureString(t, labelMenuItemConfig.cFont).ToSize();
			// One extra pixel of width because the text is drawn at x = 1.
			size.Width += 1;

			// the bitmap size is the same as the size of the text
			textBitmap = new CBitmap(System.Math.Max(size.Width, 1), System.Math.Max(size.Height, 1));

			// create the text sprite to that bitmap
			CreateTextBitmap(textBitmap, textColor, t);

			SetImage(textBitmap);

			// update the size of the menu item
			Size = size;
		}

		private void DisposeBitmap(ref CBitmap bitmap)
		{
			if (bitmap != null)
			{
				bitmap.Dispose();
				bitmap = null;
			}
		}

		private void CreateTextBitmap(CBitmap bitmap, Color color, string text)
		{
			// choose a suitable transparency color that will not be rendered on to the bitmap
			Color transColor = Color.White;
			// Light text with red over 200 is cleared to black so the text doesn't blend into the
			// transparent background.
			if (color.R > 200) transColor = Color.Black;

			CGraphics g = CGraphics.FromImage(bitmap);
			g.Clear(transColor);
			g.DrawString(text, labelMenuItemConfig.cFont, color, 1, 0);
			g.Dispose();
		}
	}
}
