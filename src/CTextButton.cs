using System.Drawing;

using Cavemen.Engine;

namespace Cavemen
{
	/// <summary>
	/// Bitmap button whose four state images are text rendered into a private proxy config,
	/// optionally shared through an image cache.
	/// </summary>
	public class CTextButton : CBitmapButton
	{
		#region Properties
		public CTextButtonImageCache ImageCache
		{
			get
			{
				return imageCache;
			}
			set
			{
				imageCache = value;
			}
		}

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				// if the text is the same as before then don't make any changes
				if (text == value) return;

				// save the text and create the new text bitmaps
				text = value;
				CreateTextBitmaps();
			}
		}
		#endregion

		#region Fields
		private CTextButtonImageCache	imageCache			= null;
		private CTextButtonConfig		textButtonConfig	= null;
		/// <summary>
		/// Holds this button's generated images; the base class reads state images from it.
		/// </summary>
		private CBitmapButtonConfig		proxyConfig			= new CBitmapButtonConfig();
		private string					text				= "";
		#endregion

		public CTextButton(CTextButtonConfig config)
			:
			base(config)
		{
			// init the button
			Init(proxyConfig);

			// save the config
			textButtonConfig = config;

			// init the text
			text = config.Text;

			// enable transparency with black and shadows
			UseAutoTransparency = true;

			// setup our proxy config
			proxyConfig.Width = textButtonConfig.Width;
			proxyConfig.Height = textButtonConfig.Height;

			// create the text bitmaps to use so that we don't have to create them anytime the 
			// text, state or both changes
			CreateTextBitmaps();
		}

		#region Internal Functions
		/// <summary>
		/// Rebuilds the four state images for the current text, or reuses cached ones for the same
		/// text.
		/// </summary>
		private void CreateTextBitmaps()
		{
			string t = text;
			if (text == null) t = "";

			// see if we have a cache item that we can use, if not then
			// release our current images

			CTextButtonImageCache.Cache cache;

			if (imageCache != null)
			{
				cache = imageCache.GetCache(t);
				if (cache != null)
				{
					// Cached images belong to the cache and may be shared by other buttons, so
					// they are never disposed here.
					cache.Restore(proxyConfig);
					SetupCurrentStateSprite();

					// update the size of the menu item
					Size = cache.DefaultImage.Size;
					return;
				}
			}
			else
			{
				// Without a cache the old images belong only to this button and are disposed
				// before being replaced.
				DisposeBitmap(ref proxyConfig.cDefaultImage);
				DisposeBitmap(ref proxyConfig.cDisabledImage);
				DisposeBitmap(ref proxyConfig.cHighlightedImage);
				DisposeBitmap(ref proxyConfig.cPressedImage);
			}

			// create a bold font for the text bitmaps
			CFont oFont = new CFont(textButtonConfig.cFont.Name, textButtonConfig.cFont.Size, FontStyle.Bold);

			// get the size of the text
			Size size = CGame.Instance.RenderSystem.MeasureString(t, oFont).ToSize();
			oFont.Dispose();

			// create a bitmap for each 4 states used by the text button
			// add 3 to the width for the drop shadow effect
			size.Width += 3;
			size.Height += 2;

			// create the bitmaps
			proxyConfig.cDefaultImage = new CBitmap(size.Width, size.Height);
			proxyConfig.cDisabledImage = new CBitmap(size.Width, size.Height);
			proxyConfig.cHighlightedImage = new CBitmap(size.Width, size.Height);
			proxyConfig.cPressedImage = new CBitmap(size.Width, size.Height);

			// create the text sprite to that bitmap
			CreateTextBitmap(proxyConfig.cDefaultImage, textButtonConfig.DefaultColor, t, false, false);
			CreateTextBitmap(proxyConfig.cDisabledImage, textButtonConfig.DisabledColor, t, false, false);
			CreateTextBitmap(proxyConfig.cHighlightedImage, textButtonConfig.HighlightedColor, t, false, false);
			// Only the pressed image is drawn offset, so the text looks pushed in.
			CreateTextBitmap(proxyConfig.cPressedImage, textButtonConfig.PressedColor, t, false, true);

			// setup the initial image to use
			SetupCurrentStateSprite();

			// update the size of the menu item
			Size = size;

			// cache the created bitmaps
			if (imageCache != null)
			{
				// The cache keeps references to these images; a later text change with a cache set
				// won't dispose them.
				imageCache.CacheImages(t, proxyConfig);
			}
		}

		private void DisposeBitmap(ref CBitmap bitmap)
		{
			if (bitmap != null)
			{
				bitmap.Dispose();
				bitmap = null;
			}
		}

		private void CreateTextBitmap(CBitmap bitmap, Color color, string text, bool bold, bool offset)
		{
			// choose a suitable transparency color that will not be rendered on to the bitmap
			Color transColor = Color.White;
			// Light text with red over 200 is cleared to black so the text stays visible against
			// the transparent colour.
			if (color.R > 200) transColor = Color.Black;

			// create a bold font if necessary
			CFont oFont = null;
			if (bold)
				oFont = new CFont(textButtonConfig.cFont.Name, textButtonConfig.cFont.Size, FontStyle.Bold);
			else
				oFont = new CFont(textButtonConfig.cFont.Name, textButtonConfig.cFont.Size, FontStyle.Regular);

			CGraphics g = CGraphics.FromImage(bitmap);
			g.Clear(transColor);
			if (offset)
				g.DrawString(text, oFont, color, 3, 2);
			else
				g.DrawString(text, oFont, color, 1, 0);
			g.Dispose();
			oFont.Dispose();
		}
		#endregion
	}
}
