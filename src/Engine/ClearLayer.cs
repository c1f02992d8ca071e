/*
 * Fills the whole destination rectangle with one colour, white unless set, whenever the layer is
 * visible; the source rectangle is ignored, so it suits the back of a Canvas.
 */
using System.Drawing;

namespace Cavemen.Engine
{
	public class ClearLayer : ILayer2D
	{
		protected bool visible = true;
		protected Color clearColor = Color.White;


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

		public Color ClearColor
		{
			get
			{
				return clearColor;
			}
			set
			{
				clearColor = value;
			}
		}

		public ClearLayer()
		{
		}

		public ClearLayer(Color clearColor)
		{
			this.clearColor = clearColor;
		}

		public void Draw(CGraphics target, Rectangle source, Rectangle destination)
		{
			if(visible == true)
			{
				target.FillRectangle(clearColor, destination);
			}
		}
	}
}
