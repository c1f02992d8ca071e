/*
 * Describes a campaign as serializable data: a name, an identifier, menu background file names and
 * an ordered list of areas, each listing its level files. SaveDefault builds a sample two-area
 * campaign and writes it out with SimpleXmlSerializer. CacheResources loads the named backgrounds
 * into the internal bitmap fields, and DisposeResources disposes and clears them. GetAreaNames and
 * GetLevelNames turn the area and level lists into display names.
 */
using System.Xml.Serialization;
using Cavemen.Engine;
using System.Windows.Forms;

namespace Cavemen
{
	public sealed class CCampaignConfig
	{
		public static void SaveDefault( string filename )
		{
			CCampaignConfig campaignConfig = new CCampaignConfig();
			campaignConfig.CampaignName = "Campaign Name";
			campaignConfig.CampaignGUID = "Create Your Own. Here's an example BUT DONT USE IT FOR YOUR CAMPAIGN: 092564ff-5158-45d6-82b7-eb3482989492";
			campaignConfig.MainMenuBackground = "MainMenuBackground.bmp";
			campaignConfig.LoadAreaMenuBackground = "LoadAreaBackground.bmp";
			campaignConfig.Areas = new CCampaignArea[] {
				new CCampaignArea(),
				new CCampaignArea()
			};
			CCampaignArea area = campaignConfig.Areas[0];
			area.AreaName = "Area 1";
			area.LoadLevelMenuBackground = "Area1LoadLevelBackground.bmp";
			area.Levels = new string[] {
				"Area1Level1.xml.txt",
				"Area1Level2.xml.txt",
				"Area1Level3.xml.txt"
			};
			area = campaignConfig.Areas[1];
			area.AreaName = "Area 2";
			area.LoadLevelMenuBackground = null;
			area.Levels = new string[] {
				"Area2Level1.xml.txt",
				"Area2Level2.xml.txt",
			};
			SimpleXmlSerializer.Serialize( campaignConfig, filename );
		}
		
		/// <summary>
		/// Only non-null names are looked up, so a missing background name leaves its cached bitmap
		/// field untouched.
		/// </summary>
		internal void CacheResources( CResourceManager resourceManager )
		{
			if ( MainMenuBackground != null )
			{
				cMainMenuBackground = resourceManager.GetBitmapUnmanaged( MainMenuBackground );
			}
			if ( LoadAreaMenuBackground != null )
			{
				cLoadAreaMenuBackground = resourceManager.GetBitmapUnmanaged( LoadAreaMenuBackground );
			}
		}

		internal void DisposeResources()
		{
			if ( cMainMenuBackground != null )
			{
				cMainMenuBackground.Dispose();
				// Nulling after Dispose means a repeated DisposeResources call skips a bitmap that
				// is already disposed.
				cMainMenuBackground = null;
			}
			if ( cLoadAreaMenuBackground != null )
			{
				cLoadAreaMenuBackground.Dispose();
				cLoadAreaMenuBackground = null;
			}
		}

		public string[] GetAreaNames()
		{
			// Areas must be non-null; names keep the order of Areas, so the default template gives
			// {"Area 1", "Area 2"}.
			string[] areaNames = new string[Areas.Length];
			for ( int i = 0; i < areaNames.Length; i++ )
			{
				areaNames[i] = Areas[i].AreaName;
			}
			return areaNames;
		}

		[CNonSerialized]
		public static readonly CavemanGameVersion CurrentVersion = new CavemanGameVersion( 1, 0, 0 );

		public static bool IsCompatible( CavemanGameVersion version )
		{
			// Only an exact match from Compare passes, and the platform must then be -1 (accepted
			// for any platform) or equal CurrentVersion's platform.
			if ( CCampaignConfig.CurrentVersion.Compare( version ) == 0 )
			{
				if ( version.Platform == -1 || version.Platform == CCampaignConfig.CurrentVersion.Platform )
				{
					return true;
				}
			}
			return false;
		}

		public string CampaignName = null;
		public string CampaignGUID = null;
		public CCampaignArea[] Areas = null;
		public string MainMenuBackground = null;
		public string LoadAreaMenuBackground = null;

		/// <summary>
		/// Runtime-only bitmaps set by CacheResources; null before it runs and after
		/// DisposeResources.
		/// </summary>
		internal CBitmap cMainMenuBackground = null;
		internal CBitmap cLoadAreaMenuBackground = null;
	}


	public sealed class CCampaignArea
	{
		public override string ToString()
		{
			return AreaName;
		}
		/// <summary>
		/// Falls back per index to the raw level file name when LevelNamesCache is null or has no
		/// entry at that index. With no cache, the first default area yields "Area1Level1.xml.txt"
		/// and so on. A non-null LevelNamesCache must be at least as long as Levels.
		/// </summary>
		public string[] GetLevelNames( CResourceManager resourceManager )
		{
			string[] levelNames = new string[Levels.Length];
			for ( int i = 0; i < levelNames.Length; i++ )
			{
				if ( LevelNamesCache == null || LevelNamesCache[i] == null ) {
					levelNames[i] = Levels[i];
				} else {
					levelNames[i] = LevelNamesCache[i];
				}
			}
			return levelNames;
		}

		public string AreaName = null;
		public string[] Levels = null;
		public string[] LevelNamesCache = null;
		public string LoadLevelMenuBackground = null;
	}
}
