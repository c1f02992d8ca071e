using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Cavemen.Engine;
namespace Cavemen
{

	//=========================================================================
	// Class CResourceManager - manages the loading of all game resources from
	// data files.  This is becoming quite complex as we are trying to handle
	// files from within archives.  Here are the basic rules so we don't get
	// lost whilst making changes:
	// 
	// - The DataArchiveFile is a single file, which is the pathname to an archive
	//   file.
	//
	// - The DataDirectory is a single directory which narrows the set of
	//   paths that you are allowed to specify when requesting data resources.
	//   If you use relative path names, these are considered relative to
	//   the DataDirectory.  Where you have a DataArchiveFile, the 
	//   DataDirectory is a path within the DataArchiveFile, whereas in 
	//   the file system, the DataDirectory is a path relative to the root
	//   data directory of the game installation.
	//
	// - DataArchiveFile and DataDirectory are both inputs and outputs.  The
	//   input DataArchiveFile and DataDirectory are used to locate the file
	//   supplied as a relative path to the CResourceManager.  The output
	//   of a CResourceManager function is the DataArchiveFile and DataDirectory
	//   for that file, so if the file is found within a different or nested
	//   archive, or in a different directory, it is reflected in the out values.
	//   This allows us to store as a part of the resource, the final 
	//   DataArchiveFile and DataDirectory which that resource was loaded from.
	//
	// - Every resource file has an extension, indicating the resource type, such
	//   as LEVEL for a CLevelConfig resource, or SPR for a CAnimationResource...
	//   Sadly, does not work for bitmaps.
	//
	// - The GetResource functions, where the files are not part of an archive,
	//   and with no DataDirectory, we just use the current directory as the base
	//   for relative paths.
	//
	//-------------------------------------------------------------------------

	public class CResourceManager
	{
		private ResourceManager levelResources = new ResourceManager();
		private ResourceManager menuResources = new ResourceManager();

		private ArrayList menuResourcesCopy = null;

		private ResourceManager archiveFiles = new ResourceManager();

		#region classes

		public class LoadingProgressIndicator
		{
			public LoadingProgressHandler EventHandler = null;

			public float RangeMin = 0.0f;

			public float RangeMax = 1.0f;

			public LoadingProgressIndicator(LoadingProgressIndicator source)
			{
				this.EventHandler = source.EventHandler;
				this.RangeMin = source.RangeMin;
				this.RangeMax = source.RangeMax;
			}

			public LoadingProgressIndicator(LoadingProgressHandler eventHandler, float rangeMin, float rangeMax)
			{
				EventHandler = eventHandler;
				RangeMin = rangeMin;
				RangeMax = rangeMax;
			}

			/// <param name="subrange">Proportion of parent that subrange indicator covers.  Used to calc range values</param>
			public LoadingProgressIndicator(LoadingProgressIndicator parentIndicator, float subrange, bool beginning)
			{
				EventHandler = parentIndicator.EventHandler;
				if (beginning)
				{
					RangeMin = parentIndicator.RangeMin;
					RangeMax = RangeMin + subrange * (parentIndicator.RangeMax - parentIndicator.RangeMin);
				}
				else
				{
					RangeMin = parentIndicator.RangeMin + (1.0f - subrange) * (parentIndicator.RangeMax - parentIndicator.RangeMin);
					RangeMax = parentIndicator.RangeMax;
				}
			}

			/// <summary>
			/// Maps a local proportion from 0 to 1 onto RangeMin to RangeMax. For example, with a
			/// range of 0.2 to 0.6, the value 0.5 maps to 0.4.
			/// </summary>
			public float RemapRange(float rawProportion)
			{
				return RangeMin + rawProportion * (RangeMax - RangeMin);
			}

			public void UpdateLoadingProgress(float rawProportion, string message)
			{
				// EventHandler must be set, because a null handler throws here.
				EventHandler(RemapRange(rawProportion), message);
			}

			/// <summary>
			/// propSubrangeBefore is the share of the parent range that comes earlier. For example,
			/// a parent of 0 to 1 with before 0.3 and this 0.2 gives a range of 0.3 to 0.5.
			/// </summary>
			public void SetRangeAsSubrange(LoadingProgressIndicator parent, float propSubrangeBefore, float propSubrangeThis)
			{
				RangeMin = parent.RangeMin + propSubrangeBefore * (parent.RangeMax - parent.RangeMin);
				RangeMax = RangeMin + propSubrangeThis * (parent.RangeMax - parent.RangeMin);
			}
		}

		public class DataSource
		{
			public string DataArchiveFile = null;

			public string DataDirectory = null;

			public string AdditionalArchivesDirectory = null;

			public DataSource()
			{
			}

			public DataSource(string dataArchiveFile, string dataDirectory, string additionalArchivesDirectory)
			{
				DataArchiveFile = dataArchiveFile;
				DataDirectory = dataDirectory;
				AdditionalArchivesDirectory = additionalArchivesDirectory;
			}

			public void CopyFrom(CResourceManager resourceMgr)
			{
				DataArchiveFile = resourceMgr.DataArchiveFile;
				DataDirectory = resourceMgr.DataDirectory;
				AdditionalArchivesDirectory = resourceMgr.AdditionalArchivesDirectory;
			}
			public void CopyFrom(DataSource other)
			{
				DataArchiveFile = other.DataArchiveFile;
				DataDirectory = other.DataDirectory;
				AdditionalArchivesDirectory = other.AdditionalArchivesDirectory;
			}
		}

		// sound resources are not disposable, so we need to allow disposal or
		// else we will have a sound still playing at exit and we'll have to
		// exit with an explicit process kill
		public class SoundResource : IDisposable
		{
			object sound;

			public object Sound
			{
				get
				{
					return sound;
				}
			}

			internal SoundResource(object sound)
			{
				this.sound = sound;
			}
			
