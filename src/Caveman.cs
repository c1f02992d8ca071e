using System;

using System.Collections;
using System.Diagnostics;
using System.Drawing;
using Cavemen.Engine;

namespace Cavemen
{
	/// <summary>
	///  Caveman class implementation.
	/// </summary>
	public class Caveman : WorldObject
	{
		#region Public Types
		/// <summary>
		///  Represents a caveman ability.
		/// </summary>
		public enum Ability
		{
			// Mask to retrieve the index of an ability
			IndexMask = 0xF,

			// Total number of abilities
			AbilityCount = 13,

			// No special ability
			None = 0,

			// Flag to enable query options for active abilities
			QueryActive = 16,

			// Active abilities
			Blocker = 17,
			/// <summary>
			/// Each ability value packs an index into its low four bits (IndexMask) plus a flag
			/// bit, 16 or 32. For example, Burrower follows Blocker, so it is 18: flag 16, index 2.
			/// </summary>
			Burrower,
			/// <summary>
			/// 35 is 32 + 3, so Climber has the QueryPassive bit set and index 3 in the assignment
			/// table.
			/// </summary>
			Climber = 35,
			/// <summary>
			/// 20 is 16 + 4, index 4. Indices must stay unique and below 16, because
			/// VALID_ASSIGN_ABILITY_STATES and the icon table are both indexed by value &amp;
			/// IndexMask.
			/// </summary>
			Digger = 20,
			/// <summary>
			/// 37 is 32 + 5, so Exploder carries the 32 bit rather than QueryActive. AssignAbility
			/// therefore stores it in the passive list, not in activeAbility.
			/// </summary>
			Exploder = 37,
			/// <summary>
			/// Follows Exploder, so Glider is 38: flag 32, index 6.
			/// </summary>
			Glider,
			/// <summary>
			/// 23 is 16 + 7, index 7.
			/// </summary>
			LongJumper = 23,

			// Flag values for detecting passive abilities.
			QueryPassive = 32,

			// Passive abilities.
			Parachuter = 40,
			/// <summary>
			/// Follows Parachuter (40 = 32 + 8), so Pusher is 41: flag 32, index 9.
			/// </summary>
			Pusher,
			/// <summary>
			/// 26 is 16 + 10, index 10.
			/// </summary>
			SlingShotter = 26,
			/// <summary>
			/// 43 is 32 + 11, index 11.
			/// </summary>
			Tunneler = 43,
			/// <summary>
			/// 28 is 16 + 12, index 12. This is the highest index in use; table entries 13 to 15
			/// are placeholders.
			/// </summary>
			Thrower = 28
		};


		/// <summary>
		///  Defines the different types of corner used in the mask for 
		///  collision detection.
		/// </summary>
		[FlagsAttribute]
		public enum CollisionCorner
		{
			/// <summary>
			/// Horizontal corner bits sit in the low nibble and vertical bits in the high nibble,
			/// so one horizontal and one vertical choice can be OR-ed into a single mask.
			/// </summary>
			HLeft = 0x01,
			HMiddle = 0x02,
			HRight = 0x04,
			/// <summary>
			/// With no vertical bit set, or with VTop, the collision point takes the caveman's top
			/// row (no vertical offset is added).
			/// </summary>
			VTop = 0x10,
			VMiddle = 0x20,
			VBottom = 0x40
		};


		/// <summary>
		///  Types of caveman states.
		/// </summary>
		public enum StateID
		{
			BeingThrown = 0,
			Blocking,
			Burrowing,
			Climbing,
			Digging,
			Drowning,
			Exiting,
			Exploding,
			Falling,
			Flipping,
			Gliding,
			Gone,
			Jumping,
			Parachuting,
			Pushing,
			Slingshooting,
			Soaring,
			Spawning,
			Splatting,
			Throwing,
			Tunneling,
			Walking
		};


		/// <summary>
		///  Represents a dig handler
		/// </summary>
		public delegate void DigHandler(Rectangle clearRegion, Engine.BitSurface clearSurface, ref Engine.CBitmap clearSurfaceBitmapCache);


		/// <summary>
		///  Represents an event handler for when the caveman exits or dies.
		/// </summary>
		public delegate void EventHandler(Caveman caveman);


		/// <summary>
		///  Represents an event that will cause a caveman to create a projectile.
		/// </summary>
		public delegate void ProjectileCreateHandler(Caveman caveman, ProjectileConfig projectileType, Point offset, bool directionLeft);
		#endregion


		#region Private Constant Members
		/// <summary>
		///  The amount of time we show the ability icon above the caveman before
		///  it goes away.
		/// </summary>
		private const float ABILITY_ICON_TIMEOUT = 3.0f;
		#endregion


		#region Static Members
		/// <summary>
		///  The grid used to determine if an ability can be assigned given the
		///  current caveman state.  The array is indexed first by the index of the
		///  ability, and then by the array of valid assignment states for that
		///  ability.
		/// </summary>
		protected static StateID[][] VALID_ASSIGN_ABILITY_STATES = new StateID[][] 
		{
			new StateID[] {}, // Nothing ability
			new StateID[] { StateID.Burrowing, StateID.Digging, StateID.Tunneling, StateID.Walking }, // Blocker ability
			new StateID[] { StateID.Digging, StateID.Tunneling, StateID.Walking }, // Burrower ability 
			new StateID[] { StateID.Burrowing, StateID.Digging, StateID.Gliding, StateID.Jumping, StateID.Parachuting, StateID.Soaring, StateID.Spawning, StateID.Tunneling, StateID.Walking }, // Climber ability 
			new StateID[] { StateID.Burrowing, StateID.Tunneling, StateID.Walking }, // Digger ability
			new StateID[] { StateID.BeingThrown, StateID.Blocking, StateID.Burrowing, StateID.Climbing, StateID.Digging, StateID.Falling, StateID.Flipping, StateID.Gliding, StateID.Jumping, StateID.Parachuting, StateID.Pushing, StateID.Slingshooting, StateID.Soaring, StateID.Spawning, StateID.Throwing, StateID.Tunneling, StateID.Walking }, // Exploder ability
			new StateID[] { StateID.Burrowing, StateID.Climbing, StateID.Digging, StateID.Parachuting, StateID.Soaring, StateID.Spawning, StateID.Tunneling, StateID.Walking }, // Glider ability
			new StateID[] { StateID.Burrowing, StateID.Digging, StateID.Tunneling, StateID.Walking }, // LongJumper ability
			new StateID[] { StateID.Burrowing, StateID.Climbing, StateID.Digging, StateID.Falling, StateID.Gliding, StateID.Soaring, StateID.Spawning, StateID.Tunneling, StateID.Walking }, // Parachuter ability
			new StateID[] { StateID.Burrowing, StateID.Gliding, StateID.Climbing, StateID.Parachuting, StateID.Soaring, StateID.Digging, StateID.Spawning, StateID.Tunneling, StateID.Walking }, //Pusher ability
			new StateID[] { StateID.Walking }, // SlingShotter ability
			new StateID[] { StateID.Burrowing, StateID.Digging, StateID.Walking }, // Tunneler ability
			new StateID[] { StateID.Burrowing, StateID.Digging, StateID.Tunneling, StateID.Walking }, // Thrower ability
			new StateID[] {}, // Empty
			new StateID[] {}, // Empty
			new StateID[] {}  // Empty
		};


		/// <summary>
		///  Caveman graph state definitions.
		/// </summary>
		protected static State[] CAVEMAN_STATES = new State[] 
		{ 
			new State(	StateID.BeingThrown, 
						new StateChangeHandler(BeingThrownEnterState),
						null,
						new StateChangeHandler(BeingThrownExitState), 
						null,
						null,
						null),

			new State(	StateID.Blocking, 
						new StateChangeHandler(BlockingEnterState),
						null,
						null, 
						new CCollisionSystem.CavemanSurfaceCollisionHandler(BlockingSurfaceCollision),
						null,
						null),

			new State(	StateID.Burrowing, 
						new StateChangeHandler(BurrowingEnterState),
						new StateUpdateHandler(BurrowingUpdateState),
						null,
						new CCollisionSystem.CavemanSurfaceCollisionHandler(BurrowingSurfaceCollision),
						null,
						null),

			new State(	StateID.Climbing, 
						new StateChangeHandler(ClimbingEnterState),
						new StateUpdateHandler(ClimbingUpdateState),
						new StateChangeHandler(ClimbingExitState), 
						new CCollisionSystem.CavemanSurfaceCollisionHandler(ClimbingSurfaceCollision),
						null,
						null),

			new State(	StateID.Digging, 
						new StateChangeHandler(DiggingEnterState),
						new StateUpdateHandler(DiggingUpdateState),
						null, 
						new CCollisionSystem.CavemanSurfaceCollisionHandler(DiggingSurfaceCollision),
						null,
						null),

			new State(	StateID.Drowning, 
						new StateChangeHandler(DrowningEnterState),
						new StateUpdateHandler(DrowningUpdateState),
						new StateChangeHandler(DrowningLeaveState), 
						null,
						null,
						null),

			new State(	StateID.Exiting, 
						new StateChangeHandler(ExitingEnterState),
						new StateUpdateHandler(ExitingUpdateState),
						new StateChangeHandler(ExitingLeaveState), 
						null,
						null,
						null),

			new State(	StateID.Exploding, 
						new StateChangeHandler(ExplodingEnterState),
						new StateUpdateHandler(ExplodingUpdateState),
						new StateChangeHandler(ExplodingExitState), 
						null,
						null,
						null),

			new State(	StateID.Falling, 
						new StateChangeHandler(FallingEnterState),
						new StateUpdateHandler(FallingUpdateState),
						null, 
						new CCollisionSystem.CavemanSurfaceCollisionHandler(FallingSurfaceCollision),
						null,
						null),

			new State(	StateID.Flipping, 
						new StateChangeHandler(FlippingEnterState),
						new StateUpdateHandler(FlippingUpdateState),
						null, 
						null,
						null,
						null),

			new State(	StateID.Gliding, 
						new StateChangeHandler(GlidingEnterState),
						new StateUpdateHandler(GlidingUpdateState),
						new StateChangeHandler(GlidingExitState), 
						new CCollisionSystem.CavemanSurfaceCollisionHandler(GlidingSurfaceCollision),
						null,
						null),

			new State(	StateID.Gone, 
						new StateChangeHandler(GoneEnterState),
						null,
						null, 
						null,
						null,
						null),

			new State(	StateID.Jumping, 
						new StateChangeHandler(JumpingEnterState),
						new StateUpdateHandler(JumpingUpdateState),
						new StateChangeHandler(JumpingExitState), 
						null,
						null,
						null),

			new State(	StateID.Parachuting, 
						new StateChangeHandler(ParachutingEnterState),
						new StateUpdateHandler(ParachutingUpdateState),
						new StateChangeHandler(ParachutingExitState), 
						new CCollisionSystem.CavemanSurfaceCollisionHandler(ParachutingSurfaceCollision),
						null,
						null),

			new State(	StateID.Pushing, 
						new StateChangeHandler(PushingEnterState),
						new StateUpdateHandler(PushingUpdateState),
						new StateChangeHandler(PushingExitState), 
						null,
						null,
						null),

			new State(	StateID.Slingshooting, 
						new StateChangeHandler(SlingshootingEnterState),
						new StateUpdateHandler(SlingshootingUpdateState),
						null, 
						null,
						null,
						null),

			new State(	StateID.Soaring, 
						new StateChangeHandler(SoaringEnterState),
						new StateUpdateHandler(SoaringUpdateState),
						new StateChangeHandler(SoaringExitState), 
						new CCollisionSystem.CavemanSurfaceCollisionHandler(SoaringSurfaceCollision),
						new CCollisionSystem.CavemanCavemanCollisionHandler(SoaringCavemanCollision),
						null),

			new State(	StateID.Spawning, 
						new StateChangeHandler(SpawningEnterState),
						new StateUpdateHandler(SpawningUpdateState),
						null, 
						null,
						null,
						null),

			new State(	StateID.Splatting, 
						new StateChangeHandler(SplattingEnterState),
						new StateUpdateHandler(SplattingUpdateState),
						new StateChangeHandler(SplattingLeaveState), 
						null,
						null,
						null),

			new State(	StateID.Throwing, 
						new StateChangeHandler(ThrowingEnterState),
						new StateUpdateHandler(ThrowingUpdateState),
						new StateChangeHandler(ThrowingLeaveState), 
						new CCollisionSystem.CavemanSurfaceCollisionHandler(ThrowingSurfaceCollision),
						null,
						null),

			new State(	StateID.Tunneling, 
						new StateChangeHandler(TunnelingEnterState),
						new StateUpdateHandler(TunnelingUpdateState),
						new StateChangeHandler(TunnelingExitState), 
						new CCollisionSystem.CavemanSurfaceCollisionHandler(TunnelingSurfaceCollision),
						null,
						null),

			new State(	StateID.Walking, 
						new StateChangeHandler(WalkingEnterState),
						new StateUpdateHandler(WalkingUpdateState),
						new StateChangeHandler(WalkingLeaveState), 
						new CCollisionSystem.CavemanSurfaceCollisionHandler(WalkingSurfaceCollision),
						new CCollisionSystem.CavemanCavemanCollisionHandler(WalkingCavemanCollision),
						new CCollisionSystem.CavemanCaveCollisionHandler(WalkingCaveCollision))
		};


		/// <summary>
		///  Cached bitmap used for digging.
		/// </summary>
		private static Engine.CBitmap digDummyBitmap = null;
		#endregion


		#region Member Variables
		/// <summary>
		///  Immutable common caveman data.
		/// </summary>
		private CavemanConfig cavemanConfig = null;

		/// <summary>
		///  Gets the active ability or Ability.None if none.
		/// </summary>
		private Ability activeAbility = Ability.None;

		/// <summary>
		///  Holds the ability icon currently being shown.
		/// </summary>
		private bool abilityIconVisible = false;
		/// <summary>
		/// Seconds the ability icon has been visible. It is reset to 0 each time an icon is shown
		/// and compared against ABILITY_ICON_TIMEOUT.
		/// </summary>
		private float abilityIconTime = 0;

		/// <summary>
		///  Gets the exploding timer state.
		/// </summary>
		private bool explodingTimerActive = false;

		/// <summary>
		///  Holds list of passive abilities.
		/// </summary>
		private ArrayList passiveAbilities = new ArrayList();

		/// <summary>
		///  Gets the position of the cavemen.
		/// </summary>
		public override Point Position
		{
			// Returns the world-object position. This is the top-left of the sprite, not the
			// ground collision point.
			get
			{
				return base.Position;
			}

			// Besides moving the sprite, this keeps the closest-distance caches and the bounding
			// box in step with the new position.
			set
			{
				// Update collision measurements relative to caves.
				int deltaX = value.X - this.Position.X;

				// Only the size of the move matters for shrinking the cached distances, so the
				// delta is made non-negative.
				if (deltaX < 0)
				{
					deltaX *= -1;
				}

				// Vertical delta, made non-negative the same way as the horizontal one.
				int deltaY = value.Y - this.Position.Y;

				if (deltaY < 0)
				{
					deltaY *= -1;
				}

				// Moving by d pixels can bring an object at most d pixels closer. Each cached
				// distance is therefore reduced by d and floored at 0. Example: closestDistCaveX
				// 10 with a 3-pixel step gives 7. A step of 12 gives 0, not -2.
				if (deltaX > 0)
				{
					// The same conservative reduction applies to the IO, cave and caveman caches,
					// so none of them overstates the clearance after a move.
					closestDistIOX = Math.Max(0, closestDistIOX - deltaX);
					closestDistCaveX = Math.Max(0, closestDistCaveX - deltaX);
					closestDistCavemanX = Math.Max(0, closestDistCavemanX - deltaX);
				}

				// The vertical caches shrink by the vertical delta only, independently of the
				// horizontal ones.
				if (deltaY > 0)
				{
					// Floored at 0, matching the horizontal caches.
					closestDistIOY = Math.Max(0, closestDistIOY - deltaY);
					closestDistCaveY = Math.Max(0, closestDistCaveY - deltaY);
					closestDistCavemanY = Math.Max(0, closestDistCavemanY - deltaY);
				}

				// Update bouding box
				boundingBox.Position = value;

				// Propagate world object position
				base.Position = value;
			}
		}

		/// <summary>
		///  Gets the bounding box of the caveman.
		/// </summary>
		private BoundingBox boundingBox = null;


		/// <summary>
		///  The mask to use for ground collision detection on the caveman image.
		/// </summary>
		private CollisionCorner groundCollisionCorner = CollisionCorner.HMiddle | CollisionCorner.VBottom;


		/// <summary>
		///  The mask to use for water collision detection on the caveman image.
		/// </summary>
		private CollisionCorner waterCollisionCorner = CollisionCorner.HMiddle | CollisionCorner.VMiddle;
		/// <summary>
		///  Gets the max height a caveman can step down a surface.
		/// </summary>
		private int stepHeight = 5;

		/// <summary>
		///  Movement state.
		/// </summary>
		private CavemanMovementState movementState = CavemanMovementState.Fall;

		/// <param name="movementSpeed">Movement speed</param>
		private float movementSpeed = 50.0f;

		/// <summary>
		///  Gets the last known movement fraction distance.
		/// </summary>
		private float fractionalMovementDistance = 0.0f;

		/// <summary>
		///  Gets the last known soar vertical movement fraction distance.
		/// </summary>
		private float fractionalSoarMovementDistanceY = 0.0f;

		/// <summary>
		///  First update on these properties as an obstacle.
		/// </summary>
		internal bool firstUpdateAsObstacle = false;

		/// <summary>
		/// Closest seen cave and cavemen.
		/// </summary>
		internal int closestDistCaveX = 0;
		/// <summary>
		/// These closest-distance values are only ever reduced here, by the distance moved, and are
		/// clamped at 0.
		/// </summary>
		internal int closestDistCaveY = 0;
		internal int closestDistIOX = 0;
		internal int closestDistIOY = 0;
		internal int closestDistCavemanX = 0;
		internal int closestDistCavemanY = 0;


