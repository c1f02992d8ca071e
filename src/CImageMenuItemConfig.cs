/*
 * Describes an image menu item by one bitmap file name; CacheResources loads it into cBitmap,
 * which CImageMenuItem shows and sizes itself to.
 */
using Cavemen.Engine;

namespace Cavemen
{
	public class CImageMenuItemConfig : CMenuItemConfig
	{
		public string BitmapFilename = null;

		[CNonSerialized]
		public CBitmap cBitmap = null;

		public static void SaveDefault(string filename)
		{
			CImageMenuItemConfig config = new CImageMenuItemConfig();
			config.Width = 10;
			config.Height = 5;
			config.BitmapFilename = "Title.bmp";

			SimpleXmlSerializer.Serialize(config, filename);
		}

		public override CMenuItem CreateMenuItem()
		{
			return new CImageMenuItem(this);
		}

		internal override void CacheResources(CResourceManager resourceManager)
		{
			// A null file name skips loading and leaves cBitmap unchanged, which is null unless it
			// was set elsewhere.
			if (BitmapFilename != null)
			{
				cBitmap = resourceManager.GetMenuBitmap(BitmapFilename);
			}
		}

		internal override void AddCachedResources(CResourceManager resourceManager)
		{
			if (cBitmap != null)
			{
				resourceManager.AddUniqueMenuBitmap(BitmapFilename, cBitmap);
			}
		}
	}
}
