/*
 * Base for drawable game objects. It holds a world-space rectangle (position and size), an image
 * layer drawn at position plus ImageOffset, an animation that supplies the current image on each
 * Update, and an optional info sprite centred above the object. Every setter that changes what is
 * drawn first saves the old drawn rectangle in origPosition and origSize, once per dirty period.
 * The info sprite has its own flag and saved rectangle. UpdateClippingRegion then adds old and new
 * rectangles to the world clip region and clears both flags, so changes must come before that
 * call. Animation event IDs raised during Update are collected for subclasses.
 */
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

using Cavemen.Engine;

namespace Cavemen
{
	public abstract class WorldObject : ILayer2D, IUpdate
	{
		private Point position; 

		private Point imageOffset;

		
		private Size size;

		
		private ImageLayer imageLayer;

		private CBitmap image;


		private Color transparencyColour;
		private bool useAutoTransparency;


		private AnimationInstance animation;

		private ArrayList animationEvents;

		private AnimationEventHandler dAnimationEventHandler;

		private Sprite infoSprite;
		/// <summary>
		/// Set by the first visible change since the last clip update. While set, later changes
		/// keep the first saved rectangle, so the clip covers where the object was originally
		/// drawn.
		/// </summary>
		internal bool spriteDirty;

		

		internal bool infoSpriteDirty;
		protected Point infoSpriteOrigPosition;
		protected Size infoSpriteOrigSize;
		

		// These members are temporarily used to reference the starting values of the object (e.g. origPosition is its Position when it was first dirtied)
		protected Point origPosition;
		protected Size origSize;

		protected WorldObject(WorldObjectConfig config) : this()
		{
			size = new Size(config.Width, config.Height);
		}

		protected WorldObject()
		{
			imageLayer = new ImageLayer();
			animation = new AnimationInstance();
			animationEvents = new ArrayList();
			dAnimationEventHandler = new AnimationEventHandler(OnAnimationEvent);
			infoSprite = new Sprite();
			infoSprite.Visible = false;
			// Auto-transparency is on by default, so assigned images take their top-left pixel as
			// the transparent colour.
			useAutoTransparency = true;
		}

		// This is the world-space position a WorldObject is at. To change this for curious things or for Views, adjust ImageOffset accordingly.
		public virtual Point Position
		{
			get {return position;}
			set
			{
				if(position == value)
				{
					return;
				}

				// Dirtying before the field changes makes origPosition capture where the object
				// was drawn, not where it is going.
				if(!spriteDirty)
				{
					DirtyClipRegion();
				}

				position = value;
			
				// The image layer sits at position offset by ImageOffset. Position (100,50) with
				// offset (-8,-16) draws at (92,34).
				Point imagePosition = position;
				imagePosition.X += imageOffset.X;
				imagePosition.Y += imageOffset.Y;
				imageLayer.Position = imagePosition;

				// Keeps a visible info sprite centred above the object as it moves.
				if(infoSprite.Visible)
				{
					SetInfoSpritePosition();
				}
			}
		}

		// Gets the world-space position of the object's centre.
		public Point Centre
		{
			// Integer division rounds down; a 5-wide object at X 10 has centre X 12.
			get {return new Point(position.X + size.Width / 2, position.Y + size.Height / 2);}
		}

		public Size Size
		{
			get {return size;}
			set
			{
				if(size == value)
				{
					return;
				}

				if(!spriteDirty)
				{
					DirtyClipRegion();
				}

				size = value;
			}
		}

		public bool Visible
		{
			get {return imageLayer.Visible;}
			set
			{
				if(imageLayer.Visible == value)
				{
					return;
				}

				if(!spriteDirty)
				{
					DirtyClipRegion();
				}

				imageLayer.Visible = value;
			}
		}

		protected Point ImageOffset
		{
			get {return imageOffset;}
			set
			{
				if(imageOffset == value)
				{
					return;
				}

				if(!spriteDirty)
				{
					DirtyClipRegion();
				}

				imageOffset = value;

				Point imagePosition = position;
				imagePosition.X += imageOffset.X;
				imagePosition.Y += imageOffset.Y;
				imageLayer.Position = imagePosition;
			}
		}