		/// <summary>
		///  The current caveman state.
		/// </summary>
		private State currentState = null;

		/// <summary>
		///  The last walking direction.
		/// </summary>
		private CavemanMovementState walkingLastWalkingDirection = CavemanMovementState.WalkRight;

		/// <summary>
		///  The starting fall Y-position used for falling assurrance.
		/// </summary>
		private int fallingStartFallYPos = 0;

		/// <summary>
		///  The dig fraction for dig movement.
		/// </summary>
		private float diggingFraction = 0.0f;

		/// <summary>
		///  The remaining depth for the dig action.
		/// </summary>
		private int diggingDepthRemaining = 0;

		/// <summary>
		///  The confirm y position for the dig action.
		/// </summary>
		private int diggingExpectedYPos = 0;


		/// <summary>
		///  The time remaining before the caveman is to drown.
		/// </summary>
		private float drowningTimeRemaining = 0.0f;

		/// <summary>
		///  The burrowing direction.
		/// </summary>
		private int burrowingDirection = 0;

		/// <summary>
		///  First update.
		/// </summary>
		private bool firstUpdate = false;

		/// <summary>
		///  Playing setup animation.
		/// </summary>
		private bool playingSetupAnimation = false;

		/// <summary>
		///  The climbing x position during climbing.
		/// </summary>
		private int climbingStartX = 0;

		/// <summary>
		///  Throwing, thrown caveman.
		/// </summary>
		private Caveman throwingCurrentCaveman = null;
		#endregion


		#region Public Events
		/// <summary>
		///  Raised when the caveman digs.
		/// </summary>
		public event DigHandler Dig = null;


		/// <summary>
		///  Raised when the caveman dies.
		/// </summary>
		public event EventHandler Die = null;


		/// <summary>
		///  Raised when the caveman starts exiting.
		/// </summary>
		public event EventHandler StartExit = null;


		/// <summary>
		///  Raised when the caveman exits.
		/// </summary>
		public event EventHandler Exit = null;


		/// <summary>
		///  Raised when the caveman creates a projectile.
		/// </summary>
		public event ProjectileCreateHandler CreateProjectile = null;
		#endregion


		#region Construction
		/// <param name="cavemanConfig">Caveman construction data.</param>
		public Caveman(CavemanConfig cavemanConfig)
			: base(cavemanConfig)
		{
			// Initialize
			this.Init(cavemanConfig, new Point(0, 0));
		}

		/// <param name="cavemanConfig">Caveman construction data.</param>
		/// <param name="position">Starting position for this caveman.</param>
		public Caveman(CavemanConfig cavemanConfig, Point position)
			: base(cavemanConfig)
		{
			// Init
			this.Init(cavemanConfig, position);
		}

		/// <param name="cavemanConfig">Caveman construction data.</param>
		/// <param name="position">Starting position for this caveman.</param>
		private void Init(CavemanConfig cavemanConfig, Point position)
		{
			// Create the bounding box
			boundingBox = new Engine.BoundingBox(
				position,
				new Size(cavemanConfig.Width, cavemanConfig.Height)
				);

			// Set the initial state
			this.cavemanConfig = cavemanConfig;
			// boundingBox must exist before this assignment, because the Position setter writes
			// boundingBox.Position. The base position is still the default at this point, so the
			// closest-distance caches shrink by the full offset from (0,0).
			this.Position = position;
			// The configured walking step height replaces the field default of 5.
			// ClimbingExitState restores this value after climbing lowers it to 3.
			this.stepHeight = cavemanConfig.WalkMaxStepHeight;

			// Initialize state.
			currentState = CAVEMAN_STATES[(int)StateID.Spawning];
			
			// Assume spawning
			if (currentState.EnterState != null)
			{
				// SpawningEnterState may move the caveman straight on to Walking or Falling when
				// no spawn animation is configured. It reads GroundCollisionPoint, so position and
				// stepHeight must already be set.
				currentState.EnterState(this);
			}

			// Reset the dirty rectangle.
			ResetDirtyClipRegion();
			// The dirty region is reset and then forced, so the first frame redraws the whole
			// caveman at its spawn position.
			ForceDirtyClipRegion();
		}
		#endregion


		#region Public Methods
		/// <summary>
		///  Updates the caveman state.
		/// </summary>
		/// <param name="dt">elapsed time in seconds.</param>
		public override void Update(float dt)
		{
			// Base update
			base.Update(dt);

			// Update with the caveman state
			if (currentState.UpdateState != null)
			{
				// The state update runs before the countdown and icon checks. A state change made
				// here is already in effect when the exploder timer is tested below.
				currentState.UpdateState(this, dt);
			}

			// Check if we are active and the info animation has completed
			if (explodingTimerActive &&
				this.InfoSpriteAnimation.Paused)
			{
				// Trigger exploding state
				ClearInfoSprite();
				// The countdown uses a play-once info animation. When it reaches its end and
				// pauses, the timer is cleared before the state change so this fires only once.
				explodingTimerActive = false;
				// The countdown has ended, so the explosion starts now, unless the caveman has
				// meanwhile started to drown, splat or exit, or is gone; ExplodingEnterState also
				// clears the info sprite.
				if (Array.IndexOf(VALID_ASSIGN_ABILITY_STATES[(int)Ability.Exploder & (int)Ability.IndexMask], currentState.ID) >= 0)
				{
					SetState(StateID.Exploding);
				}
			}

			// Check if ability icon state
			if (abilityIconVisible)
			{
				// The icon stays visible for ABILITY_ICON_TIMEOUT (3 s) of accumulated frame time.
				abilityIconTime += dt;

				// The comparison is strict, so the icon is cleared on the first frame after more
				// than 3 s have passed.
				if (abilityIconTime > ABILITY_ICON_TIMEOUT)
				{
					abilityIconVisible = false;
					ClearInfoSprite();
				}
			}
		}


		/// <summary>
		///  Assigns an ability to this caveman.
		/// </summary>
		/// <param name="ability">Ability to assign to this caveman; can be 
		/// Ability.None to erase the active ability.</param>
		/// <returns>true if the ability was assigned, false otherwise.</returns>
		public bool AssignAbility(Ability ability)
		{
			// Check to see if assignment is valid and assign if so
			if (CanAssignAbility(ability))
			{
				// The 16 bit decides where the ability is stored. Values with only the 32 bit go
				// to the passive list, and the active slot is left unchanged for them.
				if (((int)ability & (int)Ability.QueryActive) > 0)
				{
					// Only one active ability is kept. Assigning another replaces it, and state
					// handlers reset it to None when they finish.
					activeAbility = ability;
				}
				else
				{
					// Adding is skipped if the ability is already listed, so the list holds no
					// duplicates.
					AddPassiveAbility(ability);
				}

				// The ability has been recorded before this switch. State enter handlers that read
				// ActiveAbility or the passive list therefore already see it.
				switch (ability)
				{
				case Ability.Blocker:
					// Change to blocking state
					SetState(StateID.Blocking);
					break;

				case Ability.Burrower:
					// Change to burrowing state
					SetState(StateID.Burrowing);
					break;

				case Ability.Digger:
					// Change to digging state
					SetState(StateID.Digging);
					break;

				// If a countdown animation is configured, the explosion is deferred: Update
				// switches to Exploding when the countdown pauses. Otherwise it happens
				// immediately.
				case Ability.Exploder:
					// Check to see if we want to allow the countdown
					if (cavemanConfig.cExplosionCountdownAnimation != null)
					{
						SetInfoSpriteAnimation(
							cavemanConfig.cExplosionCountdownAnimation,
							AnimationMode.Once,
							AnimationDirection.Forward
							);
						// The countdown occupies the info sprite. Clearing the icon flag stops the
						// icon timeout from wiping the countdown after 3 s.
						abilityIconVisible = false;
						// This must be set before SetupAbilityIcon below, which returns early
						// while the countdown is active.
						explodingTimerActive = true;
						break;
					}

					// Change to exploding state
					SetState(StateID.Exploding);
					break;

				// Glider and Parachuter exclude each other. Assigning one drops the other from the
				// passive list.
				case Ability.Glider:
					// Remove any parachute ability
					RemovePassiveAbility(Ability.Parachuter);
					break;

				// The active ability stays LongJumper until JumpingExitState clears it.
				case Ability.LongJumper:
					// Change to jumping state
					SetState(StateID.Jumping);
					break;

				case Ability.Parachuter:
					// Remove any glider ability
					RemovePassiveAbility(Ability.Glider);
					break;

				case Ability.SlingShotter:
					// Change to slingshot state
					SetState(StateID.Slingshooting);
					break;

				// Tunneling only starts from WalkingSurfaceCollision when a walker hits an
				// obstacle. A caveman assigned this from Burrowing or Digging is therefore sent
				// back to Walking.
				case Ability.Tunneler:
					if (currentState.ID != StateID.Walking)
					{
						SetState(StateID.Walking);
					}
					break;

				case Ability.Thrower:
					// Change to throwing state
					SetState(StateID.Throwing);
					break;
				}

				// This runs for every successful assignment. The Exploder countdown suppresses it
				// through explodingTimerActive.
				SetupAbilityIcon(ability);

				// Returns true even when the new state has already moved on during its enter
				// handler, for example Exploding going straight to Gone without an animation.
				return true;
			}

			return false;
		}


		/// <summary>
		///  Determines if an ability can be assigned to this caveman.
		/// </summary>
		/// <param name="ability">Ability to check for assignment.</param>
		/// <returns>true if the ability can be assigned, false otherwise.</returns>
		public bool CanAssignAbility(Ability ability)
		{
			// Check for valid ability
			if (ability == Ability.None ||
				ability == Ability.QueryActive ||
				ability == Ability.QueryPassive ||
				ability == Ability.IndexMask)
			{
				// These values are flags or counts, not abilities. Without this check, QueryActive
				// (16) would mask to index 0 and QueryPassive (32) to index 0 as well.
				return false;
			}

			// Check to see if the ability is already assigned.
			if (HasAbility(ability) == true)
			{
				// Re-assigning an ability the caveman already holds is refused. This prevents
				// restarting a dig or countdown and prevents duplicate passive entries.
				return false;
			}

			// Check to see if the ability is valid for assignment in the current cave state.
			bool validState = false;

			// The low four bits select the row. Rows 13 to 15 are empty, so any value that masks
			// to them is never assignable.
			foreach (StateID candidateState in VALID_ASSIGN_ABILITY_STATES[(int)ability & (int)Ability.IndexMask])
			{
				// The match is against the current state only. A state entered and left during the
				// same frame does not count.
				if (candidateState == this.currentState.ID)
				{
					validState = true;
					break;
				}
			}

			if (validState == false)
			{
				// No row lists Drowning, Exiting, Exploding, Gone or Splatting, so a dying or
				// leaving caveman never gets a new ability.
				return false;
			}

			// Check for additional constraints on assignment per ability.
			switch (ability)
			{
			// Every case currently accepts. This switch is the place for per-ability conditions
			// beyond the state table.
			case Ability.Blocker:
				break;

			case Ability.Burrower:
				break;

			case Ability.Climber:
				break;

			case Ability.Digger:
				break;

			case Ability.Exploder:
				break;

			case Ability.Glider:
				break;

			case Ability.LongJumper:
				break;

			case Ability.SlingShotter:
				break;

			case Ability.Parachuter:
				break;

			case Ability.Pusher:
				break;

			case Ability.Tunneler:
				break;

			case Ability.Thrower:
				break;
			}

			// The ability is valid, not yet held, and allowed in the current state.
			return true;
		}


		/// <summary>
		///  Determines if the caveman has an ability.
		/// </summary>
		/// <param name="ability">Ability to check for.</param>
		/// <returns>true if the caveman has the ability, false otherwise.</returns>
		public bool HasAbility(Ability ability)
		{
			// Check active
			if (activeAbility == ability)
			{
				// A value carrying the passive flag can never equal an active ability here, so the
				// passive list is searched in that case.
				return true;
			}

			// Check passive
			return HasPassiveAbility(ability);
		}


		/// <summary>
		///  Pushes the caveman.
		/// </summary>
		/// <param name="direction">Direction to push.</param>
		/// <returns>true the caveman was pushed, false otherwise.</returns>
		public bool Push(Pushable.PushDirection direction)
		{
			// Check first if the caveman is in the right state and has the 'pusher' ability
			if (CavemanState == StateID.Walking && HasAbility(Ability.Pusher))
			{
				// Check if pushing in different directions
				if (direction == Pushable.PushDirection.Left && movementState == CavemanMovementState.WalkLeft ||
					direction == Pushable.PushDirection.Right && movementState == CavemanMovementState.WalkRight ||
					direction == Pushable.PushDirection.Either)
				{
					// Change to pushing state
					SetState(StateID.Pushing);
					// Only a walker holding Pusher can push. The push direction must match its
					// walking direction unless the direction is Either. (&& binds tighter than ||,
					// so each direction test pairs with its own movement check.)
					return true;
				}
			}

			// The push is refused, and the caveman's state is left unchanged.
			return false;
		}


		/// <summary>
		///  Squishes the caveman.
		/// </summary>
		public void Squash()
		{
			// Check for valid states to squash in
			switch (this.currentState.ID)
			{
			// These states already end in Gone. Splatting again would replay the sound and raise
			// Die a second time.
			case StateID.Drowning:
			case StateID.Exiting:
			case StateID.Exploding:
			case StateID.Gone:
			case StateID.Splatting:
				// Don't do anything since already exiting, dying, or gone.
				return;

			// Any other state, including airborne ones, ends in Splatting. SplattingLeaveState
			// raises Die later.
			default:
				// Splat this caveman because he's been squashed
				SetState(StateID.Splatting);
				break;
			}
		}


		/// <summary>
		///  Kills the caveman.
		/// </summary>
		public void Kill()
		{
			// Tell interested parties that we're done
			if (Die != null)
			{
				// Die is raised before the switch to Gone. Gone has no leave handler, and the Die
				// raised here comes in addition to any raised by the state being left.
				Die(this);
			}

			// Set gone state
			SetState(StateID.Gone);
		}


		/// <summary>
		///  Starts the explode timer on this caveman.
		/// </summary>
		public void StartExplodeTimer()
		{
			// Follows the normal assignment rules, so a countdown starts only if Exploder is
			// allowed in the current state and not already held.
			AssignAbility(Ability.Exploder);
		}


		/// <summary>
		///  Causes the caveman to explode immediately.
		/// </summary>
		public void ExplodeImmediately()
		{
			// The same state table gates this, but there is no countdown, and the ability is never
			// recorded as held.
			if (CanAssignAbility(Ability.Exploder) == true)
			{
				// Change to explode state
				SetState(StateID.Exploding);
			}
		}


		/// <summary>
		///  Determines if the given point in the world is over this caveman.
		/// </summary>
		/// <param name="worldPoint">Point in world to test, if over this caveman</param>
		/// <param name="pixelCheck">true if the point should be checked agaist actual caveman pixels.</param>
		/// <returns>true if the point in the world is over this caveman.</returns>
		public bool IsOnCaveman(Point worldPoint, bool pixelCheck)
		{
			// The bounding box test is the cheap rejection and runs before any per-pixel work.
			if (this.boundingBox.CollideWithPoint(worldPoint))
			{
				if (pixelCheck)
				{
					// With no image there are no pixels to hit, so a pixel check always fails.
					if (Image == null)
					{
						return false;
					}

					// get relative position
					Point relativePoint = worldPoint;
					// Image pixels are addressed relative to the caveman's top-left, which is
					// Position.
					relativePoint.X -= this.Position.X;
					relativePoint.Y -= this.Position.Y;

					// Pixel check is very slow!
					if (relativePoint.X < 0 || relativePoint.Y < 0 ||
						relativePoint.X >= Image.Width || relativePoint.Y >= Image.Height)
					{
						// The bounding box and image size may differ, so points outside the image
						// are rejected before GetPixel.
						return false;
					}

					if (Image.Transparent == false)
					{
						// An opaque image counts every in-bounds pixel as a hit.
						return true;
					}

					// A hit is any pixel whose colour differs from the image's transparent key
					// colour.
					return (Image.GetPixel(
						relativePoint.X,
						relativePoint.Y
						) != Image.TransparentColor);
				}

				// Without a pixel check, the bounding box alone decides.
				return true;
			}

			return false;
		}


		/// <summary>
		///  Handles collision with a surface.
		/// </summary>
		/// <param name="surfaceType">surface type</param>
		public void HandleSurfaceCollision(CollisionSurfaceType surfaceType, ref bool continueCollision)
		{
			// States with no surface handler ignore surface collisions, and continueCollision is
			// left as the caller passed it.
			if (currentState.SurfaceCollisionHandler != null)
			{
				currentState.SurfaceCollisionHandler(this, surfaceType, ref continueCollision);
			}
		}


		/// <summary>
		///  Handles collision with another caveman.
		/// </summary>
		/// <param name="obstacle">Caveman obstacle encountered.</param>
		public void HandleCavemanCollision(Caveman obstacle, ref bool continueCollision)
		{
			// Only Walking and Soaring react to other cavemen.
			if (currentState.CavemanCollisionHandler != null)
			{
				currentState.CavemanCollisionHandler(this, obstacle, ref continueCollision);
			}
		}


		/// <summary>
		///  Handles collision with a cave.
		/// </summary>
		/// <param name="cave">cave encountered.</param>
		public void HandleCaveCollision(Cave cave, ref bool continueCollision)
		{
			// Only Walking reacts to caves, so cavemen in the air or digging pass over exits.
			if (currentState.CaveCollisionHandler != null)
			{
				currentState.CaveCollisionHandler(this, cave, ref continueCollision);
			}
		}
		#endregion


