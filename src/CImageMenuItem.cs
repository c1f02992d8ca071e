/*
 * Menu item that shows a single bitmap and keeps its size equal to that bitmap.
 */
using Cavemen.Engine;

namespace Cavemen
{
	public class CImageMenuItem : CMenuItem
	{
		#region Properties
		public new CBitmap Image
		{
			get
			{
				return base.Image;
			}
			// Setting the image also resizes the item to the bitmap, or to 0 by 0 when null.
			set
			{
				SetImage(value);
				if (value != null)
				{
					Size = Image.Size;
				}
				else
				{
					Size = new System.Drawing.Size(0, 0);
				}
			}
		}
		#endregion

		#region Fields
		private CImageMenuItemConfig imageMenuItemConfig = null;
		#endregion

		public CImageMenuItem(CBitmap bitmap)
		{
			imageMenuItemConfig = null;
			Image = bitmap;
		}

		public CImageMenuItem(CImageMenuItemConfig config) : base(config)
		{
			imageMenuItemConfig = config;
			Image = config.cBitmap;
		}
	}
}