		protected CBitmap Image
		{
			get {return image;}
			set
			{
				if(image != value)
				{
					if(!spriteDirty)
					{
						DirtyClipRegion();
					}

					image = value;
					imageLayer.ImageObject = value;

					// Only bitmaps not yet transparent get their (0,0) pixel as the key, so a
					// bitmap assigned again keeps the key it already has.
					if(image != null && !image.Transparent && useAutoTransparency)
					{
						transparencyColour = image.GetPixel(0,0);
						image.SetTransparentColor(transparencyColour);
					}
				}
			}
		}

		public bool UseAutoTransparency
		{
			get {return useAutoTransparency;}
			// Turning this off does not undo a key already set on the current image.
			set
			{
				useAutoTransparency = value;
				if(image != null && !image.Transparent && useAutoTransparency)
				{
					transparencyColour = image.GetPixel(0,0);
					image.SetTransparentColor(transparencyColour);
				}

				if(!spriteDirty)
				{
					DirtyClipRegion();
				}
			}
		}

		protected Color TransparencyColor
		{
			get {return transparencyColour;}
		}


		protected AnimationInstance Animation
		{
			get {return animation;}
		}



		protected ArrayList AnimationEventsLastUpdateRef
		{
			get {return animationEvents;}
		}

		protected bool AnimationLoopedLastUpdate
		{
			get {return animation.LoopedLastUpdate;}
		}

		

		protected bool InfoSpriteVisible
		{
			get {return infoSprite.Visible;}
			set
			{
				if(value)
				{
					ShowInfoSprite();
				}
				else
				{
					HideInfoSprite();
				}
			}
		}

		protected AnimationInstance InfoSpriteAnimation
		{
			get {return infoSprite.Animation;}
		}



		public virtual void Draw(CGraphics target, Rectangle source, Rectangle destination)
		{
			if(!imageLayer.Visible)
			{
				return;
			}

			if(infoSprite.Visible)
			{
				Point infoSpritePosition = infoSprite.Position;
				Size infoSpriteSize = infoSprite.ImageObject.Size;
				// The info sprite is drawn whenever it overlaps source, even if the object itself
				// is outside, and it is drawn before the object so the object paints over it.
				if(infoSpritePosition.X + infoSpriteSize.Width > source.X &&
					infoSpritePosition.X < source.Right &&
					infoSpritePosition.Y + infoSpriteSize.Height > source.Y &&
					infoSpritePosition.Y < source.Bottom)
				{
					infoSprite.Draw(target,source,destination);
				}
			}

			// Uses the object's Size, not the image size. Rectangles that only touch source's edge
			// count as outside.
			if(position.X + size.Width <= source.X || position.X >= source.Right || position.Y + size.Height <= source.Y || position.Y >= source.Bottom)
			{
				return;
			}

			imageLayer.Draw(target,source,destination);
		}

		// Subclasses should call base.Update(dt) at the end of their Update overrides
		public virtual void Update(float dt)
		{
			// The animation events are added to a separate list here, so that Model does not need to do it after Viewing
			animationEvents.Clear();

			// A paused animation leaves Image unchanged. Otherwise each frame goes through the
			// Image setter, which dirties the clip only when the bitmap differs.
			if(!animation.Paused)
			{
				CBitmap newImage;
				animation.Update(dt,dAnimationEventHandler,out newImage);
				Image = newImage;
			}

			if(infoSprite.Visible)
			{
				CBitmap preInfoSpriteImage = infoSprite.ImageObject;

				infoSprite.Update(dt);
				CBitmap postInfoSpriteImage = infoSprite.ImageObject;

				// If for any reason it changes
				if(preInfoSpriteImage != postInfoSpriteImage && !infoSpriteDirty)
				{
					DirtyInfoSpriteClipRegion();
				}
			}
		}