		#region Private/Protected Methods
		/// <summary>
		///  Processes a change in the caveman state.
		/// </summary>
		/// <param name="id">the state id to change to.</param>
		private void SetState(StateID id)
		{
			// Leave the current state.
			if (currentState.LeaveState != null)
			{
				// The leave handler runs while currentState is still the old state. Leave handlers
				// that read CavemanState or call SetState depend on this.
				currentState.LeaveState(this);
			}

			// Transition to new state.
			currentState = CAVEMAN_STATES[(int)id];

			// Enter the new state
			if (currentState.EnterState != null)
			{
				// The enter handler may itself call SetState, for example to go straight to Gone
				// or Walking. After this call, currentState may no longer be the id that was
				// requested.
				currentState.EnterState(this);
			}
		}


		/// <summary>
		///  Represents a state within the caveman state machine.
		/// </summary>
		protected class State
		{
			#region	Constructor
			/// <param name="id">State identifier.</param>
			public State(StateID id)
			{
				// This overload leaves every handler null, which the dispatch methods treat as "do
				// nothing".
				this.ID = id;
			}


			/// <param name="id">State identifier.</param>
			/// <param name="enterState">Enter state handler.</param>
			/// <param name="updateState">Update state handler.</param>
			/// <param name="leaveState">Leave state handler.</param>
			/// <param name="surfaceCollisionHandler">Surface collision handler.</param>
			/// <param name="cavemanCollisionHandler">Caveman collision handler.</param>
			public State(
				StateID id,
				StateChangeHandler enterState,
				StateUpdateHandler updateState,
				StateChangeHandler leaveState,
				CCollisionSystem.CavemanSurfaceCollisionHandler surfaceCollisionHandler,
				CCollisionSystem.CavemanCavemanCollisionHandler cavemanCollisionHandler,
				CCollisionSystem.CavemanCaveCollisionHandler caveCollisionHandler)
			{
				// The position of each handler parameter fixes its role. CAVEMAN_STATES entries
				// must list them in this order and be ordered by StateID, because SetState indexes
				// the array by (int)id.
				this.ID = id;
				this.EnterState = enterState;
				this.UpdateState = updateState;
				this.LeaveState = leaveState;
				this.SurfaceCollisionHandler = surfaceCollisionHandler;
				this.CavemanCollisionHandler = cavemanCollisionHandler;
				this.CaveCollisionHandler = caveCollisionHandler;
			}
			#endregion


			#region State
			/// <summary>
			///  State identifier.
			/// </summary>
			public StateID ID;
			#endregion


			#region State Handlers
			/// <summary>
			///  Enter state handler.
			/// </summary>
			public StateChangeHandler EnterState = null;


			/// <summary>
			///  Update state handler.
			/// </summary>
			public StateUpdateHandler UpdateState = null;


			/// <summary>
			///  Leave state handler.
			/// </summary>
			public StateChangeHandler LeaveState = null;


			/// <summary>
			///  Surface collision handler.
			/// </summary>
			public CCollisionSystem.CavemanSurfaceCollisionHandler SurfaceCollisionHandler = null;


			/// <summary>
			///  Caveman collision handler.
			/// </summary>
			public CCollisionSystem.CavemanCavemanCollisionHandler CavemanCollisionHandler = null;


			/// <summary>
			///  Cave collision handler.
			/// </summary>
			public CCollisionSystem.CavemanCaveCollisionHandler CaveCollisionHandler = null;
			#endregion
		};


		/// <summary>
		///  Handler for changes to a state.
		/// </summary>
		protected delegate void StateChangeHandler(Caveman caveman);


		/// <summary>
		///  Handler for state updates.
		/// </summary>
		/// <param name="caveman">Caveman to which to apply state handler logic.</param>
		protected delegate void StateUpdateHandler(Caveman caveman, float dt);


		/// <summary>
		///  Enter state logic for 'being thrown' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void BeingThrownEnterState(Caveman thisCaveman)
		{
			// The thrower owns this caveman's position while it is being thrown, so the caveman
			// does not move on its own.
			thisCaveman.MovementState = CavemanMovementState.None;
			thisCaveman.SetupIdleSprite();

			// Hide it since it'll appear just inside the thrower.
			thisCaveman.Visible = false;
		}


		/// <summary>
		///  Exit state logic for 'being thrown' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void BeingThrownExitState(Caveman thisCaveman)
		{
			// Bring back to visibility.
			thisCaveman.Visible = true;
		}


		/// <summary>
		///  Enter state logic for 'blocking' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void BlockingEnterState(Caveman thisCaveman)
		{
			// Setup block state.
			thisCaveman.MovementState = CavemanMovementState.StopObstacle;

			// Load the property version
			if (thisCaveman.cavemanConfig.cBlockAnimation != null)
			{
				// The block animation loops for as long as the caveman keeps blocking.
				thisCaveman.SetAnimation(
					thisCaveman.cavemanConfig.cBlockAnimation,
					AnimationMode.Loop,
					AnimationDirection.Forward
					);
			}
			else
			{
				// With no block animation, the idle sprite stands in.
				thisCaveman.SetupIdleSprite();
			}
		}


		/// <summary>
		///  Surface collision logic for 'blocking' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="surfaceType">Surface type</param>
		/// <param name="continueCollision">Flag set to true to continue collision.</param>
		private static void BlockingSurfaceCollision(
			Caveman thisCaveman, 
			CollisionSurfaceType surfaceType, 
			ref bool continueCollision
			)
		{
			// A blocker stays in place. Ground and obstacle hits end the collision scan without a
			// state change.
			continueCollision = false;

			// Check for falling
			if (surfaceType == CollisionSurfaceType.NoSurface)
			{
				// Ground removed from under a blocker turns it into a faller. The Blocker active
				// ability is kept, so FallingSurfaceCollision returns it to Blocking on landing.
				thisCaveman.SetState(StateID.Falling);
				// Falling has been entered, so the water test below is skipped.
				return;
			}

			// Check for water
			if (surfaceType == CollisionSurfaceType.Water)
			{
				// Water under a blocker drowns it.
				thisCaveman.SetState(StateID.Drowning);
			}
		}


		/// <summary>
		///  Enter state logic for 'burrowing' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void BurrowingEnterState(Caveman thisCaveman)
		{
			// Reset.
			thisCaveman.MovementState = CavemanMovementState.StopClear;
			// Burrowing moves only through the explicit fractional distance set after each dig
			// step, never through speed.
			thisCaveman.movementSpeed = 0;
			// A leftover distance from walking must not carry into the first dig step.
			thisCaveman.fractionalMovementDistance = 0;

			// Determine where we'll burrow.
			thisCaveman.burrowingDirection =
				(thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft) ? -1 : 0;

			// Apply the animation
			if (thisCaveman.burrowingDirection < 0 && thisCaveman.cavemanConfig.cBurrowingLeftAnimation != null)
			{
				// Direction -1 means left. Any other walking direction burrows right, with
				// direction 0, so the X offset of the plain clear region is +0 to the right.
				thisCaveman.SetAnimation(
					thisCaveman.cavemanConfig.cBurrowingLeftAnimation,
					AnimationMode.Loop,
					AnimationDirection.Forward
					);
			}
			else if (thisCaveman.burrowingDirection == 0 && thisCaveman.cavemanConfig.cBurrowingRightAnimation != null)
			{
				// The right-hand animation serves every non-left direction.
				thisCaveman.SetAnimation(
					thisCaveman.cavemanConfig.cBurrowingRightAnimation,
					AnimationMode.Loop,
					AnimationDirection.Forward
					);
			}
			else
			{
				// Without a directional animation, digging is timed by BurrowingSpeed in the
				// update instead of by animation events.
				thisCaveman.SetupIdleSprite();
			}

			// Reset struggle.
			thisCaveman.diggingExpectedYPos = thisCaveman.Position.Y;

			// Reset dig state.
			thisCaveman.diggingFraction = 0.0f;
			// The configured depth counts dig steps. A value of 0 or less means unlimited, as
			// handled below.
			thisCaveman.diggingDepthRemaining = thisCaveman.cavemanConfig.BurrowingMaxDepth;

			// Check to see if dig depth is counted
			if (thisCaveman.diggingDepthRemaining <= 0)
			{
				// Int32.MaxValue acts as "unlimited". Decrementing it by 1 per step will not reach
				// 0 in practice.
				thisCaveman.diggingDepthRemaining = Int32.MaxValue;
			}
		}


		/// <summary>
		///  Update state logic for 'burrowing' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void BurrowingUpdateState(Caveman thisCaveman, float dt)
		{
			// Check if we're done
			if (thisCaveman.diggingDepthRemaining <= 0)
			{
				// Time to go
				thisCaveman.activeAbility = Ability.None;
				// The step budget is spent. The caveman drops the ability and returns to walking
				// in its last direction.
				thisCaveman.SetState(StateID.Walking);
				// Nothing else may run after the state change, because the handlers below assume
				// Burrowing.
				return;
			}

			// Enforce zero movement for the burrowing animation
			if (thisCaveman.movementState != CavemanMovementState.StopClear)
			{
				// The last dig step switched MovementState to the walking direction so the
				// movement system would advance by the set distance. This puts the caveman back to
				// standing still for the next step.
				thisCaveman.MovementState = CavemanMovementState.StopClear;
				thisCaveman.movementSpeed = 0;
				thisCaveman.fractionalMovementDistance = 0;
			}

			// Perform the dig action
			float extraMoveDistance = 0.0f;
			// true when the animation drives digging. Event values then carry both movement
			// amounts (negative) and clear-data indices (0 or more).
			bool useAnimationEvents = false;

			// Apply animation events if present
			if ((thisCaveman.burrowingDirection < 0 && thisCaveman.cavemanConfig.cBurrowingLeftAnimation != null) ||
				(thisCaveman.burrowingDirection == 0 && thisCaveman.cavemanConfig.cBurrowingRightAnimation != null))
			{
				// Check for animation event for this frame
				if (thisCaveman.AnimationEventsLastUpdateRef.Count > 0)
				{
					// Only dig once when more than one animation event occurs
					thisCaveman.diggingFraction = 1.0f;
				}

				// Apply events here
				useAnimationEvents = true;
				// Negative event values are move amounts. Only the largest magnitude is kept, not
				// their sum.
				int movementAmount = 0;

				// Example: events {-2, 3, -5} leave extraMoveDistance at -5. After the negation
				// below, the move is 5 pixels.
				for (int i = 0; i < thisCaveman.AnimationEventsLastUpdateRef.Count; i++)
				{
					// Events are stored boxed, and each one is read back as an int.
					movementAmount = (int)thisCaveman.AnimationEventsLastUpdateRef[i];

					// Non-negative values are clear-data indices and do not affect movement.
					if (movementAmount < 0)
					{
						// Min keeps the most negative value, which is the largest requested step.
						extraMoveDistance = Math.Min(
							extraMoveDistance,
							(float)movementAmount
							);
					}
				}

				// Make extra move distance always positive
				extraMoveDistance *= -1.0f;
			}
			else
			{
				// Use the timer to dig
				thisCaveman.diggingFraction += (thisCaveman.cavemanConfig.BurrowingSpeed * dt);
			}

			// Check to see if the fraction is above zero.
			if (thisCaveman.AnimationLoopedLastUpdate)
			{
				// Check to confirm struggle.
				if (thisCaveman.diggingExpectedYPos > thisCaveman.Position.Y)
				{
					// Struggled so stop.
					thisCaveman.activeAbility = Ability.None;
					// The ability is cleared before the state change, so Walking's enter handler
					// sees no active ability.
					thisCaveman.SetState(StateID.Walking);
					return;
				}
				else if (thisCaveman.diggingExpectedYPos == thisCaveman.Position.Y)
				{
					// Same Y-position on dig down a pixel.
					thisCaveman.diggingExpectedYPos += 1;
				}
				else
				{
					// Update y-position
					thisCaveman.diggingExpectedYPos = thisCaveman.Position.Y;
				}
			}

			// One dig step is taken at most per frame, however far the fraction overshoots 1.
			if (thisCaveman.diggingFraction >= 1.0f)
			{
				// Check to advance to the next fraction.
				thisCaveman.diggingFraction = 0.0f;

				// Apply the clear data only when driven by animation events
				if (useAnimationEvents &&
					((thisCaveman.burrowingDirection < 0 && thisCaveman.cavemanConfig.cBurrowingLeftClearData != null) ||
					(thisCaveman.burrowingDirection == 0 && thisCaveman.cavemanConfig.cBurrowingRightClearData != null)))
				{
					// Left clear shapes are anchored at the caveman's right edge; right shapes are
					// anchored at its left edge.
					if (thisCaveman.burrowingDirection < 0)
					{
						// Clear at relative the caveman position
						int xPos = thisCaveman.Position.X;

						// The width and height here serve as a default. X is moved below, and the
						// clear data supplies the actual shape drawn into the surface.
						Rectangle clearRegion = new Rectangle(
							xPos,
							thisCaveman.Position.Y,
							thisCaveman.Size.Width,
							thisCaveman.Size.Height
							);

						int index;

						if (thisCaveman.Dig != null)
						{
							// Clear every event we've got
							for (int i = 0; i < thisCaveman.AnimationEventsLastUpdateRef.Count; i++)
							{
								// Each non-negative event value indexes the clear data for this
								// direction. Negative ones were movement amounts and are skipped.
								index = (int)thisCaveman.AnimationEventsLastUpdateRef[i];

								if (index >= 0)
								{
									// Assume negative burrow direction

									if (thisCaveman.burrowingDirection < 0)
									{
										// Right edges are aligned. Example: a 16-wide caveman at
										// x=100 with 24-wide clear data clears from x=92 to 115.
										clearRegion.X = xPos -
											(thisCaveman.cavemanConfig.cBurrowingLeftClearData[index].Size.Width - thisCaveman.Size.Width);
									}

									// The bitmap cache is passed by ref, so the dig handler can
									// build it once and store it back into the config for reuse.
									thisCaveman.Dig(clearRegion,
										thisCaveman.cavemanConfig.cBurrowingLeftClearData[index],
										ref thisCaveman.cavemanConfig.cBurrowingLeftClearDataBitmaps[index]);
								}
							}
						}
					}
					else
					{
						// Clear at relative the caveman position
						int xPos = thisCaveman.Position.X;

						// For direction 0 the clear region starts at the caveman's own X and
						// extends right by the clear data's width.
						Rectangle clearRegion = new Rectangle(
							xPos,
							thisCaveman.Position.Y,
							thisCaveman.Size.Width,
							thisCaveman.Size.Height
							);

						int index;
						// With no dig subscriber nothing is cleared, but the depth and movement
						// below still advance.
						if (thisCaveman.Dig != null)
						{
							// Clear every event we've got
							for (int i = 0; i < thisCaveman.AnimationEventsLastUpdateRef.Count; i++)
							{
								// The index selects the right-hand clear data.
								index = (int)thisCaveman.AnimationEventsLastUpdateRef[i];

								if (index >= 0)
								{
									// Assume negative burrow direction

									if (thisCaveman.burrowingDirection < 0)
									{
										// burrowingDirection is 0 on this branch, so X is always
										// left at xPos.
										clearRegion.X = xPos -
											(thisCaveman.cavemanConfig.cBurrowingRightClearData[index].Size.Width - thisCaveman.Size.Width);
									}

									// Right-hand clear data together with its own bitmap cache
									// slot.
									thisCaveman.Dig(clearRegion,
										thisCaveman.cavemanConfig.cBurrowingRightClearData[index],
										ref thisCaveman.cavemanConfig.cBurrowingRightClearDataBitmaps[index]);
								}
							}
						}
					}
				}
				else
				{
					// Dig one foot forward (with dummy image)
					extraMoveDistance = 1.0f;
					// For the left direction (-1), the region starts one pixel to the left. The
					// extra column of width and row of height clear the pixel the caveman moves
					// into and the one under its feet.
					Rectangle clearRegion = new Rectangle(
						thisCaveman.Position.X + thisCaveman.burrowingDirection,
						thisCaveman.Position.Y,
						thisCaveman.Size.Width + 1,
						thisCaveman.Size.Height + 1
						);

					// Call the dig event here.
					if (thisCaveman.Dig != null)
					{
						// A null clear surface means a plain rectangle. digDummyBitmap is a single
						// static cache shared by all cavemen.
						thisCaveman.Dig(
							clearRegion,
							null,
							ref digDummyBitmap
							);
					}
				}

				// Event-driven steps without a negative event have a distance of 0. They clear
				// terrain but neither consume depth nor move the caveman.
				if (extraMoveDistance > 0.0f)
				{
					// Do walk that distance
					thisCaveman.diggingDepthRemaining -= 1;
					// The walking direction is borrowed for a single frame so the movement system
					// advances by exactly the fractional distance. The next update restores
					// StopClear.
					thisCaveman.MovementState = thisCaveman.walkingLastWalkingDirection;
					thisCaveman.movementSpeed = 0.0f;
					// With speed at 0, this distance alone decides how far the caveman moves.
					thisCaveman.fractionalMovementDistance = extraMoveDistance;
				}
			}
		}


		/// <summary>
		///  Surface collision logic for 'burrowing' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="surfaceType">Surface type</param>
		/// <param name="continueCollision">Flag set to true to continue collision.</param>
		private static void BurrowingSurfaceCollision(
			Caveman thisCaveman, 
			CollisionSurfaceType surfaceType, 
			ref bool continueCollision
			)
		{
			// Every surface contact ends the burrow in one of three ways below.
			continueCollision = false;

			// Check for water
			if (surfaceType == CollisionSurfaceType.Water)
			{
				// Water drowns the caveman and leaves the active ability as it is.
				thisCaveman.SetState(StateID.Drowning);
				return;
			}

			// Check for no surface
			if (surfaceType == CollisionSurfaceType.NoSurface)
			{
				// Ground gone under a burrower: it falls without its ability.
				thisCaveman.activeAbility = Ability.None;
				thisCaveman.SetState(StateID.Falling);
				return;
			}

			// Not going to dig anymore
			thisCaveman.activeAbility = Ability.None;
			// Any other surface, such as an obstacle or a level edge, stops the burrow and the
			// caveman walks on.
			thisCaveman.SetState(StateID.Walking);
		}


