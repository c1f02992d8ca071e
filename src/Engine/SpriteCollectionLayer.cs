/*
 * Keeps sprites in an inner Canvas, which draws them back to front, and advances each one's
 * animation in that same order on Update.
 */
using System.Collections;
using System.Drawing;

namespace Cavemen.Engine
{
	public class SpriteCollectionLayer : ILayer2D, IUpdate
	{
		private bool visible = true;
		private Canvas spriteCanvas = null;

		public bool Visible
		{
			get
			{
				return visible;
			}
			set
			{
				visible = value;
			}
		}

		public ArrayList SpritesRef
		{
			get
			{
				// Taking the list resets the canvas's cache, so changes made through it are drawn.
				return spriteCanvas.LayersRef;
			}
		}


		public SpriteCollectionLayer()
		{
			spriteCanvas = new Canvas();
		}

		public SpriteCollectionLayer(int capacity)
		{
			spriteCanvas = new Canvas(capacity);
		}

		public void AddSprite(Sprite sprite)
		{
			spriteCanvas.AddLayer(sprite);
		}

		public void RemoveSprite(Sprite sprite)
		{
			spriteCanvas.RemoveLayer(sprite);
		}

		public void Clear()
		{
			spriteCanvas.Clear();
		}

		public void Draw(CGraphics target, Rectangle source, Rectangle destination)
		{
			if(visible)
			{
				spriteCanvas.Draw(target, source, destination);
			}
		}

		public void Update(float dt)
		{
			// Reading LayersRef clears the canvas's cached array, so a Draw after any Update
			// rebuilds it.
			for(int i=0; i<spriteCanvas.LayersRef.Count; i++)
			{
				// The cast throws InvalidCastException if anything other than a Sprite was put in
				// through SpritesRef.
				Sprite sprite = (Sprite)spriteCanvas.LayersRef[i];
				sprite.Update(dt);
			}
		}
	}
}