		// The current position and size will be registered as dirty regardless of whether the values have changed since the last Update.
		public void ForceDirtyClipRegion()
		{
			// Each flag is checked so a rectangle already saved in this period is not overwritten.
			if(!spriteDirty)
			{
				DirtyClipRegion();
			}
			if(!infoSpriteDirty)
			{
				DirtyInfoSpriteClipRegion();
			}
		}

		public void ResetDirtyClipRegion()
		{
			// Drops pending changes without adding anything to the clip region.
			spriteDirty = false;
			infoSpriteDirty = false;
		}

		public void UpdateClippingRegion()
		{
			// The overridable methods read both flags, so the flags are cleared only afterwards.
			// Clearing them lets the next change save a fresh old rectangle.
			if(spriteDirty)
			{
				AddToClipRegion();
			}
			if(infoSpriteDirty)
			{
				AddInfoSpriteToClipRegion();
			}

			spriteDirty = false;
			infoSpriteDirty = false;
		}

		protected void SetAnimation(AnimationResource resource, AnimationMode mode, AnimationDirection direction)
		{
			Animation.AnimationResource = resource;
			Animation.Mode = mode;
			Animation.Direction = direction;

			// The bitmap returned by Play goes through Image, so the change is tracked for
			// clipping.
			Image = Animation.Play();
		}

		protected void SetImage(CBitmap bitmap)
		{
			Image = bitmap;
			// Pausing stops Update from replacing the fixed image with animation frames.
			Animation.Pause();
		}

		// This will be called on the first Play of a multi-Play animation, for animations which loop continuously, to have the sprites move asynchronously.
		protected void RandomiseActiveAnimationFrame()
		{
			// Only looping, unpaused animations with a resource are advanced, by a random time in
			// [0, TotalTime). No handler is passed, so no animation events are recorded.
			if(animation.AnimationResource == null || animation.Mode != AnimationMode.Loop || animation.Paused)
			{
				return;
			}

			CBitmap newImage;
			animation.Update((float)CGame.Rand.NextDouble() * animation.AnimationResource.TotalTime,null,out newImage);
			Image = newImage;
		}

		protected void ShowInfoSprite()
		{
			infoSprite.Visible = true;
			SetInfoSpritePosition();
		}

		protected void HideInfoSprite()
		{
			// If not already dirty, the current sprite rectangle is saved and added to the world
			// clip at once so its area is redrawn. If already dirty, the flag stays set and
			// UpdateClippingRegion adds it later.
			if(!infoSpriteDirty)
			{
				DirtyInfoSpriteClipRegion();
				AddInfoSpriteToClipRegion();
			}

			infoSprite.Visible = false;
		}

		protected void SetInfoSpriteImage(CBitmap bitmap)
		{
			if(infoSprite.Visible && !infoSpriteDirty)
			{
				DirtyInfoSpriteClipRegion();
			}

			infoSprite.Animation.Pause();

			infoSprite.ImageObject = bitmap;
			// The info sprite always keys its top-left pixel, whatever UseAutoTransparency says.
			if(!bitmap.Transparent)
			{
				Color transparencyColor = bitmap.GetPixel(0,0);
				bitmap.SetTransparentColor(transparencyColor);
			}

			// Showing also positions the sprite. If it is already visible, repositioning recentres
			// it for the new image width.
			if(!infoSprite.Visible)
			{
				ShowInfoSprite();
			}
			else
			{
				SetInfoSpritePosition();
			}
		}

		protected void SetInfoSpriteAnimation(AnimationResource resource, AnimationMode mode, AnimationDirection direction)
		{
			if(infoSprite.Visible && !infoSpriteDirty)
			{
				DirtyInfoSpriteClipRegion();
			}

			infoSprite.Animation.AnimationResource = resource;
			infoSprite.Animation.Mode = mode;
			infoSprite.Animation.Direction = direction;

			CBitmap bitmap = infoSprite.Animation.Play();
			infoSprite.ImageObject = bitmap;
			if(!bitmap.Transparent)
			{
				Color transparencyColor = bitmap.GetPixel(0,0);
				bitmap.SetTransparentColor(transparencyColor);
			}

			if(!infoSprite.Visible)
			{
				ShowInfoSprite();
			}
			else
			{
				SetInfoSpritePosition();
			}
		}