			/// <summary>
			/// The finalizer also unloads the sound, for cases where Dispose was never called.
			/// Dispose clears the field, so the second call does nothing.
			/// </summary>
			~SoundResource()
			{
			Dispose();
			}

			public void Dispose()
			{
			if (sound == null)
			{
				return;
			}
			if (CGame.Instance != null && CGame.Instance.SoundSystem != null)
			{
				CGame.Instance.SoundSystem.UnloadSound(sound);
			}
			sound = null;
			}

		}

		#endregion

		#region delegates
		// event fired in the resource manager so that derived classes
		// can atttach behaviour such as an attendant progress bar
		public delegate void LoadingProgressHandler(float proportion, string message);
		#endregion

		#region constructor/destructor
		public CResourceManager()
		{
			this.dOnLoadAnimationBitmap = new AnimationResource.DBitmapLoader(OnLoadAnimationBitmap);
			this.dOnLoadMenuAnimationBitmap = new AnimationResource.DBitmapLoader(OnLoadMenuAnimationBitmap);
		}
		#endregion

		#region Private data - defined here to avoid any confusion with class properties
		private AnimationResource.DBitmapLoader dOnLoadAnimationBitmap = null;
		private AnimationResource.DBitmapLoader dOnLoadMenuAnimationBitmap = null;
		private string dataArchiveFile = null;
		private string dataDirectory = null;
		private string additionalArchivesDirectory = null;
		// Save data
		private DataSource saveDataSource = new DataSource();
		#endregion

		#region Properties
		public string DataArchiveFile
		{
			get { return dataArchiveFile; }
			set { dataArchiveFile = value; }
		}
		public string DataDirectory
		{
			get { return dataDirectory; }
			set { dataDirectory = value; }
		}
		public string AdditionalArchivesDirectory
		{
			get { return additionalArchivesDirectory; }
			set { additionalArchivesDirectory = value; }
		}
		#endregion

		#region support methods
		public void SetDataSource(DataSource source)
		{
			AdditionalArchivesDirectory = source.AdditionalArchivesDirectory;
			DataArchiveFile = source.DataArchiveFile;
			DataDirectory = source.DataDirectory;
		}
		public void SaveDataSource()
		{
			saveDataSource.CopyFrom(this);
		}
		public void RestoreDataSource()
		{
			SetDataSource(saveDataSource);
		}
		#endregion

		#region public API
		public CBitmap GetBitmapUnmanagedChecked(string filename)
		{
		// The level cache is checked, then the menu cache, before loading an uncached copy. A
		// bitmap loaded here is not added to either cache.
		string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Images);
		CBitmap bitmap = (CBitmap)levelResources.FindResource(fullpath);
		if (bitmap == null)
		{
			bitmap = (CBitmap)menuResources.FindResource(fullpath);
		}
		if (bitmap == null)
		{
			bitmap = GetBitmapUnmanagedFull(fullpath);
		}
		return bitmap;
		}
		
