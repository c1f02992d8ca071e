/*
 * Base for menu entries built on WorldObject. It turns auto-transparency off, so an assigned
 * image's top-left pixel is not taken as its transparent colour. It offers a per-pixel hit test
 * against the stored transparency colour. Changed areas go to the menu system's clip region
 * instead of the world's. When AddToWorldClip is set, the old and new rectangles are also mapped
 * from menu space through screen space into world space and clipped there.
 */
using System.Drawing;

using Cavemen.Engine;

namespace Cavemen
{
	public abstract class CMenuItem : WorldObject
	{
		internal CMenu Menu
		{
			get {return menu;}
			set {menu = value;}
		}

		public CMenuItemConfig MenuItemConfigRef
		{
			get {return menuItemConfig;}
		}



		public bool AddToWorldClip
		{
			get {return addToWorldClip;}
			set {addToWorldClip = value;}
		}


		protected CMenu menu = null;

		protected CMenuItemConfig menuItemConfig = null;

		protected bool addToWorldClip = false;
		

		public CMenuItem()
		{
			UseAutoTransparency = false;
		}

		public CMenuItem(CMenuItemConfig menuItemConfig) : base(menuItemConfig)
		{
			this.menuItemConfig = menuItemConfig;
			UseAutoTransparency = false;
		}


		public virtual bool IsOpaque(Point point)
		{
			if(Image == null)
			{
				return false;
			}

			// point is in item-local pixels and must lie inside both the image and Size, so only
			// the overlap of the two is hit-tested.
			if(point.X < 0 || point.X >= Image.Width || point.X >= Size.Width || point.Y < 0 || point.Y >= Image.Height || point.Y >= Size.Height)
			{
				return false;
			}

			return (Image.GetPixel(point.X,point.Y) != TransparencyColor);
		}



		protected override void AddToClipRegion()
		{
			if(spriteDirty)
			{
				// The old rectangle is added only if position or size changed; otherwise the new
				// rectangle already covers it.
				if(origPosition != Position || origSize != Size)
				{
					// Clip the old region
					CMenuSystem.Instance.MenuClipAddRectangle(new Rectangle(origPosition.X,origPosition.Y,origSize.Width,origSize.Height));
				}
			}

			// Clip the new region
			CMenuSystem.Instance.MenuClipAddRectangle(new Rectangle(Position.X,Position.Y,Size.Width,Size.Height));

			// The world clip receives both rectangles every time, without the changed-only check
			// used for the menu clip.
			if(addToWorldClip)
			{
				// World clip the old region
				Rectangle oldRect = new Rectangle(origPosition.X,origPosition.Y,origSize.Width,origSize.Height);

				// World clip the new region
				Rectangle newRect = new Rectangle(Position.X,Position.Y,Size.Width,Size.Height);

				// Transform
				oldRect = CMenuSystem.Instance.MenuToScreen(oldRect);
				oldRect = CGame.Instance.RenderSystem.ScreenToWorld(oldRect);

				newRect = CMenuSystem.Instance.MenuToScreen(newRect);
				newRect = CGame.Instance.RenderSystem.ScreenToWorld(newRect);

				// Clip
				CWorld.Instance.WorldClipAddRectangle(oldRect);
				CWorld.Instance.WorldClipAddRectangle(newRect);
			}
		}
	}
}
