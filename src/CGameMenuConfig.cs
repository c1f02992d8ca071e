/*
 * Describes the pause menu by resource names and positions. SaveDefault writes a description with
 * only the names filled in. CacheResources loads the background bitmap and creates each named
 * button with auto-transparency, and AddCachedResources registers the created objects back with
 * the resource manager under their names. CreateMenu builds a CGameMenu, which reads the cached
 * c-prefixed fields, so CacheResources has to run before it.
 */
using System.Xml.Serialization;
using Cavemen.Engine;

namespace Cavemen
{
	public class CGameMenuConfig : CMenuConfig
	{
		public static void SaveDefault(string filename)
		{
			CGameMenuConfig menuConfig       = new CGameMenuConfig();
           
			//----------------------------
			// cBackground
			menuConfig.Background            = "Background.bmp";

			// BackButton
			menuConfig.BackButton            = "BackButton.xml.txt";

			menuConfig.RestartButton         = "RestartButton.xml.txt";

			menuConfig.MainMenuButton        = "MainMenuButton.xml.txt";

			// QuitButton
			menuConfig.QuitButton            = "QuitButton.xml.txt";
			//----------------------------

			// Save xml
			SimpleXmlSerializer.Serialize(menuConfig, filename);
		} // SaveDefault

		public override CMenu CreateMenu()
		{
			return new CGameMenu(this);
		} // CreateMenu

		internal override void CacheResources(CResourceManager resourceManager)
		{
			if (Background != null)
				cBackground      = resourceManager.GetMenuBitmap(Background);
			if (BackButton != null)
			{
				// Items built from these configs must be CButtonMenuItem instances, or the cast
				// throws.
				cBackButton      = (CButtonMenuItem)resourceManager.GetMenuItemConfig(BackButton).CreateMenuItem();
				cBackButton.UseAutoTransparency = true;
			}
				
			if (RestartButton != null)
			{
				cRestartButton      = (CButtonMenuItem)resourceManager.GetMenuItemConfig(RestartButton).CreateMenuItem();
				cRestartButton.UseAutoTransparency = true;
			}
            
			if (MainMenuButton != null)
			{
				cMainMenuButton      = (CButtonMenuItem)resourceManager.GetMenuItemConfig(MainMenuButton).CreateMenuItem();
				cMainMenuButton.UseAutoTransparency = true;
			}
            
			if (QuitButton != null)
			{
				cQuitButton      = (CButtonMenuItem)resourceManager.GetMenuItemConfig(QuitButton).CreateMenuItem();
				cQuitButton.UseAutoTransparency = true;
			}
		} // CacheResources

		internal override void AddCachedResources(CResourceManager resourceManager)
		{
			// Only objects that CacheResources actually created are registered; a skipped name
			// leaves its field null and is passed over here.
			if (cBackground != null)
				resourceManager.AddUniqueMenuBitmap(Background, cBackground);

			if (cBackButton != null)
				resourceManager.AddUniqueMenuItemConfig(BackButton, cBackButton.MenuItemConfigRef);
			
			if (cRestartButton != null)
				resourceManager.AddUniqueMenuItemConfig(RestartButton, cRestartButton.MenuItemConfigRef);
			
			if (cMainMenuButton != null)
				resourceManager.AddUniqueMenuItemConfig(MainMenuButton, cMainMenuButton.MenuItemConfigRef);

			if (cQuitButton != null)
				resourceManager.AddUniqueMenuItemConfig(QuitButton, cQuitButton.MenuItemConfigRef);
		} // AddCachedResources


		public string		Background		= null;
		/// <summary>
		/// Becomes the position of the menu's background layer.
		/// </summary>
		public CPoint		BackgroundOffset = null;
		//----------------------------------
		public string		BackButton		= null;
		/// <summary>
		/// Position applied to the back button when the menu is built; the other Pos fields work
		/// the same way for their buttons.
		/// </summary>
		public CPoint		BackButtonPos	= null;
		//----------------------------------
		public string		RestartButton    = null;
		public CPoint		RestartButtonPos = null;
        //----------------------------------
		public string		MainMenuButton   = null;
		/// <summary>
		/// Read only when no test level is configured, because otherwise the main menu button is
		/// not added.
		/// </summary>
		public CPoint		MainMenuButtonPos = null;
		//----------------------------------
		public string		QuitButton		= null;
		public CPoint		QuitButtonPos	= null;

		/// <summary>
		/// Loaded by CacheResources; CGameMenu sets its transparent color to its top-left pixel
		/// when it builds the menu.
		/// </summary>
		internal Cavemen.Engine.CBitmap     cBackground		= null;
		//----------------------------------
		internal CButtonMenuItem    cBackButton		= null;
		//----------------------------------
		internal CButtonMenuItem     cRestartButton   = null;
        //----------------------------------
		internal CButtonMenuItem     cMainMenuButton   = null;
		//----------------------------------
		internal CButtonMenuItem     cQuitButton		= null;
	}
}