		public CBitmap GetBitmapUnmanaged(string filename)
		{
		string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Images);
		return GetBitmapUnmanagedFull(fullpath);
		}

		public SoundResource GetSoundUnmanaged(string filename)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Sounds);
			SoundResource soundResource = null;
			
			// With false, loading a sound does not move DataArchiveFile, so no save and restore is
			// needed here.
			byte[] filedata = GetFileData(fullpath, false);
			
			object resource = null;
			// Names ending in "MOD", in any case, are loaded as music and everything else as a
			// sound effect. A null result from the sound system yields a null SoundResource.
			if (filename.ToUpper().EndsWith("MOD"))
			{
				resource = CGame.Instance.SoundSystem.LoadMusic(filedata);
			}
			else
			{
				resource = CGame.Instance.SoundSystem.LoadSound(filedata);
			}
			
			if (resource != null)
			{
				soundResource = new SoundResource(resource);
			}
			
			return soundResource;
		}

		public PredefinedSoundSetConfig GetPredefinedSoundSetConfigUnmanaged(string filename)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Sounds);

			PredefinedSoundSetConfig predefinedSoundSetConfig = null;

			Stream s = GetFileStream(fullpath, false);
			predefinedSoundSetConfig = SimpleXmlSerializer.Deserialize(s) as PredefinedSoundSetConfig;
			s.Close();
		
			return predefinedSoundSetConfig;
		}
		
		public CSlide[] GetSlideArray(string filename, LoadingProgressIndicator loadingProgress)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Menus);

			// The deserialized resource is cached relative to the folder it came from. The
			// caller's archive and directory are saved here and restored once caching has
			// finished.
			CSlide[] slideArray = null;
			string currentArchiveFile = this.DataArchiveFile;
			string currentDirectory = this.DataDirectory;
			
			Stream s = GetFileStream(fullpath, true);
			slideArray = (CSlide[])SimpleXmlSerializer.Deserialize(s);
			s.Close();
			
			// CacheResources runs while DataArchiveFile and DataDirectory still point at the slide
			// file's source, so that relative names inside it resolve there.
			CSlide.CacheResources(this, slideArray, loadingProgress);

			this.DataArchiveFile = currentArchiveFile;
			this.DataDirectory = currentDirectory;
			
			return slideArray;
		}

		// This version returns the CLevelConfig cached or uncached, depending
		// upon the current caching settings in the CResourceManager.
		public CLevelConfig GetLevelConfigUnmanagedChecked(string filename)
		{
		string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Levels);

		CLevelConfig levelConfig = (CLevelConfig)levelResources.FindResource(fullpath);

		if (levelConfig == null)
		{
			string currentArchiveFile = this.DataArchiveFile;
			string currentDirectory = this.DataDirectory;

		Stream s = GetFileStream(fullpath, true);
		levelConfig = (CLevelConfig) SimpleXmlSerializer.Deserialize(s);
		s.Close();

			this.DataArchiveFile = currentArchiveFile;
			this.DataDirectory = currentDirectory;
		}
		return levelConfig;
		}

		public CCampaignConfig GetCampaignConfigUnmanaged(string filename)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Campaigns);

			CCampaignConfig campaignConfig = null;
			string currentArchiveFile = this.DataArchiveFile;
			string currentDirectory = this.DataDirectory;

			Stream s = GetFileStream(fullpath, true);
			campaignConfig = (CCampaignConfig)SimpleXmlSerializer.Deserialize(s);
			s.Close();
			
			this.DataArchiveFile = currentArchiveFile;
			this.DataDirectory = currentDirectory;

			return campaignConfig;
		}
		
		public CavemanGameVersion GetVersion(string filename)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Root);

			CavemanGameVersion gameVersion = null;

			Stream s = GetFileStream(fullpath, false);
			gameVersion = SimpleXmlSerializer.Deserialize(s) as CavemanGameVersion;
			s.Close();
		
			return gameVersion;
		}

		public CLevelConfig GetLevelConfigIntelligent(string filename, CLevelConfig cache, LoadingProgressIndicator loadingProgress)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Levels);

			CLevelConfig levelConfig = (CLevelConfig)levelResources.FindResource(fullpath);

			if (levelConfig == null)
			{
				string currentArchiveFile = this.DataArchiveFile;
				string currentDirectory = this.DataDirectory;

				Stream s = GetFileStream(fullpath, true);
		levelConfig = (CLevelConfig)SimpleXmlSerializer.Deserialize(s);		
				s.Close();
				
				// The resource is added to the cache before its dependencies are cached. A nested
				// request for the same path then finds it instead of loading it again.
				levelResources.AddResource(fullpath, levelConfig);
				
				levelConfig.IntelligentCacheResources(cache, this, loadingProgress);
				this.DataArchiveFile = currentArchiveFile;
				this.DataDirectory = currentDirectory;
			}
			return levelConfig;
		}
		
		public CavemanConfig GetCavemanConfigIntelligent(string filename, CLevelConfig level, LoadingProgressIndicator loadingProgress)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.ObjectsCavemen);

			CavemanConfig cavemanConfig = (CavemanConfig)levelResources.FindResource(fullpath);

			if (cavemanConfig == null)
			{
				string currentArchiveFile = this.DataArchiveFile;
				string currentDirectory = this.DataDirectory;
		
				Stream s = GetFileStream(fullpath, true);
		cavemanConfig = (CavemanConfig)SimpleXmlSerializer.Deserialize(s);
				s.Close();
			
				levelResources.AddResource(fullpath, cavemanConfig);
				cavemanConfig.IntelligentCacheResources(level, this, loadingProgress);
				this.DataArchiveFile = currentArchiveFile;
				this.DataDirectory = currentDirectory;
			}
			return cavemanConfig;
		}

		public CaveConfig GetCaveConfig(string filename)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.ObjectsCaves);

			CaveConfig caveConfig = (CaveConfig)levelResources.FindResource(fullpath);
			if (caveConfig == null)
			{
				string currentArchiveFile = this.DataArchiveFile;
				string currentDirectory = this.DataDirectory;

				Stream s = GetFileStream(fullpath, true);
		caveConfig = (CaveConfig) SimpleXmlSerializer.Deserialize(s);
				s.Close();
				
				levelResources.AddResource(fullpath, caveConfig);
				caveConfig.CacheResources(this);
				this.DataArchiveFile = currentArchiveFile;
				this.DataDirectory = currentDirectory;
			}
			return caveConfig;
		}

		public InteractiveObjectConfig GetInteractiveObjectConfig(string filename)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.ObjectsInteractive);

			InteractiveObjectConfig interactiveObjectConfig = (InteractiveObjectConfig)levelResources.FindResource(fullpath);
			if (interactiveObjectConfig == null)
			{
				string currentArchiveFile = this.DataArchiveFile;
				string currentDirectory = this.DataDirectory;

			Stream s = GetFileStream(fullpath, true);
			interactiveObjectConfig = (InteractiveObjectConfig) SimpleXmlSerializer.Deserialize(s);
				s.Close();
				levelResources.AddResource(fullpath, interactiveObjectConfig);
				interactiveObjectConfig.CacheResources(this);
				this.DataArchiveFile = currentArchiveFile;
				this.DataDirectory = currentDirectory;
			}
			return interactiveObjectConfig;
		}

		public ProjectileConfig GetProjectileConfig(string filename)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.ObjectsProjectile);

			ProjectileConfig projectileConfig = (ProjectileConfig)levelResources.FindResource(fullpath);
			if (projectileConfig == null)
			{
				string currentArchiveFile = this.DataArchiveFile;
				string currentDirectory = this.DataDirectory;

		Stream s = GetFileStream(fullpath, true);
		projectileConfig = (ProjectileConfig)SimpleXmlSerializer.Deserialize(s);
				s.Close();
				
				levelResources.AddResource(fullpath, projectileConfig);
				projectileConfig.CacheResources(this);
				this.DataArchiveFile = currentArchiveFile;
				this.DataDirectory = currentDirectory;
			}
			return projectileConfig;
		}

		public BitSurface GetCollisionBitSurface(string filename)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.CollisionData);
			BitSurface collisionInfo = (BitSurface)levelResources.FindResource(fullpath);
			
			if (collisionInfo == null)
			{
				string currentArchiveFile = this.DataArchiveFile;
				string currentDirectory = this.DataDirectory;

		Stream s = GetFileStream(fullpath, false);
		collisionInfo = BitSurface.Deserialize(s);
		s.Close();
				
				levelResources.AddResource(fullpath, collisionInfo);
				
				this.DataArchiveFile = currentArchiveFile;
				this.DataDirectory = currentDirectory;
			}
			return collisionInfo;
		}

		private CBitmap OnLoadAnimationBitmap(string filename)
		{
			return GetBitmap(filename);
		}
		private CBitmap OnLoadMenuAnimationBitmap(string filename)
		{
			return GetMenuBitmap(filename);
		}
		public AnimationResource GetAnimationResource(string filename)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Animations);
			
			AnimationResource animationResource = (AnimationResource)levelResources.FindResource(fullpath);
			if (animationResource == null)
			{
				string currentArchiveFile = this.DataArchiveFile;
				string currentDirectory = this.DataDirectory;
				
		Stream s = GetFileStream(fullpath, true);
		animationResource = new AnimationResource(s, dOnLoadAnimationBitmap);
		s.Close();
				
				levelResources.AddResource(fullpath, animationResource);
				
				this.DataArchiveFile = currentArchiveFile;
				this.DataDirectory = currentDirectory;
			}
			return animationResource;
		}

		public CBitmap GetBitmap(string filename)
		{
			return GetBitmapManaged(filename, levelResources);
		}

		// clone of CBitmap and using a paletted CBitmap is causing problems
		// with fire so for now we clone a non-paletted CBitmap
		private CBitmap CloneBitmap(CBitmap source)
		{
		CBitmap clone = new CBitmap(source.Width, source.Height);
		CGraphics graphics = CGraphics.FromImage(clone);
		// The clone's pixel data is touched through GetPixel before drawing.
		clone.GetPixel(0, 0);
		graphics.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height),
			0, 0, source.Width, source.Height);
		graphics.Dispose();
		return clone;
		}

		/// <summary>
		/// Loads a bitmap without caching it, and returns a non-paletted copy. DataArchiveFile and
		/// DataDirectory are put back afterwards because GetFileStream may change them.
		/// </summary>
		private CBitmap GetBitmapUnmanagedFull(string filename)
		{
		CBitmap clone = null;
		string currentArchiveFile = this.DataArchiveFile;
		string currentDirectory = this.DataDirectory;
			
		Stream s = GetFileStream(filename, false);
		CBitmap loadedBitmap = new CBitmap(s);
		clone = CloneBitmap(loadedBitmap);
		loadedBitmap.Dispose();
		s.Close();
			
		this.DataArchiveFile = currentArchiveFile;
		this.DataDirectory = currentDirectory;
			
		return clone;
		}
		
		private CBitmap GetBitmapManaged(string filename, ResourceManager manager)
		{
		// decode the filename
		string prefixFilename;
		Rectangle paletteEntryExtents = new Rectangle(0,0,0,0);
		bool decode = DecodeBitmapFilename(filename, out prefixFilename, ref paletteEntryExtents);

		// if we only have a prefixFilename, then we don't have a palette
		// entry extents to worry about
		string fullpathNotExtent = GetFullPath(prefixFilename, CResourceManager.DataSubdirectory.Images);
		string fullpath = fullpathNotExtent;
		if (decode)
		{
			fullpath = fullpathNotExtent + "@" + paletteEntryExtents.X + "," + paletteEntryExtents.Y + ","
				+ paletteEntryExtents.Width + "," + paletteEntryExtents.Height;
			}
		
		CBitmap bitmap = (CBitmap)manager.FindResource(fullpath);
		if (bitmap == null)
		{
			if (!decode)
			{
				bitmap = GetBitmapUnmanagedFull(fullpathNotExtent);
				manager.AddResource(fullpath, bitmap);
			}
			else
			{
				// create the new CBitmap and add to resource manager
				CBitmap paletteBitmap = GetBitmapManaged(prefixFilename, manager);
				bitmap = new CBitmap(paletteBitmap, paletteEntryExtents);
				manager.AddResource(fullpath, bitmap);
			}
		}
		return bitmap;
		}

		public void ClearAllLevelResources()
		{
		levelResources.Clear();

		// Clear is used here and not ClearAndDispose, so level resources are left to the
		// collector.
		GC.Collect();
		}

		public void AddUniqueAnimationResource(string filename, AnimationResource animationResource)
		{
		string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Animations);
			
		object resource = levelResources.FindResource(fullpath);
		if (resource == null)
		{
			levelResources.AddResource(fullpath, animationResource);
			// Key frame names are taken from the config by the same index, so both arrays are
			// assumed to have the same length.
			for (int i = 0; i < animationResource.KeyFrames.Length; i++)
			{
			AddUniqueBitmap(animationResource.AnimationResourceConfigRef.KeyFrames[i], animationResource.KeyFrames[i]);
			}
		}
		}

		public void AddUniqueBitmap(string filename, CBitmap resource)
		{
			// decode the filename
			string prefixFilename;
			Rectangle paletteEntryExtents = new Rectangle(0,0,0,0);
			bool decode = DecodeBitmapFilename(filename, out prefixFilename, ref paletteEntryExtents);

			// if we only have a prefixFilename, then we don't have a palette
			// entry extents to worry about
			string fullpathNotExtent = GetFullPath(prefixFilename, CResourceManager.DataSubdirectory.Images);
			string fullpath = fullpathNotExtent;
			if (decode)
			{
				fullpath = fullpathNotExtent + "@" + paletteEntryExtents.X + "," + paletteEntryExtents.Y + ","
					+ paletteEntryExtents.Width + "," + paletteEntryExtents.Height;
			}
		
			object bitmap = levelResources.FindResource(fullpath);
			if (bitmap == null)
			{
				if (!decode)
				{
					levelResources.AddResource(fullpath, resource);
				}
				else
				{
					// add the palette bitmap to the resource cache
					AddUniqueBitmap(prefixFilename, resource.paletteEntry.PaletteBitmap);
					levelResources.AddResource(fullpath, resource);
				}
			}
			else
			{
				System.Diagnostics.Debug.Assert(false, "second request to add unique bitmap");
			}
		}

		public void AddUniqueCollisionBitSurface(string filename, BitSurface resource)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.CollisionData);
			
			object collisionInfo = levelResources.FindResource(fullpath);
			if (collisionInfo == null)
			{
				levelResources.AddResource(fullpath, resource);
			}
			else
			{
				System.Diagnostics.Debug.Assert(false, "second request to add unique collision bitsurface");
			}
		}

		public void AddUniqueCavemanConfigIntelligent(string filename, CLevelConfig level, CavemanConfig resource, LoadingProgressIndicator loadingProgress)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.ObjectsCavemen);
		
			object cavemanConfig = levelResources.FindResource(fullpath);
			if (cavemanConfig == null)
			{
				levelResources.AddResource(fullpath, resource);
				
				string currentArchiveFile = this.DataArchiveFile;
				string currentDirectory = this.DataDirectory;
				
				SetupDataArchiveFileAndDirectory(fullpath);
				resource.AddCachedResources(this);
				resource.IntelligentCacheResources(level, this, loadingProgress);
				
				this.DataArchiveFile = currentArchiveFile;
				this.DataDirectory = currentDirectory;
			}
			else
			{
				System.Diagnostics.Debug.Assert(false, "second request to add unique cavemanconfigIntelligent");
			}
		}
		
		public void AddUniqueProjectileConfig(string filename, ProjectileConfig resource)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.ObjectsProjectile);
		
			object projectileConfig = levelResources.FindResource(fullpath);
			if (projectileConfig == null)
			{
				levelResources.AddResource(fullpath, resource);
				
				string currentArchiveFile = this.DataArchiveFile;
				string currentDirectory = this.DataDirectory;
				
				SetupDataArchiveFileAndDirectory(fullpath);
				resource.AddCachedResources(this);

				this.DataArchiveFile = currentArchiveFile;
				this.DataDirectory = currentDirectory;
			}
			else
			{
				System.Diagnostics.Debug.Assert(false, "second request to add unique projectileConfig");
			}
		}

		public void ClearAllMenuResources()
		{
		// Menu resources are disposed explicitly before collection.
		menuResources.ClearAndDispose();

		GC.Collect();
		}

		public AnimationResource GetMenuAnimationResource(string filename)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Animations);
			
			AnimationResource animationResource = (AnimationResource)menuResources.FindResource(fullpath);
			if (animationResource == null)
			{
				string currentArchiveFile = this.DataArchiveFile;
				string currentDirectory = this.DataDirectory;
				
		Stream s = GetFileStream(fullpath, true);
		animationResource = new AnimationResource(s, dOnLoadMenuAnimationBitmap);
		s.Close();
				
				menuResources.AddResource(fullpath, animationResource);
				
				this.DataArchiveFile = currentArchiveFile;
				this.DataDirectory = currentDirectory;
			}
			return animationResource;
		}
		
		public CBitmap GetMenuBitmap(string filename)
		{
			return GetBitmapManaged(filename, menuResources);
		}
		
		public CMenuConfig GetMenuConfig(string filename)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Menus);

			CMenuConfig menuConfig = (CMenuConfig)menuResources.FindResource(fullpath);

			if (menuConfig == null)
			{
				string currentArchiveFile = this.DataArchiveFile;
				string currentDirectory = this.DataDirectory;

		Stream s = GetFileStream(fullpath, true);
		menuConfig = (CMenuConfig) SimpleXmlSerializer.Deserialize(s);
				
				s.Close();
				
				menuResources.AddResource(fullpath, menuConfig);
				menuConfig.CacheResources(this);
				this.DataArchiveFile = currentArchiveFile;
				this.DataDirectory = currentDirectory;
			}
			return menuConfig;
		}
		
		public CMenu GetMenu(string filename)
		{
			string fullpathNotMenu = GetFullPath(filename, CResourceManager.DataSubdirectory.Menus);
			// The built CMenu is cached beside its config under the config's path plus "?menu", so
			// that the two keys never collide.
			string fullpath = fullpathNotMenu + "?menu";

			CMenu menu = (CMenu)menuResources.FindResource(fullpath);

			if (menu == null)
			{
				CMenuConfig menuConfig = GetMenuConfig(filename);
				menu = menuConfig.CreateMenu();
				menuResources.AddResource(fullpath, menu);
			}
			return menu;
		}
		
		public CMenuItemConfig GetMenuItemConfig(string filename)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Menus);

			CMenuItemConfig menuItemConfig = (CMenuItemConfig)menuResources.FindResource(fullpath);

			if (menuItemConfig == null)
			{
				string currentArchiveFile = this.DataArchiveFile;
				string currentDirectory = this.DataDirectory;

		Stream s = GetFileStream(fullpath, true);
		menuItemConfig = (CMenuItemConfig) SimpleXmlSerializer.Deserialize(s);
				
				s.Close();
				
				menuResources.AddResource(fullpath, menuItemConfig);
				menuItemConfig.CacheResources(this);
				this.DataArchiveFile = currentArchiveFile;
				this.DataDirectory = currentDirectory;
			}
			return menuItemConfig;
		}
		

		/// <summary>
		/// Takes a snapshot of every menu resource and empties the cache. Menus requested again
		/// before FinishMenuUnload go back into the cache, and anything not re-added is disposed in
		/// FinishMenuUnload.
		/// </summary>
		public void StartMenuUnload()
		{
		// note: this only works if we immediately call FinishMenuUnload()
		menuResourcesCopy = (ArrayList) menuResources.ResourceListRef.Clone();
		menuResources.Clear();
		}
		
		public void FinishMenuUnload()
		{
		object resource  = null;
		IDisposable disposableObject = null;
		for (int i = 0; i < menuResourcesCopy.Count; i++)
		{
			resource  = menuResourcesCopy[i];
			// FindResource here checks by object identity, not by path, so a resource re-added
			// under any key survives.
			if (menuResources.FindResource(resource) == false)
			{
			// note: menu resources include menus, menuconfigs and
			// menuItems so it works that any CMenu type item removed from the
			// resource manager is disposed.
			disposableObject = resource as IDisposable;
			if (disposableObject != null)
				{
				disposableObject.Dispose();
				}
			}
		}
		// The snapshot is dropped, so a second call to FinishMenuUnload without a new
		// StartMenuUnload would dereference null.
		menuResourcesCopy.Clear();
		menuResourcesCopy = null;
		}

		public void AddUniqueMenuAnimationResource(string filename, AnimationResource animationResource)
		{
		string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Animations);
			
		object resource = menuResources.FindResource(fullpath);
		if (resource == null)
		{
			menuResources.AddResource(fullpath, animationResource);
			for (int i = 0; i < animationResource.KeyFrames.Length; i++)
			{
			AddUniqueMenuBitmap(animationResource.AnimationResourceConfigRef.KeyFrames[i], animationResource.KeyFrames[i]);
			}
		}
		}

		public void AddUniqueMenuBitmap(string filename, CBitmap resource)
		{
			// decode the filename
			string prefixFilename;
			Rectangle paletteEntryExtents = new Rectangle(0,0,0,0);
			bool decode = DecodeBitmapFilename(filename, out prefixFilename, ref paletteEntryExtents);

			// if we only have a prefixFilename, then we don't have a palette
			// entry extents to worry about
			string fullpathNotExtent = GetFullPath(prefixFilename, CResourceManager.DataSubdirectory.Images);
			string fullpath = fullpathNotExtent;
			if (decode)
			{
				fullpath = fullpathNotExtent + "@" + paletteEntryExtents.X + "," + paletteEntryExtents.Y + ","
					+ paletteEntryExtents.Width + "," + paletteEntryExtents.Height;
			}
		
			object bitmap = menuResources.FindResource(fullpath);
			if (bitmap == null)
			{
				if (!decode)
				{
					menuResources.AddResource(fullpath, resource);
				}
				else
				{
					// add the palette bitmap to the resource cache
					AddUniqueMenuBitmap(prefixFilename, resource.paletteEntry.PaletteBitmap);
					menuResources.AddResource(fullpath, resource);
				}
			}
			else
			{
				System.Diagnostics.Debug.Assert(false, "second request to add unique bitmap");
			}
		}

		public void AddUniqueMenu(string menuConfigFilename, CMenuConfig menuConfig, CMenu menu)
		{
			string fullpathNotMenu = GetFullPath(menuConfigFilename, CResourceManager.DataSubdirectory.Menus);
			string fullpath = fullpathNotMenu + "?menu";

			// The config and its resources are registered only once. A second menu for an
			// already-known config still reaches the "?menu" check below.
			object resource = menuResources.FindResource(fullpathNotMenu);
			if (resource == null)
			{
				menuResources.AddResource(fullpathNotMenu, menuConfig);
				
				string currentArchiveFile = this.DataArchiveFile;
				string currentDirectory = this.DataDirectory;
				
				SetupDataArchiveFileAndDirectory(fullpathNotMenu);
				// retrieve the menu config's resources recursively
				menuConfig.AddCachedResources(this);
				
				this.DataArchiveFile = currentArchiveFile;
				this.DataDirectory = currentDirectory;
			}

			resource = menuResources.FindResource(fullpath);
			if (resource == null)
			{
				menuResources.AddResource(fullpath, menu);
			}
			else
			{
				System.Diagnostics.Debug.Assert(false, "second request to add unique menu");
			}
		}

		public void AddUniqueMenuItemConfig(string filename, CMenuItemConfig menuItemConfig)
		{
			string fullpath = GetFullPath(filename, CResourceManager.DataSubdirectory.Menus);

			object resource = menuResources.FindResource(fullpath);
			if (resource == null)
			{
				menuResources.AddResource(fullpath, menuItemConfig);
				
				string currentArchiveFile = this.DataArchiveFile;
				string currentDirectory = this.DataDirectory;
				
				SetupDataArchiveFileAndDirectory(fullpath);
				// retrieve the menu item config's resources recursively
				menuItemConfig.AddCachedResources(this);
				this.DataArchiveFile = currentArchiveFile;
				this.DataDirectory = currentDirectory;
			}
			else
			{
				System.Diagnostics.Debug.Assert(false, "second request to add unique menuItemConfig");
			}
		}
		#endregion

		#region Methods associated mainly with File System information
		// determine if the given data directory can be used to load game resources
		private bool ValidateFileSystemDataDirectory(ref string errorString)
		{
			errorString = "";

			// A null DataDirectory falls back to the game root. Every listed subdirectory must
			// exist, and the empty Root entry checks the root again.
			string dataDir = DataDirectory;
			if (dataDir == null)
			{
				// note: Application.ExecutablePath not appropriate for a DLL
				dataDir = Kernel.GetRootDirectory();
			}

			if (!Directory.Exists(dataDir))
			{
				errorString = "The Data Directory \"" + dataDir + "\" does not exist.";
				return false;
			}

			// check for existence of every data subdirectory required to load game
			string subDir = null;
			for (int i = 0; i < DATA_SUBDIRECTORY_NAME.Length; i++)
			{
				subDir = DATA_SUBDIRECTORY_NAME[i];
				if (!Directory.Exists(Path.Combine(dataDir, subDir)))
				{
					errorString = "The Data Directory \"" + Path.Combine(dataDir, subDir) + "\" does not exist.";
					return false;
				}
			}
			return true;
		}

		#endregion
		
		#region Methods associated with ArchiveFile management
		
		/// <summary>
		/// Archives are cached by their absolute, lower-cased path, so each archive file is opened
		/// once.
		/// </summary>
		private ArchiveFile GetArchiveFile(string filename)
		{
			filename = Path.GetFullPath(filename);
			
			ArchiveFile archive = (ArchiveFile)archiveFiles.FindResource(filename.ToLower());
			if (archive == null)
			{
				archive = new ArchiveFile(filename);
				archiveFiles.AddResource(filename.ToLower(), archive);
			}
			return archive;
		}

		#endregion

		//=========================================================================
		// Private CResourceManager methods
		//=========================================================================
		static string[] DATA_SUBDIRECTORY_NAME = {"Animations", "Campaigns", "CollisionData", "Images", 
					    			"Levels", "Menus", "Objects\\Cavemen", "Objects\\Caves", "Objects\\Interactive", 
					    			"Objects\\Projectile", "", "Sounds"};
					    		internal enum DataSubdirectory
					    		{
					    			Animations,
					    			Campaigns,
					    			CollisionData,
					    			Images,
					    			Levels,
					    			Menus,
					    			ObjectsCavemen,
					    			ObjectsCaves,
					    			ObjectsInteractive,
					    			ObjectsProjectile,
					    			Root,
					    			Sounds
					    		}
		
		// used for ArchiveFile, pathname is relative to DataArchiveFile plus DataDirectory if it is not null
		// used for File System, pathname is relative to current app directory or DataDirectory if it is not null
		internal string GetFullPath(string filename, DataSubdirectory subdirectory)
		{
			// this gets reassigned below
			string path = null;
			
			// if neither DataArchiveFile nor DataDirectory is set, then there is a root path
			string root = null;

			// A '?' splits an archive path from the path inside it. Everything before the first
			// '?' names the archive, and everything after it is the entry. For example
			// "data.vgd?levels\\a.level" names the archive "data.vgd" and the entry
			// "levels\\a.level".
			int seperator = filename.IndexOf('?');
			if (seperator > -1)
			{
				// The filename includes an archive
				string archiveFile = filename.Substring(0, seperator);
				filename = filename.Substring(seperator + 1);

				// When the named folder exists inside the current DataArchiveFile, it is read from
				// there. Otherwise it is treated as an archive file of its own, found under
				// AdditionalArchivesDirectory or the game root.
				if (DataArchiveFile != null && GetArchiveFile(DataArchiveFile).DirectoryExists(archiveFile))
				{
					// If the ArchiveFile has been set, and it was found in that,
					// then we use it, and dont use a subarchive.
					root = DataArchiveFile;
					// If we are using DataArchiveFile, DataDirectory doesn't explain the path in there, we
					// leave that to the file system.
					path = archiveFile;
				}
				else
				{
					// If no data archive found, we will try and find a sub archive
					// which we extract in AdditionaArchivesDirectory. As a consequence
					// the directory in any Archive here are set in DataArchiveFile
					// instead of DataDirectory.
					if (AdditionalArchivesDirectory != null)
					{
						root = AdditionalArchivesDirectory;
					}
					else
					{
					// note: Application.ExecutablePath not appropriate for a DLL
					root = Kernel.GetRootDirectory();
					}
					// In this branch the archive file itself carries the directory, so the path
					// inside the archive starts empty.
					root = Path.Combine(root, archiveFile);
					path = "";
				}
			}
			else if (DataArchiveFile != null)
			{
				// Filename did not contain and archive, therefore we must use
				// global data archive file and the filename is presumably relative to 
				// that folder.
				root = DataArchiveFile;
				if (DataDirectory != null)
				{
					path = DataDirectory;
				}
				else
				{
					path = "";
				}
			}
			else
			{
				// No archive used, so our file will be found on the system
				root = null;
				if (DataDirectory != null)
				{
					path = DataDirectory;
				}
				else
				{
					path = Kernel.GetRootDirectory();
				}
			}
			
			
			// If we have an ArchiveFile set, then the subdirectory must include
			// the service (which in flat files is provided by the path to the
			// root).
			if (root != null)
			{
				// Both branches append the same subdirectory. With an archive, the result is a
				// path inside the archive; without one, it is appended to DataDirectory or the
				// game root.
				path = Path.Combine(path, DATA_SUBDIRECTORY_NAME[(int)subdirectory]);
			}
			else
			{
				path = Path.Combine(path, DATA_SUBDIRECTORY_NAME[(int)subdirectory]);
			}
			
			// to this we add the actual name
			path = Path.Combine(path, filename);
			
			
			// hssArchive.DLL opens a file with path of DATA/FILE.DAT when
			// contained within data.vgd repository.
			if (root != null && root.Length > 0 && root[0]=='\\')
			{
				root = root.Substring(1);
			}
			// A path of length one is left as it is, so a lone separator is never reduced to an
			// empty string. Only a path inside an archive is trimmed; a disk path keeps its root.
			if (root != null && path.Length>1 && path[0]==Path.DirectorySeparatorChar)
			{
				path = path.Substring(1);
			}
			
			// We aggregate the archive and path again with '?'
			if (root != null)
			{
				// The result keeps the archive?path form that GetFileStream, GetFileData and
				// SetupDataArchiveFileAndDirectory split again on the first '?'.
				// Entries are named with '\\' as Pack writes them; only the entry is lower-cased,
				// so the archive is still found on a case-sensitive disk.
				return root + "?" + path.Replace('/', '\\').ToLower();
			}
			
			// A file on disk keeps its case, with the separators of this system.
			return path.Replace('\\', Path.DirectorySeparatorChar);
		}
		
		// used for both ArchiveFile and File System
		private Stream GetFileStream(string filename, bool setDataArchiveFile)
		{
			// Are we using an ArchiveFile?
			int seperator = filename.IndexOf('?');
			if (seperator > -1)
			{
				string archiveFile = filename.Substring(0, seperator);
				string filePathInArchive = filename.Substring(seperator + 1);

				ArchiveFile data = GetArchiveFile(archiveFile);
				// Returns null when the disk file does not exist. The callers pass the stream
				// straight to a deserializer, so a missing file surfaces there.
				if (data == null)
				{
					return null;
				}
				if (setDataArchiveFile)
				{
					// DataDirectory is cleared only when the archive really changes. Staying in
					// the same archive keeps the current directory.
					if (this.DataArchiveFile != archiveFile)
					{
						// reset path as the archive has changed and the current
						// path isn't relevant for the new Archive
						this.DataDirectory = null;
					}
					this.DataArchiveFile = archiveFile;
				}
				return data.OpenFile(filePathInArchive);
			}
			else
			{
				if (!File.Exists(filename))
				{
					return null;
				}
				if (setDataArchiveFile)
				{
					if (this.DataArchiveFile != null)
					{
						// reset path as the archive has changed and the current
						// path isn't relevant for the new Archive
						this.DataDirectory = null;
					}
					this.DataArchiveFile = null;
				}
					
		// The file is opened with FileMode.Open, which throws if the file is removed between the
		// Exists check and the open; read access is all that loading needs.
		return new FileStream(filename, FileMode.Open, FileAccess.Read);
			}
		}

		// used for both ArchiveFile and File System
		private byte[] GetFileData(string filename, bool setDataArchiveFile)
		{
			// Are we using an ArchiveFile?
			int seperator = filename.IndexOf('?');

			if (seperator > -1)
			{
				string archiveFile = filename.Substring(0, seperator);
				string filePathInArchive = filename.Substring(seperator + 1);

				ArchiveFile data = GetArchiveFile(archiveFile);
				if (data == null)
				{
					return null;
				}
				if (setDataArchiveFile)
				{
					if (this.DataArchiveFile != archiveFile)
					{
						// reset path as the archive has changed and the current
						// path isn't relevant for the new Archive
						this.DataDirectory = null;
					}
					this.DataArchiveFile = archiveFile;
				}
				return data.GetFileData(filePathInArchive);
			}
			else
			{
				if (!File.Exists(filename))
				{
					return null;
				}
				if (setDataArchiveFile)
				{
					if (this.DataArchiveFile != null)
					{
						// reset path as the archive has changed and the current
						// path isn't relevant for the new Archive
						this.DataDirectory = null;
					}
					this.DataArchiveFile = null;
				}
				// The whole file is read in one call. A single Read is relied on to fill the
				// buffer, and its return value is not checked.
				FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
				byte[] bytesIn = new byte[fs.Length];
				fs.Read(bytesIn, 0, bytesIn.Length);
				fs.Close();
				return bytesIn;
			}
		}

		//-------------------------------------------------------------------------
		private bool DecodeBitmapFilename(string filename, out string prefix,
												ref Rectangle paletteEntryExtents)
		{
			// With no '@', the name is a whole bitmap. The rectangle is left untouched and false
			// is returned.
			int tokenFound = filename.IndexOf('@');
			if (tokenFound == -1)
			{
				prefix = filename;
				return false;
			}
		
			prefix = filename.Substring(0, tokenFound);

			// Each field runs up to the next comma, and Height takes the rest of the string. A
			// missing comma or a field that is not a number throws.
			int nextComma = filename.IndexOf(',', tokenFound + 1);
		paletteEntryExtents.X = int.Parse(filename.Substring(tokenFound + 1, nextComma - tokenFound - 1), 
		CGame.CavemenNumberFormat);
			tokenFound = nextComma;

			nextComma = filename.IndexOf(',', tokenFound + 1);
			paletteEntryExtents.Y = int.Parse(filename.Substring(tokenFound + 1, nextComma - tokenFound - 1),
		CGame.CavemenNumberFormat);
			tokenFound = nextComma;

			nextComma = filename.IndexOf(',', tokenFound + 1);
			paletteEntryExtents.Width = int.Parse(filename.Substring(tokenFound + 1, nextComma - tokenFound - 1),
		CGame.CavemenNumberFormat);
			paletteEntryExtents.Height = int.Parse(filename.Substring(nextComma + 1),
		CGame.CavemenNumberFormat);

			return true;
		}

		/// <summary>
		/// Points DataArchiveFile and DataDirectory at the source of a full path. The AddUnique
		/// methods use this so that nested resources resolve relative to where the parent came
		/// from.
		/// </summary>
		private void SetupDataArchiveFileAndDirectory(string fullpath)
		{
			int seperator = fullpath.IndexOf('?');
			if (seperator > -1)
			{
				string archiveFile = fullpath.Substring(0, seperator);
				string filePathInArchive = fullpath.Substring(seperator + 1);
		if (this.DataArchiveFile != archiveFile)
		{
			// reset path as the archive has changed and the current
			// path isn't relevant for the new Archive
			this.DataDirectory = null;
		}
		this.DataArchiveFile = archiveFile;
			}
			else
			{
		if (this.DataArchiveFile != null)
		{
			// reset path as the archive has changed and the current
			// path isn't relevant for the new Archive
			this.DataDirectory = null;
		}
		this.DataArchiveFile = null;
			}
		}

		/// <summary>
		/// Only CBitmap entries are disposed. Other resource types in the list are left alone.
		/// </summary>
		private void DisposeResources(ArrayList resourceList)
		{
		object resourceObject = null;
		CBitmap bitmap = null;
		for (int i = 0; i < resourceList.Count; i++)
		{
			resourceObject = resourceList[i];
			bitmap = resourceObject as CBitmap;
			if (bitmap != null)
			{
				bitmap.Dispose();
			}
		}
		}
	}
}