		protected void ClearInfoSprite()
		{
			if(infoSprite.Visible)
			{
				HideInfoSprite();
			}

			infoSprite.Animation.Pause();
			infoSprite.ImageObject = null;
		}

		/// <summary>
		/// Fills the list cleared at the start of each Update, so it holds only the latest update's
		/// events.
		/// </summary>
		private void OnAnimationEvent(int eventID)
		{
			animationEvents.Add(eventID);
		}

		private void SetInfoSpritePosition()
		{
			if(infoSprite.ImageObject == null)
			{
				return;
			}

			if(!infoSpriteDirty)
			{
				DirtyInfoSpriteClipRegion();
			}

			// Placed directly above the object and centred horizontally. An object at (100,50)
			// that is 40 wide, with a 20x10 image, puts the sprite at (110,40).
			Point infoSpritePosition = position;
			infoSpritePosition.Y -= infoSprite.ImageObject.Height;
			infoSpritePosition.X += (size.Width - infoSprite.ImageObject.Width) / 2;
			infoSprite.Position = infoSpritePosition;
		}






		private void DirtyClipRegion()
		{
			spriteDirty = true;

			// Without a live image the object rectangle is saved. Otherwise the image layer's
			// rectangle is saved, which includes ImageOffset and the bitmap's own size.
			if(image == null || image.Disposed)
			{
				origPosition = position;
				origSize = size;
			}
			else
			{
				origPosition = imageLayer.Position;
				origSize = image.Size;
			}
		}

		private void DirtyInfoSpriteClipRegion()
		{
			infoSpriteDirty = true;

			infoSpriteOrigPosition = infoSprite.Position;
			if(infoSprite.ImageObject != null)
			{
				infoSpriteOrigSize = infoSprite.ImageObject.Size;
			}
			else
			{
				// With no image, the object's Size is recorded.
				infoSpriteOrigSize = size;
			}
		}




		protected virtual void AddToClipRegion()
		{
			// Chooses the rectangle the same way as DirtyClipRegion so old and new are comparable.
			// The old one is added only if it moved or changed size.
			if(image == null || image.Disposed)
			{
				if(spriteDirty)
				{
					if(origPosition != position || origSize != size)
					{
						// World clip the old region
						CWorld.Instance.WorldClipAddRectangle(new Rectangle(origPosition.X,origPosition.Y,origSize.Width,origSize.Height));
					}
				}

				// World clip the new region
				CWorld.Instance.WorldClipAddRectangle(new Rectangle(position.X,position.Y,size.Width,size.Height));
			}
			else
			{
				if(spriteDirty)
				{
					if(origPosition != imageLayer.Position || origSize != image.Size)
					{
						// World clip the old region
						CWorld.Instance.WorldClipAddRectangle(new Rectangle(origPosition.X,origPosition.Y,origSize.Width,origSize.Height));
					}
				}

				// World clip the new region
				CWorld.Instance.WorldClipAddRectangle(new Rectangle(imageLayer.Position.X, imageLayer.Position.Y, image.Width, image.Height));
			}
		}

		protected virtual void AddInfoSpriteToClipRegion()
		{
			if(infoSprite.ImageObject == null)
			{
				return;
			}

			Point infoSpritePosition = infoSprite.Position;
			Size infoSpriteSize = infoSprite.ImageObject.Size;
			// The new rectangle is added first, then the saved one only when it differs.
			CWorld.Instance.WorldClipAddRectangle(new Rectangle(infoSpritePosition.X, infoSpritePosition.Y, infoSpriteSize.Width, infoSpriteSize.Height));

			if(infoSpriteDirty)
			{
				if(infoSpriteOrigPosition != infoSpritePosition || infoSpriteOrigSize != infoSpriteSize)
				{
					CWorld.Instance.WorldClipAddRectangle(new Rectangle(infoSpriteOrigPosition.X, infoSpriteOrigPosition.Y, infoSpriteOrigSize.Width, infoSpriteOrigSize.Height));
				}
			}
		}
	}
}