		/// <summary>
		///  Enter state logic for 'climbing' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void ClimbingEnterState(Caveman thisCaveman)
		{
			// Don't automatically move
			thisCaveman.MovementSpeed = 0;

			// Use low step height for small obstacles
			thisCaveman.stepHeight = 3;

			// Check for climb direction
			if (thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
			{
				// Climb left direction.
				thisCaveman.MovementState = CavemanMovementState.ClimbLeft;
				// The ground probe moves to the leading bottom corner, and the sprite shifts so
				// that corner stays on the same ground pixel.
				thisCaveman.SetAndSyncGroundCollisionCorner(
					CollisionCorner.HLeft | CollisionCorner.VBottom
					);

				// Set the animation
				if (thisCaveman.cavemanConfig.cClimbLeftAnimation != null)
				{
					thisCaveman.SetAnimation(
						thisCaveman.cavemanConfig.cClimbLeftAnimation,
						AnimationMode.Loop,
						AnimationDirection.Forward
						);
				}
				else
				{
					// Use global speed since we don't have per-frame events
					thisCaveman.MovementSpeed = thisCaveman.cavemanConfig.ClimbSpeed;
					// With no climb animation there are no per-frame movement events, so the
					// configured constant speed moves the caveman instead.
					thisCaveman.SetupIdleSprite();
				}
			}
			else
			{
				// Climb right direction
				thisCaveman.MovementState = CavemanMovementState.ClimbRight;
				// Mirror of the left case: the bottom-right corner leads.
				thisCaveman.SetAndSyncGroundCollisionCorner(
					CollisionCorner.HRight | CollisionCorner.VBottom
					);

				// Set the animation
				if (thisCaveman.cavemanConfig.cClimbRightAnimation != null)
				{
					thisCaveman.SetAnimation(
						thisCaveman.cavemanConfig.cClimbRightAnimation,
						AnimationMode.Loop,
						AnimationDirection.Forward
						);
				}
				else
				{
					// Use global speed since we don't have per-frame events
					thisCaveman.MovementSpeed = thisCaveman.cavemanConfig.ClimbSpeed;
					// Fallback speed for the right-hand climb without an animation.
					thisCaveman.SetupIdleSprite();
				}
			}

			// Climb mode
			thisCaveman.firstUpdate = true;
			// The ground point must be taken after the corner switch above. It becomes the
			// reference for the half-width progress test in the update.
			thisCaveman.climbingStartX = thisCaveman.GroundCollisionPoint.X;
		}


		/// <summary>
		///  Update state logic for 'climbing' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void ClimbingUpdateState(Caveman thisCaveman, float dt)
		{
			// The first frame is skipped so the corner resync from the enter handler settles
			// before detach and progress checks run.
			if (thisCaveman.firstUpdate == true)
			{
				thisCaveman.firstUpdate = false;
				// Return so that nothing else in this frame acts on the unsettled position.
				return;
			}

			// Check to see if we've got an animation
			if (thisCaveman.Animation.Paused == false)
			{
				// Apply animation event info
				thisCaveman.fractionalMovementDistance += thisCaveman.GetAnimationEventSum();
			}

			// Check if we need to detach
			Rectangle detachRegion = new Rectangle(
				thisCaveman.Position.X + (thisCaveman.Size.Width / 2),
				thisCaveman.Position.Y,
				1,
				1
				);

			// Test for ground surface at point
			if (CWorld.Instance.CollisionSystem.ScanGroundSurface(detachRegion, true) == true)
			{
				// Detach
				thisCaveman.SetState(StateID.Falling);

				// Reset last direction
				if (thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
				{
					// The direction is flipped after the state change. FallingEnterState does not
					// read it, and Walking will use the new direction on landing.
					thisCaveman.walkingLastWalkingDirection = CavemanMovementState.WalkRight;
				}
				else
				{
					thisCaveman.walkingLastWalkingDirection = CavemanMovementState.WalkLeft;
				}
			}

			// Check for ground distance reset
			if (((thisCaveman.MovementState == CavemanMovementState.ClimbLeft) &&
				((thisCaveman.climbingStartX - thisCaveman.GroundCollisionPoint.X) >= thisCaveman.Size.Width / 2)) ||
				((thisCaveman.MovementState == CavemanMovementState.ClimbRight) &&
				((thisCaveman.GroundCollisionPoint.X - thisCaveman.climbingStartX) >= thisCaveman.Size.Width / 2)))
			{
				// Switch back to walking
				thisCaveman.SetState(StateID.Walking);
			}
		}


		/// <summary>
		///  Exit state logic for 'climbing' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void ClimbingExitState(Caveman thisCaveman)
		{
			// Reset ground collision corner
			thisCaveman.SetAndSyncGroundCollisionCorner(
				CollisionCorner.HMiddle | CollisionCorner.VBottom
			);

			// Reset step height
			thisCaveman.stepHeight = thisCaveman.cavemanConfig.WalkMaxStepHeight;
		}


		/// <summary>
		///  Surface collision logic for 'climbing' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="surfaceType">Surface type</param>
		/// <param name="continueCollision">Flag set to true to continue collision.</param>
		private static void ClimbingSurfaceCollision(
			Caveman thisCaveman,
			CollisionSurfaceType surfaceType, 
			ref bool continueCollision
			)
		{
			// Every surface result ends the climb; the scan does not continue.
			continueCollision = false;

			// Check for water
			if (surfaceType == CollisionSurfaceType.Water)
			{
				thisCaveman.SetState(StateID.Drowning);
				return;
			}

			// Check for no surface
			if (surfaceType == CollisionSurfaceType.NoSurface)
			{
				// No surface means the climber has reached open ground at the top, so it walks
				// off.
				thisCaveman.SetState(StateID.Walking);
				return;
			}

			// Fall if collision was detected on the side
			thisCaveman.SetState(StateID.Falling);

			// Reset last direction
			if (thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
			{
				// The direction flip follows the state change, matching the detach logic in the
				// update.
				thisCaveman.walkingLastWalkingDirection = CavemanMovementState.WalkRight;
			}
			else
			{
				thisCaveman.walkingLastWalkingDirection = CavemanMovementState.WalkLeft;
			}
			
		}


		/// <summary>
		///  Enter state logic for 'digging' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void DiggingEnterState(Caveman thisCaveman)
		{
			// Reset.
			thisCaveman.MovementState = CavemanMovementState.StopClear;

			// Apply the animation (if given)
			if (thisCaveman.cavemanConfig.cDiggingAnimation != null)
			{
				// A configured animation drives dig steps through its events. Without one,
				// DiggingSpeed times them.
				thisCaveman.SetAnimation(
					thisCaveman.cavemanConfig.cDiggingAnimation,
					AnimationMode.Loop,
					AnimationDirection.Forward
					);
			}
			else
			{
				// The idle sprite goes with timer-driven digging.
				thisCaveman.SetupIdleSprite();
			}

			// Reset struggle.
			thisCaveman.diggingExpectedYPos = thisCaveman.Position.Y;

			// Reset dig state.
			thisCaveman.diggingFraction = 0.0f;
			// The count of one-pixel dig steps. A value of 0 or less is treated as unlimited
			// below.
			thisCaveman.diggingDepthRemaining = thisCaveman.cavemanConfig.DiggingMaxDepth;

			// See if we have infinite dig depth
			if (thisCaveman.diggingDepthRemaining <= 0)
			{
				// The same "unlimited" value as burrowing and tunneling.
				thisCaveman.diggingDepthRemaining = Int32.MaxValue;
			}
		}


		/// <summary>
		///  Update state logic for 'digging' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void DiggingUpdateState(Caveman thisCaveman, float dt)
		{
			// Check to see if dig animation is given
			if (thisCaveman.cavemanConfig.cDiggingAnimation != null)
			{
				// Check for animation event for this frame
				if (thisCaveman.AnimationEventsLastUpdateRef.Count > 0)
				{
					// Only dig once when more than one animation event occurs
					thisCaveman.diggingFraction = 1.0f;
				}
			}
			else
			{
				// Use the timer to dig
				thisCaveman.diggingFraction += thisCaveman.cavemanConfig.DiggingSpeed * dt;
			}

			// Check to see if the fraction is above zero.
			if (thisCaveman.AnimationLoopedLastUpdate)
			{
				// Check to confirm struggle.
				if (thisCaveman.diggingExpectedYPos > thisCaveman.Position.Y)
				{
					// Struggled so stop.
					thisCaveman.activeAbility = Ability.None;
					// Ability cleared first, so Walking starts without Digger.
					thisCaveman.SetState(StateID.Walking);
					return;
				}
				else if (thisCaveman.diggingExpectedYPos == thisCaveman.Position.Y)
				{
					// Same Y-position on dig down a pixel.
					thisCaveman.diggingExpectedYPos += 1;
				}
				else
				{
					// Update y-position
					thisCaveman.diggingExpectedYPos = thisCaveman.Position.Y;
				}
			}

			// Downward digging needs no explicit move: removing the terrain lets the ground
			// collision lower the caveman.
			if (thisCaveman.diggingFraction >= 1.0f)
			{
				// Check to advance to the next fraction.
				thisCaveman.diggingFraction = 0.0f;

				// Perform the dig action inside the animation loop.
				if (thisCaveman.cavemanConfig.cDiggingClearData != null && 
					thisCaveman.cavemanConfig.cDiggingAnimation != null)
				{
					// Digging clears straight down, so the clear region keeps the caveman's own
					// top-left.
					Rectangle clearRegion = new Rectangle(
						thisCaveman.Position.X, 
						thisCaveman.Position.Y, 
						thisCaveman.Size.Width, 
						thisCaveman.Size.Height
						);

					int index;

					if (thisCaveman.Dig != null)
					{
						// Clear every event we've got
						for (int i = 0; i < thisCaveman.AnimationEventsLastUpdateRef.Count; i++)
						{
							// Here every event value is used directly as an index, so events for
							// this animation must all be valid indices into the clear data.
							index = (int)thisCaveman.AnimationEventsLastUpdateRef[i];

							// The cached bitmap is passed by ref so the handler can fill it the
							// first time it is used.
							thisCaveman.Dig(clearRegion,
								thisCaveman.cavemanConfig.cDiggingClearData[index],
								ref thisCaveman.cavemanConfig.cDiggingClearDataBitmaps[index]);
						}
					}
				}
				else
				{
					// Dig one foot down (with dummy image)
					Rectangle clearRegion = new Rectangle(
						thisCaveman.Position.X, 
						thisCaveman.Position.Y, 
						thisCaveman.Size.Width, 
						thisCaveman.Size.Height + 1
						);

					// Call the dig event here.
					if (thisCaveman.Dig != null)
					{
						// Null clear data together with the shared static cache.
						thisCaveman.Dig(
							clearRegion,
							null,
							ref digDummyBitmap
							);
					}
				}

				// Check to clean up
				thisCaveman.diggingDepthRemaining -= 1;

				// The depth budget is spent. The caveman stops digging and walks on from the
				// bottom of the hole.
				if (thisCaveman.diggingDepthRemaining <= 0)
				{
					// Time to go
					thisCaveman.activeAbility = Ability.None;
					thisCaveman.SetState(StateID.Walking);
				}
			}
		}


		/// <summary>
		///  Surface collision logic for 'digging' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="surfaceType">Surface type</param>
		/// <param name="continueCollision">Flag set to true to continue collision.</param>
		private static void DiggingSurfaceCollision(
			Caveman thisCaveman,
			CollisionSurfaceType surfaceType, 
			ref bool continueCollision
			)
		{
			// Digging stops the surface scan but, unlike burrowing, keeps digging on ordinary
			// ground.
			continueCollision = false;

			// Check for water
			if (surfaceType == CollisionSurfaceType.Water)
			{
				// Digging into water drowns the caveman.
				thisCaveman.SetState(StateID.Drowning);
				return;
			}

			// Check for no surface
			if (surfaceType == CollisionSurfaceType.NoSurface)
			{
				// Breaking through into open space drops the ability, and the caveman falls.
				thisCaveman.activeAbility = Ability.None;
				thisCaveman.SetState(StateID.Falling);
			}
		}


		/// <summary>
		///  Enter state logic for 'drowning' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void DrowningEnterState(Caveman thisCaveman)
		{
			// Play the drowning sound.
			if (thisCaveman.cavemanConfig.cSoundSet != null && thisCaveman.cavemanConfig.DrownSoundID != -1)
			{
				// A sound id of -1 means no drowning sound.
				thisCaveman.cavemanConfig.cSoundSet.Play(thisCaveman.cavemanConfig.DrownSoundID);
			}


			// Setup movement state info.
			thisCaveman.MovementState = CavemanMovementState.Fall;
			// The caveman keeps sinking at its own drowning fall speed.
			thisCaveman.movementSpeed = thisCaveman.cavemanConfig.DrownFallSpeed;


			// Setup the time that will pass before making the caveman
			// disappear.
			float drownTime = thisCaveman.cavemanConfig.DrownTime;
			// A positive time means a timed drowning. Zero or less means the drowning animation's
			// single play decides when it ends.
			thisCaveman.drowningTimeRemaining = drownTime;

			// Animation if available.
			AnimationResource drownAnimation = thisCaveman.cavemanConfig.cDrowningAnimation;

			// Timed drowning loops the animation until the timer expires.
			if (drownTime > 0.0f)
			{
				// Show the drowning sprite and animation if available.
				if (drownAnimation != null)
				{
					thisCaveman.SetAnimation(drownAnimation, AnimationMode.Loop, AnimationDirection.Forward);
				}
				else
				{
					// With a timer but no animation, the idle sprite sinks.
					thisCaveman.SetupIdleSprite();
				}
			}
			else
			{
				if (drownAnimation != null)
				{
					// Untimed drowning plays once, and the update waits for it to pause.
					thisCaveman.SetAnimation(
						drownAnimation,
						AnimationMode.Once,
						AnimationDirection.Forward
						);
				}
				else
				{
					// With neither a timer nor an animation, the caveman is gone at once.
					// DrowningLeaveState still raises Die during this switch.
					thisCaveman.SetState(StateID.Gone);
				}
			}
		}


		/// <summary>
		///  Update state logic for 'drowning' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void DrowningUpdateState(Caveman thisCaveman, float dt)
		{
			// Check to see if the time has come to make
			// the caveman dissapear.
			if (thisCaveman.drowningTimeRemaining > 0.0f)
			{
				// The timer counts down by frame time and only switches state when it crosses 0.
				thisCaveman.drowningTimeRemaining -= dt;

				if (thisCaveman.drowningTimeRemaining <= 0.0f)
				{
					// The leave handler raises Die on the way to Gone.
					thisCaveman.SetState(StateID.Gone);
				}
			}
			else
			{
				// Untimed mode: the play-once animation pausing marks the end.
				if (thisCaveman.Animation.Paused == true)
				{
					thisCaveman.SetState(StateID.Gone);
				}
			}
		}


		/// <summary>
		///  Leave state logic for 'drowning' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void DrowningLeaveState(Caveman thisCaveman)
		{
			// Call the die event
			if (thisCaveman.Die != null)
			{
				// Every way out of Drowning raises Die, including the immediate switch to Gone
				// from the enter handler.
				thisCaveman.Die(thisCaveman);
			}
		}


		/// <summary>
		///  Enter state logic for 'exiting' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void ExitingEnterState(Caveman thisCaveman)
		{
			// Play the exit sound.
			if (thisCaveman.cavemanConfig.cSoundSet != null && thisCaveman.cavemanConfig.ExitSoundID != -1)
			{
				// A sound id of -1 means no exit sound.
				thisCaveman.cavemanConfig.cSoundSet.Play(thisCaveman.cavemanConfig.ExitSoundID);
			}

			// Setup the start exit event.
			if (thisCaveman.StartExit != null)
			{
				// StartExit is raised on entry. Exit follows on leaving the state, so listeners
				// get a start and an end.
				thisCaveman.StartExit(thisCaveman);
			}

			// Setup the movement state info.
			thisCaveman.MovementState = CavemanMovementState.None;

			// Setup the exit animation.
			if (thisCaveman.cavemanConfig.cExitingAnimation != null)
			{
				// Played once; the update waits for the pause.
				thisCaveman.SetAnimation(
					thisCaveman.cavemanConfig.cExitingAnimation,
					AnimationMode.Once,
					AnimationDirection.Forward
					);
			}
			else
			{
				// With no exit animation the caveman leaves at once, and ExitingLeaveState still
				// raises Exit.
				thisCaveman.SetState(StateID.Gone);
			}
		}


		/// <summary>
		///  Update state logic for 'exiting' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void ExitingUpdateState(Caveman thisCaveman, float dt)
		{
			if (thisCaveman.Animation.Paused == true)
			{
				// The exit animation has finished.
				thisCaveman.SetState(StateID.Gone);
			}
		}


		/// <summary>
		///  Leave state logic for 'exiting' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void ExitingLeaveState(Caveman thisCaveman)
		{
			// Setup the end exit event.
			if (thisCaveman.Exit != null)
			{
				// This is raised on leaving Exiting, so it follows StartExit even when no exit
				// animation was played.
				thisCaveman.Exit(thisCaveman);
			}
		}


		/// <summary>
		///  Enter state logic for 'exploding' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void ExplodingEnterState(Caveman thisCaveman)
		{
			// Setup movement state info.
			thisCaveman.MovementState = CavemanMovementState.None;

			// Hide the counter animation
			thisCaveman.ClearInfoSprite();

			// Setup the explode animation.
			if (thisCaveman.cavemanConfig.cExplosionAnimation != null)
			{
				// Played once. Its events mark the frames that blast terrain.
				thisCaveman.SetAnimation(
					thisCaveman.cavemanConfig.cExplosionAnimation,
					AnimationMode.Once,
					AnimationDirection.Forward
					);
			}
			else
			{
				// With no animation, nothing is dug, and the leave handler raises Die.
				thisCaveman.SetState(StateID.Gone);
			}
		}


		/// <summary>
		///  Update state logic for 'exploding' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void ExplodingUpdateState(Caveman thisCaveman, float dt)
		{
			// Apply the dirty rectangle region if animation events are given
			if (thisCaveman.cavemanConfig.cExplosionAnimation != null && 
				thisCaveman.cavemanConfig.cExplodingClearData != null && 
				thisCaveman.AnimationEventsLastUpdateRef.Count > 0 &&
				thisCaveman.Dig != null)
			{
				// Get caveman centre
				Point centre = thisCaveman.Centre;

				// Clear every event we've got
				Size clearRegionSize = new Size(1, 1);
				// One rectangle is reused for each event, with its size taken from that event's
				// clear data.
				Rectangle clearRegion = new Rectangle(0, 0, 1, 1);

				for (int i = 0; i < thisCaveman.AnimationEventsLastUpdateRef.Count; i++)
				{
					// Each event value indexes the explosion clear data.
					int curIndex = (int)thisCaveman.AnimationEventsLastUpdateRef[i];
					clearRegionSize = thisCaveman.cavemanConfig.cExplodingClearData[curIndex].Size;

					// The blast is centred on the caveman. Example: 40x30 clear data at centre
					// (100,80) gives a region from (80,65), 40x30.
					clearRegion.X = centre.X - (clearRegionSize.Width / 2);
					clearRegion.Y = centre.Y - (clearRegionSize.Height / 2);
					clearRegion.Width = clearRegionSize.Width;
					clearRegion.Height = clearRegionSize.Height;

					// The explosion clears terrain through the same Dig event as digging.
					thisCaveman.Dig(
						clearRegion,
						thisCaveman.cavemanConfig.cExplodingClearData[curIndex],
						ref thisCaveman.cavemanConfig.cExplodingClearDataBitmaps[curIndex]);

					// Do the sound
					if (thisCaveman.cavemanConfig.cSoundSet != null && thisCaveman.cavemanConfig.ExplodeSoundID != -1)
					{
						// The sound plays once per blast event, not once per explosion.
						thisCaveman.cavemanConfig.cSoundSet.Play(thisCaveman.cavemanConfig.ExplodeSoundID);
					}
				}
			}

			// The explosion animation has finished playing.
			if (thisCaveman.Animation.Paused == true)
			{
				thisCaveman.SetState(StateID.Gone);
			}
		}


		/// <summary>
		///  Leave state logic for 'exploding' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void ExplodingExitState(Caveman thisCaveman)
		{
			// Call the die event
			if (thisCaveman.Die != null)
			{
				// Die is raised on every exit from Exploding, including the immediate switch when
				// no animation is configured.
				thisCaveman.Die(thisCaveman);
			}
		}


		/// <summary>
		///  Enter state logic for 'falling' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void FallingEnterState(Caveman thisCaveman)
		{
			// Falling uses the configured fall speed; there is no acceleration here.
			thisCaveman.MovementState = CavemanMovementState.Fall;
			thisCaveman.MovementSpeed = thisCaveman.cavemanConfig.FallSpeed;

			// The start height is recorded for the safe-fall and parachute-height checks.
			thisCaveman.fallingStartFallYPos = thisCaveman.Position.Y;

			if (thisCaveman.cavemanConfig.cFallAnimation != null)
			{
				// The fall animation loops for the whole fall.
				thisCaveman.SetAnimation(
					thisCaveman.cavemanConfig.cFallAnimation,
					AnimationMode.Loop,
					AnimationDirection.Forward
					);
			}
			else
			{
				thisCaveman.SetupIdleSprite();
			}
		}


		/// <summary>
		///  Update state logic for 'falling' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void FallingUpdateState(Caveman thisCaveman, float dt)
		{
			// Check to see if the caveman is a parachuter
			if (thisCaveman.HasPassiveAbility(Ability.Parachuter))
			{
				// The parachute opens once the drop reaches half the maximum safe height. Example:
				// a safe height of 60 opens it after 30 pixels.
				if ((thisCaveman.Position.Y - thisCaveman.fallingStartFallYPos) >=
					(thisCaveman.cavemanConfig.FallingMaxSafeHeight / 2.0f))
				{
					thisCaveman.SetState(StateID.Parachuting);
				}
			}
		}


		/// <summary>
		///  Surface collision logic for 'falling' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="surfaceType">Surface type</param>
		/// <param name="continueCollision">Flag set to true to continue collision.</param>
		private static void FallingSurfaceCollision(
			Caveman thisCaveman, 
			CollisionSurfaceType surfaceType, 
			ref bool continueCollision
			)
		{
			// Every landing ends the scan; the cases below pick the next state.
			continueCollision = false;

			// Check for water
			if (surfaceType == CollisionSurfaceType.Water)
			{
				thisCaveman.SetState(StateID.Drowning);
				return;
			}

			// Check for the level
			if (surfaceType == CollisionSurfaceType.Level)
			{
				// This surface type always splats the caveman, whatever the height or parachute.
				thisCaveman.SetState(StateID.Splatting);
				return;
			}

			// Check for the ground
			if (thisCaveman.HasPassiveAbility(Ability.Parachuter) == false)
			{
				// The limit is strict, so a drop of exactly FallingMaxSafeHeight is survived. A
				// parachuter still in Falling is never splatted here.
				if ((thisCaveman.Position.Y - thisCaveman.fallingStartFallYPos) > 
					thisCaveman.cavemanConfig.FallingMaxSafeHeight)
				{
					thisCaveman.SetState(StateID.Splatting);
					return;
				}
			}

			// Check blocking ability
			if (thisCaveman.ActiveAbility == Caveman.Ability.Blocker)
			{
				// A blocker that fell keeps its ability and resumes blocking on landing.
				thisCaveman.SetState(StateID.Blocking);
				return;
			}

			// Check for thrower ability
			if (thisCaveman.ActiveAbility == Caveman.Ability.Thrower)
			{
				// A thrower that fell resumes throwing on landing.
				thisCaveman.SetState(StateID.Throwing);
				return;
			}

			// Walk by default
			thisCaveman.SetState(StateID.Walking);
		}


		/// <summary>
		///  Enter state logic for 'flipping' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void FlippingEnterState(Caveman thisCaveman)
		{
			// Update direction.
			if (thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
			{
				// The direction is flipped first, so the animation chosen below and the following
				// Walking state both use the new direction.
				thisCaveman.walkingLastWalkingDirection = CavemanMovementState.WalkRight;
			}
			else
			{
				thisCaveman.walkingLastWalkingDirection = CavemanMovementState.WalkLeft;
			}

			// Setup the movement state.
			thisCaveman.MovementState = CavemanMovementState.None;

			// Setup the flip animation.
			AnimationResource flipAnimationResource = null;

			// The new direction is left, so the left-right flip animation plays.
			if (thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
			{
				flipAnimationResource = thisCaveman.cavemanConfig.cFlipLeftRightAnimation;
			}
			else
			{
				flipAnimationResource = thisCaveman.cavemanConfig.cFlipRightLeftAnimation;
			}

			// The flip plays once; the update returns to walking when it pauses.
			if (flipAnimationResource != null)
			{
				thisCaveman.SetAnimation(
					flipAnimationResource,
					AnimationMode.Once,
					AnimationDirection.Forward
					);
			}
			else
			{
				// Switch back to walking.
				thisCaveman.SetState(StateID.Walking);
			}
		}


		/// <summary>
		///  Update state logic for 'flipping' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void FlippingUpdateState(Caveman thisCaveman, float dt)
		{
			// The flip has ended. WalkingEnterState takes the new direction from
			// walkingLastWalkingDirection.
			if (thisCaveman.Animation.Paused == true)
			{
				// Switch back to walking.
				thisCaveman.SetState(StateID.Walking);
			}
		}


		/// <summary>
		///  Enter state logic for 'gliding' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void GlidingEnterState(Caveman thisCaveman)
		{
			// Setup the movement state.
			if (thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
			{
				// The glide direction comes from the last walking direction.
				thisCaveman.MovementState = CavemanMovementState.GlideLeft;
			}
			else
			{
				thisCaveman.MovementState = CavemanMovementState.GlideRight;
			}

			// Horizontal glide speed. It is cleared again below while an open animation plays.
			thisCaveman.MovementSpeed = thisCaveman.cavemanConfig.GlidingHorizontalSpeed;
			// Reset in case a previous glide or parachute left it set.
			thisCaveman.playingSetupAnimation = false;

			// Setup the animation if there are animations provided
			if ((thisCaveman.MovementState == CavemanMovementState.GlideLeft &&
				thisCaveman.cavemanConfig.cGliderOpenLeftAnimation != null) ||
				(thisCaveman.MovementState == CavemanMovementState.GlideRight &&
				thisCaveman.cavemanConfig.cGliderOpenRightAnimation != null))
			{
				// Mark that we are playing the open animation
				thisCaveman.playingSetupAnimation = true;

				// The open animation plays once, and its pause switches to the loop.
				if (thisCaveman.MovementState == CavemanMovementState.GlideLeft)
				{
					thisCaveman.SetAnimation(
						thisCaveman.cavemanConfig.cGliderOpenLeftAnimation,
						AnimationMode.Once,
						AnimationDirection.Forward
						);
				}
				else
				{
					thisCaveman.SetAnimation(
						thisCaveman.cavemanConfig.cGliderOpenRightAnimation,
						AnimationMode.Once,
						AnimationDirection.Forward
						);
				}

				// Reset the gliding speed until we catch the open event
				thisCaveman.MovementSpeed = 0;
			}
			else if ((thisCaveman.MovementState == CavemanMovementState.GlideLeft &&
				thisCaveman.cavemanConfig.cGlidingLeftAnimation != null) ||
				(thisCaveman.MovementState == CavemanMovementState.GlideRight &&
				thisCaveman.cavemanConfig.cGlidingRightAnimation != null))
			{
				// With no open animation, the gliding loop starts straight away.
				if (thisCaveman.MovementState == CavemanMovementState.GlideLeft)
				{
					thisCaveman.SetAnimation(
						thisCaveman.cavemanConfig.cGlidingLeftAnimation,
						AnimationMode.Loop,
						AnimationDirection.Forward
						);
				}
				else
				{
					thisCaveman.SetAnimation(
						thisCaveman.cavemanConfig.cGlidingRightAnimation,
						AnimationMode.Loop,
						AnimationDirection.Forward
						);
				}
			}
			else
			{
				// With no glide animation, the idle sprite glides.
				thisCaveman.SetupIdleSprite();
			}
		}


		/// <summary>
		///  Update state logic for 'gliding' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void GlidingUpdateState(Caveman thisCaveman, float dt)
		{
			// Check for the open animation being finished
			if (thisCaveman.playingSetupAnimation == true && 
				thisCaveman.Animation.Paused)
			{
				// Cleared so the hand-over from opening to gliding happens only once.
				thisCaveman.playingSetupAnimation = false;

				// Check for left or right
				if ((thisCaveman.MovementState == CavemanMovementState.GlideLeft &&
					thisCaveman.cavemanConfig.cGlidingLeftAnimation != null) ||
					(thisCaveman.MovementState == CavemanMovementState.GlideRight &&
					thisCaveman.cavemanConfig.cGlidingRightAnimation != null))
				{
					// The loop animation matches the glide direction.
					if (thisCaveman.MovementState == CavemanMovementState.GlideLeft)
					{
						thisCaveman.SetAnimation(
							thisCaveman.cavemanConfig.cGlidingLeftAnimation,
							AnimationMode.Loop,
							AnimationDirection.Forward
							);
					}
					else
					{
						thisCaveman.SetAnimation(
							thisCaveman.cavemanConfig.cGlidingRightAnimation,
							AnimationMode.Loop,
							AnimationDirection.Forward
							);
					}
				}
				else
				{
					// With no loop animation, the idle sprite is used after opening.
					thisCaveman.SetupIdleSprite();
				}

				// Apply the move speed once again
				thisCaveman.MovementSpeed = thisCaveman.cavemanConfig.GlidingHorizontalSpeed;
			}
		}


		/// <summary>
		///  Leave state logic for 'gliding' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void GlidingExitState(Caveman thisCaveman)
		{
			// Remove the passive glider ability
			thisCaveman.RemovePassiveAbility(Ability.Glider);
		}


		/// <summary>
		///  Surface collision logic for 'gliding' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="surfaceType">Surface type</param>
		/// <param name="continueCollision">Flag set to true to continue collision.</param>
		private static void GlidingSurfaceCollision(
			Caveman thisCaveman, 
			CollisionSurfaceType surfaceType, 
			ref bool continueCollision
			)
		{
			// The glider never continues the scan; every case below changes state.
			continueCollision = false;

			// Check for water
			if (surfaceType == CollisionSurfaceType.Water)
			{
				thisCaveman.SetState(StateID.Drowning);
				return;
			}

			// A 1x1 probe beside the ground point, on the side the caveman is gliding toward.
			Point groundPoint = thisCaveman.GroundCollisionPoint;

			// Check for climber ability
			if (thisCaveman.HasAbility(Caveman.Ability.Climber))
			{
				// Do detection in relevant air direction
				Rectangle climbDetectRegion = new Rectangle(
					groundPoint.X, 
					groundPoint.Y, 
					1, 
					1
					);

				// One pixel ahead in the glide direction.
				if (thisCaveman.MovementState == CavemanMovementState.GlideLeft)
				{
					climbDetectRegion.X -= 1;
				}
				else
				{
					climbDetectRegion.X += 1;
				}

				// Test for ground surface at point
				if (CWorld.Instance.CollisionSystem.ScanGroundSurface(
					climbDetectRegion, true) == true)
				{
					// Ensure that they aren't on interactive surfaces
					if (CWorld.Instance.ScanInteractiveObjectSurfaces(climbDetectRegion, true) == false)
					{
						// Start climbing
						thisCaveman.SetState(StateID.Climbing);
						// The wall ahead is ordinary terrain and the caveman can climb, so
						// climbing starts.
						return;
					}
				}
			}

			// Check to see if glider should transition to floor
			Rectangle floorDetectRegion = new Rectangle(
				groundPoint.X,
				groundPoint.Y,
				1,
				1
				);

			// Test for ground surface at offset point
			floorDetectRegion.Y += 1;

			if (CWorld.Instance.CollisionSystem.ScanGroundSurface(
				floorDetectRegion, true) == true)
			{
				// Stand
				thisCaveman.SetState(StateID.Walking);
				// Landing; WalkingEnterState keeps the last walking direction.
				return;
			}

			// Treat like nothing here and fall
			thisCaveman.SetState(StateID.Falling);
		}


		/// <summary>
		///  Enter state logic for 'gone' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void GoneEnterState(Caveman thisCaveman)
		{
			// Setup state info
			thisCaveman.MovementState = CavemanMovementState.None;
			// A gone caveman is not moving and shows only the idle sprite. No events are raised on
			// entering this state.
			thisCaveman.SetupIdleSprite();
		}


		/// <summary>
		///  Enter state logic for 'jumping' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void JumpingEnterState(Caveman thisCaveman)
		{
			// No movement
			thisCaveman.MovementState = CavemanMovementState.None;

			// Setup the flip animation.
			AnimationResource jumpAnimationResource = null;

			// The jump animation matches the last walking direction.
			if (thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
			{
				jumpAnimationResource = thisCaveman.cavemanConfig.cJumpingLeftAnimation;
			}
			else
			{
				jumpAnimationResource = thisCaveman.cavemanConfig.cJumpingRightAnimation;
			}

			// The jump animation plays once before soaring.
			if (jumpAnimationResource != null)
			{
				thisCaveman.SetAnimation(
					jumpAnimationResource,
					AnimationMode.Once,
					AnimationDirection.Forward
					);
			}
			else
			{
				// Switch to soar
				thisCaveman.SetState(StateID.Soaring);
			}
		}


		/// <summary>
		///  Update state logic for 'jumping' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void JumpingUpdateState(Caveman thisCaveman, float dt)
		{
			// Switch to soar state
			if (thisCaveman.Animation.Paused == true)
			{
				// The wind-up has finished, so the flight begins.
				thisCaveman.SetState(StateID.Soaring);
			}
		}


		/// <summary>
		///  Exit state logic for 'jumping' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void JumpingExitState(Caveman thisCaveman)
		{
			// Check for jumper ability
			if (thisCaveman.activeAbility == Ability.LongJumper)
			{
				// LongJumper is used up once the jump leaves the ground.
				thisCaveman.activeAbility = Ability.None;
			}
		}


		/// <summary>
		///  Enter state logic for 'parachuting' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void ParachutingEnterState(Caveman thisCaveman)
		{
			// Fall slowly.
			thisCaveman.MovementState = CavemanMovementState.Fall;
			// This is the target slow speed, overridden below while the canopy opens.
			thisCaveman.MovementSpeed = thisCaveman.cavemanConfig.ParachutingFallSpeed;
			// Reset in case a previous state left it set.
			thisCaveman.playingSetupAnimation = false;

			// Check for parachuting animation being present
			if (thisCaveman.cavemanConfig.cParachuteOpenAnimation != null)
			{
				// The parachute is still opening.
				thisCaveman.playingSetupAnimation = true;

				// Setup open animation
				thisCaveman.SetAnimation(
					thisCaveman.cavemanConfig.cParachuteOpenAnimation,
					AnimationMode.Once,
					AnimationDirection.Forward
					);

				// Don't fall so quickly until the open event occurs
				thisCaveman.MovementSpeed = thisCaveman.cavemanConfig.FallSpeed;
			}
			else if (thisCaveman.cavemanConfig.cParachutingAnimation != null)
			{
				// With no open animation, the descent loop starts straight away.
				thisCaveman.SetAnimation(
					thisCaveman.cavemanConfig.cParachutingAnimation,
					AnimationMode.Loop,
					AnimationDirection.Forward
					);
			}
			else
			{
				// With neither animation, the idle sprite floats down.
				thisCaveman.SetupIdleSprite();
			}
		}


		/// <summary>
		///  Update state logic for 'parachuting' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void ParachutingUpdateState(Caveman thisCaveman, float dt)
		{
			// Check for the open animation being finished
			if (thisCaveman.playingSetupAnimation == true && 
				thisCaveman.Animation.Paused)
			{
				// Cleared so the open-to-descend hand-over runs once.
				thisCaveman.playingSetupAnimation = false;

				if (thisCaveman.cavemanConfig.cParachutingAnimation != null)
				{
					thisCaveman.SetAnimation(
						thisCaveman.cavemanConfig.cParachutingAnimation,
						AnimationMode.Loop,
						AnimationDirection.Forward
						);
				}
				else
				{
					thisCaveman.SetupIdleSprite();
				}

				// Apply the move speed once again
				thisCaveman.MovementSpeed = thisCaveman.cavemanConfig.ParachutingFallSpeed;
			}
		}


		/// <summary>
		///  Exit state logic for 'parachuting' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void ParachutingExitState(Caveman thisCaveman)
		{
			// Remove passive parachute ability
			thisCaveman.RemovePassiveAbility(Ability.Parachuter);
		}


		/// <summary>
		///  Surface collision logic for 'parachuting' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="surfaceType">Surface type</param>
		/// <param name="continueCollision">Flag set to true to continue collision.</param>
		private static void ParachutingSurfaceCollision(
			Caveman thisCaveman,
			CollisionSurfaceType surfaceType, 
			ref bool continueCollision
			)
		{
			// Every landing ends the scan. A parachuted landing never splats.
			continueCollision = false;

			// Check for water
			if (surfaceType == CollisionSurfaceType.Water)
			{
				thisCaveman.SetState(StateID.Drowning);
				return;
			}

			// Check blocking ability
			if (thisCaveman.ActiveAbility == Caveman.Ability.Blocker)
			{
				// A parachuting blocker resumes blocking on landing.
				thisCaveman.SetState(StateID.Blocking);
				return;
			}

			// Check for thrower ability
			if (thisCaveman.ActiveAbility == Caveman.Ability.Thrower)
			{
				// A parachuting thrower resumes throwing on landing.
				thisCaveman.SetState(StateID.Throwing);
				return;
			}

			// Stick a landing by default
			thisCaveman.SetState(StateID.Walking);
		}


		/// <summary>
		///  Enter state logic for 'pushing' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void PushingEnterState(Caveman thisCaveman)
		{
			// Stop
			thisCaveman.MovementState = CavemanMovementState.None;

			// Choose a direction
			AnimationResource pushAnimation = null;

			// The push animation matches the last walking direction.
			if (thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
			{
				pushAnimation = thisCaveman.cavemanConfig.cPushLeftAnimation;
			}
			else
			{
				pushAnimation = thisCaveman.cavemanConfig.cPushRightAnimation;
			}

			// Start pushing
			if (pushAnimation != null)
			{
				// The push animation plays once; the update returns to walking when it pauses.
				thisCaveman.SetAnimation(
					pushAnimation,
					AnimationMode.Once,
					AnimationDirection.Forward
					);
			}
			else
			{
				// Back to walking.
				thisCaveman.SetState(StateID.Walking);
			}
		}


		/// <summary>
		///  Update state logic for 'pushing' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void PushingUpdateState(Caveman thisCaveman, float dt)
		{
			// The push animation has finished.
			if (thisCaveman.Animation.Paused == true)
			{
				// Back to walking.
				thisCaveman.SetState(StateID.Walking);
			}
		}


		/// <summary>
		///  Exit state logic for 'pushing' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void PushingExitState(Caveman thisCaveman)
		{
			// Remove passive push ability
			thisCaveman.RemovePassiveAbility(Ability.Pusher);
		}


		/// <summary>
		///  Enter state logic for 'slingshooting' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void SlingshootingEnterState(Caveman thisCaveman)
		{
			// A slingshotter stands still while shooting.
			thisCaveman.MovementState = CavemanMovementState.None;

			// Start slingshot animation
			AnimationResource slingshootAnimationResource = null;

			if (thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
			{
				slingshootAnimationResource =
					thisCaveman.cavemanConfig.cSlingshootLeftAnimation;
			}
			else
			{
				slingshootAnimationResource =
					thisCaveman.cavemanConfig.cSlingshootRightAnimation;
			}

			// With an animation, the shot fires when the animation pauses.
			if (slingshootAnimationResource != null)
			{
				thisCaveman.SetAnimation(
					slingshootAnimationResource,
					AnimationMode.Once,
					AnimationDirection.Forward
					);
			}
			else
			{
				// For cases where we don't use animation events

				// Fire projectile
				if (thisCaveman.CreateProjectile != null)
				{
					// The offset here is (0,0), so the projectile starts at the caveman's
					// top-left. The animated case uses a computed offset instead.
					thisCaveman.CreateProjectile(
						thisCaveman,
						thisCaveman.cavemanConfig.cSlingshootProjectile,
						new Point(0, 0),
						(thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
						);
				}

				// Can't slingshot anymore
				thisCaveman.activeAbility = Ability.None;
				// The ability is cleared before walking resumes, so the shot is single-use.
				thisCaveman.SetState(StateID.Walking);
			}
		}


		/// <summary>
		///  Update state logic for 'slingshooting' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void SlingshootingUpdateState(Caveman thisCaveman, float dt)
		{
			// Switch back to walking when we've shot
			if (thisCaveman.Animation.Paused == true)
			{
				// The shot is fired once, on the frame the play-once animation pauses.
				if (thisCaveman.CreateProjectile != null)
				{
					// Fire projectile
					Point projectileOffset = new Point(
						0,
						thisCaveman.Size.Height / 2 - thisCaveman.cavemanConfig.cSlingshootProjectile.Height / 2
						);

					// Facing right, the projectile starts at the caveman's right edge. Facing
					// left, it starts at X offset 0.
					if (thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkRight)
					{
						projectileOffset.X += thisCaveman.Size.Width;
					}

					thisCaveman.CreateProjectile(
						thisCaveman,
						thisCaveman.cavemanConfig.cSlingshootProjectile,
						projectileOffset,
						(thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
						);
				}

				// Can't slingshot anymore
				thisCaveman.activeAbility = Ability.None;
				// Single-use: the ability is cleared and the caveman walks on.
				thisCaveman.SetState(StateID.Walking);
			}
		}


		/// <summary>
		///  Enter state logic for 'soaring' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void SoaringEnterState(Caveman thisCaveman)
		{
			// Setup the movement state.
			if (thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
			{
				// The soar direction comes from the last walking direction.
				thisCaveman.MovementState = CavemanMovementState.SoarLeft;
			}
			else
			{
				thisCaveman.MovementState = CavemanMovementState.SoarRight;
			}

			// Half the configured distance is used as the horizontal speed. Example: a distance of
			// 80 gives 40.
			thisCaveman.MovementSpeed = thisCaveman.cavemanConfig.SoaringHorizontalDistance / 2.0f;
			// Clears any sub-pixel leftover from the previous movement mode.
			thisCaveman.FractionalMovementDistance = 0.0f;
			// The start height is reused as the takeoff height. The update ends the soar once the
			// caveman drops below it.
			thisCaveman.fallingStartFallYPos = thisCaveman.Position.Y;

			// Setup the animation if there are animations provided
			if ((thisCaveman.MovementState == CavemanMovementState.SoarLeft &&
				thisCaveman.cavemanConfig.cSoaringLeftAnimation != null) ||
				(thisCaveman.MovementState == CavemanMovementState.SoarRight &&
				thisCaveman.cavemanConfig.cSoaringRightAnimation != null))
			{
				if (thisCaveman.MovementState == CavemanMovementState.SoarLeft)
				{
					thisCaveman.SetAnimation(
						thisCaveman.cavemanConfig.cSoaringLeftAnimation,
						AnimationMode.Loop,
						AnimationDirection.Forward
						);
				}
				else
				{
					thisCaveman.SetAnimation(
						thisCaveman.cavemanConfig.cSoaringRightAnimation,
						AnimationMode.Loop,
						AnimationDirection.Forward
						);
				}
			}
			else
			{
				thisCaveman.SetupIdleSprite();
			}

			// Check to see if we've jumped up onto a step.
			Point currentPoint = thisCaveman.GroundCollisionPoint;
			// The probe is lifted by the step height. If that spot is free, the caveman is raised
			// onto the step before flying.
			currentPoint.Y -= thisCaveman.StepHeight;

			// Check to see if we cannot soar there
			Rectangle soarDetectRegion = new Rectangle(
				currentPoint.X,
				currentPoint.Y,
				1,
				1
				);

			// Check for no ground collision
			if (CWorld.Instance.CollisionSystem.ScanGroundSurface(
				soarDetectRegion, true) == false)
			{
				// Move up onto it
				thisCaveman.GroundCollisionPoint = currentPoint;
			}
		}


		/// <summary>
		///  Update state logic for 'soaring' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void SoaringUpdateState(Caveman thisCaveman, float dt)
		{
			// Check to see if the distance exceeds vertical amount.
			if (thisCaveman.Position.Y > thisCaveman.fallingStartFallYPos)
			{
				// The caveman has sunk below its takeoff height, so it becomes an ordinary fall,
				// measured again from here.
				thisCaveman.SetState(StateID.Falling);
				return;
			}
		}


		/// <summary>
		///  Exit state logic for 'soaring' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void SoaringExitState(Caveman thisCaveman)
		{
			// Reset the fractional distance to zero here
			thisCaveman.FractionalMovementDistance = 0.0f;
		}


		/// <summary>
		///  Surface collision logic for 'soaring' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="surfaceType">Surface type</param>
		/// <param name="continueCollision">Flag set to true to continue collision.</param>
		private static void SoaringSurfaceCollision(
			Caveman thisCaveman, 
			CollisionSurfaceType surfaceType, 
			ref bool continueCollision
			)
		{
			// Every surface hit ends the scan; the cases below choose the next state.
			continueCollision = false;

			// Check for water
			if (surfaceType == CollisionSurfaceType.Water)
			{
				thisCaveman.SetState(StateID.Drowning);
				return;
			}

			// Get the ground collision point
			Point groundPoint = thisCaveman.GroundCollisionPoint;

			// Check for climber ability
			if (thisCaveman.HasAbility(Caveman.Ability.Climber))
			{
				// Do detection in relevant air direction
				Rectangle climbDetectRegion = new Rectangle(
					groundPoint.X, 
					groundPoint.Y, 
					1, 
					1
					);

				// One pixel ahead in the soar direction.
				if (thisCaveman.MovementState == CavemanMovementState.SoarLeft)
				{
					climbDetectRegion.X -= 1;
				}
				else
				{
					climbDetectRegion.X += 1;
				}

				// Test for ground surface at point
				if (CWorld.Instance.CollisionSystem.ScanGroundSurface(
					climbDetectRegion, true) == true)
				{
					// Ensure that they aren't on interactive surfaces
					if (CWorld.Instance.ScanInteractiveObjectSurfaces(climbDetectRegion, true) == false)
					{
						// Start climbing
						thisCaveman.SetState(StateID.Climbing);
						return;
					}
				}
			}

			// Check for the ground below the ground collision point
			Rectangle floorDetectRegion = new Rectangle(
				groundPoint.X,
				groundPoint.Y,
				1,
				1
				);

			// Go down 1 pixel
			floorDetectRegion.Y += 1;

			// Check to see if the ground surface catches us!
			if (CWorld.Instance.CollisionSystem.ScanGroundSurface(
				floorDetectRegion, true) == true)
			{
				// Land softly
				thisCaveman.SetState(StateID.Walking);
				return;
			}

			// Treat like nothing here and fall
			thisCaveman.SetState(StateID.Falling);
		}


		/// <summary>
		///  Surface collision logic for 'soaring' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="obstacle">Caveman obstacle encountered.</param>
		/// <param name="continueCollision">Flag set to true to continue collision.</param>
		private static void SoaringCavemanCollision(
			Caveman thisCaveman, 
			Caveman obstacle, 
			ref bool continueCollision
			)
		{
			// Get the bottom point of caveman
			int bottom = thisCaveman.Position.Y + thisCaveman.Size.Height - 1;

			// Check for a blocking caveman
			if (obstacle.CavemanState == StateID.Blocking)
			{
				// Only a blocker ahead of the soarer in its flight direction counts. Equal X
				// counts as ahead.
				if (((thisCaveman.MovementState == CavemanMovementState.SoarRight) &&
					(thisCaveman.Position.X <= obstacle.Position.X)) ||
				((thisCaveman.MovementState == CavemanMovementState.SoarLeft) &&
					(thisCaveman.Position.X >= obstacle.Position.X)))
				{
					// The soarer is knocked down only if its feet are at or below the top third of
					// the blocker. Example: a blocker at y=100 with height 30 stops soarers whose
					// bottom is at 110 or lower.
					if (bottom >= (obstacle.Position.Y + obstacle.Size.Height / 3))
					{
						// Fall
						continueCollision = false;
						thisCaveman.SetState(StateID.Falling);
					}
				}
			}
		}


		/// <summary>
		///  Enter state logic for 'spawning' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void SpawningEnterState(Caveman thisCaveman)
		{
			// The caveman stays still until it is placed on ground or starts falling.
			thisCaveman.MovementState = CavemanMovementState.None;

			if (thisCaveman.cavemanConfig.cSpawnAnimation != null)
			{
				// Played once; the update checks for ground when it pauses.
				thisCaveman.SetAnimation(
					thisCaveman.cavemanConfig.cSpawnAnimation,
					AnimationMode.Once,
					AnimationDirection.Forward
					);
			}
			else
			{
				// Test for a ground collision immediately
				Rectangle detectRegion = new Rectangle(
					thisCaveman.GroundCollisionPoint.X,
					thisCaveman.GroundCollisionPoint.Y,
					1,
					thisCaveman.StepHeight
					);

				// Check for collision and soft-land
				if (CWorld.Instance.CollisionSystem.ScanGroundSurface(
					detectRegion, true) == true)
				{
					// Ground found within reach: the caveman starts walking.
					thisCaveman.SetState(StateID.Walking);
				}
				else
				{
					// Nothing below within the step height: the caveman falls from the spawn
					// point.
					thisCaveman.SetState(StateID.Falling);
				}
			}
		}


		/// <summary>
		///  Update state logic for 'spawning' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void SpawningUpdateState(Caveman thisCaveman, float dt)
		{
			// The spawn animation has finished.
			if (thisCaveman.Animation.Paused == true)
			{
				// Test for a ground collision immediately
				Rectangle detectRegion = new Rectangle(
					thisCaveman.GroundCollisionPoint.X,
					thisCaveman.GroundCollisionPoint.Y,
					1,
					thisCaveman.StepHeight
					);

				// Check for collision and soft-land
				if (CWorld.Instance.CollisionSystem.ScanGroundSurface(
					detectRegion, true) == true)
				{
					thisCaveman.SetState(StateID.Walking);
				}
				else
				{
					thisCaveman.SetState(StateID.Falling);
				}
			}
		}


		/// <summary>
		///  Enter state logic for 'splatting' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void SplattingEnterState(Caveman thisCaveman)
		{
			// Play the sound.
			if (thisCaveman.cavemanConfig.cSoundSet != null && thisCaveman.cavemanConfig.SplatSoundID != -1)
			{
				// A sound id of -1 means no splat sound.
				thisCaveman.cavemanConfig.cSoundSet.Play(thisCaveman.cavemanConfig.SplatSoundID);
			}

			// Setup state info.
			thisCaveman.MovementState = CavemanMovementState.None;

			// Played once; the update waits for it to pause.
			if (thisCaveman.cavemanConfig.cSplattingAnimation != null)
			{
				thisCaveman.SetAnimation(
					thisCaveman.cavemanConfig.cSplattingAnimation,
					AnimationMode.Once,
					AnimationDirection.Forward
					);
			}
			else
			{
				// With no splat animation, the caveman is gone at once. SplattingLeaveState still
				// raises Die.
				thisCaveman.SetState(StateID.Gone);
			}
		}


		/// <summary>
		///  Update state logic for 'splatting' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void SplattingUpdateState(Caveman thisCaveman, float dt)
		{
			if (thisCaveman.Animation.Paused == true)
			{
				// The splat animation has finished.
				thisCaveman.SetState(StateID.Gone);
			}
		}


		/// <summary>
		///  Leave state logic for 'splatting' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void SplattingLeaveState(Caveman thisCaveman)
		{
			// Call the die event
			if (thisCaveman.Die != null)
			{
				// Die is raised on every exit from Splatting.
				thisCaveman.Die(thisCaveman);
			}
		}


		/// <summary>
		///  Enter state logic for 'thrower' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void ThrowingEnterState(Caveman thisCaveman)
		{
			// Shift the caveman on throw animations.
			if (thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
			{
				// The sprite is nudged 5 pixels toward the throwing side for the throw animations.
				// ThrowingLeaveState resets the offset.
				thisCaveman.ImageOffset = new Point(-5, 0);
			}
			else if (thisCaveman.walkingLastWalkingDirection  == CavemanMovementState.WalkRight)
			{
				thisCaveman.ImageOffset = new Point(5, 0);
			}

			// StopObstacle also sets firstUpdateAsObstacle through the MovementState setter.
			thisCaveman.MovementState = CavemanMovementState.StopObstacle;
			thisCaveman.MovementSpeed = 0;
			thisCaveman.SetupThrowerWaitSprite();
			// No caveman is held when the thrower starts.
			thisCaveman.throwingCurrentCaveman = null;
		}


		/// <summary>
		///  Update state logic for 'thrower' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void ThrowingUpdateState(Caveman thisCaveman, float dt)
		{
			// Play the wait animation always.
			if (thisCaveman.throwingCurrentCaveman != null &&
				thisCaveman.throwingCurrentCaveman.CavemanState == StateID.BeingThrown)
			{
				// Check to see if the throw is over.
				if (thisCaveman.IsThrowerThrowingAnimationComplete() == true)
				{
					// Caveman done being thrown
					thisCaveman.throwingCurrentCaveman.SetState(StateID.Soaring);
					// The thrower then waits for the next caveman.
					thisCaveman.throwingCurrentCaveman = null;
					thisCaveman.SetupThrowerWaitSprite();
				}
				else
				{
					// Check to see if we have an animation between frames to
					// check for attaching the caveman in the 
					if (thisCaveman.AnimationEventsLastUpdateRef.Count > 0)
					{
						// Caveman done being thrown
						thisCaveman.throwingCurrentCaveman.SetState(StateID.Soaring);
						// Let go here; the next completion check, with no caveman held, restores
						// the wait sprite.
						thisCaveman.throwingCurrentCaveman = null;
					}
				}
			}
			else
			{
				// Check for throw completion
				if (thisCaveman.IsThrowerThrowingAnimationComplete() == true)
				{
					// Switch to wait state animation.
					thisCaveman.SetupThrowerWaitSprite();
				}
			}
		}


		/// <summary>
		///  Leave state logic for 'thrower' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void ThrowingLeaveState(Caveman thisCaveman)
		{
			// Throw the thrown caveman if he's mid-throw and we've switched out of this mode.
			if (thisCaveman.throwingCurrentCaveman != null && 
				thisCaveman.throwingCurrentCaveman.CavemanState == StateID.BeingThrown)
			{
				// Caveman done being thrown
				thisCaveman.throwingCurrentCaveman.SetState(StateID.Soaring);
				thisCaveman.throwingCurrentCaveman = null;
			}

			// Reset the thrower offset.
			thisCaveman.ImageOffset = new Point(0, 0);
		}


		/// <summary>
		///  Surface collision logic for 'thrower' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="surfaceType">Surface type</param>
		/// <param name="continueCollision">Flag set to true to continue collision.</param>
		private static void ThrowingSurfaceCollision(
			Caveman thisCaveman,
			CollisionSurfaceType surfaceType, 
			ref bool continueCollision
			)
		{
			// Every surface hit ends the scan.
			continueCollision = false;

			// Check for falling
			if (surfaceType == CollisionSurfaceType.NoSurface)
			{
				// A thrower with no ground below falls. It keeps the Thrower ability and resumes
				// throwing on landing.
				thisCaveman.SetState(StateID.Falling);
				return;
			}

			// Check for water
			if (surfaceType == CollisionSurfaceType.Water)
			{
				// A thrower in water drowns.
				thisCaveman.SetState(StateID.Drowning);
			}
		}


		/// <summary>
		///  Tells this thrower to throw a caveman
		/// </summary>
		/// <param name="throwee">Caveman to throw.</param>
		private void ThrowCaveman(Caveman throwee)
		{
			// Check to see what state we're in and if we've throwing state
			if (this.CavemanState != StateID.Throwing ||
				throwee.Equals(this))
			{
				return;
			}

			// Break current throwing action
			if (throwingCurrentCaveman != null &&
				throwingCurrentCaveman.CavemanState == StateID.BeingThrown)
			{
				// A caveman already mid-throw is released before the new one is taken.
				throwingCurrentCaveman.SetState(StateID.Soaring);
				throwingCurrentCaveman = null;
			}

			// Setup for the thrown relation
			throwee.SetState(StateID.BeingThrown);

			// Set the walking direction
			throwee.walkingLastWalkingDirection = walkingLastWalkingDirection;

			// Start the throw mechanism
			throwee.Position = this.Position;
			// The throwee is placed on the thrower until it is released.
			throwingCurrentCaveman = throwee;
			// The throw animation plays once. Its first event, or its end, releases the throwee.
			SetupThrowerThrowSprite();
		}


		/// <summary>
		///  Enter state logic for 'tunneling' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void TunnelingEnterState(Caveman thisCaveman)
		{
			// Reset.
			thisCaveman.MovementState = CavemanMovementState.StopClear;
			// Tunneling moves only by the distance set after each dig step.
			thisCaveman.movementSpeed = 0;
			// No leftover walking distance carries into the tunnel.
			thisCaveman.fractionalMovementDistance = 0;

			// Determine where we'll burrow.
			thisCaveman.burrowingDirection =
				(thisCaveman.walkingLastWalkingDirection == CavemanMovementState.WalkLeft) ? -1 : 0;

			// Apply the animation
			if (thisCaveman.burrowingDirection < 0 && thisCaveman.cavemanConfig.cTunnelingLeftAnimation != null)
			{
				// Direction -1 is left. Any other last direction tunnels right, with direction 0.
				thisCaveman.SetAnimation(
					thisCaveman.cavemanConfig.cTunnelingLeftAnimation,
					AnimationMode.Loop,
					AnimationDirection.Forward
					);
			}
			else if (thisCaveman.burrowingDirection == 0 && thisCaveman.cavemanConfig.cTunnelingRightAnimation != null)
			{
				thisCaveman.SetAnimation(
					thisCaveman.cavemanConfig.cTunnelingRightAnimation,
					AnimationMode.Loop,
					AnimationDirection.Forward
					);
			}
			else
			{
				// Without a directional animation, TunnelingSpeed times the tunneling.
				thisCaveman.SetupIdleSprite();
			}

			// Reset dig state.
			thisCaveman.diggingFraction = 0.0f;
			// Counts dig steps. A value of 0 or less means unlimited.
			thisCaveman.diggingDepthRemaining = thisCaveman.cavemanConfig.TunnelingMaxDepth;

			// Check to see if dig depth is counted
			if (thisCaveman.diggingDepthRemaining <= 0)
			{
				// The same "unlimited" value as for digging and burrowing.
				thisCaveman.diggingDepthRemaining = Int32.MaxValue;
			}
		}


		/// <summary>
		///  Update state logic for 'tunneling' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void TunnelingUpdateState(Caveman thisCaveman, float dt)
		{
			// Check if we're done
			if (thisCaveman.diggingDepthRemaining <= 0)
			{
				// Time to go
				thisCaveman.activeAbility = Ability.None;
				// The depth budget is spent: the caveman drops the ability and walks.
				thisCaveman.SetState(StateID.Walking);
				return;
			}

			// Enforce zero-movement and dig succeess
			if (thisCaveman.movementState != CavemanMovementState.StopClear)
			{
				// This runs in the frame after a dig step, once the one-frame move has been made.
				thisCaveman.MovementState = CavemanMovementState.StopClear;
				thisCaveman.movementSpeed = 0;
				thisCaveman.fractionalMovementDistance = 0;

				// Determine if there's anything to dig on this tunnel attempt.
				Rectangle digCheckRegion = new Rectangle(
					thisCaveman.Position.X + thisCaveman.Size.Width,
					thisCaveman.Position.Y,
					1,
					thisCaveman.Size.Height
					);
				
				// Check for surface existence (going to the right)
				if (thisCaveman.burrowingDirection == -1)
				{
					// For the left direction, the column just left of the caveman.
					digCheckRegion.X = thisCaveman.Position.X - 1;
				}

				// Check for clear state
				if (CWorld.Instance.DirtCollisionSurface == null ||
					CWorld.Instance.DirtCollisionSurface.ScanSurface(
					digCheckRegion, true) == false)
				{
					// Time to go
					thisCaveman.activeAbility = Ability.None;
					thisCaveman.SetState(StateID.Walking);
					return;
				}
			}

			// Perform the dig action
			float extraMoveDistance = 0.0f;
			// true when the animation drives tunneling. Negative event values move the caveman and
			// non-negative ones index clear data.
			bool useAnimationEvents = false;

			// Apply animation events if present
			if ((thisCaveman.burrowingDirection < 0 && thisCaveman.cavemanConfig.cTunnelingLeftAnimation != null) ||
				(thisCaveman.burrowingDirection == 0 && thisCaveman.cavemanConfig.cTunnelingRightAnimation != null))
			{
				// Check for animation event for this frame
				if (thisCaveman.AnimationEventsLastUpdateRef.Count > 0)
				{
					// Only dig once when more than one animation event occurs
					thisCaveman.diggingFraction = 1.0f;
				}

				// Apply events here
				useAnimationEvents = true;
				// Only the largest negative event sets the move distance.
				int movementAmount = 0;

				for (int i = 0; i < thisCaveman.AnimationEventsLastUpdateRef.Count; i++)
				{
					// Example: events {-3, 1} give a move of 3 pixels after the negation below.
					movementAmount = (int)thisCaveman.AnimationEventsLastUpdateRef[i];

					if (movementAmount < 0)
					{
						// Keep the most negative value.
						extraMoveDistance = Math.Min(
							extraMoveDistance,
							(float)movementAmount
							);
					}
				}

				// Make extra move distance always positive
				extraMoveDistance *= -1;
			}
			else
			{
				// Use the timer to dig
				thisCaveman.diggingFraction += (thisCaveman.cavemanConfig.TunnelingSpeed * dt);
			}

			// At most one tunnel step per frame; the overshoot is discarded.
			if (thisCaveman.diggingFraction >= 1.0f)
			{
				// Check to advance to the next fraction.
				thisCaveman.diggingFraction = 0.0f;
			
				// Apply the clear data only when driven by animation events
				if (useAnimationEvents &&
					((thisCaveman.burrowingDirection < 0 && thisCaveman.cavemanConfig.cTunnelingLeftClearData != null) ||
					(thisCaveman.burrowingDirection == 0 && thisCaveman.cavemanConfig.cTunnelingRightClearData != null)))
				{
					// Left clear data is aligned to the caveman's right and bottom edges.
					if (thisCaveman.burrowingDirection < 0)
					{
						// Clear at relative the caveman position
						int xPos = thisCaveman.Position.X;
						// Bottom alignment uses the caveman's top Y.
						int yPos = thisCaveman.Position.Y;

						Rectangle clearRegion = new Rectangle(
							xPos,
							yPos,
							thisCaveman.Size.Width,
							thisCaveman.Size.Height
							);

						int index;

						if (thisCaveman.Dig != null)
						{
							// Clear every event we've got
							for (int i = 0; i < thisCaveman.AnimationEventsLastUpdateRef.Count; i++)
							{
								// Each non-negative event indexes the left clear data.
								index = (int)thisCaveman.AnimationEventsLastUpdateRef[i];

								if (index >= 0)
								{
									// Assume negative burrow direction
									
									if (thisCaveman.burrowingDirection < 0)
									{
										// Example: a 16-wide caveman at x=100 with 24-wide clear
										// data starts the clear at x=92.
										clearRegion.X = xPos -
											(thisCaveman.cavemanConfig.cTunnelingLeftClearData[index].Size.Width - thisCaveman.Size.Width);
									}

									// Bottom edges are aligned. Example: a 24-high caveman at y=50
									// with 32-high clear data starts the clear at y=42, so the
									// tunnel roof sits above the head.
									clearRegion.Y = yPos -
										(thisCaveman.cavemanConfig.cTunnelingLeftClearData[index].Size.Height - thisCaveman.Size.Height);

									thisCaveman.Dig(clearRegion,
										thisCaveman.cavemanConfig.cTunnelingLeftClearData[index],
										ref thisCaveman.cavemanConfig.cTunnelingLeftClearDataBitmaps[index]);
								}
							}
						}
					} // burrow direction
					else
					{
						// Clear at relative the caveman position
						int xPos = thisCaveman.Position.X;
						// The right branch also keeps the top Y for bottom alignment.
						int yPos = thisCaveman.Position.Y;

						Rectangle clearRegion = new Rectangle(
							xPos,
							yPos,
							thisCaveman.Size.Width,
							thisCaveman.Size.Height
							);

						int index;

						if (thisCaveman.Dig != null)
						{
							// Clear every event we've got
							for (int i = 0; i < thisCaveman.AnimationEventsLastUpdateRef.Count; i++)
							{
								// Each non-negative event indexes the right clear data.
								index = (int)thisCaveman.AnimationEventsLastUpdateRef[i];

								if (index >= 0)
								{
									// Assume negative burrow direction
									
									if (thisCaveman.burrowingDirection < 0)
									{
										// burrowingDirection is 0 on this branch, so X stays at
										// xPos.
										clearRegion.X = xPos -
											(thisCaveman.cavemanConfig.cTunnelingRightClearData[index].Size.Width - thisCaveman.Size.Width);
									}

									// Bottom alignment, as for the left side.
									clearRegion.Y = yPos -
										(thisCaveman.cavemanConfig.cTunnelingRightClearData[index].Size.Height - thisCaveman.Size.Height);

									thisCaveman.Dig(clearRegion,
										thisCaveman.cavemanConfig.cTunnelingRightClearData[index],
										ref thisCaveman.cavemanConfig.cTunnelingRightClearDataBitmaps[index]);
								}
							}
						}
					} // burrow direction
				} // clear data given for tunneling
				else
				{
					// Dig one foot forward (with dummy image)
					extraMoveDistance = 1.0f;
					// One extra column of width clears the pixel ahead. For the left direction the
					// region starts one pixel left. Unlike burrowing, the height is not extended.
					Rectangle clearRegion = new Rectangle(
						thisCaveman.Position.X + thisCaveman.burrowingDirection, 
						thisCaveman.Position.Y, 
						thisCaveman.Size.Width + 1, 
						thisCaveman.Size.Height
						);

					// Call the dig event here.
					if (thisCaveman.Dig != null)
					{
						// The same static dummy cache as the other diggers.
						thisCaveman.Dig(
							clearRegion,
							null,
							ref digDummyBitmap
							);
					}
				}

				// Do walk that distance
				thisCaveman.diggingDepthRemaining -= 1;
				// Depth is used on every step, including event steps that do not move, so the
				// column check above runs after each step.
				thisCaveman.MovementState = thisCaveman.walkingLastWalkingDirection;
				thisCaveman.movementSpeed = 0.0f;
				// With speed 0, this distance alone moves the caveman in the next frame.
				thisCaveman.fractionalMovementDistance = extraMoveDistance;
			}
		}


		/// <summary>
		///  Exit state logic for 'tunneling' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void TunnelingExitState(Caveman thisCaveman)
		{
			// Remove the passive tunnel ability
			thisCaveman.RemovePassiveAbility(Ability.Tunneler);
		}


		/// <summary>
		///  Surface collision logic for 'tunneling' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="surfaceType">Surface type</param>
		/// <param name="continueCollision">Flag set to true to continue collision.</param>
		private static void TunnelingSurfaceCollision(
			Caveman thisCaveman,
			CollisionSurfaceType surfaceType, 
			ref bool continueCollision
			)
		{
			// Every surface hit ends the tunnel one way or another.
			continueCollision = false;

			// Check for water
			if (surfaceType == CollisionSurfaceType.Water)
			{
				// Tunneling into water drowns the caveman.
				thisCaveman.SetState(StateID.Drowning);
				return;
			}

			// Check for no surface
			if (surfaceType == CollisionSurfaceType.NoSurface)
			{
				// Ground gone below: the caveman falls without the ability.
				thisCaveman.activeAbility = Ability.None;
				thisCaveman.SetState(StateID.Falling);
				return;
			}

			// Not going to dig anymore
			thisCaveman.activeAbility = Ability.None;
			// Any other surface stops the tunnel and the caveman walks on.
			thisCaveman.SetState(StateID.Walking);
		}


		/// <summary>
		///  Enter state logic for 'walking' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void WalkingEnterState(Caveman thisCaveman)
		{
			// Setup walking direction.
			thisCaveman.MovementState = thisCaveman.walkingLastWalkingDirection;

			// Don't automatically move for events
			thisCaveman.MovementSpeed = 0;

			// Get the walking animation
			AnimationResource walkingAnimation = null;

			// The walk animation matches the movement direction.
			if (thisCaveman.MovementState == CavemanMovementState.WalkLeft)
			{
				walkingAnimation = thisCaveman.cavemanConfig.cWalkLeftAnimation;
			}
			else
			{
				walkingAnimation = thisCaveman.cavemanConfig.cWalkRightAnimation;
			}

			// Check for animation
			if (walkingAnimation != null)
			{
				// The walk animation loops, and its events carry the per-frame step distances.
				thisCaveman.SetAnimation(
					walkingAnimation,
					AnimationMode.Loop,
					AnimationDirection.Forward
					);
			}
			else
			{
				// Use global speed since we don't have per-frame events
				thisCaveman.MovementSpeed = thisCaveman.cavemanConfig.WalkSpeed;
				// With no walk animation, the constant WalkSpeed moves the caveman.
				thisCaveman.SetupIdleSprite();
			}

			// Walking mode
			thisCaveman.firstUpdate = true;
		}


		/// <summary>
		///  Update state logic for 'walking' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="dt">Elapsed time in seconds.</param>
		private static void WalkingUpdateState(Caveman thisCaveman, float dt)
		{
			// The first frame after entering Walking adds no distance.
			if (thisCaveman.firstUpdate)
			{
				// Skip first update when auto-fall might occur
				thisCaveman.firstUpdate = false;
				// Skipping the add keeps the landing frame from also carrying a step.
				return;
			}

			// Check to see if we've got an animation
			if (thisCaveman.Animation.Paused == false)
			{
				// Apply animation event info
				thisCaveman.fractionalMovementDistance += 
					thisCaveman.GetAnimationEventSum();
			}
		}


		/// <summary>
		///  Leave state logic for 'walking' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		private static void WalkingLeaveState(Caveman thisCaveman)
		{
			// Records the direction as it is while leaving, so Flipping, Climbing, Throwing and
			// the other states read the direction the caveman last walked.
			thisCaveman.walkingLastWalkingDirection = thisCaveman.MovementState;
		}


		/// <summary>
		///  Surface collision logic for 'walking' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="surfaceType">Surface type</param>
		/// <param name="continueCollision">Flag set to true to continue collision.</param>
		private static void WalkingSurfaceCollision(
			Caveman thisCaveman, 
			CollisionSurfaceType surfaceType, 
			ref bool continueCollision
			)
		{
			// The default stops the scan. Branches that change state set it back to true so the
			// remaining collision checks run under the new state.
			continueCollision = false;

				// Check for falling
			if (surfaceType == CollisionSurfaceType.NoSurface)
			{
				// Walking off an edge with Glider starts a glide instead of a fall.
				if (thisCaveman.HasPassiveAbility(Ability.Glider))
				{
					thisCaveman.SetState(StateID.Gliding);
					// The scan continues so the new state's handlers see the rest of this frame's
					// collisions.
					continueCollision = true;
				}
				else
				{
					thisCaveman.SetState(StateID.Falling);
					// The fall has started; the scan continues so Falling handles the rest.
					continueCollision = true;
				}

				// Return so the water and obstacle checks below do not also run.
				return;
			}

			// Check for water
			if (surfaceType == CollisionSurfaceType.Water)
			{
				// Water drowns the walker. continueCollision stays false.
				thisCaveman.SetState(StateID.Drowning);
				return;
			}

			// Hit a wall or something
			if (surfaceType == CollisionSurfaceType.Ground)
			{
				// Chec to see if the caveman is a tunneler
				if (thisCaveman.HasAbility(Ability.Tunneler))
				{
					// Tunneler takes precedence over Climber when both are held.
					thisCaveman.SetState(StateID.Tunneling);
					return;
				}

				// Check if climbing is possible
				if (thisCaveman.HasPassiveAbility(Ability.Climber))
				{
					// Ensure that they aren't on interactive surfaces
					// Do detection in relevant air direction
					Rectangle detectRegion = new Rectangle(
						thisCaveman.GroundCollisionPoint.X, 
						thisCaveman.GroundCollisionPoint.Y, 
						1, 
						1
						);

					if (thisCaveman.MovementState == CavemanMovementState.WalkLeft)
					{
						detectRegion.X -= 1;
					}
					else
					{
						detectRegion.X += 1;
					}

					// Check for interactive obstacle surface at that point
					if (CWorld.Instance.ScanInteractiveObjectSurfaces(
						detectRegion, true) == false)
					{
						// Climb
						thisCaveman.SetState(StateID.Climbing);
						// The scan continues under Climbing.
						continueCollision = true;
						return;
					}
				}

				// Flip
				thisCaveman.SetState(StateID.Flipping);
				continueCollision = true;
				return;
			}

			// Hit a level limit
			thisCaveman.SetState(StateID.Flipping);
			continueCollision = true;
		}

		/// <summary>
		///  Surface collision logic for 'walking' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="obstacle">Caveman obstacle encountered.</param>
		/// <param name="continueCollision">Flag set to true to continue collision.</param>
		private static void WalkingCavemanCollision(
			Caveman thisCaveman, 
			Caveman obstacle, 
			ref bool continueCollision
			)
		{
			// Get the middle point of caveman
			int mid = thisCaveman.Position.Y + (thisCaveman.Size.Height / 2);

			// Check for a blocking caveman
			if (obstacle.CavemanState == StateID.Blocking)
			{
				// Only a blocker ahead in the walking direction turns the walker. Equal X counts
				// as ahead.
				if (((thisCaveman.MovementState == CavemanMovementState.WalkRight) &&
					(thisCaveman.Position.X <= obstacle.Position.X)) ||
					((thisCaveman.MovementState == CavemanMovementState.WalkLeft) &&
					(thisCaveman.Position.X >= obstacle.Position.X)))
				{
					// The walker's middle row must lie within the blocker's vertical span, top
					// inclusive and bottom exclusive. Example: a blocker at y=100 with height 24
					// catches middles from 100 to 123.
					if (mid < (obstacle.Position.Y + obstacle.Size.Height))
					{
						if (mid >= obstacle.Position.Y)
						{
							// Turn back.
							continueCollision = true;
							// The walker turns back from the blocker.
							thisCaveman.SetState(StateID.Flipping);
							return;
						}
					}
				}
			}

			// Check for a thrower caveman
			if (obstacle.CavemanState == StateID.Throwing)
			{
				// Compare points that are dead on
				int walkerCentreX = thisCaveman.Position.X + (thisCaveman.Size.Width / 2);
				// Centre X of the thrower.
				int throwerCentreX = obstacle.Position.X + (obstacle.Size.Width / 2);

				// Only a walker whose centre lies within one pixel of the thrower's centre is
				// picked up. That is a 3-pixel window.
				if (walkerCentreX >= throwerCentreX - 1 && walkerCentreX <= throwerCentreX + 1)
				{
					// Test for hitting us i.e. being in the zone for being hit.
					continueCollision = false;
					// The thrower takes this caveman. ThrowCaveman refuses if the thrower is not
					// in Throwing.
					obstacle.ThrowCaveman(thisCaveman);
				}
			}
		}


		/// <summary>
		///  Surface collision logic for 'walking' state.
		/// </summary>
		/// <param name="thisCaveman">Caveman to which to apply handler.</param>
		/// <param name="cave">Cave to collide with.</param>
		/// <param name="continueCollision">Flag set to true to continue collision.</param>
		private static void WalkingCaveCollision(
			Caveman thisCaveman, 
			Cave cave, 
			ref bool continueCollision
			)
		{
			// Check for player exiting state
			// Get the middle point of caveman
			int cavemanCentreX = thisCaveman.Position.X + (thisCaveman.Size.Width / 2);

			// Get the centre of the cave
			int caveCentreX = cave.Position.X + (cave.Size.Width / 2);

			// Compare points that are dead on
			if (cavemanCentreX >= caveCentreX - 1 && cavemanCentreX <= caveCentreX + 1)
			{
				// Hit the cave dead on.

				// Test for going in.
				continueCollision = false;
				// The walker's centre is within one pixel of the cave's centre, so it starts
				// exiting.
				thisCaveman.SetState(StateID.Exiting);
			}
		}


		/// <summary>
		///  Sets the ground collision corner value and synchronizes the caveman
		///  position to keep the corner over the ground.
		/// </summary>
		/// <param name="corner">Corner to assign.</param>
		private void SetAndSyncGroundCollisionCorner(CollisionCorner corner)
		{
			// The ground point is read with the old corner, before the switch.
			Point currentGroundPoint = GroundCollisionPoint;
			// Switching the corner alone would move the computed ground point.
			groundCollisionCorner = corner;
			// The old ground point is written back through the new corner, which shifts Position
			// so the feet stay in place. Example: width 16, HMiddle to HLeft moves Position.X by
			// +8.
			GroundCollisionPoint = currentGroundPoint;
		}


		/// <summary>
		///  Gets the sum of the animation events.
		/// </summary>
		/// <returns>Sum of animation events.</returns>
		private int GetAnimationEventSum()
		{
			// The sum of every event value raised this frame. Each one is treated as a pixel
			// distance.
			int sum = 0;

			for (int i = 0; i < AnimationEventsLastUpdateRef.Count; i++)
			{
				sum += (int)AnimationEventsLastUpdateRef[i];
			}

			return sum;
		}


		/// <summary>
		///  Adds a new passive ability to this caveman.
		/// </summary>
		/// <param name="ability">Passive ability to add.</param>
		private void AddPassiveAbility(Ability ability)
		{
			// Prevents duplicates, so one RemovePassiveAbility call fully clears an ability.
			if (HasPassiveAbility(ability) == false)
			{
				// Assume passive
				passiveAbilities.Add(ability);
			}
		}


		/// <summary>
		///  Removes a passive ability from this caveman, if he has it.
		/// </summary>
		/// <param name="ability">Passive ability to remove.</param>
		private void RemovePassiveAbility(Ability ability)
		{
			// Removes the first match only. This is enough because additions are de-duplicated.
			for (int i = 0; i < passiveAbilities.Count; i++)
			{
				if ((Ability)passiveAbilities[i] == ability)
				{
					passiveAbilities.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		///  Determines if the caveman has a passive ability.
		/// </summary>
		/// <param name="ability">Passive ability to check for.</param>
		/// <returns>true if the caveman has the passive ability, false otherwise.</returns>
		private bool HasPassiveAbility(Ability ability)
		{
			// A linear scan; the list holds only a few entries.
			for (int i = 0; i < passiveAbilities.Count; i++)
			{
				if ((Ability)passiveAbilities[i] == ability)
				{
					return true;
				}
			}

			return false;
		}


		/// <summary>
		///  Shows the idle animation, or the idle image if there is no animation.
		/// </summary>
		private void SetupIdleSprite()
		{
			// The idle animation is preferred over the still idle image.
			if (cavemanConfig.cIdleAnimation != null)
			{
				SetAnimation(
					cavemanConfig.cIdleAnimation,
					AnimationMode.Loop,
					AnimationDirection.Forward
					);
			}
			else
			{
				SetImage(cavemanConfig.cIdleImage);
			}
		}


		/// <summary>
		///  Shows the thrower wait animation for the current direction.
		/// </summary>
		private void SetupThrowerWaitSprite()
		{
			AnimationResource waitAnimation = null;

			// The wait animation matches the facing direction.
			if (walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
			{
				waitAnimation = cavemanConfig.cThrowerWaitLeftAnimation;
			}
			else
			{
				waitAnimation = cavemanConfig.cThrowerWaitRightAnimation;
			}

			if (waitAnimation != null)
			{
				SetAnimation(
					waitAnimation,
					AnimationMode.Loop,
					AnimationDirection.Forward
					);
			}
			else
			{
				// With no wait animation, the idle sprite is used.
				SetupIdleSprite();
			}
		}


		/// <summary>
		///  Shows the thrower throw animation for the current direction.
		/// </summary>
		private void SetupThrowerThrowSprite()
		{
			AnimationResource throwAnimation = null;

			// The throw animation matches the facing direction.
			if (walkingLastWalkingDirection == CavemanMovementState.WalkLeft)
			{
				throwAnimation = cavemanConfig.cThrowLeftAnimation;
			}
			else
			{
				throwAnimation = cavemanConfig.cThrowRightAnimation;
			}

			// Played once. Its events and its end both drive the release in ThrowingUpdateState.
			if (throwAnimation != null)
			{
				SetAnimation(
					throwAnimation,
					AnimationMode.Once,
					AnimationDirection.Forward
					);
			}
			else
			{
				// With no throw animation, the idle sprite is shown.
				SetupIdleSprite();
			}
		}


		/// <summary>
		///  Determines if the thrower has finished its throw animation.
		/// </summary>
		/// <returns>true if the throw animation is complete, false otherwise.</returns>
		private bool IsThrowerThrowingAnimationComplete()
		{
			// Nobody held: complete only when the thrower's current animation is the throw
			// animation and it has paused. A paused wait animation does not count.
			if (throwingCurrentCaveman == null)
			{
				// Nobody held: the throw animation itself must have ended
				if (walkingLastWalkingDirection == CavemanMovementState.WalkLeft &&
					Animation.Paused &&
					(cavemanConfig.ThrowLeftAnimation == null ||
					(object)Animation.AnimationResource == (object)cavemanConfig.cThrowLeftAnimation))
				{
					// Left throw finished, or no left throw animation is configured.
					return true;
				}

				if (walkingLastWalkingDirection == CavemanMovementState.WalkRight &&
					Animation.Paused &&
					(cavemanConfig.ThrowRightAnimation == null ||
					(object)Animation.AnimationResource == (object)cavemanConfig.cThrowRightAnimation))
				{
					// Right throw finished, or no right throw animation is configured.
					return true;
				}

				// Still throwing, or waiting with a non-throw animation.
				return false;
			}

			// Holding a caveman: complete once the animation has stopped
			if (walkingLastWalkingDirection == CavemanMovementState.WalkLeft &&
				(cavemanConfig.ThrowLeftAnimation == null || Animation.Paused))
			{
				// Holding a caveman: any pause counts as complete, as does having no throw
				// animation at all.
				return true;
			}

			if (walkingLastWalkingDirection == CavemanMovementState.WalkRight &&
				(cavemanConfig.ThrowRightAnimation == null || Animation.Paused))
			{
				return true;
			}

			// The throw is still playing.
			return false;
		}


		/// <summary>
		///  Shows the icon for a newly assigned ability above the caveman.
		/// </summary>
		/// <param name="ability">Ability that was assigned.</param>
		private void SetupAbilityIcon(Ability ability)
		{
			// The countdown takes the place of the icon
			if (explodingTimerActive)
			{
				// The countdown animation occupies the info sprite, so no icon replaces it.
				return;
			}

			// The icon table is indexed by the ability's low four bits, like the assignment table.
			Engine.CBitmap abilityIcon = cavemanConfig.cAbilityIcons[(int)ability & (int)Ability.IndexMask];

			if (abilityIcon != null)
			{
				// A null icon shows nothing and starts no timeout.
				abilityIconVisible = true;
				// Restarts the 3-second timeout for the new icon.
				abilityIconTime = 0;
				SetInfoSpriteImage(abilityIcon);
			}
		}
		#endregion


		#region Public Properties
		/// <summary>
		///  Gets whether the explosion countdown is running.
		/// </summary>
		public bool ExplodingTimerActive
		{
			get
			{
				return explodingTimerActive;
			}
		}


		/// <summary>
		///  Gets the active ability.
		/// </summary>
		public Ability ActiveAbility
		{
			get
			{
				return activeAbility;
			}
		}


		/// <summary>
		///  Gets the list of passive abilities.
		/// </summary>
		public ArrayList PassiveAbilitiesRef
		{
			get
			{
				// The live list is returned, so changes made by callers alter this caveman's
				// passive abilities.
				return passiveAbilities;
			}
		}


		/// <summary>
		///  Gets the bounding box of the caveman.
		/// </summary>
		public BoundingBox BoundingBoxRef
		{
			get
			{
				// The same box that the Position setter moves.
				return boundingBox;
			}
		}


		/// <summary>
		///  Gets the max height a caveman can step down a surface.
		/// </summary>
		public int StepHeight
		{
			get
			{
				// Read by the spawn ground check and the soar step-up test. Climbing temporarily
				// sets it to 3.
				return stepHeight;
			}
		}


		/// <summary>
		///  Gets the current movement state.
		/// </summary>
		public CavemanMovementState MovementState
		{
			get
			{
				return movementState;
			}

			set
			{
				// Check for stop obstacle mode
				if (value == CavemanMovementState.StopObstacle)
				{
					// First update as obstacle
					firstUpdateAsObstacle = true;
				}

				// Keep value
				movementState = value;
			}
		}


		/// <summary>
		///  Gets or sets the horizontal movement speed leave vertical alone.
		/// </summary>
		public float MovementSpeed
		{
			get
			{
				return movementSpeed;
			}

			set
			{
				movementSpeed = value;
			}
		}


		/// <summary>
		///  Gets or sets the last known movement fraction distance.
		/// </summary>
		public float FractionalMovementDistance
		{
			get
			{
				return fractionalMovementDistance;
			}

			set
			{
				fractionalMovementDistance = value;
			}
		}


		/// <summary>
		///  Gets or sets the last known soar vertical movement fraction distance.
		/// </summary>
		public float FractionalSoarMovementDistanceY
		{
			get
			{
				return fractionalSoarMovementDistanceY;
			}

			set
			{
				fractionalSoarMovementDistanceY = value;
			}
		}


		/// <summary>
		///  Gets or sets the ground collision point.
		/// </summary>
		public Point GroundCollisionPoint
		{
			get
			{
				// Example: Position (10,20), size 16x24, HMiddle|VBottom gives (18,43).
				int x = Position.X;

				// HMiddle is tested before HRight, so a mask with both uses the middle. A mask
				// with neither (HLeft) uses Position.X.
				if ((groundCollisionCorner & CollisionCorner.HMiddle) > 0)
				{
					x += (Size.Width / 2);
				}
				else if ((groundCollisionCorner & CollisionCorner.HRight) > 0)
				{
					x += (Size.Width - 1);
				}

				int y = Position.Y;

				// VMiddle is tested before VBottom. VTop, or no vertical bit, uses Position.Y.
				if ((groundCollisionCorner & CollisionCorner.VMiddle) > 0)
				{
					y += (Size.Height / 2);
				}
				else if ((groundCollisionCorner & CollisionCorner.VBottom) > 0)
				{
					y += (Size.Height - 1);
				}

				return new Point(x, y);
			}

			// Setting the ground point moves the whole caveman by the offset between its position
			// and its current ground point, so the corner ends up on the given value.
			set
			{
				// Get deltas and compute real position from the element
				Point curPos = this.Position;
				// Read with the current corner mask. SetAndSyncGroundCollisionCorner depends on
				// this being read after the mask change.
				Point curGroundPos = this.GroundCollisionPoint;

				// Get difference
				Point delta = new Point(
					curPos.X - curGroundPos.X,
					curPos.Y - curGroundPos.Y
					);

				// Set position with new ground info
				this.Position = new Point(
					value.X + delta.X,
					value.Y + delta.Y
					);
			}
		}


		/// <summary>
		///  Gets or sets the water collision point.
		/// </summary>
		public Point WaterCollisionPoint
		{
			get
			{
				// Same corner arithmetic as the ground point, using the water mask
				// (HMiddle|VMiddle by default).
				int x = Position.X;

				if ((waterCollisionCorner & CollisionCorner.HMiddle) > 0)
				{
					x += (Size.Width / 2);
				}
				else if ((waterCollisionCorner & CollisionCorner.HRight) > 0)
				{
					x += (Size.Width - 1);
				}

				int y = Position.Y;

				if ((waterCollisionCorner & CollisionCorner.VMiddle) > 0)
				{
					y += (Size.Height / 2);
				}
				else if ((waterCollisionCorner & CollisionCorner.VBottom) > 0)
				{
					y += (Size.Height - 1);
				}

				return new Point(x, y);
			}

			// Moves the whole caveman so its water point lands on the given value.
			set
			{
				// Get deltas and compute real position from the element
				Point curPos = Position;
				Point curWaterPos = WaterCollisionPoint;

				// Get difference
				Point delta = new Point(
					curPos.X - curWaterPos.X,
					curPos.Y - curWaterPos.Y
					);

				// Set position with new ground info
				this.Position = new Point(
					value.X + delta.X,
					value.Y + delta.Y
					);
			}
		}


		/// <summary>
		///  Gets the current caveman state identifier.
		/// </summary>
		public StateID CavemanState
		{
			get
			{
				// This reflects the state at the moment it is read. Enter handlers may already
				// have chained on to another state.
				return this.currentState.ID;
			}
		}
		#endregion
	}
}
