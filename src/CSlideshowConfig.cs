/*
 * Configuration of the slideshow menu: the names and positions of its Back, Skip and Next buttons.
 * CacheResources creates one button from each named item config, and CSlideshow uses all three
 * without null checks, so all three names must be set. AddCachedResources hands the configs back
 * to the resource manager under their names. SaveDefault writes a sample with every button at the
 * origin.
 */
namespace Cavemen
{
    using Cavemen.Engine;

    public class CSlideshowConfig : CMenuConfig
    {
        public string Back = null;
        public CPoint BackPosition;
        public string Skip = null;
        public CPoint SkipPosition;
        public string Next = null;
        public CPoint NextPosition;
        internal CBitmapButton cBack = null;
        internal CBitmapButton cSkip = null;
        internal CBitmapButton cNext = null;

        internal override void AddCachedResources(CResourceManager resourceManager)
        {
            if (this.cBack != null)
            {
                resourceManager.AddUniqueMenuItemConfig(this.Back, this.cBack.MenuItemConfigRef);
            }
            if (this.cSkip != null)
            {
                resourceManager.AddUniqueMenuItemConfig(this.Skip, this.cSkip.MenuItemConfigRef);
            }
            if (this.cNext != null)
            {
                resourceManager.AddUniqueMenuItemConfig(this.Next, this.cNext.MenuItemConfigRef);
            }
        }

        internal override void CacheResources(CResourceManager resourceManager)
        {
            if (this.Back != null)
            {
                // The cast requires the named config to create a CBitmapButton; any other item
                // type throws InvalidCastException.
                this.cBack = (CBitmapButton) resourceManager.GetMenuItemConfig(this.Back).CreateMenuItem();
                this.cBack.UseAutoTransparency = true;
            }
            if (this.Skip != null)
            {
                this.cSkip = (CBitmapButton) resourceManager.GetMenuItemConfig(this.Skip).CreateMenuItem();
                this.cSkip.UseAutoTransparency = true;
            }
            if (this.Next != null)
            {
                this.cNext = (CBitmapButton) resourceManager.GetMenuItemConfig(this.Next).CreateMenuItem();
                this.cNext.UseAutoTransparency = true;
            }
        }

        public override CMenu CreateMenu()
        {
            return new CSlideshow(this);
        }

        public static void SaveDefault(string filename)
        {
            CSlideshowConfig config = new CSlideshowConfig {
                Back = "Back.xml.txt",
                BackPosition = new CPoint(0, 0),
                Skip = "Skip.xml.txt",
                SkipPosition = new CPoint(0, 0),
                Next = "Next.xml.txt",
                NextPosition = new CPoint(0, 0)
            };
            SimpleXmlSerializer.Serialize(config, filename);
        }
    }
}
