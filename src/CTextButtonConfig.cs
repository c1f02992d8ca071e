/*
 * Describes a text button by its text, its font and one color per state; CreateMenuItem builds a
 * CTextButton that draws a bitmap for each state.
 */
using System.Drawing;

using Cavemen.Engine;

namespace Cavemen
{
	public class CTextButtonConfig : CButtonMenuItemConfig
	{
		#region Fields
		public string Text = null;
		public string FontName = null;
		public float FontEMSize = 10.0f;
		/// <summary>
		/// A color whose red channel is above 200 is drawn on black, any other on white; the
		/// pressed color's text is drawn shifted by 3 and 2 pixels.
		/// </summary>
		public CColor DefaultColor = new CColor(0, 0, 255);
		public CColor DisabledColor = new CColor(128, 128, 128);
		public CColor HighlightedColor = new CColor(255, 255, 0);
		public CColor PressedColor = new CColor(0, 0, 0);

		[CNonSerialized]
		public CFont cFont = null;
		#endregion

		public static void SaveDefault(string filename)
		{
			CTextButtonConfig config = new CTextButtonConfig();
			config.Width = 10;
			config.Height = 5;
			config.FontName = "GenericSerif";
			config.FontEMSize = 10.0f;
			config.DefaultColor = new CColor(0, 0, 255);
			config.DisabledColor = new CColor(128, 128, 128);
			config.HighlightedColor = new CColor(255, 255, 0);
			config.PressedColor = new CColor(0, 0, 0);

			SimpleXmlSerializer.Serialize(config, filename);
		}

		#region CMenuItemConfig Member Functions
		public override CMenuItem CreateMenuItem()
		{
			return new CTextButton(this);
		}

		internal override void CacheResources(CResourceManager resourceManager)
		{
			// The font is always regular style; CTextButton builds its own fonts from this font's
			// name and size.
			cFont = new CFont(FontName, FontEMSize, FontStyle.Regular);
		}

		internal override void AddCachedResources(CResourceManager resourceManager)
		{
		}
		#endregion
	}
}
