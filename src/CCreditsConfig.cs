/*
 * Describes the credits menu by resource names. SaveDefault writes a default description, and
 * CacheResources turns the names into a loaded bitmap and button through the resource manager.
 * AddCachedResources registers those objects back under the same names. CreateMenu builds a
 * CCredits that reads the cached fields, so caching has to come first.
 */
using System.Xml.Serialization;
using Cavemen.Engine;

namespace Cavemen
{
	public class CCreditsConfig : CMenuConfig
	{
		public CPoint		MainMenuPosition = null;

		public static void SaveDefault(string filename)
		{
			CCreditsConfig menuConfig       = new CCreditsConfig();
           
			//----------------------------
			// cBackground
			menuConfig.Background  = "Background.bmp";

			// MainMenu
			menuConfig.MainMenu    = "MainMenu.xml.txt";
			// The main menu button is placed at the screen origin in the default description.
			menuConfig.MainMenuPosition = new CPoint(0, 0);
			//----------------------------

			// Save xml
			SimpleXmlSerializer.Serialize(menuConfig, filename);
		} // SaveDefault

		public override CMenu CreateMenu()
		{
			return new CCredits(this);
		} // CreateMenu

		internal override void CacheResources(CResourceManager resourceManager)
		{
			if (Background != null)
				cBackground           = resourceManager.GetMenuBitmap(Background);
			if (MainMenu != null)
			{
				// The item config named by MainMenu must create a CBitmapButton, or this cast
				// throws.
				cMainMenu             = (CBitmapButton)resourceManager.GetMenuItemConfig(MainMenu).CreateMenuItem();
				cMainMenu.UseAutoTransparency = true;
			}
		} // CacheResources

		internal override void AddCachedResources(CResourceManager resourceManager)
		{
			if (cBackground != null)
				resourceManager.AddUniqueMenuBitmap(Background, cBackground);

			if (cMainMenu != null)
				resourceManager.AddUniqueMenuItemConfig(MainMenu, cMainMenu.MenuItemConfigRef);
		} // AddCachedResources


		public string		Background		= null;
		//----------------------------------
		public string		MainMenu		= null;

		internal Cavemen.Engine.CBitmap     cBackground		= null;
		//----------------------------------
		internal CBitmapButton				cMainMenu		= null;
	}
}
