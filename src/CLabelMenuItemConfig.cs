/*
 * Describes a label by its text, font settings and color; CacheResources builds the font that
 * CLabelMenuItem uses to measure and draw the text.
 */
using System.Drawing;

using Cavemen.Engine;

namespace Cavemen
{
	public class CLabelMenuItemConfig : CMenuItemConfig
	{
		#region Fields
		public string Text = null;
		public string FontName = null;
		public float FontEMSize = 10.0f;
		public FontStyle FontStyle = FontStyle.Regular;
		/// <summary>
		/// The default is yellow; a red channel above 200, as here, makes the label draw on a black
		/// background instead of white.
		/// </summary>
		public CColor Color = new CColor(255, 255, 0);

		[CNonSerialized]
		public CFont cFont = null;
		#endregion

		public static void SaveDefault(string filename)
		{
			CLabelMenuItemConfig config = new CLabelMenuItemConfig();
			config.Width = 10;
			config.Height = 5;
			config.FontName = "GenericSerif";
			config.FontEMSize = 10.0f;
			config.FontStyle = FontStyle.Regular;
			config.Color = new CColor(0, 0, 255);

			SimpleXmlSerializer.Serialize(config, filename);
		}

		#region CMenuItemConfig Member Functions
		public override CMenuItem CreateMenuItem()
		{
			return new CLabelMenuItem(this);
		}

		internal override void CacheResources(CResourceManager resourceManager)
		{
			cFont = new CFont(FontName, FontEMSize, FontStyle);
		}

		/// <summary>
		/// Nothing to register, since the font is created in CacheResources rather than loaded
		/// through the resource manager.
		/// </summary>
		internal override void AddCachedResources(CResourceManager resourceManager)
		{
		}
		#endregion
	}
}
