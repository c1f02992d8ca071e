/*
 * Draws one bitmap placed at a world position into the destination rectangle, either once or
 * repeated as tiles. Draw picks between the two static helpers. DrawTiled works out which tile
 * origins touch the source window and hands each one to DrawSingle.
 */
using System;
using System.Drawing;

namespace Cavemen.Engine
{
	public class ImageLayer : ILayer2D
	{
		protected bool visible;
		protected CBitmap image;
		protected Point position;
		protected bool tiled;


		public ImageLayer()
		{
			visible = true;
		}

		public ImageLayer(CBitmap image)
		{
			visible = true;
			this.image = image;
		}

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

		public Point Position
		{
			get
			{
				return position;
			}
			set
			{
				position = value;
			}
		}

		public CBitmap ImageObject
		{
			get
			{
				return image;
			}
			set
			{
				image = value;
			}
		}

		public bool Tiled
		{
			get
			{
				return tiled;
			}
			set
			{
				tiled = value;
			}
		}

		public void Draw(CGraphics target, Rectangle source, Rectangle destination)
		{
			if(visible == false || image == null)
			{
				return;
			}
			if(tiled)
			{
				DrawTiled(image, position, target, source, destination);
			}
			else
			{
				DrawSingle(image, position, target, source, destination);
			}
		}

        /// <summary>
        /// Math.Floor is used instead of integer division so windows left of or above the offset
        /// round down; e.g. offset.X 10, image width 32, source.X 5 and source width 100 give left
        /// -22 and right 74, so tiles start at -22, 10, 42 and 74, covering x 5 to 104.
        /// </summary>
        public static void DrawTiled(CBitmap image, Point offset, CGraphics target, Rectangle source, Rectangle destination)
        {
            // distance from offset to blit-ed edge needs to align with tiled edges of source.
            int left = offset.X + (int)Math.Floor((float)(source.X - offset.X) / (float)image.Width) * image.Width;
            int right = offset.X + (int)Math.Floor((float)(source.X - offset.X + source.Width - 1) / (float)image.Width) * image.Width;
            int top = offset.Y + (int)Math.Floor((float)(source.Y - offset.Y) / (float)image.Height) * image.Height;
            int bottom = offset.Y + (int)Math.Floor((float)(source.Y - offset.Y + source.Height - 1) / (float)image.Height) * image.Height;
            
            Point dest = new Point();
            for(int x = left; x <= right; x += image.Width)
            {
                for(int y = top; y <= bottom; y += image.Height)
                {
                    dest.X = x;
                    dest.Y = y;
                    DrawSingle(image, dest, target, source, destination);
                }
            }
        }

        public static void DrawSingle(CBitmap image, Point offset, CGraphics target, Rectangle source, Rectangle destination)
        {
            if (image == null)
            {
                return;
            }
            // Subtracting the image position turns the world-space source window into coordinates
            // within the image, so a window starting at the image's corner draws from pixel 0,0.
            target.DrawImage(image,
                             destination,
                             source.X - offset.X,           // current offset in world
                             source.Y - offset.Y,           // current offset in world
                             source.Width,
                             source.Height);
        }
    }
}
