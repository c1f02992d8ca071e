/*
 * A cave in the world that releases a set number of cavemen one at a time, announcing each one
 * through the SpawnCaveman event at the middle of its bottom edge. SpawnCavemen arms a countdown
 * and Update runs it. A bounding box is kept at the same position as the object. The cave's look
 * comes from the config's idle animation, or from its idle image when no animation is cached.
 */
using System.Drawing;

namespace Cavemen
{
    public class Cave : WorldObject
    {
		private CaveConfig caveConfig = null;

        private Engine.BoundingBox boundingBox = null;
        /// <summary>
        /// The setter moves the bounding box before the base position, so boundingBox must exist
        /// before any assignment; Init creates it first for that reason.
        /// </summary>
        public override Point Position
        {
            get { return base.Position; }
            set
            {
                boundingBox.Position = value;
                base.Position = value;
            }
        }
        public Engine.BoundingBox BoundingBoxRef
        {
            get { return boundingBox; }
        }

        private int cavemenRemaining = 0;
        /// <summary>
        /// Drops by one with each spawn; the caveman spawned while it is 0 gets the ugg flag.
        /// </summary>
        private int cavemenRemainingBeforeUgg = 0;
        private float spawnWaitInterval = 0;
        private float spawnWaitTimeRemaining = 0;
        public int SpawnCavemenRemaining
        {
            get { return cavemenRemaining; }
        }

        public delegate void SpawnCavemanHandler(Point position, bool ugg);
        public event SpawnCavemanHandler SpawnCaveman = null;

        public Cave(CaveConfig caveConfig) : base(caveConfig)
        {
            Init(caveConfig, new Point(0, 0));
        }

        public Cave(CaveConfig caveConfig, Point position) : base(caveConfig)
        {
            Init(caveConfig, position);
        }
		
		private void Init(CaveConfig caveConfig, Point position)
		{
            boundingBox = new Engine.BoundingBox(position, new Size(caveConfig.Width, caveConfig.Height));
		
			this.caveConfig = caveConfig;
            Position = position;
			SetIdleAnimation();
		}

        public override void Update(float dt)
        {
            if (cavemenRemaining > 0) {
                spawnWaitTimeRemaining -= dt;
                // There is at most one spawn per Update, and leftover negative time is dropped
                // when the wait resets. So a dt of 3 with an interval of 1 still yields one
                // caveman.
                if (spawnWaitTimeRemaining <= 0) {
                    if (SpawnCaveman != null) {
                        // Position (100, 50) with size 40x30 gives (120, 80). The counters drop
                        // even when nothing is subscribed.
                        SpawnCaveman(new Point(Position.X + Size.Width / 2, Position.Y + Size.Height), cavemenRemainingBeforeUgg == 0);
                    }
                    cavemenRemaining--;
                    cavemenRemainingBeforeUgg--;
                    spawnWaitTimeRemaining = spawnWaitInterval;
                }
            }

            base.Update(dt);
        }

        public void SpawnCavemen(int totalCavemen, float interval, int ugg)
        {
            cavemenRemaining = totalCavemen;
            // With ugg 3, the value at each spawn is 2, then 1, then 0, so the third caveman is
            // flagged. With ugg 0 or less, or ugg above totalCavemen, no caveman is flagged.
            cavemenRemainingBeforeUgg = ugg - 1;
            spawnWaitInterval = interval;
            // Zero wait means the first caveman comes on the next Update.
            spawnWaitTimeRemaining = 0;
        }

		private void SetIdleAnimation()
		{
			if (caveConfig.cIdleAnimation != null)
			{
				// Assigns only when the resource differs, so a repeat call doesn't restart a
				// running loop.
				if (Animation.AnimationResource != caveConfig.cIdleAnimation)
				{
					Animation.AnimationResource = caveConfig.cIdleAnimation;
					Animation.Mode = Engine.AnimationMode.Loop;
					Image = Animation.Play();
				}
			}
			else
			{
				Animation.Pause();
				Image = caveConfig.cIdleImage;
			}
		}
    }
}
