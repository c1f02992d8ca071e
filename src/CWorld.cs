/*
 * Runs one level of play from load to teardown. Activate loads the level config named by
 * LevelFilename, builds the image layers, caves and interactive objects, registers them with the
 * collision system and starts spawning cavemen. Each Update then steps projectiles, interactive
 * objects, caves and cavemen, runs collisions, and applies the removals that events queued during
 * that step. Draw paints only the screen area in the accumulated clip region and then resets it.
 * Deactivate releases everything level-specific and keeps the old config for the next Activate, so
 * the expected order is: set LevelFilename while inactive, Activate, Update/Draw per frame,
 * Deactivate.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Resources;

using Cavemen.Engine;

namespace Cavemen
{
	/// <summary>
	/// The Level Play Manager.
	/// </summary>
	public class CWorld : ISystem, IUpdate, IDisposable, ILayer2D
	{
		/// <summary>
		/// Signature for Activated and Deactivated; Activated fires as Activate's last step, after
		/// IsActive is true, and Deactivated as Deactivate's last step, after it is false.
		/// </summary>
		public delegate void ActivationHandler(CWorld world);
		public event ActivationHandler Activated;
		public event ActivationHandler Deactivated;
		
		/// <summary> Number of unclipped regions to increment </summary>
		private const int DIRTY_RECTS_INCREMENT = 25;
		/// <summary> Seconds to wait between each cavemen explodes </summary>
		private const float TIME_BETWEEN_NUKES  = 0.25f;
	
		/// <summary>
		/// Set by the constructor, so it refers to the most recently constructed world.
		/// </summary>
		static CWorld instance = null;
		public static CWorld Instance
		{
			get { return instance; }
		}
		
		/// <summary> True if the game is in progress in this level </summary>
		private bool isActive = false;
		public bool IsActive
		{
			get { return isActive; }
		}
		
		// Level Settings	
		/// <summary> The config info to be discarded on the next CWorld.Activate() call. </summary>
		private CLevelConfig levelConfigCache = null;
		/// <summary> The filename of the level. </summary>
		private string levelFilename = null;
		/// <summary>
		/// Read by Activate to pick the level; the setter throws while a level is active, so the
		/// file can only change between Deactivate and the next Activate.
		/// </summary>
		public string LevelFilename
		{
			get { return levelFilename; }
			set 
			{ 
				if (IsActive)
					throw new System.InvalidOperationException("Cannot set CWorld.LevelFilename when CWorld.IsActive.");
			
				levelFilename = value;
			}
		}
		/// <summary> The level specified by the LevelFilename </summary>
		private CLevelConfig levelConfig = null;
		/// <summary>
		/// Returns null while inactive because Deactivate sets levelConfig to null.
		/// </summary>
		internal BitSurface DirtCollisionSurface
		{
			get { return isActive ? levelConfig.cDirtCollisionSurface : null; }
		}
		internal CLevelConfig LevelInfo
		{
			get { return levelConfig; }
		}
		
		/// <summary>
		/// Optional; when set, loading reports progress 0.70, 0.80, 0.90 and finally 1.0 during
		/// Activate.
		/// </summary>
		private CResourceManager.LoadingProgressIndicator loadingIndicator = null;
		public CResourceManager.LoadingProgressIndicator LoadingIndicator
		{
			get { return loadingIndicator; }
			set { loadingIndicator = value; }
		}
		
		/// <summary>
		/// One object reused for every level; Activate resets its stats, and LevelResult exposes it
		/// only while no level is active, that is, once the outcome is final.
		/// </summary>
		private CLevelResult levelResult = null;
		public CLevelResult LevelResult
		{
			get { return isActive ? null : levelResult; }
		}
		
		// Display Layers
		private Color dirtLayerTransparentColor;
		/// <summary>
		/// Drawing context over the level's dirt image; OnDig paints dug areas through it, and
		/// Deactivate disposes it.
		/// </summary>
		private CGraphics dirtLayerGraphics = null;
		/// <summary> Layers common to all levels </summary>
		private Canvas worldLayers = null;
		// Additional Layers	
		private Canvas worldObjectsLayer = null;
		private Canvas cavesLayer = null;
		private Canvas cavemenLayer = null;
		private Canvas cavemenExitingLayer = null;
		private Canvas interactiveLayer = null;	
		private Canvas projectileLayer = null;
		private ImageLayer backgroundLayer = null;
				
		// World Bounds
		private CRegion worldClipRegion = null;
		/// <summary>
		/// Set after each Draw and cleared by any added rectangle or infinite clip; while true,
		/// Draw skips the world layers entirely.
		/// </summary>
		private bool isClipEmpty = false;
		/// <summary>
		/// True when the whole screen must be redrawn; WorldClipAddRectangle then adds nothing
		/// since everything is already covered.
		/// </summary>
		private bool isClipInfinite = false;
		/// <summary>
		/// Camera rectangle in world coordinates, refreshed on camera moves, used to drop
		/// off-screen dirty rectangles cheaply.
		/// </summary>
		private Rectangle cameraRectCache = new Rectangle();
		
		// Level Content		
		private Cave entranceCave = null;
		private Cave exitCave = null;
		/// <summary>
		/// The caveman spawned with the ugg flag; OnExit compares against it to record that this
		/// caveman survived.
		/// </summary>
		private Caveman uggInstance = null;
		private ArrayList cavemenList = new ArrayList();
		/// <summary>
		/// Cavemen, projectiles and interactive objects are queued in these lists by their events
		/// and removed only at the end of Update, so no object list changes while Update and the
		/// collision system loop over it.
		/// </summary>
		private ArrayList cavemenToRemove = new ArrayList();
		private ArrayList projectileList = new ArrayList();
		private ArrayList projectilesToRemove = new ArrayList();
		private ArrayList interactiveObjectList = new ArrayList();
		private ArrayList interactiveObjectsToRemove = new ArrayList();
		private CCollisionSystem collisionSystem = null;
		public CCollisionSystem CollisionSystem { get { return collisionSystem; } }
		private CUserInterface userInterface = null;
		public CUserInterface UserInterface { get { return userInterface; } }
		
		// Game State		
		private bool paused = false;
		private bool fastforward = false;
		private bool nuking = false;
		private float timeToNextNuke = 0;
		/// <summary>
		/// Count of remaining updates that run with a fixed tiny dt after Activate.
		/// </summary>
		private int firstTwoFrames = 0;
		/// <summary>
		/// Seconds left before the entrance cave starts spawning; while positive the level can't
		/// complete and the status display is not refreshed.
		/// </summary>
		private float startLevelDelay = 0;
		private CLevelDetails levelDetails = null;
		private int replayCount = 0;
		
		public bool Paused
		{
			get { return paused; }
			set { paused = value; }
		}
		public bool Fastforward
		{
			get { return fastforward; }
			set { fastforward = value; }
		}
		public CLevelDetails LevelDetails
		{
			get { return levelDetails; }
		}
		public int ReplayCount
		{
			get { return replayCount; }
			set { replayCount = value; }
		}
		
		/// <summary> True while a level is active; setting it has no effect. </summary>
		public bool Visible
		{
			get { return isActive; }
			set {}
		}
		public CRegion WorldClipRegion { get { return worldClipRegion; } }
				
		public CWorld()
		{
			instance = this;
			
			// The world objects layer draws, back to front: cavemen going into the exit cave
			// (behind the caves), caves, interactive objects, cavemen, projectiles.
			worldLayers = new Canvas();
			worldObjectsLayer = new Canvas();
			cavemenExitingLayer = new Canvas();
			cavesLayer = new Canvas();
			interactiveLayer = new Canvas();
			cavemenLayer = new Canvas();
			projectileLayer = new Canvas();
			worldObjectsLayer.AddLayer(cavemenExitingLayer);
			worldObjectsLayer.AddLayer(cavesLayer);
			worldObjectsLayer.AddLayer(interactiveLayer);
			worldObjectsLayer.AddLayer(cavemenLayer);
			worldObjectsLayer.AddLayer(projectileLayer);
			worldClipRegion = new CRegion();
			
			// Activate sizes the collision system to the level.
			collisionSystem = new CCollisionSystem(new Size(240, 320));
			// These handlers are attached once for the world's lifetime; Deactivate only clears
			// the collision system's contents, not its events.
			collisionSystem.CavemanSurfaceCollision += new CCollisionSystem.CavemanSurfaceCollisionHandler(OnCavemanSurfaceCollision);
			collisionSystem.CavemanInteractiveObjectCollision += new CCollisionSystem.CavemanInteractiveObjectCollisionHandler(OnCavemanInteractiveObjectCollision);
			collisionSystem.CavemanCavemanCollision += new CCollisionSystem.CavemanCavemanCollisionHandler(OnCavemanCavemanCollision);
			collisionSystem.CavemanCaveCollision += new CCollisionSystem.CavemanCaveCollisionHandler(OnCavemanCaveCollision);
			collisionSystem.ProjectileCollision += new CCollisionSystem.ProjectileCollisionHandler(OnProjectileCollision);
			
			userInterface = new CUserInterface();
			levelDetails = new CLevelDetails();
			levelResult = new CLevelResult();
		}
		
		/// <summary>
		/// Starts a game on a given level.
		/// </summary>
		public void Activate()
		{
			// Silently does nothing if a level is already running or no level file has been
			// chosen.
			if (isActive || levelFilename == null) return;
			
			// Must come first: everything below reads levelConfig, entranceCave and the layers
			// that LoadLevel creates.
			LoadLevel();
			
			// Play background music.
			if (levelConfig.cMusicSoundSet != null)
			{
				CGame.Instance.SoundSystem.MusicSounds = levelConfig.cMusicSoundSet;
				levelConfig.cMusicSoundSet.Play(0);
			}
			else
			{
				CGame.Instance.SoundSystem.MusicSounds = null;
			}
			
			if (loadingIndicator != null) loadingIndicator.UpdateLoadingProgress(1f, "Making Stone Tools");
			
			// Setup Camera
			CGame.Instance.RenderSystem.WorldLayer = this;
			// Camera and background both start 16 pixels above the world origin.
			CGame.Instance.RenderSystem.Camera.Position = new Point(0,-16);
			if (backgroundLayer != null)
			{
				backgroundLayer.Position = new Point(0,-16);
			}
			
			// Setup Clipping
			CGame.Instance.RenderSystem.Camera.Size = new Size(240,320);
			// Deactivate removes this handler again with an equal delegate, so each Activate
			// subscribes exactly once.
			CGame.Instance.RenderSystem.Camera.OnCameraMove += new CameraMoveDelegate(OnCameraMove);
			cameraRectCache = CGame.Instance.RenderSystem.Camera.Rectangle;
			// The first frame after activation redraws the whole screen.
			isClipInfinite = true;
			worldClipRegion.MakeInfinite();
			
			// Setup collision surfaces
			collisionSystem.Size = new Size(levelConfig.LevelWidth, levelConfig.LevelHeight);
			if (levelConfig.cDirtCollisionSurface != null)
				collisionSystem.AddGroundSurface(levelConfig.cDirtCollisionSurface, new Point(0,0), false);
			if (levelConfig.cStoneCollisionSurface != null)
				collisionSystem.AddGroundSurface(levelConfig.cStoneCollisionSurface, new Point(0,0), false);
			if (levelConfig.cWaterCollisionSurface != null)
				collisionSystem.AddWaterSurface(levelConfig.cWaterCollisionSurface, new Point(0,0));
			// Only the exit cave takes part in collisions; the entrance cave just spawns.
			if (exitCave != null)
				collisionSystem.Caves.Add(exitCave);
			if (levelConfig.cGroundCollisionSurfaceCache != null)
				collisionSystem.UpdateGroundSurfaceCache(levelConfig.cGroundCollisionSurfaceCache);
			collisionSystem.UpdateCache();
			
			// Start spawning cavemen.
			entranceCave.SpawnCaveman += new Cave.SpawnCavemanHandler(OnSpawnCaveman);
			// With no start delay spawning begins now; otherwise Update starts it when
			// startLevelDelay runs out.
			if (levelConfig.StartLevelDelay <= 0f)
			{
				entranceCave.SpawnCavemen(levelConfig.TotalCavemen, levelConfig.CavemenSpawnDelay, levelConfig.UggPosition);
			}
			
			userInterface.Activate();
			// Initial status: all cavemen still to come, none free, none survived.
			userInterface.UpdateStatus(levelConfig.TotalCavemen, 0, 0, levelConfig.Survivors, levelConfig.TotalCavemen);
			
			// Setup Game State
			firstTwoFrames = 2;
			paused      = false;
			fastforward = false;
			nuking      = false;
			startLevelDelay = levelConfig.StartLevelDelay;
			
			// Setup Level Result
			levelResult.UpdateStats(levelConfig, 0, false);
			
			isActive = true;
			if (Activated != null)
				Activated(this);
		}
		
		public void Update(float dt)
		{
			// Does nothing unless a level is active; completion is checked before any stepping,
			// and Deactivate ends the level right there.
			if (!isActive) return;
			
			if (CheckIsLevelComplete())
			{
				Deactivate();
				return;
			}
			
			// Bounds the step so a long stall advances the game by at most 0.2 seconds.
			dt = CMath.Clamp(0, dt, 0.2f);
			
			// Prevents a lag due to CWorld.Activate().
			if (firstTwoFrames > 0)
			{
				firstTwoFrames--;
				dt = 0.01f;
			}
			
			if (startLevelDelay > 0)
			{
				// Counts down in unscaled time; for example with 0.5 seconds left and dt = 0.2 it
				// goes 0.3, 0.1, -0.1 and spawning starts on the third update. No spawn happens if
				// Nuke was already called.
				startLevelDelay -= dt;
				if (startLevelDelay <= 0 && !nuking)
				{
					entranceCave.SpawnCavemen(levelConfig.TotalCavemen, levelConfig.CavemenSpawnDelay, levelConfig.UggPosition);
				}
			}
			
			// Runs even while paused, so the interface keeps responding and can unpause.
			userInterface.Update(dt);
			
			if (paused)
				return;
				
			// Fastforward
			if (fastforward)
				dt *= 4f;
			
			// Update all objects.
			Projectile currentProjectile = null;
			// Objects step in a fixed order: projectiles, interactive objects, both caves,
			// cavemen, and only then collisions.
			for (int i = 0; i < projectileList.Count; i++)
			{
				currentProjectile = projectileList[i] as Projectile;
				currentProjectile.Update(dt);
			}
			
			InteractiveObject currentInteractiveObject = null;
			for (int i = 0; i < interactiveObjectList.Count; i++)
			{
				currentInteractiveObject = interactiveObjectList[i] as InteractiveObject;
				currentInteractiveObject.Update(dt);
			}
			
			entranceCave.Update(dt);
			exitCave.Update(dt);
			
			for (int i = 0; i < cavemenList.Count; i++)
			{
				Caveman aCaveman = cavemenList[i] as Caveman;
				aCaveman.Update(dt);
			}
			
			// Update all collisions, triggers.
			collisionSystem.Update(dt);
			
			// End-of-level nuke.
			if (nuking)
			{
				// Explodes one caveman per TIME_BETWEEN_NUKES; Nuke sets the timer to zero so the
				// first one goes on the next update with dt above zero.
				timeToNextNuke -= dt;
				if (timeToNextNuke < 0)
				{
					timeToNextNuke = TIME_BETWEEN_NUKES;
					Caveman currentCaveman = null;
					for (int i = 0; i < cavemenList.Count; i++)
					{
						currentCaveman = cavemenList[i] as Caveman;
						// Skips cavemen already exploding or with a running explode timer and
						// stops after one, so each tick starts exactly one new explosion if any
						// caveman is left.
						if (currentCaveman.CavemanState != Caveman.StateID.Exploding && !currentCaveman.ExplodingTimerActive)
						{
							currentCaveman.ExplodeImmediately();
							break;
						}
					}
				}
			}
			
			// Clear the dead.
			for (int i = 0; i < projectilesToRemove.Count; i++)
				RemoveProjectile(projectilesToRemove[i] as Projectile);
			
			projectilesToRemove.Clear();
			
			for (int i = 0; i < interactiveObjectsToRemove.Count; i++)
				RemoveInteractiveObject(interactiveObjectsToRemove[i] as InteractiveObject);
			
			interactiveObjectsToRemove.Clear();
			
			for (int i = 0; i < cavemenToRemove.Count; i++)
				RemoveCaveman(cavemenToRemove[i] as Caveman);
			
			cavemenToRemove.Clear();
			
			// Update the user interface.
			if (startLevelDelay <= 0)
			{
				userInterface.UpdateStatus(entranceCave.SpawnCavemenRemaining,
										   CountFreeCavemen(),
										   levelResult.TotalSurvived,
										   levelConfig.Survivors,
										   levelConfig.TotalCavemen);
			}
		}
		
		/// <summary>
		/// Stops the game.
		/// </summary>
		public void Deactivate()
		{	
			// Does nothing when no level is active; Update, Dispose and outside callers can all
			// reach it.
			if (!isActive) return;
			
			CMenuSystem.Instance.DrawHourGlass();

			if (levelConfig.cMusicSoundSet != null)
			{
				CGame.Instance.SoundSystem.MusicSounds = levelConfig.cMusicSoundSet;
				levelConfig.cMusicSoundSet.Stop(0);
			}
			
			userInterface.Deactivate();
			// Detaches the spawn handler attached in Activate before the entrance cave is dropped.
			entranceCave.SpawnCaveman -= new Cave.SpawnCavemanHandler(OnSpawnCaveman);
			collisionSystem.ClearAll();
			CGame.Instance.RenderSystem.Camera.OnCameraMove -= new CameraMoveDelegate(OnCameraMove);
			CGame.Instance.RenderSystem.WorldLayer = null;
			
			// Clear old data and discard.
			levelConfigCache = levelConfig;
			levelConfigCache.ClearLevelSpecificData();
			levelConfig = null;
			
			// Clear out level specific objects.
			entranceCave = null;
			exitCave = null;
			uggInstance  = null;
			// Removal queues are not touched here; Update empties them at the end of every step.
			cavemenList.Clear();
			interactiveObjectList.Clear();
			projectileList.Clear();
			
			// Clear image layers
			if (dirtLayerGraphics != null)
			{
				dirtLayerGraphics.Dispose();
				dirtLayerGraphics = null;
			}
			// Removes all world layers including worldObjectsLayer; SetupLevelLayers adds them
			// again on the next Activate, while the five object sublayers stay attached and are
			// only emptied.
			worldLayers.Clear();
			
			// Clear additional layers
			cavesLayer.Clear();
			cavemenExitingLayer.Clear();
			cavemenLayer.Clear();
			interactiveLayer.Clear();
			projectileLayer.Clear();
			
			// Clear background
			backgroundLayer = null;
			
			// Releases level resources only after every object referring to them has been dropped.
			CGame.Instance.ResourceManager.ClearAllLevelResources();

			isActive = false;
			if (Deactivated != null)
				Deactivated(this);
		}
		
		public void Dispose()
		{
			if (IsActive)
				Deactivate();
		}
		
		public void Draw(CGraphics target, Rectangle source, Rectangle destination)
		{
			// Draws nothing while inactive; otherwise clips to the dirty region unless a full
			// redraw is pending.
			if (!isActive) return;
			
			Camera camera = CGame.Instance.RenderSystem.Camera;
			
			if (!isClipInfinite)
				target.Clip = worldClipRegion;
			else
				target.ResetClip();
			
			// The layers are drawn through the whole camera-to-viewport mapping even when the clip
			// is finite, so a scaled viewport puts each pixel where a full redraw puts it; the clip
			// region limits the pixels to the dirty rectangles.
			if (!isClipEmpty)
				worldLayers.Draw(target, source, destination);
				
			// The game overlay is drawn every frame, even when no world area is dirty.
			CMenuSystem.Instance.DrawGameOverlay(target, source, destination);
			
			// Resets the clip for the next frame: empty and finite, so only rectangles added
			// before the next Draw get repainted.
			worldClipRegion.MakeEmpty();
			isClipInfinite = false;
			isClipEmpty = true;
		}
		
		/// <summary>
		/// Ends the level early; does nothing if inactive.
		/// </summary>
		public void Nuke()
		{
			if (!isActive) return;
			
			// Asks the entrance cave for zero more cavemen, and setting the timer to zero makes
			// Update explode the first caveman on its next step.
			entranceCave.SpawnCavemen(0, 0f, 0);
			timeToNextNuke = 0f;
			nuking = true;
			// The explosions advance only in unpaused updates, so the interface is forced out of
			// pause.
			userInterface.ForceUserUnpause();
		}
		
		/// <summary>
		/// Marks the caveman's current area dirty before removal so the screen under it is
		/// repainted.
		/// </summary>
		private void RemoveCaveman(Caveman caveman)
		{
			caveman.ForceDirtyClipRegion();
			caveman.UpdateClippingRegion();
			
			cavemenList.Remove(caveman);
			
			// Removed from both layers because OnStartExit may have moved it to the exiting layer.
			cavemenExitingLayer.RemoveLayer(caveman);
			cavemenLayer.RemoveLayer(caveman);
			
			collisionSystem.Cavemen.Remove(caveman);
		}
		
		/// <summary>
		/// Clears and fills the caller's list with every caveman at the point and returns true if
		/// any was found.
		/// </summary>
		public bool GetCavemen(Point point, ArrayList list, bool pixelCheck)
		{
			list.Clear();
			Caveman currentCaveman = null;
			for (int i = 0; i < cavemenList.Count; i++)
			{
				currentCaveman = (Caveman)cavemenList[i];
				if (currentCaveman.IsOnCaveman(point, pixelCheck))
					list.Add(currentCaveman);
			}
			return list.Count > 0;
		}
		
		/// <summary>
		/// Shifts the world rectangle into each object's local space before scanning its surface; a
		/// rectangle at (100,50) against an object at (90,40) is scanned at (10,10). Returns true
		/// on the first object whose surface matches.
		/// </summary>
		public bool ScanInteractiveObjectSurfaces(Rectangle rect, bool targetBit)
		{
			InteractiveObject currentObject = null;
			Rectangle localRect = rect;
			for (int i = 0; i < interactiveObjectList.Count; i++)
			{
				currentObject = interactiveObjectList[i] as InteractiveObject;
				localRect.X = rect.X - currentObject.Position.X;
				localRect.Y = rect.Y - currentObject.Position.Y;
				if (currentObject.ObstacleSurface != null && currentObject.ObstacleSurface.ScanSurface(localRect, targetBit))
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Same order as RemoveCaveman: dirty its area, then drop it from the list, layer and
		/// collision system.
		/// </summary>
		private void RemoveProjectile(Projectile projectile)
		{
			projectile.ForceDirtyClipRegion();
			projectile.UpdateClippingRegion();
			
			projectileList.Remove(projectile);
			
			projectileLayer.RemoveLayer(projectile);
			
			collisionSystem.Projectiles.Remove(projectile);
		}
		
		/// <summary>
		/// Besides dropping it from list, layer and collisions, removes its obstacle surface and
		/// unhooks every event CreateInteractiveObject attached, so a removed object no longer
		/// calls into the world.
		/// </summary>
		private void RemoveInteractiveObject(InteractiveObject interactiveObject)
		{
			interactiveObject.ForceDirtyClipRegion();
			interactiveObject.UpdateClippingRegion();
			
			interactiveObjectList.Remove(interactiveObject);
			
			interactiveLayer.RemoveLayer(interactiveObject);
			
			collisionSystem.RemoveInteractiveObject(interactiveObject);
			if (interactiveObject.ObstacleSurface != null)
				collisionSystem.RemoveGroundSurface(interactiveObject.ObstacleSurface);
		
			interactiveObject.ObstacleSurfaceChanged -= new InteractiveObject.ObstacleSurfaceChangeHandler(OnInteractiveObjectObstacleSurfaceChanged);
			interactiveObject.Remove -= new InteractiveObject.EventHandler(OnInteractiveObjectRemoved);
			Pickup pickup = interactiveObject as Pickup;
			if (pickup != null)
			{
				pickup.AddAbility -= new Pickup.AddAbilityHandler(OnPickupAddAbility);
			}
		}
		
		/// <summary>
		/// Refreshes clip regions only for objects whose sprites changed; cavemen are also
		/// refreshed when only their info sprite changed.
		/// </summary>
		internal void UpdateAllClippingRegions()
		{
			if (!isActive) return;
			
			// Check projectiles and pickups
			Projectile currentProjectile = null;
			for (int i = 0; i < projectileList.Count; i++)
			{
				currentProjectile = projectileList[i] as Projectile;
				if (currentProjectile.spriteDirty)
					currentProjectile.UpdateClippingRegion();
			}
			InteractiveObject currentInteractiveObject = null;
			for (int i = 0; i < interactiveObjectList.Count; i++)
			{
				currentInteractiveObject = interactiveObjectList[i] as InteractiveObject;
				if (currentInteractiveObject.spriteDirty)
					currentInteractiveObject.UpdateClippingRegion();
			}
			
			// Check caves.
			if (entranceCave.spriteDirty)
				entranceCave.UpdateClippingRegion();
			if (exitCave.spriteDirty)
				exitCave.UpdateClippingRegion();
			
			// Check cavemen.
			for (int i = 0; i < cavemenList.Count; i++)
			{
				Caveman currentCaveman = cavemenList[i] as Caveman;
				if (currentCaveman.spriteDirty || currentCaveman.infoSpriteDirty)
					currentCaveman.UpdateClippingRegion();
			}
		}
		
		/// <summary>
		/// Adds a world-space rectangle to the area repainted by the next Draw.
		/// </summary>
		public void WorldClipAddRectangle(Rectangle rect)
		{
			// Edges are half-open: with the camera at (0,-16,240,320), a rectangle starting at X =
			// 240 touches only the right edge and is skipped.
			if (isClipInfinite) return;
			
			// Check if this is onscreen first
 			if (rect.X >= cameraRectCache.Right
	 			|| rect.Right <= cameraRectCache.X
	 			|| rect.Bottom <= cameraRectCache.Top
	 			|| rect.Y >= cameraRectCache.Bottom)
		 		return;
			
			// Cleared before conversion, so an on-screen rectangle re-enables drawing even if its
			// converted form turns out empty.
			isClipEmpty = false;
			
			// The region is kept in screen coordinates; an empty converted rectangle adds nothing.
			Rectangle convertedRect = CGame.Instance.RenderSystem.WorldToScreenClamp(rect);
			if (!convertedRect.IsEmpty)
				worldClipRegion.Union(convertedRect);
		}
		
		/// <summary>
		/// Makes the next Draw repaint the whole screen.
		/// </summary>
		public void WorldClipInfinite()
		{
			isClipInfinite = true;
			isClipEmpty = false;
			worldClipRegion.MakeInfinite();
		}
		
		/// <summary>
		/// These static handlers pass each collision to the object that reacts to it, along with
		/// its flag to stop further collision checks.
		/// </summary>
		private static void OnCavemanSurfaceCollision(Caveman caveman, CollisionSurfaceType surfaceType, ref bool continueCollision)
		{
			caveman.HandleSurfaceCollision(surfaceType, ref continueCollision);
		}
		
		private static void OnCavemanCavemanCollision(Caveman caveman, Caveman obstacle, ref bool continueCollision)
		{
			caveman.HandleCavemanCollision(obstacle, ref continueCollision);
		}
		
		private static void OnCavemanCaveCollision(Caveman caveman, Cave cave, ref bool continueCollision)
		{
			caveman.HandleCaveCollision(cave, ref continueCollision);
		}
		
		/// <summary>
		/// The interactive object reacts to the caveman; the collision is never stopped from here.
		/// </summary>
		private static void OnCavemanInteractiveObjectCollision(Caveman caveman, InteractiveObject interactiveObject, ref bool continueCollision)
		{
			interactiveObject.HandleCavemanCollision(caveman);
		}
		
		/// <summary>
		/// A hit without an interactive object is a plain surface hit and breaks the projectile;
		/// otherwise the object decides. Water never breaks a projectile, and collision checks stop
		/// only when it breaks.
		/// </summary>
		private static void OnProjectileCollision(Projectile projectile, InteractiveObject interactiveObject, CollisionSurfaceType surfaceType, ref bool continueCollision)
		{
			bool breakProjectile = false;
			if (interactiveObject != null)
			{
				interactiveObject.HandleProjectileCollision(projectile, ref breakProjectile);
			}
			else
			{
				breakProjectile = true;
			}
			if (breakProjectile && surfaceType != CollisionSurfaceType.Water)
			{
				continueCollision = false;
				
				projectile.Break();
			}
		}
		
		/// <summary>
		/// Spawned at the bottom-middle point of the caveman; the Ugg config is used when the cave
		/// flags this spawn as Ugg.
		/// </summary>
		private void OnSpawnCaveman(Point position, bool ugg)
		{
			CavemanConfig cavemanConfig = null;
			if (ugg)
				cavemanConfig = levelConfig.cCavemanConfigUgg;
			else
				cavemanConfig = levelConfig.cCavemanConfigStandard;
				
			// Make position bottom middle instead of bottom left.
			position.X -= cavemanConfig.Width / 2;
			// For a 16 by 24 caveman spawned at (100,200), the top-left corner becomes (92,176).
			position.Y -= cavemanConfig.Height;
			
			Caveman newCaveman = new Caveman(cavemanConfig, position);
			
			cavemenList.Add(newCaveman);
			cavemenLayer.AddLayerToBack(newCaveman); // Z-Order
			
			if (ugg)
				uggInstance = newCaveman;
			
			// Add to collisions.
			collisionSystem.Cavemen.Add(newCaveman);
			
			// Hook delegates.
			newCaveman.Dig            += new Caveman.DigHandler(OnDig);
			newCaveman.Die            += new Caveman.EventHandler(OnDie);
			newCaveman.StartExit      += new Caveman.EventHandler(OnStartExit);
			newCaveman.Exit           += new Caveman.EventHandler(OnExit);
			newCaveman.CreateProjectile += new Caveman.ProjectileCreateHandler(OnCreateProjectile);
		}
		
		/// <summary>
		/// Digs out the dirt in both the dirt image and its collision surface, either in the shape
		/// of clearSurface or as a plain rectangle; does nothing if the level has no dirt image or
		/// no dirt collision surface.
		/// </summary>
		private void OnDig(Rectangle clearRegion, BitSurface clearSurface, ref CBitmap clearSurfaceBitmapCache)
		{
			if (dirtLayerGraphics == null) return;
			if (levelConfig.cDirtCollisionSurface == null) return;
			
			// Update dirt images and surfaces
			CGraphics g = dirtLayerGraphics;
			if (clearSurface != null)
			{
				// Create bitmap to clear dirt area with dirtLayerTransparentColor
				if (clearSurfaceBitmapCache == null)
				{
					// The bitmap is cached through the ref parameter so the caller reuses it. Its
					// background color serves as the transparent key and must differ from the
					// dirt's transparent color, so white replaces black when that color is black.
					if (dirtLayerTransparentColor != Color.Black)
					{
						clearSurfaceBitmapCache = clearSurface.CreateVisualizationCBitmap(Color.Black, dirtLayerTransparentColor);
						clearSurfaceBitmapCache.SetTransparentColor(Color.Black);
					}
					else
					{
						clearSurfaceBitmapCache = clearSurface.CreateVisualizationCBitmap(Color.White, dirtLayerTransparentColor);
						clearSurfaceBitmapCache.SetTransparentColor(Color.White);
					}
				}

				// Draw and update
				clearRegion = new Rectangle(clearRegion.X, clearRegion.Y, clearSurfaceBitmapCache.Width, clearSurfaceBitmapCache.Height);
				// The region takes the bitmap's size; drawing paints dirt-colored pixels with the
				// transparent color, and ANDNOT clears the same bits from the dirt collision
				// surface.
				g.DrawImage(clearSurfaceBitmapCache, clearRegion, 0, 0, clearSurfaceBitmapCache.Width, clearSurfaceBitmapCache.Height);
				levelConfig.cDirtCollisionSurface.Combine(clearRegion.Location, clearSurface, BitSurface.ANDNOT);
				WorldClipAddRectangle(clearRegion);
			}
			else
			{
				// Without a shape the whole rectangle is cleared, both in the image and as
				// collision bits set to false.
				g.FillRectangle(dirtLayerTransparentColor, clearRegion);
				levelConfig.cDirtCollisionSurface.FillRect(clearRegion, false, BitSurface.AND);
				WorldClipAddRectangle(clearRegion);	
			}
		}
		
		/// <summary>
		/// Queued, not removed, because Update removes cavemen after its loops.
		/// </summary>
		private void OnDie(Caveman caveman)
		{
			cavemenToRemove.Add(caveman);
		}
		/// <summary>
		/// Moves the caveman to the layer drawn behind the caves so it appears to walk into the
		/// exit cave.
		/// </summary>
		private void OnStartExit(Caveman caveman)
		{
			cavemenLayer.RemoveLayer(caveman);
			cavemenExitingLayer.AddLayer(caveman);
		}
		
		/// <summary>
		/// Counts the survivor and records whether it was the Ugg caveman before queuing removal.
		/// </summary>
		private void OnExit(Caveman caveman)
		{
			levelResult.TotalSurvived++;
			if (caveman == uggInstance)
				levelResult.UggSurvived = true;
			cavemenToRemove.Add(caveman);
		}

		private void OnProjectileRemove(Projectile projectile)
		{
			projectilesToRemove.Add(projectile);
		}
		
		/// <summary>
		/// The offset arrives relative to the caveman and is turned into world coordinates; the
		/// direction only sets the sign of the horizontal speed, keeping the config's magnitude.
		/// </summary>
		private void OnCreateProjectile(Caveman caveman,
									    ProjectileConfig projectileType,
									    Point offset,
									    bool directionLeft)
		{
			// Offset from caveman to world coords.
			offset.X = offset.X + caveman.Position.X;
			offset.Y = offset.Y + caveman.Position.Y;

			Projectile projectile = new Projectile(projectileType, offset);
			if (directionLeft)
				projectile.VelocityHorizontal = -Math.Abs(projectile.VelocityHorizontal);
			else
				projectile.VelocityHorizontal = Math.Abs(projectile.VelocityHorizontal);
			
			projectileList.Add(projectile);
			projectileLayer.AddLayer(projectile);
			
			collisionSystem.Projectiles.Add(projectile);
			
			projectile.Remove += new Projectile.EventHandler(OnProjectileRemove);
		}
		
		/// <summary>
		/// Swaps the object's old obstacle surface for the new one in the collision system, placing
		/// the new one at the object's current position.
		/// </summary>
		private void OnInteractiveObjectObstacleSurfaceChanged(InteractiveObject interactiveObject,
															   BitSurface oldSurface,
															   BitSurface newSurface)
		{
			if (oldSurface != null)
				collisionSystem.RemoveGroundSurface(oldSurface);
			
			if (newSurface != null)
				collisionSystem.AddGroundSurface(newSurface, interactiveObject.Position, true);
		}
		
		private void OnInteractiveObjectRemoved(InteractiveObject interactiveObject)
		{
			interactiveObjectsToRemove.Add(interactiveObject);
		}
		
		private void OnPickupAddAbility(Pickup pickup)
		{
			userInterface.AddAbility(pickup.Ability, pickup.AbilityCount);
		}
		
		/// <summary>
		/// Makes a giant rectangle of dirty world to update.
		/// </summary>
		private void OnCameraMove(Camera camera,CameraMoveData data)
		{
			// Update cache
	 		cameraRectCache = CGame.Instance.RenderSystem.Camera.Rectangle;
			
			if (backgroundLayer == null)
			{
				WorldClipInfinite();
				return;
			}
			
			// Update positions.
			int newBackgroundX = 0;
			// The background scrolls over at most 0.85 of the level width, or its own width if
			// narrower. Level 480 wide, camera 240, image 400: width 400, and at camera X = 240
			// the background X is 240 - 240/240 * 160 = 80, so its right edge meets the level's
			// right edge.
			if (levelConfig.LevelWidth > camera.Size.Width)
			{
				float levelImageWidth = 0.85f*levelConfig.LevelWidth;
				if (backgroundLayer.ImageObject.Width < levelImageWidth)
					levelImageWidth = backgroundLayer.ImageObject.Width;

				if (levelImageWidth > camera.Size.Width)
				{
					newBackgroundX = camera.Position.X- (int)Math.Round(((float)camera.Position.X/(float)(levelConfig.LevelWidth-camera.Size.Width))*(levelImageWidth-camera.Size.Width));
				}
			}
			backgroundLayer.Position = new Point(newBackgroundX, backgroundLayer.Position.Y);
	
			WorldClipInfinite();
		}
		
		/// <summary>
		/// Loads the config, reusing the previous one where the resource manager allows, then
		/// builds layers and objects between the sound system's load-start and load-finish calls.
		/// </summary>
		private void LoadLevel()
		{
			CGame.Instance.SoundSystem.StartLoadGameSoundSets();
			
			levelConfig = CGame.Instance.ResourceManager.GetLevelConfigIntelligent(levelFilename, levelConfigCache, loadingIndicator);
						
			// Release levelConfigCache
			levelConfigCache = null;

			// Set up levels.
			SetupLevelLayers();
			
			// Preprocess caveman transparency colors.
			if (levelConfig.cCavemanConfigStandard != null)
				levelConfig.cCavemanConfigStandard.SetDirtTransparencyColor(dirtLayerTransparentColor);
			if (levelConfig.cCavemanConfigUgg != null)
				levelConfig.cCavemanConfigUgg.SetDirtTransparencyColor(dirtLayerTransparentColor);

			if (loadingIndicator != null) loadingIndicator.UpdateLoadingProgress(0.70f, "Herding Dinosaurs");
			
			// Create the level objects.
			InstantiateAllObjects();
			
			CGame.Instance.SoundSystem.FinishLoadGameSoundSets();
		}
		
		/// <summary>
		/// Adds layers back to front: background (or a clear layer when there is none), dirt,
		/// stone, water, then the world objects.
		/// </summary>
		private void SetupLevelLayers()
		{
			Color clearColor = Color.White;
			
			if (levelConfig.cBackgroundImage != null)
			{
				backgroundLayer = AddSingleLevelLayer(levelConfig.cBackgroundImage, false, ref clearColor);
			}
			else
			{
				backgroundLayer = null;
				worldLayers.AddLayer(new ClearLayer());
			}
				
			// The dirt image's top-left pixel becomes its transparent color; with no dirt image
			// the color stays white.
			AddSingleLevelLayer(levelConfig.cDirtImage, true, ref clearColor);
			dirtLayerTransparentColor = clearColor;

			AddSingleLevelLayer(levelConfig.cStoneImage, true, ref clearColor);
			AddSingleLevelLayer(levelConfig.cWaterImage, true, ref clearColor);
			
			// world objects layer contains interactive objects, caves, and cavemen
			worldLayers.AddLayer(worldObjectsLayer);

			// Make graphics object for drawing onto dirtLayer
			if (levelConfig.cDirtImage != null)		
				dirtLayerGraphics = CGraphics.FromImage(levelConfig.cDirtImage);
			else
				dirtLayerGraphics = null;
		}
		
		/// <summary>
		/// Adds an image layer when the bitmap exists, otherwise returns null and adds nothing. For
		/// transparent layers the top-left pixel becomes the transparent key and is written back
		/// through clearColor.
		/// </summary>
		private ImageLayer AddSingleLevelLayer(CBitmap bitmap, bool transparent, ref Color clearColor)
		{
			if (bitmap != null)
			{
				ImageLayer layer = new ImageLayer(bitmap);
				worldLayers.AddLayer(layer);
				if (transparent)
				{
					clearColor = bitmap.GetPixel(0, 0);
					bitmap.SetTransparentColor(clearColor);
				}
				return layer;
			}
			return null;
		}
		
		private void InstantiateAllObjects()
		{	
			InstantiateCaves();
			if (loadingIndicator != null) loadingIndicator.UpdateLoadingProgress(0.80f, "Herding Dinosaurs");
			InstantiateInteractiveObjects();
		}
		
		/// <summary>
		/// The level must define both an entrance and an exit cave; their configs are loaded by
		/// filename and placed at the positions the level gives.
		/// </summary>
		private void InstantiateCaves()
		{
			CaveConfig entranceCaveConfig = CGame.Instance.ResourceManager.GetCaveConfig(levelConfig.EntranceCave.ConfigFilename);
			entranceCave = new Cave(entranceCaveConfig, new Point(levelConfig.EntranceCave.X, levelConfig.EntranceCave.Y));
			cavesLayer.AddLayer(entranceCave);
			
			CaveConfig exitCaveConfig = CGame.Instance.ResourceManager.GetCaveConfig(levelConfig.ExitCave.ConfigFilename);
			exitCave = new Cave(exitCaveConfig, new Point(levelConfig.ExitCave.X, levelConfig.ExitCave.Y));
			cavesLayer.AddLayer(exitCave);
		}
		
		/// <summary>
		/// Creates objects in a fixed order (lethal, pushable, targets, pickups), which is also
		/// their draw and update order; missing arrays are skipped.
		/// </summary>
		private void InstantiateInteractiveObjects()
		{
			if (levelConfig.LethalObstacles != null)
			{
				for (int i = 0; i < levelConfig.LethalObstacles.Length; i++)
					CreateInteractiveObject(levelConfig.LethalObstacles[i]);
			}
			
			if (levelConfig.PushableObstacles != null)
			{
				for (int i = 0; i < levelConfig.PushableObstacles.Length; i++)
					CreateInteractiveObject(levelConfig.PushableObstacles[i]);
			}
			
			if (loadingIndicator != null)
				loadingIndicator.UpdateLoadingProgress(0.90f, "Herding Dinosaurs");
			
			if (levelConfig.Targets != null)
			{
				for (int i = 0; i < levelConfig.Targets.Length; i++)
					CreateInteractiveObject(levelConfig.Targets[i]);
			}
			
			if (levelConfig.Pickups != null)
			{
				for (int i = 0; i < levelConfig.Pickups.Length; i++)
					CreateInteractiveObject(levelConfig.Pickups[i]);
			}
		}
		
		/// <summary>
		/// Complete once spawning has finished, every remaining caveman is blocking or throwing,
		/// and no lethal trap is still active; an empty caveman list with no active traps counts as
		/// complete.
		/// </summary>
		private bool CheckIsLevelComplete()
		{
			// Only check if done spawning
			if (startLevelDelay > 0 || entranceCave.SpawnCavemenRemaining > 0)
				return false;
			
			// Check if there are any free cavemen.
			Caveman currentCaveman = null;
			for (int i = 0; i < cavemenList.Count; i++)
			{
				currentCaveman = (Caveman)cavemenList[i];
				if (currentCaveman.CavemanState != Caveman.StateID.Blocking
				    && currentCaveman.CavemanState != Caveman.StateID.Throwing)
				{
					return false;
				}
			}
			
			// Check if traps are set off
			for (int i = 0; i < interactiveObjectList.Count; i++)
			{
				Lethal lethal = interactiveObjectList[i] as Lethal;
				if (lethal != null && lethal.CurrentState == Lethal.State.Active)
				{
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Counts cavemen in any state except blocking, throwing, exploding, drowning or splatting,
		/// for the status display.
		/// </summary>
		private int CountFreeCavemen()
		{
			int result = 0;
			Caveman currentCaveman = null;
			for (int i = 0; i < cavemenList.Count; i++)
			{
				currentCaveman = cavemenList[i] as Caveman;
				if (currentCaveman.CavemanState != Caveman.StateID.Blocking
				    && currentCaveman.CavemanState != Caveman.StateID.Throwing
				    && currentCaveman.CavemanState != Caveman.StateID.Exploding
				    && currentCaveman.CavemanState != Caveman.StateID.Drowning
				    && currentCaveman.CavemanState != Caveman.StateID.Splatting)
				{
					result++;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Builds an object from its config file, places it, registers it for drawing and
		/// collisions including any obstacle surface, and hooks its events; RemoveInteractiveObject
		/// undoes each step.
		/// </summary>
		private InteractiveObject CreateInteractiveObject(CLevelObjectInstance instance)
		{
			InteractiveObjectConfig interactiveObjectConfig = CGame.Instance.ResourceManager.GetInteractiveObjectConfig(instance.ConfigFilename);
			InteractiveObject newObject = interactiveObjectConfig.CreateInteractiveObject();
			newObject.Position = new Point(instance.X, instance.Y);

			interactiveObjectList.Add(newObject);
			interactiveLayer.AddLayer(newObject);
			
			collisionSystem.AddInteractiveObject(newObject);
			// Check obstacle surface
			if (newObject.ObstacleSurface != null)
				collisionSystem.AddGroundSurface(newObject.ObstacleSurface, newObject.Position, false);

			// Hook delegates
			newObject.ObstacleSurfaceChanged += new InteractiveObject.ObstacleSurfaceChangeHandler(OnInteractiveObjectObstacleSurfaceChanged);
			newObject.Remove += new InteractiveObject.EventHandler(OnInteractiveObjectRemoved);
			
			// Check if pickup
			Pickup pickup = newObject as Pickup;
			if (pickup != null)
			{
				pickup.AddAbility += new Pickup.AddAbilityHandler(OnPickupAddAbility);
				CPickupObjectInstance pickupInstance = instance as CPickupObjectInstance;
				// Ability and count come from the level instance only when it is a pickup
				// instance; otherwise the values the config gave are kept.
				if (pickupInstance != null)
				{
					// Use instance values
					pickup.Ability      = pickupInstance.Ability;
					pickup.AbilityCount = pickupInstance.AbilityCount;
				}
			}

			return newObject;
		}
	}
}
