/*
 * Keeps a pixel-level picture of the level and moves cavemen and projectiles through it one pixel
 * at a time, raising events for each kind of contact. Ground and water maps are registered with
 * their offsets and combined into two cached bitmaps; adding or removing a map, or a map's own
 * Modified event, only widens a dirty rectangle, and the next Update or ScanGroundSurface rebuilds
 * that region. Each Update rebuilds stale caches and the list of obstacle cavemen first, then runs
 * one step routine per caveman according to its movement state, and then one per projectile. Event
 * handlers get a continueCollision flag by reference and may also change the caveman's movement
 * state; a step routine that sees the state change hands its unused time back, so the caveman
 * carries on in its new state in the same frame. Sub-pixel progress is kept on the moving objects
 * between frames, and their stored closest distances let the costlier object, cave and caveman
 * tests be skipped.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Collections;
using Cavemen.Engine;

namespace Cavemen
{
	public partial class CCollisionSystem : IUpdate, IDisposable
	{
		/// <summary>
		/// A gliding caveman drops one pixel for every 2 pixels it moves sideways; the count of
		/// sideways pixels since the last drop is kept in the integer part of
		/// FractionalMovementDistance.
		/// </summary>
		private const int GLIDE_DIST_HORIZONTAL_PER_VERTICAL = 2;

		/// <summary>
		/// Constants for the soar arc, used as s = u*t + a*t*t/2 with t taken from the horizontal
		/// distance covered; Y grows downward, so the negative initial speed lifts the caveman
		/// first and the acceleration brings it back down.
		/// </summary>
		public const float SOAR_A = 40.0f;
		public const float SOAR_U = -40.0f;
		public const float SOAR_MAX_V = 50.0f;
		/// <summary>
		/// With u = -40 and a = 40, the arc's vertical displacement returns to zero at t = -2u/a =
		/// 2 seconds, which equals this value.
		/// </summary>
		public const float SOAR_NO_VERTICAL_DISP_TIME = 2.0f;

		#region CAVEMAN COLLISION DELEGATE DEFINITIONS
		/// <summary>
		/// Every handler receives continueCollision by reference; setting it to false ends the
		/// current step routine's pixel loop for that object.
		/// </summary>
		public delegate void CavemanSurfaceCollisionHandler (Caveman caveman, CollisionSurfaceType surfaceType, ref bool continueCollision);
		public delegate void CavemanInteractiveObjectCollisionHandler (Caveman caveman, InteractiveObject interactiveObject, ref bool continueCollision);
		public delegate void CavemanCavemanCollisionHandler (Caveman caveman, Caveman obstacle, ref bool continueCollision);
		public delegate void CavemanCaveCollisionHandler (Caveman caveman, Cave cave, ref bool continueCollision);
		public delegate void ProjectileCollisionHandler (Projectile projectile, InteractiveObject interactiveObject, CollisionSurfaceType surfaceType, ref bool continueCollision);
		#endregion

		#region Cavemen Collision Events
		/// <summary>
		/// For surface collisions, when nobody is subscribed the step routines stop movement
		/// themselves; for the other events, no subscriber means the contact is ignored.
		/// </summary>
		public event CavemanSurfaceCollisionHandler CavemanSurfaceCollision = null;
		public event CavemanInteractiveObjectCollisionHandler CavemanInteractiveObjectCollision = null;
		public event CavemanCavemanCollisionHandler CavemanCavemanCollision = null;
		public event CavemanCaveCollisionHandler CavemanCaveCollision = null;
		public event ProjectileCollisionHandler ProjectileCollision = null;
		#endregion

		private Size size;

		/// <summary>
		/// Each entry is an OffsetBitSurface, a map placed at an offset in level coordinates; these
		/// lists are the source data that the two caches below are rebuilt from.
		/// </summary>
		private ArrayList groundSurfaces = new ArrayList();
		private ArrayList waterSurfaces = new ArrayList();
		/// <summary>
		/// Interactive objects are sorted into these lists by AddInteractiveObject; cavemen are
		/// tested against lethal, pickup and pushable objects, while projectiles are tested only
		/// against targets.
		/// </summary>
		private ArrayList targetInteractiveObjects = new ArrayList();
		private ArrayList pushableInteractiveObjects = new ArrayList();
		private ArrayList lethalInteractiveObjects = new ArrayList();
		private ArrayList pickupInteractiveObjects = new ArrayList();
		private ArrayList cavemen = new ArrayList();
		private ArrayList caves = new ArrayList();
		private ArrayList projectiles = new ArrayList();

		/// <summary>
		/// Level-sized bitmaps holding the OR of all registered maps; the movement code reads only
		/// these caches, never the individual maps.
		/// </summary>
		private BitSurface groundSurfaceCache = null;
		/// <summary>
		/// The level rectangle that must be cleared and recombined at the next rebuild; it is
		/// meaningful only while the matching dirty flag is set.
		/// </summary>
		private Rectangle groundSurfaceCacheDirtyClip;
		private bool groundSurfaceCacheDirty = true;
		private BitSurface waterSurfaceCache = null;
		private Rectangle waterSurfaceCacheDirtyClip;
		private bool waterSurfaceCacheDirty = true;

		/// <summary>
		/// Cavemen whose state is StopObstacle, rebuilt on every UpdateCache; walking, gliding,
		/// soaring, climbing, falling and stopped cavemen are tested against this list instead of
		/// all cavemen.
		/// </summary>
		private ArrayList obstacleCavemenCache = new ArrayList();

		/// <summary>
		/// Outcome of the step probes: Ok when a position was found, NoClearBits when the point is
		/// inside ground with no clear pixel within the step height, and NoGroundBits when no
		/// ground lies within reach on the probing side.
		/// </summary>
		private enum StepResult
		{
			Ok,
			NoClearBits,
			NoGroundBits
		}

		// Temporary vars / cached vars
		private ArrayList collidingObjects = new ArrayList();
		
		/// <summary>
		/// Setting the size replaces both caches with new ones of that size and marks them for a
		/// rebuild over the whole area.
		/// </summary>
		public Size Size
		{
			get { return size; }
			set
			{
				size = value;
				groundSurfaceCache = new BitSurface(value);
				groundSurfaceCacheDirtyClip = new Rectangle(0, 0, size.Width, size.Height);
				groundSurfaceCacheDirty = true;
				waterSurfaceCache = new BitSurface(value);
				waterSurfaceCacheDirtyClip = new Rectangle(0, 0, size.Width, size.Height);
				waterSurfaceCacheDirty = true;
			}
		}
		public ArrayList Cavemen { get { return cavemen; } }
		public ArrayList Caves { get { return caves; } }
		public ArrayList Projectiles { get { return projectiles; } }

		/// <summary>
		/// Both caches start with their dirty flags set, so the first UpdateCache or
		/// ScanGroundSurface rebuilds from whatever maps have been added by then.
		/// </summary>
		public CCollisionSystem (Size size)
		{
			this.size = size;
			groundSurfaceCache = new BitSurface(size);
			waterSurfaceCache = new BitSurface(size);
		}

		/// <summary>
		/// Registers a ground map at an offset, marks its rectangle dirty, and subscribes to its
		/// Modified event so later edits to the map also reach the cache. The map is not combined
		/// here; that happens at the next rebuild.
		/// </summary>
		public void AddGroundSurface (BitSurface surface, Point  offset, bool squashIntersectingCavemen)
		{
			Rectangle clip = new Rectangle(offset.X, offset.Y, surface.Size.Width, surface.Size.Height);
			// When the cache is clean, the old rectangle is stale and is replaced; while it is
			// dirty, the new rectangle is merged in with CMath.Combine so no pending region is
			// lost.
			if (!groundSurfaceCacheDirty) {
				groundSurfaceCacheDirtyClip = clip;
			} else {
				groundSurfaceCacheDirtyClip = CMath.Combine(groundSurfaceCacheDirtyClip, clip);
			}
		
			OffsetBitSurface newSurface = new OffsetBitSurface(offset, surface);
			groundSurfaces.Add(newSurface);
			groundSurfaceCacheDirty = true;
			// This subscription must be paired with the unsubscription in RemoveGroundSurface or
			// ClearAll, or the map keeps marking this cache dirty after it is gone.
			surface.Modified += new BitSurface.ModifiedHandler(OnGroundSurfaceModified);
			// Tests each caveman against the newly placed map alone, so a caveman whose ground
			// point falls inside it is squashed at once instead of being found embedded on the
			// next step.
			if (squashIntersectingCavemen) {
				SquashCavemen(newSurface);
			}
		}

		/// <summary>
		/// Finds the first registered entry wrapping this bitmap, dirties the rectangle it covered
		/// and detaches it; a bitmap that was never added is ignored.
		/// </summary>
		public void RemoveGroundSurface (BitSurface surface)
		{
			OffsetBitSurface removeSurface = null;
			OffsetBitSurface tempSurface;
			for (int i = 0; i < groundSurfaces.Count; i++) {
				tempSurface = (OffsetBitSurface)groundSurfaces[i];
				if (tempSurface.BitSurface == surface) {
					removeSurface = tempSurface;
					break;
				}
			}
			
			if (removeSurface != null) {
				// The dirty rectangle uses the offset stored at add time, because the caller
				// passes only the bitmap.
				Rectangle clip = new Rectangle(removeSurface.Offset.X, removeSurface.Offset.Y, surface.Size.Width, surface.Size.Height);
				if (!groundSurfaceCacheDirty) {
					groundSurfaceCacheDirtyClip = clip;
				} else {
					groundSurfaceCacheDirtyClip = CMath.Combine(groundSurfaceCacheDirtyClip, clip);
				}
				
				groundSurfaces.Remove(removeSurface);
				// A freshly built delegate for the same target and method compares equal, so this
				// removes the handler added in AddGroundSurface.
				removeSurface.BitSurface.Modified -= new BitSurface.ModifiedHandler(OnGroundSurfaceModified);
				groundSurfaceCacheDirty = true;
			}
		}

		/// <summary>
		/// Works like AddGroundSurface for water, but with no squash option, since water only
		/// raises events and does not block movement.
		/// </summary>
		public void AddWaterSurface (BitSurface surface, Point offset)
		{
			Rectangle clip = new Rectangle(offset.X, offset.Y, surface.Size.Width, surface.Size.Height);
			if (!waterSurfaceCacheDirty) {
				waterSurfaceCacheDirtyClip = clip;
			} else {
				waterSurfaceCacheDirtyClip = CMath.Combine(waterSurfaceCacheDirtyClip, clip);
			}
		
			waterSurfaces.Add(new OffsetBitSurface(offset, surface));
			waterSurfaceCacheDirty = true;
			surface.Modified += new BitSurface.ModifiedHandler(OnWaterSurfaceModified);
		}

		/// <summary>
		/// Mirrors RemoveGroundSurface for the water list and cache.
		/// </summary>
		public void RemoveWaterSurface (BitSurface surface)
		{
			OffsetBitSurface removeSurface = null;
			OffsetBitSurface tempSurface = null;
			for (int i = 0; i < waterSurfaces.Count; i++) {
				tempSurface = (OffsetBitSurface)waterSurfaces[i];
				if (tempSurface.BitSurface == surface) {
					removeSurface = tempSurface;
					break;
				}
			}
			
			if (removeSurface != null) {
				Rectangle clip = new Rectangle(removeSurface.Offset.X, removeSurface.Offset.Y, surface.Size.Width, surface.Size.Height);
				if (!waterSurfaceCacheDirty) {
					waterSurfaceCacheDirtyClip = clip;
				} else {
					waterSurfaceCacheDirtyClip = CMath.Combine(waterSurfaceCacheDirtyClip, clip);
				}
				
				waterSurfaces.Remove(removeSurface);
				removeSurface.BitSurface.Modified -= new BitSurface.ModifiedHandler(OnWaterSurfaceModified);
				waterSurfaceCacheDirty = true;
			}
		}
		
		/// <summary>
		/// Rebuilds only the caches that are dirty, but always rebuilds the obstacle caveman list,
		/// since caveman states can change between any two frames.
		/// </summary>
		public void UpdateCache ()
		{
			if (groundSurfaceCacheDirty) {
				UpdateGroundSurfaceCache();
			}
			
			if (waterSurfaceCacheDirty) {
				UpdateWaterSurfaceCache();
			}
			
			UpdateObstacleCavemenCache();
		}
		
		/// <summary>
		/// Loads the whole ground cache from a bitmap supplied by the caller through DirectCopy and
		/// marks ground clean, without combining the registered maps; later map changes dirty it
		/// again as usual.
		/// </summary>
		public void UpdateGroundSurfaceCache (BitSurface groundSurfaceCache)
		{
			this.groundSurfaceCache.DirectCopy(groundSurfaceCache);
			groundSurfaceCacheDirty = false;
		}

		/// <summary>
		/// The type tests are checked in order, so an object matching more than one type goes into
		/// the first matching list; any object that is not a Target, Pushable or Lethal is treated
		/// as a pickup.
		/// </summary>
		public void AddInteractiveObject (InteractiveObject iobject)
		{
			if (iobject is Target) {
				targetInteractiveObjects.Add(iobject);
			} else if (iobject is Pushable) {
				pushableInteractiveObjects.Add(iobject);
			} else if (iobject is Lethal) {
				lethalInteractiveObjects.Add(iobject);
			} else {
				pickupInteractiveObjects.Add(iobject);
			}
		}

		/// <summary>
		/// Uses the same order of type tests as AddInteractiveObject, so an object is removed from
		/// the list it was added to.
		/// </summary>
		public void RemoveInteractiveObject (InteractiveObject iobject)
		{
			if (iobject is Target) {
				targetInteractiveObjects.Remove(iobject);
			} else if (iobject is Pushable) {
				pushableInteractiveObjects.Remove(iobject);
			} else if (iobject is Lethal) {
				lethalInteractiveObjects.Remove(iobject);
			} else {
				pickupInteractiveObjects.Remove(iobject);
			}
		}

		/// <summary>
		/// The caches are brought up to date first so every mover in this frame sees the same,
		/// current surfaces; cavemen move before projectiles, and each mover is moved in turn with
		/// the same dt.
		/// </summary>
		public void Update (float dt)
		{
			// Update cache as neccessary
			UpdateCache();
			
			// Update all cavemen
			for (int i = 0; i < cavemen.Count; i++) {
				// UpdateCaveman may run several step routines for one caveman if handlers change
				// its state partway through the frame.
				UpdateCaveman(dt, (Caveman)cavemen[i]);
			}
			
			// Update all projectiles
			for (int i = 0; i < projectiles.Count; i++) {
				UpdateProjectile(dt, (Projectile)projectiles[i]);
			}
		}

		/// <summary>
		/// Removes every map, object, caveman, cave and projectile, unhooking the maps' Modified
		/// handlers, and marks both caches dirty over the whole area.
		/// </summary>
		public void ClearAll ()
		{
			for (int i = 0; i < groundSurfaces.Count; i++) {
				((OffsetBitSurface)groundSurfaces[i]).BitSurface.Modified -= new BitSurface.ModifiedHandler(OnGroundSurfaceModified);
			}
			for (int i = 0; i < waterSurfaces.Count; i++) {
				((OffsetBitSurface)waterSurfaces[i]).BitSurface.Modified -= new BitSurface.ModifiedHandler(OnWaterSurfaceModified);
			}
			groundSurfaces.Clear();
			waterSurfaces.Clear();
			targetInteractiveObjects.Clear();
			pushableInteractiveObjects.Clear();
			lethalInteractiveObjects.Clear();
			pickupInteractiveObjects.Clear();
			cavemen.Clear();
			caves.Clear();
			projectiles.Clear();
			obstacleCavemenCache.Clear();
			groundSurfaceCacheDirtyClip = new Rectangle(0, 0, size.Width, size.Height);
			groundSurfaceCacheDirty = true;
			waterSurfaceCacheDirtyClip = new Rectangle(0, 0, size.Width, size.Height);
			waterSurfaceCacheDirty = true;
		}

		/// <summary>
		/// Disposing only empties the system through ClearAll, which also detaches this object from
		/// every map's Modified event.
		/// </summary>
		public void Dispose ()
		{
			ClearAll();
		}

		/// <summary>
		/// Rebuilds the ground cache first when it is dirty, so outside callers never scan stale
		/// data.
		/// </summary>
		public bool ScanGroundSurface (Rectangle rect, bool targetBit)
		{
			if (groundSurfaceCacheDirty) {
				UpdateGroundSurfaceCache();
			}
			return groundSurfaceCache.ScanSurface(rect, targetBit);
		}

		/// <summary>
		/// Clears only the dirty rectangle, then ORs every ground map into it, clipped to that
		/// rectangle; pixels outside it keep their earlier combined values.
		/// </summary>
		private void UpdateGroundSurfaceCache ()
		{
			groundSurfaceCache.FillRect(groundSurfaceCacheDirtyClip, false, BitSurface.SET);
			OffsetBitSurface tempSurface = null;
			for (int i = 0; i < groundSurfaces.Count; i++) {
				tempSurface = (OffsetBitSurface)groundSurfaces[i];
				groundSurfaceCache.CombineClipOR(tempSurface.Offset, tempSurface.BitSurface, groundSurfaceCacheDirtyClip);
			}
			groundSurfaceCacheDirty = false;
		}

		/// <summary>
		/// Same rebuild as for ground, with a shortcut for the common case of one water map.
		/// </summary>
		private void UpdateWaterSurfaceCache ()
		{
			// A single map at offset (0,0) with exactly the cache's size is the whole cache, so it
			// is loaded with DirectCopy instead of being cleared and combined.
			if (waterSurfaces.Count == 1) {
				OffsetBitSurface tempSurface = (OffsetBitSurface)waterSurfaces[0];
				if (tempSurface.Offset == Point.Empty && tempSurface.BitSurface.Size == waterSurfaceCache.Size) {
					waterSurfaceCache.DirectCopy(tempSurface.BitSurface);
					return;
				}
			}
			
			waterSurfaceCache.FillRect(waterSurfaceCacheDirtyClip, false, BitSurface.SET);
			OffsetBitSurface tmpBitSurface = null;
			for (int i = 0; i < waterSurfaces.Count; i++) {
				tmpBitSurface = (OffsetBitSurface)waterSurfaces[i];
				waterSurfaceCache.CombineClipOR(tmpBitSurface.Offset, tmpBitSurface.BitSurface, waterSurfaceCacheDirtyClip);
			}
			waterSurfaceCacheDirty = false;
		}
		
		/// <summary>
		/// Rebuilds the obstacle list from the current states. When any caveman has just become an
		/// obstacle, every caveman's stored distance to obstacles is reset to 0, because those
		/// distances were measured against the old list and might otherwise keep the new obstacle
		/// from being tested.
		/// </summary>
		private void UpdateObstacleCavemenCache ()
		{
			// Clear the cache first
			obstacleCavemenCache.Clear();
			
			// Go through the cavemen and each time we found one with Stop Obstacle state we add it
			Caveman caveman = null;
			bool firstUpdate = false;
			for (int i = 0; i < cavemen.Count; i++) {
				caveman = cavemen[i] as Caveman;
				if (caveman.MovementState == CavemanMovementState.StopObstacle) {
					obstacleCavemenCache.Add(caveman);
					// firstUpdateAsObstacle is read and cleared here, so it triggers the reset
					// once per caveman that becomes an obstacle.
					firstUpdate |= caveman.firstUpdateAsObstacle;
					caveman.firstUpdateAsObstacle = false;
				}
			}
			
			// If there is newly added obstacle cavemen we have to reset all the closest distance
			// 		in all the cavemen
			if (firstUpdate) {
				// Zero is below the threshold of 1 that the step routines check, so each caveman's
				// next step recomputes its obstacle distances.
				for (int i = 0; i < cavemen.Count; i++) {
					caveman = cavemen[i] as Caveman;
					caveman.closestDistCavemanX = 0;
					caveman.closestDistCavemanY = 0;
				}
			}
		}

		/// <summary>
		/// Runs step routines until one returns false. A routine returns true only when a handler
		/// changed the movement state and time is left, so dt, passed by reference and reduced by
		/// each routine, carries the leftover into the routine for the new state.
		/// </summary>
		private void UpdateCaveman (float dt, Caveman caveman)
		{
			// A caveman in state None is not moved at all.
			bool cont = (caveman.MovementState != CavemanMovementState.None);
			while (cont) {
				switch (caveman.MovementState) {
					case CavemanMovementState.WalkLeft:
					case CavemanMovementState.WalkRight: {
						cont = UpdateCavemanWalk(ref dt, caveman);
						break;
					}
					case CavemanMovementState.ClimbLeft:
					case CavemanMovementState.ClimbRight: {
						cont = UpdateCavemanClimb(ref dt, caveman);
						break;
					}
					case CavemanMovementState.Fall: {
						cont = UpdateCavemanFall(ref dt, caveman);
						break;
					}
					case CavemanMovementState.GlideLeft:
					case CavemanMovementState.GlideRight: {
						cont = UpdateCavemanGlide(ref dt, caveman);
						break;
					}
					case CavemanMovementState.SoarLeft:
					case CavemanMovementState.SoarRight: {
						cont = UpdateCavemanSoar(ref dt, caveman);
						break;
					}
					case CavemanMovementState.StopClear:
					case CavemanMovementState.StopObstacle: {
						// The stop routine consumes no time; it returns true only when a handler
						// moved the caveman out of a stop state, and then the new state's routine
						// runs with the full remaining dt.
						cont = UpdateCavemanStop(caveman);
						break;
					}
					case CavemanMovementState.None: {
						cont = false;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Moves a projectile one horizontal pixel at a time. After each X pixel the vertical
		/// displacement for that pixel's time slice is computed from the arc formula and applied
		/// pixel by pixel, so the path follows the curve without skipping through thin ground.
		/// TotalDistanceX holds the horizontal distance travelled; its fraction carries sub-pixel
		/// progress between frames.
		/// </summary>
		private void UpdateProjectile (float dt, Projectile projectile)
		{
			#region VARS INITIALIZATION
			bool cont = true;
			// Horizontal budget is the leftover fraction plus |vx|*dt. Example: TotalDistanceX
			// 12.3, |vx| 60, dt 0.05 gives 0.3 + 3 = 3.3, so three pixels are moved and 0.3 is
			// kept.
			float remainingDistanceX = (float)(projectile.TotalDistanceX - Math.Floor(projectile.TotalDistanceX) + Math.Abs(projectile.VelocityHorizontal) * dt);
			float dtperx = 1.0f / Math.Abs(projectile.VelocityHorizontal);
			Point curPoint = projectile.CollisionPoint;
			// The integer part is kept and then increased by one per pixel moved, so it stays a
			// whole pixel count during the loop; the fraction is added back at the end.
			projectile.TotalDistanceX = (float)Math.Floor(projectile.TotalDistanceX);
			
			// If minimum movement then we set dt to zero to prevent furthur computation
			if (remainingDistanceX < 1.0f) {
				// Budgets under one pixel move nothing this frame; the whole amount goes back into
				// TotalDistanceX at the end.
				dt = 0.0f;
			}
			#endregion
			
			#region UPDATE X MOVEMENT
			while (true) {
				// Direction is re-read on every pass because a handler may change the velocity
				// after a collision.
				int dx = (projectile.VelocityHorizontal < 0.0f ? -1 : 1);
				
				// If there is not enough distance to travel or already collided enters here and break
				if (remainingDistanceX < 1.0f || cont == false) {
					break;
				}
				
				// Each pixel moved uses 1/|vx| seconds of the frame's time.
				dt -= dtperx;
				remainingDistanceX -= 1.0f;
				
				// Try to move projectile along X axis according to movement speed
				curPoint.X += dx;
				projectile.CollisionPoint = curPoint;
				// Counted before the checks below so the Y step can derive this pixel's time; a
				// blocked move takes the count back out.
				projectile.TotalDistanceX += 1.0f;
				
				// Check level boundary
				if (curPoint.X < 0 || curPoint.X >= size.Width) {
					// Revert x movement and set collision flag
					curPoint.X -= dx;
					// A blocked pixel is refunded only 0.8 of its budget, so every retry against
					// the boundary costs 0.2 pixel and the loop always ends. Example: budget 2.0
					// drops to 1.0, the move is blocked, and 1.8 is left; the next blocked attempt
					// leaves 1.6.
					remainingDistanceX += 0.8f;
					dt += 0.8f * dtperx;
					projectile.TotalDistanceX -= 1.0f;
					projectile.CollisionPoint = curPoint;

					// With no handler subscribed, a projectile stops at the first boundary or
					// ground pixel it meets.
					if (ProjectileCollision != null) {
						ProjectileCollision(projectile, null, CollisionSurfaceType.Level, ref cont);
					} else {
						cont = false;
					}
					continue;
				}
				
				#region COLLISION WITH SURFACES
				// Check ground collision
				if (CollidesWithGround(curPoint)) {
					// Revert x movement and set collision flag
					curPoint.X -= dx;
					remainingDistanceX += 0.8f;
					dt += 0.8f * dtperx;
					projectile.TotalDistanceX -= 1.0f;
					projectile.CollisionPoint = curPoint;

					if (ProjectileCollision != null) {
						ProjectileCollision(projectile, null, CollisionSurfaceType.Ground, ref cont);
					} else {
						cont = false;
					}
					continue;
				}
				
				// Check water collision
				if (cont && CollidesWithWater(curPoint) && ProjectileCollision != null) {
					// Water does not block; the projectile keeps going unless a handler clears
					// cont.
					ProjectileCollision(projectile, null, CollisionSurfaceType.Water, ref cont);
				}
				
				// Check interactive object collision
				InteractiveObject iobject = null;
				// The target test runs only while both stored closest distances are below 1; this
				// routine never sets these fields itself.
				if (cont && projectile.closestDistIOX < 1 && projectile.closestDistIOY < 1 &&
					CollidesWithInteractiveObject(projectile, out iobject) && ProjectileCollision != null) {
					ProjectileCollision(projectile, iobject, CollisionSurfaceType.NoSurface, ref cont);
				}
				#endregion

				#region UPDATE Y MOVEMENT
				if (cont) {
					// Time since launch is the horizontal distance before this pixel divided by
					// |vx|; TotalDistanceX was already raised for this pixel, hence the minus one.
					// Example: after the increment it is 51, |vx| 100, so time = 50/100 = 0.5
					// seconds.
					float totalTime = (float)Math.Abs((Math.Floor(projectile.TotalDistanceX - 1.0f) / Math.Abs(projectile.VelocityHorizontal)));
					float totalTimeAndUpdateTime = totalTime + dtperx;
					// Displacement at the start and at the end of this pixel's slice; the
					// difference is the vertical move for this pixel. Example: U -50, acceleration
					// 100, time 0.5 gives -12.5, and time 0.51 gives about -12.495, a downward
					// move of about 0.005.
					float curDistanceY = projectile.VelocityU * totalTime + 0.5f * projectile.Acceleration * totalTime * totalTime;
					float newDistanceY = projectile.VelocityU * totalTimeAndUpdateTime + 0.5f * projectile.Acceleration * totalTimeAndUpdateTime * totalTimeAndUpdateTime;
					float remainingDistanceY = newDistanceY - curDistanceY;
					// We don't need to check envelope because we will break either
					// 		when movement is inadequate to travel one pixel OR
					//		a collision has been detected
					
					// Limit the maximum move per frame to prevent going through obstacle
					if (Math.Abs(remainingDistanceY) > projectile.MaxAbsVelocity * dtperx) {
						// Caps the vertical move per horizontal pixel at MaxAbsVelocity times that
						// pixel's time, in both directions, so a steep arc cannot jump over
						// obstacles.
						remainingDistanceY = Math.Sign(remainingDistanceY) * projectile.MaxAbsVelocity * dtperx;
					}
					
					// Add existing movement fraction to distance covered
					remainingDistanceY += projectile.FractionalMovementY;
					// The sign of the total, including the carried fraction, decides the direction
					// of every Y pixel in this slice.
					int dy = (remainingDistanceY < 0.0f) ? -1 : 1;
					while (true) {
						// If there is not enough distance to travel or already collided enters here and break
						if (Math.Abs(remainingDistanceY) < 1.0f || cont == false) {
							break;
						}

						remainingDistanceY -= dy;
						
						// Try to move projectile along Y axis according to movement speed
						curPoint.Y += dy;
						projectile.CollisionPoint = curPoint;
						
						// Check level boundary
						if (curPoint.Y < 0) {
							// Unlike the X boundary, a Y boundary hit clamps the coordinate into
							// the level and refunds 0.8 of the pixel toward the slice's budget.
							curPoint.Y = 0;
							remainingDistanceY += 0.8f * dy;
							projectile.CollisionPoint = curPoint;

							if (ProjectileCollision != null) {
								ProjectileCollision(projectile, null, CollisionSurfaceType.Level, ref cont);
							} else {
								cont = false;
							}
							continue;
						} else if (curPoint.Y >= Size.Height) {
							curPoint.Y = Size.Height - 1;
							remainingDistanceY += 0.8f * dy;
							projectile.CollisionPoint = curPoint;

							if (ProjectileCollision != null) {
								ProjectileCollision(projectile, null, CollisionSurfaceType.Level, ref cont);
							} else {
								cont = false;
							}
							continue;
						}
						
						#region COLLISION WITH SURFACES
						// Check ground collision
						if (CollidesWithGround(curPoint)) {
							// Revert y movement and remove the currently consumed distance
							curPoint.Y -= dy;
							// The refund is signed by dy so it moves the remaining distance back
							// toward the direction of travel.
							remainingDistanceY += 0.8f * dy;
							projectile.CollisionPoint = curPoint;

							if (ProjectileCollision != null) {
								ProjectileCollision(projectile, null, CollisionSurfaceType.Ground, ref cont);
							} else {
								cont = false;
							}
							continue;
						}
						
						// Check water collision
						if (cont && CollidesWithWater(curPoint) && ProjectileCollision != null) {
							ProjectileCollision(projectile, null, CollisionSurfaceType.Water, ref cont);
						}
						
						// Check interactive object collision
						iobject = null;
						if (cont) {
							if (projectile.closestDistIOX < 1) {
								if (projectile.closestDistIOY < 1) {
									if (CollidesWithInteractiveObject(projectile, out iobject)) {
										if (ProjectileCollision != null) {
											ProjectileCollision(projectile, iobject, CollisionSurfaceType.NoSurface, ref cont);
										}
									}
								}
							}
						}
						#endregion
					}
					
					// Add leftover distance to movement distance if any, otherwise set the fraction to zero
					if (Math.Abs(remainingDistanceY) < 1.0f && cont != false) {
						// A leftover under one pixel is carried into the next X pixel's slice;
						// after a stop, or an unfinished slice, the fraction is dropped.
						projectile.FractionalMovementY = remainingDistanceY;
					} else {
						projectile.FractionalMovementY = 0.0f;
					}
				}
				#endregion
			}
			#endregion
			
			#region UPDATE LEFTOVER X MOVEMENT
			// If there is anything leftover then we have reach the destination and we add to 
			// 		the distance travelled
			if (Math.Abs(remainingDistanceX) < 1.0f) {
				if (cont) {
					// Only a projectile still moving keeps its sub-pixel horizontal progress; a
					// stopped one is left at a whole pixel count.
					projectile.TotalDistanceX += remainingDistanceX;
				}
			}
			#endregion
		}
		
		/// <summary>
		/// Moves a walking caveman one pixel sideways per step and snaps its ground point up or
		/// down by at most StepHeight to follow the terrain. Each pixel is checked for water, the
		/// level edge, walls and ledges, then objects, caves and obstacle cavemen. It returns true
		/// only when a handler changed the state and time remains, so UpdateCaveman goes on with
		/// the new state.
		/// </summary>
		private bool UpdateCavemanWalk (ref float dt, Caveman caveman)
		{
			#region VARS INITIALIZATION
			bool cont = true;
			// Budget is the speed times dt plus the fraction carried from the last frame. Example:
			// speed 30, dt 0.1, fraction 0.4 gives 3.4, so three pixels are moved, each using 1/30
			// s, and 0.4 is kept.
			float remainingDistance = caveman.MovementSpeed * dt + caveman.FractionalMovementDistance;
			float dtpermovement = 1.0f / caveman.MovementSpeed;
			Point curPoint = caveman.GroundCollisionPoint;
			bool stillMoving = true;
			
			// If minimum movement then we set dt to zero to prevent furthur computation
			if (remainingDistance < 1.0f) {
				// With dt set to zero, the routine cannot return true this frame, even if a
				// handler changes the state.
				dt = 0.0f;
			}
			#endregion
			
			#region UPDATE X MOVEMENT
			while (true) {
				// Re-read on every pass because any handler in the previous pass may have switched
				// the caveman to another state.
				stillMoving = (caveman.MovementState == CavemanMovementState.WalkLeft || caveman.MovementState == CavemanMovementState.WalkRight);
				int dx = (caveman.MovementState == CavemanMovementState.WalkLeft) ? -1 : 1;
				
				// If there is not enough distance to travel or already collided or no longer
				//		moving enters here and break
				if (remainingDistance < 1.0f || cont == false || stillMoving ==false) {
					// When a handler has changed the state, the loop ends here, and the time still
					// unused is handed back through dt.
					break;
				}
				
				// The pixel's time is charged before its checks; blocked moves refund 0.8 of it
				// below.
				dt = dt - dtpermovement;
				remainingDistance--;
				
				// Try to move Cavemen along X axis according to movement speed
				curPoint.X += dx;
				caveman.GroundCollisionPoint = curPoint;
				
				// Water check
				if (cont && CollidesWithWater(caveman.WaterCollisionPoint) && CavemanSurfaceCollision != null) {
					// Water is tested at the caveman's water point after the move, before the
					// boundary and ground checks.
					CavemanSurfaceCollision(caveman, CollisionSurfaceType.Water, ref cont);
				}
				
				// Check level boundary
					if (curPoint.X < 0 || curPoint.X >= size.Width) {
					// Revert x movement and set collision flag
					curPoint.X -= dx;
					// The level edge refunds 0.8 of the pixel, so repeated blocked attempts still
					// use up the budget and the loop ends.
					remainingDistance += 0.8f;
					dt = dt + 0.8f * dtpermovement;
					caveman.GroundCollisionPoint = curPoint;
					if (CavemanSurfaceCollision != null) {
						CavemanSurfaceCollision(caveman, CollisionSurfaceType.Level, ref cont);
					} else {
						cont = false;
					}
				} else {
					#region COLLISION WITH SURFACES
					// Try to step up or down to overcome any obstacle
					StepResult result = StepUpDown (ref curPoint, caveman.StepHeight);
					if (result != StepResult.Ok) {
						CollisionSurfaceType surfaceType = CollisionSurfaceType.NoSurface;
						
						// If we are NoClearBits then the cave set the flag because just before
						// 		StepUpDown function they have a ground bit so if that bit is cleared
						//		then we have to colide with the ground and revert back the last move
						//		to prevent the move through the ground
						if (result == StepResult.NoClearBits) {
							// The new X is inside ground that is taller than a step, which makes
							// it a wall; the sideways move is undone and the ground event is
							// raised.
							surfaceType = CollisionSurfaceType.Ground;
							curPoint.X -= dx;
							remainingDistance += 0.8f;
							dt = dt + 0.8f * dtpermovement;
						}
						
						// With NoGroundBits the caveman keeps the new X over empty space and the
						// handler gets NoSurface, for example to start a fall.
						caveman.GroundCollisionPoint = curPoint;
						if (CavemanSurfaceCollision != null) {
							CavemanSurfaceCollision(caveman, surfaceType, ref cont);
						} else {
							cont = false;
						}
						// Skips the object, cave and caveman tests for a blocked or unsupported
						// pixel; the loop header then decides whether to go on.
						continue;
					} else {
						// Step succeeded
						caveman.GroundCollisionPoint = curPoint;
					}
					
					// Check potential target interactive object
					InteractiveObject iobject = null;
					// The object test runs only while both stored closest distances are below 1;
					// when nothing is hit, CollidesWithInteractiveObject stores fresh distances.
					if (cont && caveman.closestDistIOX < 1 && caveman.closestDistIOY < 1 &&
						CollidesWithInteractiveObject(caveman, out iobject) && CavemanInteractiveObjectCollision != null) {
						CavemanInteractiveObjectCollision(caveman, iobject, ref cont);
					}
					
					// Check potential cave
					if (cont && caveman.closestDistCaveX < 1 && caveman.closestDistCaveY < 1 &&
						CollidesWithCave(caveman, collidingObjects) && CavemanCaveCollision != null) {
						// collidingObjects is the shared scratch list that CollidesWithCave has
						// just filled; each cave gets one event until a handler clears cont.
						for (int i = 0; i < collidingObjects.Count; i++) {
							CavemanCaveCollision(caveman, (Cave)collidingObjects[i], ref cont);
							if (cont == false) {
								break;
							}
						}
					}
					
					// Check potential obstacle caveman
					if (cont) {
						if (caveman.closestDistCavemanX < 1) {
							if (caveman.closestDistCavemanY < 1) {
								// Same scratch list, this time refilled by
								// CollidesWithObstacleCavemen with every obstacle caveman
								// overlapping this one.
								if (CollidesWithObstacleCavemen(caveman, collidingObjects)) {
									if (CavemanCavemanCollision != null) {
										for (int i = 0; i < collidingObjects.Count; i++) {
											CavemanCavemanCollision(caveman, (Caveman)collidingObjects[i], ref cont);
											if (cont == false) {
												break;
											}
										}
									}
								}
							}
						}
					}
					#endregion
				}
			}
			#endregion

			#region UPDATE LEFTOVER X MOVEMENT
			// Add leftover distance to movement distance if any, otherwise set the fraction to zero
			if (remainingDistance < 1.0f && cont != false && stillMoving != false) {
				// The fraction is kept only when the walk ended because the budget ran out; after
				// a stop or a state change, the next frame starts from zero.
				caveman.FractionalMovementDistance = remainingDistance;
			} else {
				caveman.FractionalMovementDistance = 0.0f;
			}
			#endregion
			// Repeated blocked attempts and rounding can push dt below zero; the clamp keeps it
			// from passing negative time to the next state's routine.
			dt = Math.Max(dt, 0.0f);
			// A stop with cont false, or a walk that is still going on, both end this caveman's
			// update for the frame.
			return cont && !stillMoving && dt > 0.0f;
		}

		/// <summary>
		/// Like walking, but the caveman moves through the air: a ground pixel blocks the sideways
		/// move instead of being stepped over, and every second sideways pixel also moves it one
		/// pixel down, with the full set of checks after that drop.
		/// </summary>
		private bool UpdateCavemanGlide (ref float dt, Caveman caveman)
		{
			#region VARS INITIALIZATION
			bool cont = true;
			// FractionalMovementDistance packs two values: the integer part is the sideways pixels
			// since the last drop, and the fraction is leftover movement. Example: 1.35 gives a
			// budget of 0.35 + speed*dt and a drop counter of 1.
			float remainingDistanceX = (float)(caveman.FractionalMovementDistance - Math.Floor(caveman.FractionalMovementDistance) + caveman.MovementSpeed * dt);
			// Restoring the counter keeps the one-in-two drop rhythm steady across frame
			// boundaries.
			int bitFallCount = (int)(Math.Floor(caveman.FractionalMovementDistance));
			float dtperx = 1.0f / caveman.MovementSpeed;
			Point curPoint = caveman.GroundCollisionPoint;
			bool stillMoving = true;
			
			// If minimum movement then we set dt to zero to prevent furthur computation
			if (remainingDistanceX < 1.0f) {
				dt = 0.0f;
			}
			#endregion
			
			#region UPDATE X MOVEMENT
			while (true) {
				stillMoving = (caveman.MovementState == CavemanMovementState.GlideLeft || caveman.MovementState == CavemanMovementState.GlideRight);
				int dx = (caveman.MovementState == CavemanMovementState.GlideLeft) ? -1 : 1;
				
				// If there is not enough distance to travel or already collided or no longer
				//		moving enters here and break
				if (remainingDistanceX < 1.0f || cont == false || stillMoving ==false) {
					break;
				}
				
				dt = dt - dtperx;
				remainingDistanceX--;
				
				// Try to move Cavemen along X axis according to movement speed
				curPoint.X += dx;
				caveman.GroundCollisionPoint = curPoint;
				
				// Check level boundary
				if (curPoint.X < 0 || curPoint.X >= size.Width) {
					// Revert x movement and set collision flag
					curPoint.X -= dx;
					remainingDistanceX += 0.8f;
					dt = dt + 0.8f * dtperx;
					caveman.GroundCollisionPoint = curPoint;
					if (CavemanSurfaceCollision != null) {
						CavemanSurfaceCollision(caveman, CollisionSurfaceType.Level, ref cont);
					} else {
						cont = false;
					}
					continue;
				}
				
				#region COLLISION WITH SURFACES
				// Try to check ground
				if (CollidesWithGround(curPoint)) {
					// Revert x movement and remove the currently consumed distance
					curPoint.X -= dx;
					// A ground pixel to the side blocks the glide and refunds 0.8 of the pixel, as
					// at the level edge.
					remainingDistanceX += 0.8f;
					dt = dt + 0.8f * dtperx;
					caveman.GroundCollisionPoint = curPoint;
					if (CavemanSurfaceCollision != null) {
						CavemanSurfaceCollision(caveman, CollisionSurfaceType.Ground, ref cont);
					} else {
						cont = false;
					}
					continue;
				}
				
				// Water check
				if (cont && CollidesWithWater(caveman.WaterCollisionPoint) && CavemanSurfaceCollision != null) {
					CavemanSurfaceCollision(caveman, CollisionSurfaceType.Water, ref cont);
				}
				
				// Check potential target interactive object
				InteractiveObject iobject = null;
				if (cont && caveman.closestDistIOX < 1 && caveman.closestDistIOY < 1 &&
					CollidesWithInteractiveObject(caveman, out iobject) && CavemanInteractiveObjectCollision != null) {
					CavemanInteractiveObjectCollision(caveman, iobject, ref cont);
				}

				// Check potential cave
				if (cont && caveman.closestDistCaveX < 1 && caveman.closestDistCaveY < 1 &&
					CollidesWithCave(caveman, collidingObjects) && CavemanCaveCollision != null) {
					for (int i = 0; i < collidingObjects.Count; i++) {
						CavemanCaveCollision(caveman, (Cave)collidingObjects[i], ref cont);
						if (cont == false) {
							break;
						}
					}
				}

				// Check potential obstacle caveman
				if (cont && caveman.closestDistCavemanX < 1 && caveman.closestDistCavemanY < 1 &&
					CollidesWithObstacleCavemen(caveman, collidingObjects) && CavemanCavemanCollision != null) {
					for (int i = 0; i < collidingObjects.Count; i++) {
						CavemanCavemanCollision(caveman, (Caveman)collidingObjects[i], ref cont);
						if (cont == false) {
							break;
						}
					}
				}
				
				// The checks above may have changed the state; the drop is applied only while the
				// caveman is still gliding and not stopped.
				stillMoving = (caveman.MovementState == CavemanMovementState.GlideLeft || caveman.MovementState == CavemanMovementState.GlideRight);
				if (cont && stillMoving) {
					// With the ratio of 2, the counter goes 1, 2 and resets, so the caveman drops
					// on every second sideways pixel.
					bitFallCount++;
					if (bitFallCount >= GLIDE_DIST_HORIZONTAL_PER_VERTICAL) {
						bitFallCount = 0;
						// The drop is committed before its checks, so handlers see the caveman at
						// the lowered position.
						curPoint.Y += 1;
						caveman.GroundCollisionPoint = curPoint;
						if (curPoint.Y >= Size.Height) {
							// Reaching the bottom clamps to the last row and raises a level
							// collision.
							curPoint.Y = Size.Height - 1;
							caveman.GroundCollisionPoint = curPoint;
							if (CavemanSurfaceCollision != null) {
								CavemanSurfaceCollision(caveman, CollisionSurfaceType.Level, ref cont);
							} else {
								cont = false;
							}
						} else if (CollidesWithGround(curPoint)) {
		                    // Landing on ground puts the caveman back on the pixel above it before
		                    // the ground event, so it ends up standing on the surface.
		                    curPoint.Y -= 1;
							caveman.GroundCollisionPoint = curPoint;
							if (CavemanSurfaceCollision != null) {
								CavemanSurfaceCollision(caveman, CollisionSurfaceType.Ground, ref cont);
							} else {
								cont = false;
							}
						} else {
							// Water check
							if (cont && CollidesWithWater(caveman.WaterCollisionPoint) && CavemanSurfaceCollision != null) {
								CavemanSurfaceCollision(caveman, CollisionSurfaceType.Water, ref cont);
							}
		
							// Check potential target interactive object
							iobject = null;
							if (cont && caveman.closestDistIOX < 1 && caveman.closestDistIOY < 1 &&
								CollidesWithInteractiveObject(caveman, out iobject) && CavemanInteractiveObjectCollision != null) {
								CavemanInteractiveObjectCollision(caveman, iobject, ref cont);
							}
							// Check potential cave
							if (cont && caveman.closestDistCaveX < 1 && caveman.closestDistCaveY < 1 &&
								CollidesWithCave(caveman, collidingObjects) && CavemanCaveCollision != null) {
								for (int i = 0; i < collidingObjects.Count; i++) {
									CavemanCaveCollision(caveman, (Cave)collidingObjects[i], ref cont);
									if (cont == false) {
										break;
									}
								}
							}
							// Check potential obstacle caveman
							if (cont) {
								if (caveman.closestDistCavemanX < 1) {
									if (caveman.closestDistCavemanY < 1) {
										if (CollidesWithObstacleCavemen(caveman, collidingObjects)) {
											if (CavemanCavemanCollision != null) {
												for (int i = 0; i < collidingObjects.Count; i++) {
													CavemanCavemanCollision(caveman, (Caveman)collidingObjects[i], ref cont);
													if (cont == false) {
														break;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				#endregion
			}
			#endregion

			#region UPDATE LEFTOVER X MOVEMENT
			// Add leftover distance to movement distance if any, otherwise set the fraction to zero
			if (remainingDistanceX < 1.0f && cont != false && stillMoving != false) {
				// Repacks the drop counter and the leftover fraction for the next frame; any stop
				// or state change clears both.
				caveman.FractionalMovementDistance = bitFallCount + remainingDistanceX;
			} else {
				caveman.FractionalMovementDistance = 0.0f;
			}
			#endregion
			dt = Math.Max(dt, 0.0f);
			return cont && !stillMoving && dt > 0.0f;
		}

		/// <summary>
		/// Moves a soaring caveman along the fixed SOAR arc: one sideways pixel at a time, with the
		/// vertical move for that pixel's time slice then applied pixel by pixel with full checks.
		/// The integer part of FractionalMovementDistance counts the sideways pixels since the soar
		/// began and sets the time on the arc; FractionalSoarMovementDistanceY carries the vertical
		/// sub-pixel rest.
		/// </summary>
		private bool UpdateCavemanSoar (ref float dt, Caveman caveman)
		{
			#region VARS INITIALIZATION
			bool cont = true;
			// Only the fraction becomes part of the budget; the integer part is the arc position,
			// not distance still to travel.
			float remainingDistanceX = (float)(caveman.FractionalMovementDistance - Math.Floor(caveman.FractionalMovementDistance) + caveman.MovementSpeed * dt);
			float dtperx = 1.0f / caveman.MovementSpeed;
			Point curPoint = caveman.GroundCollisionPoint;
			bool stillMoving = true;
			
			// Keeps just the pixel count during the loop; the horizontal leftover is added back at
			// the end.
			caveman.FractionalMovementDistance = (float)Math.Floor(caveman.FractionalMovementDistance);
			
			// If minimum movement then we set dt to zero to prevent furthur computation
			if (remainingDistanceX < 1.0f) {
				dt = 0.0f;
			}
			#endregion
			
			#region UPDATE X MOVEMENT
			while (true) {
				stillMoving = (caveman.MovementState == CavemanMovementState.SoarLeft || caveman.MovementState == CavemanMovementState.SoarRight);
				int dx = (caveman.MovementState == CavemanMovementState.SoarLeft) ? -1 : 1;
				
				// If there is not enough distance to travel or already collided or no longer
				//		moving enters here and break
				if (remainingDistanceX < 1.0f || cont == false || stillMoving ==false) {
					break;
				}
				
				dt = dt - dtperx;
				remainingDistanceX--;
				
				// Try to move Cavemen along X axis according to movement speed
				curPoint.X += dx;
				caveman.GroundCollisionPoint = curPoint;
				
				// Each pixel moved advances the arc position; blocked moves take it back so the
				// arc follows only real progress.
				caveman.FractionalMovementDistance += 1.0f;
				
				// Check level boundary
				if (curPoint.X < 0 || curPoint.X >= size.Width) {
					// Revert x movement and set collision flag
					curPoint.X -= dx;
					remainingDistanceX += 0.8f;
					dt = dt + 0.8f * dtperx;
					// Undoing the count keeps the arc time tied to pixels actually travelled.
					caveman.FractionalMovementDistance -= 1.0f;
					caveman.GroundCollisionPoint = curPoint;
					if (CavemanSurfaceCollision != null) {
						CavemanSurfaceCollision(caveman, CollisionSurfaceType.Level, ref cont);
					} else {
						cont = false;
					}
					continue;
				}
				
				#region COLLISION WITH SURFACES
				// Try to check ground
				if (CollidesWithGround(curPoint)) {
					// Revert x movement and remove the currently consumed distance
					curPoint.X -= dx;
					remainingDistanceX += 0.8f;
					dt = dt + 0.8f * dtperx;
					caveman.FractionalMovementDistance -= 1.0f;
					caveman.GroundCollisionPoint = curPoint;
					if (CavemanSurfaceCollision != null) {
						CavemanSurfaceCollision(caveman, CollisionSurfaceType.Ground, ref cont);
					} else {
						cont = false;
					}
					continue;
				}
				
				// Water check
				if (cont && CollidesWithWater(caveman.WaterCollisionPoint) && CavemanSurfaceCollision != null) {
					CavemanSurfaceCollision(caveman, CollisionSurfaceType.Water, ref cont);
				}
				
				// Check potential target interactive object
				InteractiveObject iobject = null;
				if (cont && caveman.closestDistIOX < 1 && caveman.closestDistIOY < 1 &&
					CollidesWithInteractiveObject(caveman, out iobject) && CavemanInteractiveObjectCollision != null) {
					CavemanInteractiveObjectCollision(caveman, iobject, ref cont);
				}

				// Check potential cave
				if (cont && caveman.closestDistCaveX < 1 && caveman.closestDistCaveY < 1 &&
					CollidesWithCave(caveman, collidingObjects) && CavemanCaveCollision != null) {
					for (int i = 0; i < collidingObjects.Count; i++) {
						CavemanCaveCollision(caveman, (Cave)collidingObjects[i], ref cont);
						if (cont == false) {
							break;
						}
					}
				}

				// Check potential obstacle caveman
				if (cont && caveman.closestDistCavemanX < 1 && caveman.closestDistCavemanY < 1 &&
					CollidesWithObstacleCavemen(caveman, collidingObjects) && CavemanCavemanCollision != null) {
					for (int i = 0; i < collidingObjects.Count; i++) {
						CavemanCavemanCollision(caveman, (Caveman)collidingObjects[i], ref cont);
						if (cont == false) {
							break;
						}
					}
				}
				
				// Update the Y position
				stillMoving = (caveman.MovementState == CavemanMovementState.SoarLeft || caveman.MovementState == CavemanMovementState.SoarRight);
				if (cont && stillMoving) {
					// Time on the arc is the pixels travelled before this one divided by the
					// speed. Example: speed 40 and a count of 41 give 40/40 = 1 second.
					float time = (float)Math.Abs(Math.Floor(caveman.FractionalMovementDistance - 1.0f) / caveman.MovementSpeed);
					float timeAndDT = time + dtperx;
					// Example at speed 40: time 1.0 gives -40 + 20 = -20, and time 1.025 gives
					// about -19.99, so at one second the caveman is at the top of the arc and
					// starts to come down.
					float curDistanceY = SOAR_U * time + 0.5f * SOAR_A * time * time;
					float newDistanceY = SOAR_U * timeAndDT + 0.5f * SOAR_A * timeAndDT * timeAndDT;
		
					// Math.Min caps only downward moves, at SOAR_MAX_V times the pixel's time
					// (50/40 = 1.25 at speed 40); upward moves pass unchanged.
					float remainingDistanceY = Math.Min(SOAR_MAX_V * dtperx, newDistanceY - curDistanceY);
					
					// Adding the carried Y fraction lets the many tiny slices near the top of the
					// arc add up to whole pixels.
					remainingDistanceY += caveman.FractionalSoarMovementDistanceY;
					int dy = (remainingDistanceY < 0.0f) ? -1 : 1;
					while (true) {
						// If there is not enough distance to travel or already collided or no longer
						//		moving enters here and break
						stillMoving = (caveman.MovementState == CavemanMovementState.SoarLeft || caveman.MovementState == CavemanMovementState.SoarRight);
						if (Math.Abs(remainingDistanceY) < 1.0f || cont == false || stillMoving == false) {
							break;
						}
		
						remainingDistanceY -= dy;
						
						// Try to move Cavemen along Y axis according to movement speed
						curPoint.Y += dy;
						caveman.GroundCollisionPoint = curPoint;
						
						// Check level boundary
						if (curPoint.Y < 0) {
							curPoint.Y = 0;
							remainingDistanceY += 0.8f * dy;
							caveman.GroundCollisionPoint = curPoint;
							if (CavemanSurfaceCollision != null) {
								CavemanSurfaceCollision(caveman, CollisionSurfaceType.Level, ref cont);
							} else {
								cont = false;
							}
							continue;
						} else if (curPoint.Y >= Size.Height) {
							curPoint.Y = Size.Height - 1;
							remainingDistanceY += 0.8f * dy;
							caveman.GroundCollisionPoint = curPoint;
							if (CavemanSurfaceCollision != null) {
								CavemanSurfaceCollision(caveman, CollisionSurfaceType.Level, ref cont);
							} else {
								cont = false;
							}
							continue;
						}
						
						#region COLLISION WITH SURFACES
						// Try to check ground
						if (CollidesWithGround(curPoint)) {
							// Revert y movement and remove the currently consumed distance
							curPoint.Y -= dy;
							remainingDistanceY += 0.8f * dy;
							caveman.GroundCollisionPoint = curPoint;
							if (CavemanSurfaceCollision != null) {
								CavemanSurfaceCollision(caveman, CollisionSurfaceType.Ground, ref cont);
							} else {
								cont = false;
							}
							continue;
						}
						
						// Water check
						if (cont && CollidesWithWater(caveman.WaterCollisionPoint) && CavemanSurfaceCollision != null) {
							CavemanSurfaceCollision(caveman, CollisionSurfaceType.Water, ref cont);
						}
						
						// Check potential target interactive object
						iobject = null;
						if (cont && caveman.closestDistIOX < 1 && caveman.closestDistIOY < 1 &&
							CollidesWithInteractiveObject(caveman, out iobject) && CavemanInteractiveObjectCollision != null) {
							CavemanInteractiveObjectCollision(caveman, iobject, ref cont);
						}
		
						// Check potential cave
						if (cont && caveman.closestDistCaveX < 1 && caveman.closestDistCaveY < 1 &&
							CollidesWithCave(caveman, collidingObjects) && CavemanCaveCollision != null) {
							for (int i = 0; i < collidingObjects.Count; i++) {
								CavemanCaveCollision(caveman, (Cave)collidingObjects[i], ref cont);
								if (cont == false) {
									break;
								}
							}
						}
		
						// Check potential obstacle caveman
						if (cont) {
							if (caveman.closestDistCavemanX < 1) {
								if (caveman.closestDistCavemanY < 1) {
									if (CollidesWithObstacleCavemen(caveman, collidingObjects)) {
										if (CavemanCavemanCollision != null) {
											for (int i = 0; i < collidingObjects.Count; i++) {
												CavemanCavemanCollision(caveman, (Caveman)collidingObjects[i], ref cont);
												if (cont == false) {
													break;
												}
											}
										}
									}
								}
							}
						}
						#endregion
					}
					
					// Add leftover distance to movement distance if any, otherwise set the fraction to zero
					if (Math.Abs(remainingDistanceY) < 1.0f && cont != false && stillMoving != false) {
						// The Y fraction survives only while the soar goes on without a stop.
						caveman.FractionalSoarMovementDistanceY = remainingDistanceY;
					} else {
						caveman.FractionalSoarMovementDistanceY = 0.0f;
					}
				}
				#endregion
			}
			#endregion
			
			#region UPDATE LEFTOVER X MOVEMENT
			// Add leftover distance to movement distance if any, otherwise set the fraction to zero
			if (Math.Abs(remainingDistanceX) < 1.0f && stillMoving != false && cont != false) {
				// The horizontal fraction is added to the pixel count, giving the packed value the
				// next frame splits apart again.
				caveman.FractionalMovementDistance += remainingDistanceX;
			} else if (stillMoving == false) {
				// Leaving the soar state resets the arc; a stop that keeps the soar state leaves
				// the count unchanged, so the arc resumes at the same point.
				caveman.FractionalMovementDistance = 0.0f;
			}
			#endregion
			dt = Math.Max(dt, 0.0f);
			return cont && !stillMoving && dt > 0.0f;
		}

		/// <summary>
		/// Moves a climbing caveman up one pixel at a time, then shifts it sideways to stay against
		/// the wall, as StepUpDown does vertically for walking. An overhang blocks the climb and
		/// the wall's top ends it, each reported to the surface handler.
		/// </summary>
		private bool UpdateCavemanClimb (ref float dt, Caveman caveman)
		{
			#region VARS INITIALIZATION
			bool cont = true;
			float remainingDistance = caveman.MovementSpeed * dt + caveman.FractionalMovementDistance;
			float dtpermovement = 1.0f / caveman.MovementSpeed;
			Point curPoint = caveman.GroundCollisionPoint;
			bool stillMoving = true;
			
			// If minimum movement then we set dt to zero to prevent furthur computation
			if (remainingDistance < 1.0f) {
				dt = 0.0f;
			}
			#endregion
			
			#region UPDATE Y MOVEMENT
			while (true) {
				// If there is not enough distance to travel or already collided or no longer
				//		moving enters here and break
				stillMoving = (caveman.MovementState == CavemanMovementState.ClimbLeft || caveman.MovementState == CavemanMovementState.ClimbRight);
				if (remainingDistance < 1.0f || cont == false || stillMoving == false) {
					break;
				}
				
				dt = dt - dtpermovement;
				remainingDistance--;
				
				// Try to move Cavemen along Y axis according to movement speed
				curPoint.Y -= 1;
				// Climbing always moves toward smaller Y, upward, whichever side the wall is on.
				caveman.GroundCollisionPoint = curPoint;
				
				// Check level boundary
				if (curPoint.Y < 0) {
					// The top edge clamps to row 0 and raises a level event; no sideways
					// adjustment is tried there.
					curPoint.Y = 0;
					remainingDistance += 0.8f;
					dt = dt + 0.8f * dtpermovement;
					caveman.GroundCollisionPoint = curPoint;
					if (CavemanSurfaceCollision != null) {
						CavemanSurfaceCollision(caveman, CollisionSurfaceType.Level, ref cont);
					} else {
						cont = false;
					}
				} else {
					// Try to move up or down to conitnue movement OR find the ground and press forward
					StepResult result;
					// ClimbLeft keeps the caveman against a wall to its left, ClimbRight against
					// one to its right; each probe scans away from the wall to get out of ground
					// and toward it to find the wall.
					if (caveman.MovementState == CavemanMovementState.ClimbLeft) {
						result = ClimbStepLeft (ref curPoint, caveman.StepHeight);
					} else {
						result = ClimbStepRight (ref curPoint, caveman.StepHeight);
					}
					if (result != StepResult.Ok) {
						CollisionSurfaceType surfaceType = CollisionSurfaceType.NoSurface;
						
						// If we are NoClearBits then the cave set the flag because just before
						// 		StepUpDown function they have a ground bit so if that bit is cleared
						//		then we have to colide with the ground and revert back the last move
						//		to prevent the move through the ground
						if (result == StepResult.NoClearBits) {
							surfaceType = CollisionSurfaceType.Ground;
							// NoClearBits means solid ground above with no clear pixel within
							// StepHeight sideways, that is an overhang, so the upward move is
							// undone.
							curPoint.Y += 1;
							remainingDistance += 0.8f;
							dt = dt + 0.8f * dtpermovement;
						}
						
						// NoGroundBits means the wall has ended beside the raised point; the
						// caveman stays there and the handler gets NoSurface.
						caveman.GroundCollisionPoint = curPoint;
						if (CavemanSurfaceCollision != null) {
							CavemanSurfaceCollision(caveman, surfaceType, ref cont);
						} else {
							cont = false;
						}
						continue;
					} else {
						// Step succeeded
						caveman.GroundCollisionPoint = curPoint;
						
						// Water check
						if (cont && CollidesWithWater(caveman.WaterCollisionPoint) && CavemanSurfaceCollision != null) {
							CavemanSurfaceCollision(caveman, CollisionSurfaceType.Water, ref cont);
						}
						
						// Check potential target interactive object
						InteractiveObject iobject = null;
						if (cont && caveman.closestDistIOX < 1 && caveman.closestDistIOY < 1 &&
							CollidesWithInteractiveObject(caveman, out iobject) && CavemanInteractiveObjectCollision != null) {
							CavemanInteractiveObjectCollision(caveman, iobject, ref cont);
						}

						// Check potential cave
						if (cont && caveman.closestDistCaveX < 1 && caveman.closestDistCaveY < 1 &&
							CollidesWithCave(caveman, collidingObjects) && CavemanCaveCollision != null) {
							for (int i = 0; i < collidingObjects.Count; i++) {
								CavemanCaveCollision(caveman, (Cave)collidingObjects[i], ref cont);
								if (cont == false) {
									break;
								}
							}
						}

						// Check potential obstacle caveman
						if (cont) {
							if (caveman.closestDistCavemanX < 1) {
								if (caveman.closestDistCavemanY < 1) {
									if (CollidesWithObstacleCavemen(caveman, collidingObjects)) {
										if (CavemanCavemanCollision != null) {
											for (int i = 0; i < collidingObjects.Count; i++) {
												CavemanCavemanCollision(caveman, (Caveman)collidingObjects[i], ref cont);
												if (cont == false) {
													break;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			#endregion

			#region UPDATE LEFTOVER X MOVEMENT
			// Add leftover distance to movement distance if any, otherwise set the fraction to zero
			if (remainingDistance < 1.0f && cont != false && stillMoving != false) {
				caveman.FractionalMovementDistance = remainingDistance;
			} else {
				caveman.FractionalMovementDistance = 0.0f;
			}
			#endregion
			dt = Math.Max(dt, 0.0f);
			return cont && !stillMoving && dt > 0.0f;
		}

		/// <summary>
		/// Moves a falling caveman straight down one pixel at a time until ground, the bottom edge
		/// or a handler stops it; the speed comes from the caveman as a constant rate, with no
		/// acceleration here.
		/// </summary>
		private bool UpdateCavemanFall (ref float dt, Caveman caveman)
		{
			#region VARS INITIALIZATION
			bool cont = true;
			float remainingDistance = caveman.MovementSpeed * dt + caveman.FractionalMovementDistance;
			float dtpermovement = 1.0f / caveman.MovementSpeed;
			Point curPoint = caveman.GroundCollisionPoint;
			bool stillMoving = true;
			
			// If minimum movement then we set dt to zero to prevent furthur computation
			if (remainingDistance < 1.0f) {
				dt = 0.0f;
			}
			#endregion
			
			#region UPDATE Y MOVEMENT
			while (true) {
				// If there is not enough distance to travel or already collided or no longer
				//		moving enters here and break
				stillMoving = (caveman.MovementState == CavemanMovementState.Fall);
				if (remainingDistance < 1.0f || cont == false || stillMoving == false) {
					break;
				}
				
				dt = dt - dtpermovement;
				remainingDistance--;
				
				// Try to move Cavemen along Y axis according to movement speed
				curPoint.Y += 1;
				// Water is checked at the new point before ground, so falling into water reports
				// it even when ground lies below.
				caveman.GroundCollisionPoint = curPoint;

				// Water check
				if (cont && CollidesWithWater(caveman.WaterCollisionPoint) && CavemanSurfaceCollision != null) {
					CavemanSurfaceCollision(caveman, CollisionSurfaceType.Water, ref cont);
				}
				
				// Check level boundary
				if (curPoint.Y >= Size.Height) {
					// The bottom edge clamps to the last row and raises a level collision.
					curPoint.Y = Size.Height - 1;
					remainingDistance += 0.8f;
					dt = dt + 0.8f * dtpermovement;
					caveman.GroundCollisionPoint = curPoint;
					if (CavemanSurfaceCollision != null) {
						CavemanSurfaceCollision(caveman, CollisionSurfaceType.Level, ref cont);
					} else {
						cont = false;
					}
				} else if (CollidesWithGround(curPoint)) {
					// Revert y movement and remove the currently consumed distance
					curPoint.Y -= 1;
					// Landing undoes the last pixel so the caveman stands on the pixel just above
					// the ground.
					remainingDistance += 0.8f;
					dt = dt + 0.8f * dtpermovement;
					caveman.GroundCollisionPoint = curPoint;
					if (CavemanSurfaceCollision != null) {
						CavemanSurfaceCollision(caveman, CollisionSurfaceType.Ground, ref cont);
					} else {
						cont = false;
					}
					// After a landing the loop goes back to its header; the landing handler
					// normally changes the state, which ends the fall and hands back the unused
					// time.
					continue;
				} else {
					// Check potential target interactive object
					InteractiveObject iobject = null;
					if (cont && caveman.closestDistIOX < 1 && caveman.closestDistIOY < 1 &&
						CollidesWithInteractiveObject(caveman, out iobject) && CavemanInteractiveObjectCollision != null) {
						CavemanInteractiveObjectCollision(caveman, iobject, ref cont);
					}
					// Check potential cave
					if (cont && caveman.closestDistCaveX < 1 && caveman.closestDistCaveY < 1 &&
						CollidesWithCave(caveman, collidingObjects) && CavemanCaveCollision != null) {
						for (int i = 0; i < collidingObjects.Count; i++) {
							CavemanCaveCollision(caveman, (Cave)collidingObjects[i], ref cont);
							if (cont == false) {
								break;
							}
						}
					}
					// Check potential obstacle caveman
					if (cont) {
						if (caveman.closestDistCavemanX < 1) {
							if (caveman.closestDistCavemanY < 1) {
								if (CollidesWithObstacleCavemen(caveman, collidingObjects)) {
									if (CavemanCavemanCollision != null) {
										for (int i = 0; i < collidingObjects.Count; i++) {
											CavemanCavemanCollision(caveman, (Caveman)collidingObjects[i], ref cont);
											if (cont == false) {
												break;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			#endregion

			#region UPDATE LEFTOVER X MOVEMENT
			// Add leftover distance to movement distance if any, otherwise set the fraction to zero
			if (remainingDistance < 1.0f && cont != false && stillMoving != false) {
				caveman.FractionalMovementDistance = remainingDistance;
			} else {
				caveman.FractionalMovementDistance = 0.0f;
			}
			#endregion
			dt = Math.Max(dt, 0.0f);
			return cont && !stillMoving && dt > 0.0f;
		}

		/// <summary>
		/// Handles a stopped caveman, which uses no time: re-fits it to the terrain in case the
		/// ground under it changed, raises NoSurface when nothing supports it, and runs the same
		/// water, object, cave and obstacle checks as a moving caveman.
		/// </summary>
		private bool UpdateCavemanStop (Caveman caveman)
		{
			#region VARS INITIALIZATION
			bool cont = true;
			Point curPoint = caveman.GroundCollisionPoint;
			bool stillMoving = (caveman.MovementState == CavemanMovementState.StopClear || caveman.MovementState == CavemanMovementState.StopObstacle);
			#endregion
			
			#region CHECK FOR IF CAVEMEN AT STOP STATE NEEDS TO BE DISLODGED
			if (stillMoving) {
				// Try to step up or down to overcome any obstacle
				StepResult result = StepUpDown (ref curPoint, caveman.StepHeight);
				// Ground gone from under the caveman is reported as NoSurface so a handler can
				// start a fall; NoClearBits leaves the caveman where it is.
				if (result == StepResult.NoGroundBits) {
					if (CavemanSurfaceCollision != null) {
						CavemanSurfaceCollision(caveman, CollisionSurfaceType.NoSurface, ref cont);
					} else {
						cont = false;
					}
				} else if (result == StepResult.Ok) {
					caveman.GroundCollisionPoint = curPoint;
				}
				
				// Water check
				if (cont && CollidesWithWater(caveman.WaterCollisionPoint) && CavemanSurfaceCollision != null) {
					CavemanSurfaceCollision(caveman, CollisionSurfaceType.Water, ref cont);
				}
				
				// Check potential target interactive object
				InteractiveObject iobject = null;
				if (cont && caveman.closestDistIOX < 1 && caveman.closestDistIOY < 1 &&
					CollidesWithInteractiveObject(caveman, out iobject) && CavemanInteractiveObjectCollision != null) {
					CavemanInteractiveObjectCollision(caveman, iobject, ref cont);
				}

				// Check potential cave
				if (cont && caveman.closestDistCaveX < 1 && caveman.closestDistCaveY < 1 &&
					CollidesWithCave(caveman, collidingObjects) && CavemanCaveCollision != null) {
					for (int i = 0; i < collidingObjects.Count; i++) {
						CavemanCaveCollision(caveman, (Cave)collidingObjects[i], ref cont);
						if (cont == false) {
							break;
						}
					}
				}

				// Check potential obstacle caveman
				if (cont && caveman.closestDistCavemanX < 1 && caveman.closestDistCavemanY < 1 &&
					CollidesWithObstacleCavemen(caveman, collidingObjects) && CavemanCavemanCollision != null) {
					for (int i = 0; i < collidingObjects.Count; i++) {
						CavemanCavemanCollision(caveman, (Caveman)collidingObjects[i], ref cont);
						if (cont == false) {
							break;
						}
					}
				}
			}
			#endregion
			
			stillMoving = (caveman.MovementState == CavemanMovementState.StopClear || caveman.MovementState == CavemanMovementState.StopObstacle);
			// Returns true only when a handler moved the caveman into a moving state, so
			// UpdateCaveman runs that state's routine with the frame's time.
			return cont && !stillMoving;
		}

		/// <summary>
		/// Points outside the cache count as no ground; the step routines check the level
		/// boundaries separately.
		/// </summary>
		private bool CollidesWithGround (Point point)
		{
			return groundSurfaceCache.IsOnSurface(point) ? groundSurfaceCache[point] : false;
		}
		
		/// <summary>
		/// As for ground, points outside the cache report no water.
		/// </summary>
		private bool CollidesWithWater (Point point)
		{
			return waterSurfaceCache.IsOnSurface(point) ? waterSurfaceCache[point] : false;
		}

		/// <summary>
		/// Tests the caveman against lethal objects (the caveman's centre inside the object's
		/// collision box), then pickups (box overlap), then pushables (box overlap, only for
		/// cavemen with the Pusher ability). The first hit is returned at once. When nothing is
		/// hit, the smallest gap on each axis over all objects tested is stored in closestDistIOX
		/// and closestDistIOY; the two minima can come from different objects.
		/// </summary>
		private bool CollidesWithInteractiveObject (Caveman caveman, out InteractiveObject collisionObject)
		{
			collisionObject = null;
			int dist = 0;
			int newClosestDistIOX = int.MaxValue;
			int newClosestDistIOY = int.MaxValue;
			Size cavemanSize = caveman.Size;
			
			#region LETHAL COLLISION CHECK
			Size ioSize;
			InteractiveObject tmpIO = null;
			int i;
			for (i = 0; i < lethalInteractiveObjects.Count; i++) {
				tmpIO = lethalInteractiveObjects[i] as InteractiveObject;
				ioSize = tmpIO.Size;
				// Gap along X between the two boxes taken from Position and Size. Example: caveman
				// at 10 with width 8 and object at 30: 10 - 30 = -20, giving 20 - 8 = 12. Caveman
				// at 40 with object width 5: 40 - 30 - 5 = 5.
				dist = caveman.Position.X - tmpIO.Position.X;
				if (dist < 0) {
					dist = -dist - cavemanSize.Width;
				} else {
					dist -= ioSize.Width;
				}
				// Overlap on this axis gives a negative gap, which is stored as 0 so the next step
				// tests again.
				if (dist < 0) {
					newClosestDistIOX = 0;
				} else if (dist < newClosestDistIOX) {
					newClosestDistIOX = dist;
				}
				dist = caveman.Position.Y - tmpIO.Position.Y;
				if (dist < 0) {
					dist = -dist - cavemanSize.Height;
				} else {
					dist -= ioSize.Height;
				}
				if (dist < 0) {
					newClosestDistIOY = 0;
				} else if (dist < newClosestDistIOY) {
					newClosestDistIOY = dist;
				}
				// Only the caveman's centre point counts against lethal objects, so a caveman can
				// overlap a lethal box slightly without being hit.
				if (tmpIO.CollisionBox.CollideWithPoint(caveman.Centre)) {
					collisionObject = tmpIO;
					return true;
				}
			}
			#endregion

			#region PICKUP COLLISION CHECK
			tmpIO = null;
			for (i = 0; i < pickupInteractiveObjects.Count; i++) {
				tmpIO = pickupInteractiveObjects[i] as InteractiveObject;
				ioSize = tmpIO.Size;
				dist = caveman.Position.X - tmpIO.Position.X;
				if (dist < 0) {
					dist = -dist - cavemanSize.Width;
				} else {
					dist -= ioSize.Width;
				}
				if (dist < 0) {
					newClosestDistIOX = 0;
				} else if (dist < newClosestDistIOX) {
					newClosestDistIOX = dist;
				}
				dist = caveman.Position.Y - tmpIO.Position.Y;
				if (dist < 0) {
					dist = -dist - cavemanSize.Height;
				} else {
					dist -= ioSize.Height;
				}
				if (dist < 0) {
					newClosestDistIOY = 0;
				} else if (dist < newClosestDistIOY) {
					newClosestDistIOY = dist;
				}
				// Pickups need only the two boxes to overlap.
				if (caveman.BoundingBoxRef.CollideWithBox(tmpIO.CollisionBox)) {
					collisionObject = tmpIO;
					return true;
				}
			}
			#endregion
			
			#region PUSHABLE COLLISION CHECK
			Pushable pushable = null;
			for (i = 0; i < pushableInteractiveObjects.Count; i++) {
				pushable = pushableInteractiveObjects[i] as Pushable;
				// Pushables in a final left or right state are skipped entirely; they do not count
				// toward the closest distances either.
				if (pushable.CurrentState == Pushable.State.FinalLeft || pushable.CurrentState == Pushable.State.FinalRight) {
					continue;
				}
				ioSize = pushable.Size;
				dist = caveman.Position.X - pushable.Position.X;
				if (dist < 0) {
					dist = -dist - cavemanSize.Width;
				} else {
					dist -= ioSize.Width;
				}
				if (dist < 0) {
					newClosestDistIOX = 0;
				} else if (dist < newClosestDistIOX) {
					newClosestDistIOX = dist;
				}
				dist = caveman.Position.Y - pushable.Position.Y;
				if (dist < 0) {
					dist = -dist - cavemanSize.Height;
				} else {
					dist -= ioSize.Height;
				}
				if (dist < 0) {
					newClosestDistIOY = 0;
				} else if (dist < newClosestDistIOY) {
					newClosestDistIOY = dist;
				}
				// A pushable counts as hit only for a caveman with the Pusher ability; for any
				// other caveman it still counts toward the distances.
				if (caveman.HasAbility(Caveman.Ability.Pusher) && caveman.BoundingBoxRef.CollideWithBox(pushable.CollisionBox)) {
					collisionObject = pushable;
					return true;
				}
			}
			#endregion
		
			// The stored distances change only when at least one object was measured; with no
			// objects at all, the old values stay.
			if (newClosestDistIOX < int.MaxValue) {
				caveman.closestDistIOX = newClosestDistIOX;
			} if (newClosestDistIOY < int.MaxValue) {
				caveman.closestDistIOY = newClosestDistIOY;
			}
			return false;
		}
				
		/// <summary>
		/// Projectiles are tested only against target objects, using the single collision point;
		/// the first target whose box contains it is returned.
		/// </summary>
		private bool CollidesWithInteractiveObject (Projectile projectile, out InteractiveObject collisionObject)
		{
			Point point = projectile.CollisionPoint;
			collisionObject = null;
			
			#region TARGET COLLISION CHECK
			InteractiveObject tmpIO = null;
			for (int i = 0; i < targetInteractiveObjects.Count; i++) {
				tmpIO = (InteractiveObject)targetInteractiveObjects[i];
				if (tmpIO.CollisionBox.CollideWithPoint(point)) {
					collisionObject = tmpIO;
					return true;
				}
			}
			#endregion
			return false;
		}
		
		/// <summary>
		/// Fills collisionObjects with every obstacle caveman whose box overlaps this caveman's.
		/// Distances are measured only until the first overlap is found and are stored only when
		/// there is no overlap at all.
		/// </summary>
		private bool CollidesWithObstacleCavemen (Caveman caveman, ArrayList collisionObjects)
		{
			// Reset up all variables
			collisionObjects.Clear();
			int dist = 0;
			int newClosestDistCavemanX = int.MaxValue;
			int newClosestDistCavemanY = int.MaxValue;
			Size cavemanSize = caveman.Size;
			
			Caveman tmpCaveman = null;
			Size curCavemanSize;
			for (int i = 0; i < obstacleCavemenCache.Count; i++) {
				tmpCaveman = (Caveman)obstacleCavemenCache[i];
				// Once an overlap has been found, the remaining obstacles are only tested for
				// overlap, since the distances will not be stored.
				if (collisionObjects.Count < 1) {
					curCavemanSize = tmpCaveman.Size;
					dist = caveman.Position.X - tmpCaveman.Position.X;
					if (dist < 0) {
						dist = -dist - cavemanSize.Width;
					} else {
						dist -= curCavemanSize.Width;
					}
					if (dist < 0) {
						newClosestDistCavemanX = 0;
					} else if (dist < newClosestDistCavemanX) {
						newClosestDistCavemanX = dist;
					}
					dist = caveman.Position.Y - tmpCaveman.Position.Y;
					if (dist < 0) {
						dist = -dist - cavemanSize.Height;
					} else {
						dist -= curCavemanSize.Height;
					}
					if (dist < 0) {
						newClosestDistCavemanY = 0;
					} else if (dist < newClosestDistCavemanY) {
						newClosestDistCavemanY = dist;
					}
				}
				if (caveman.BoundingBoxRef.CollideWithBox(tmpCaveman.BoundingBoxRef)) {
					collisionObjects.Add(tmpCaveman);
				}
			}
			// An overlap leaves the stored distances unchanged; with no obstacles at all, the old
			// values also stay.
			if (collisionObjects.Count < 1) {
				if (newClosestDistCavemanX < int.MaxValue) {
					caveman.closestDistCavemanX = newClosestDistCavemanX;
				} if (newClosestDistCavemanY < int.MaxValue) {
					caveman.closestDistCavemanY = newClosestDistCavemanY;
				}
			}
			return collisionObjects.Count > 0;
		}
		
		/// <summary>
		/// Fills collisionObjects with every cave whose bounding box overlaps the caveman's,
		/// measuring the closest gap on each axis to every cave, and stores the gaps only when no
		/// cave overlaps.
		/// </summary>
		private bool CollidesWithCave (Caveman caveman, ArrayList collisionObjects)
		{
			// Reset up all variables
			collisionObjects.Clear();
			int dist = 0;
			int newClosestDistCaveX = int.MaxValue;
			int newClosestDistCaveY = int.MaxValue;
			Size cavemanSize = caveman.Size;
			
			Cave tmpCave = null;
			Size curCaveSize;
			for (int i = 0; i < caves.Count; i++) {
				tmpCave = (Cave)caves[i];
				curCaveSize = tmpCave.Size;
				dist = caveman.Position.X - tmpCave.Position.X;
				if (dist < 0) {
					dist = -dist - cavemanSize.Width;
				} else {
					dist -= curCaveSize.Width;
				}
				if (dist < 0) {
					newClosestDistCaveX = 0;
				} else if (dist < newClosestDistCaveX) {
					newClosestDistCaveX = dist;
				}
				dist = caveman.Position.Y - tmpCave.Position.Y;
				if (dist < 0) {
					dist = -dist - cavemanSize.Height;
				} else {
					dist -= curCaveSize.Height;
				}
				if (dist < 0) {
					newClosestDistCaveY = 0;
				} else if (dist < newClosestDistCaveY) {
					newClosestDistCaveY = dist;
				}
				// Overlapping caves are all collected, so a caveman touching two caves raises one
				// event for each until a handler clears cont.
				if (caveman.BoundingBoxRef.CollideWithBox(tmpCave.BoundingBoxRef)) {
					collisionObjects.Add(tmpCave);
				}
			}
			if (collisionObjects.Count < 1) {
				if (newClosestDistCaveX < int.MaxValue) {
					caveman.closestDistCaveX = newClosestDistCaveX;
				} if (newClosestDistCaveY < int.MaxValue) {
					caveman.closestDistCaveY = newClosestDistCaveY;
				}
			}
			return collisionObjects.Count > 0;
		}
		
		/// <summary>
		/// Fits a point to the ground surface vertically. A point inside ground is raised to the
		/// first clear pixel within maxStepHeight, otherwise NoClearBits. A point in air is lowered
		/// toward the first ground pixel within maxStepHeight + 1, otherwise NoGroundBits.
		/// </summary>
		private StepResult StepUpDown (ref Point point, int maxStepHeight)
		{
			// First assume and check for ground then scan above
			int stepSize;
			// Ground outside the cache counts as absent here, as in CollidesWithGround.
			if (groundSurfaceCache.IsOnSurface(point) ? groundSurfaceCache[point] : false) {
				stepSize = 0;
				if (groundSurfaceCache.ScanSurface(point, BitSurface.ScanDirection.Up, false, maxStepHeight, out stepSize)) {
					point.Y -= stepSize;
					return StepResult.Ok;
				}
				return StepResult.NoClearBits;
			}
			stepSize = 0;
			// The downward scan reaches one pixel further than the step height, and the point
			// moves one pixel less than the size reported, so it lands on the pixel above the
			// ground it found, not inside it.
			if (groundSurfaceCache.ScanSurface(point, BitSurface.ScanDirection.Down, true, maxStepHeight+1, out stepSize)) {
				point.Y += (stepSize-1);
				return StepResult.Ok;
			}
			return StepResult.NoGroundBits;
		}
		
		/// <summary>
		/// Horizontal counterpart of StepUpDown for a wall on the left: out of ground it scans
		/// right for a clear pixel, in air it scans left for the wall, moving one pixel less than
		/// the size reported.
		/// </summary>
		private StepResult ClimbStepLeft (ref Point point, int maxStepHeight)
		{
			// First assume and check for ground then scan above
			int stepSize;
			if (groundSurfaceCache.IsOnSurface(point) ? groundSurfaceCache[point] : false) {
				stepSize = 0;
				if (groundSurfaceCache.ScanSurface(point, BitSurface.ScanDirection.Right, false, maxStepHeight, out stepSize)) {
					point.X += stepSize;
					return StepResult.Ok;
				}
				return StepResult.NoClearBits;
			}
			stepSize = 0;
			if (groundSurfaceCache.ScanSurface(point, BitSurface.ScanDirection.Left, true, maxStepHeight+1, out stepSize)) {
				point.X -= (stepSize-1);
				return StepResult.Ok;
			}
			return StepResult.NoGroundBits;
		}
		
		/// <summary>
		/// Mirror of ClimbStepLeft for a wall on the right, with the scan directions and X
		/// adjustments swapped.
		/// </summary>
		private StepResult ClimbStepRight (ref Point point, int maxStepHeight)
		{
			// First assume and check for ground then scan above
			int stepSize;
			if (groundSurfaceCache.IsOnSurface(point) ? groundSurfaceCache[point] : false) {
				stepSize = 0;
				if (groundSurfaceCache.ScanSurface(point, BitSurface.ScanDirection.Left, false, maxStepHeight, out stepSize)) {
					point.X -= stepSize;
					return StepResult.Ok;
				}
				return StepResult.NoClearBits;
			}
			stepSize = 0;
			if (groundSurfaceCache.ScanSurface(point, BitSurface.ScanDirection.Right, true, maxStepHeight+1, out stepSize)) {
				point.X += (stepSize-1);
				return StepResult.Ok;
			}
			return StepResult.NoGroundBits;
		}
		
		/// <summary>
		/// Squashes every caveman whose ground point lies on a set pixel of the given map, after
		/// converting that point into the map's own coordinates; it reads the map directly, since
		/// the cache has not yet been rebuilt to include it.
		/// </summary>
		private void SquashCavemen (OffsetBitSurface surface)
		{
			Caveman tmpCaveman = null;
			Point point;
			for (int i = 0; i < cavemen.Count; i++) {
				tmpCaveman = cavemen[i] as Caveman;
				point = tmpCaveman.GroundCollisionPoint;
				// Subtracting the offset turns the level coordinate into a map coordinate; points
				// outside the map fail IsOnSurface and are not squashed.
				point.X -= surface.Offset.X;
				point.Y -= surface.Offset.Y;
				
				// If caveman is squashed then immediately squash or kill
				if (surface.BitSurface.IsOnSurface(point) && surface.BitSurface[point]) {
					tmpCaveman.Squash();
				}
			}
		}
		
		/// <summary>
		/// Called when a registered ground map changes; it dirties only the changed rectangle, with
		/// the same replace-or-merge rule used when maps are added and removed.
		/// </summary>
		private void OnGroundSurfaceModified (BitSurface surface, Rectangle clip)
		{
			if (!groundSurfaceCacheDirty) {
				groundSurfaceCacheDirtyClip = clip;
			} else {
				groundSurfaceCacheDirtyClip = CMath.Combine(groundSurfaceCacheDirtyClip, clip);
			}
			groundSurfaceCacheDirty = true;
		}

		/// <summary>
		/// Water counterpart of OnGroundSurfaceModified.
		/// </summary>
		private void OnWaterSurfaceModified (BitSurface surface, Rectangle clip)
		{
			if (!waterSurfaceCacheDirty) {
				waterSurfaceCacheDirtyClip = clip;
			} else {
				waterSurfaceCacheDirtyClip = CMath.Combine(waterSurfaceCacheDirtyClip, clip);
			}
			waterSurfaceCacheDirty = true;
		}

		/// <summary>
		/// Pairs a registered map with its top-left offset in level coordinates; the list entries
		/// and the rebuild and squash code all use this pair.
		/// </summary>
		private class OffsetBitSurface
		{
			public Point Offset;
			public BitSurface BitSurface = null;

			public OffsetBitSurface (Point offset, BitSurface bitSurface)
			{
				Offset = offset;
				BitSurface = bitSurface;
			}
		}
	}
}
