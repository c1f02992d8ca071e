/*
 * Static helpers for clamping a value between min and max, with min checked first so it wins if
 * the bounds cross, and for the smallest rectangle enclosing two rectangles.
 */
using System;
using System.Drawing;

namespace Cavemen.Engine
{
	public sealed class CMath
	{
		public CMath()
		{
		}

		public static float Clamp(float min, float actual, float max)
		{
			if(actual < min)
			{
				return min;
			}
			else if(actual > max)
			{
				return max;
			}
			return actual;
		}
		
		public static int Clamp(int min, int actual, int max)
		{
			if(actual < min)
			{
				return min;
			}
			else if(actual > max)
			{
				return max;
			}
			return actual;
		}

		public static Rectangle Combine(Rectangle a, Rectangle b)
		{
			int left = Math.Min(a.X,b.X);
			int top = Math.Min(a.Y,b.Y);
			// (0,0,10,10) and (5,5,10,10) combine to (0,0,15,15).
			return new Rectangle(left,top,Math.Max(a.Right,b.Right)-left,Math.Max(a.Bottom,b.Bottom)-top);
		}
		
	}
}
