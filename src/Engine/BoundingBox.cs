using System;
using System.Drawing;

namespace Cavemen.Engine
{
	/// <summary>
	/// BoundingBox provides a bounding box for one of the solids in a collision domain, and provides access to
	/// click testing functions.
	/// </summary>
	public class BoundingBox
	{
		private Rectangle rectangle;
		
		public Point Position
		{
			get { return rectangle.Location; }
			set { rectangle.Location = value; }
		}
		
		public Size Size
		{
			get { return rectangle.Size; }
			set { rectangle.Size = value; }
		}
		
		public int Width
		{
			get { return rectangle.Width; }
			set { rectangle.Width = value; }
		}
		
		public int Height
		{
			get { return rectangle.Height; }
			set { rectangle.Height = value; }
		}
		
		public Rectangle Rectangle
		{
			get { return rectangle; }
			set { rectangle = value; }
		}
		
		public Point Min
		{
			get { return rectangle.Location; }
		}
		
		public Point Max
		{
			// Max uses Right and Bottom, which are exclusive, so it is one past the last covered
			// pixel.
			get { return new Point( rectangle.Right, rectangle.Bottom ); }
		}
		
		// An object that references this BoundingBoxInstance
		private object referenceObject = null;
		public object ReferenceObject
		{
			get { return referenceObject; }
			set { referenceObject = value; }
		}
		
		/// <summary>
		/// Default bounding box
		/// </summary>
		public BoundingBox()
		{
			
		}

		/// <summary>
		/// Creates a new bounding box.  The x and y position of the bounding box represent the upper-left corner of the box,
		/// unless the size has a negative width or height, in which case the x and y represents the bottom right corner
		/// </summary>
		/// <param name="position">Position of the box</param>
		/// <param name="size">Size of the box</param>
		public BoundingBox( Point position, Size size )
		{
			rectangle.Location = position;
			rectangle.Size = size;
		}
		
		public BoundingBox( Point position, Size size, object referenceObject )
		{
			rectangle.Location = position;
			rectangle.Size = size;
			
			this.referenceObject = referenceObject;
		}

		/// <summary>
		/// Determines if a point collides with the box
		/// </summary>
		/// <param name="point">Point the test for collision</param>
		/// <returns>True if the box contains the point, false otherwise</returns>
		public bool CollideWithPoint( Point point )
		{
			// Rectangle.Contains treats Right and Bottom as exclusive, and a box with zero or
			// negative size contains nothing.
			return rectangle.Contains( point.X, point.Y );
		}

		/// <summary>
		/// Determines if the box overlaps with another box
		/// </summary>
		/// <param name="other">Other box instance</param>
		/// <returns>True if the boxes collide, false otherwise</returns>
		public bool CollideWithBox( BoundingBox other )
		{
			return rectangle.IntersectsWith( other.rectangle );
		}

		/// <summary>
		/// Determines if the box overlaps with another box when the box is swept along the path defined by start and end
		/// </summary>
		/// <param name="start">Start position of the sweep</param>
		/// <param name="end">End position of the sweep</param>
		/// <param name="staticBox">The non-moving box</param>
		/// <param name="intersectTime">Float value set calculated to indicate the point in time in the interval [0.0, 1.0] that the boxes collided, where 0.0 is the time corresonding
		/// to the sweep's start position and 1.0 corresponds to the time at the sweep's end position</param>
		/// <returns>True if the boxes collide, false otherwise</returns>
		public bool CollideWithBoxSweep( Point start, Point end, BoundingBox staticBox, out float intersectTime, out BoundingBoxSide collisionSide )
		{
			return CollideBoxSweep( start, end, this, staticBox, out intersectTime, out collisionSide );
		}

		/// <summary>
		/// Moves this box along the specified path according to the time supplied
		/// </summary>
		/// <param name="start">Start of the movement path</param>
		/// <param name="end">End of the movement path</param>
		/// <param name="time">Time along the path from start to stop</param>
		public void Move( Point start, Point end, float time )
		{
			int deltaX = end.X - start.X;
			int deltaY = end.Y - start.Y;
			
			Point position = this.Position;			
			// The cast truncates toward zero, so for example time 0.5 on a delta of -3 moves the
			// box by -1.
			position.X = start.X + (int) (time * deltaX);
			position.Y = start.Y + (int) (time * deltaY);
			Position = position;
		}

		/// <summary>
		/// Moves this box along the specified path according to the time supplied.  This function is preferred over the move
		/// function when performing movement during bounding box updating.
		/// </summary>
		/// <param name="start">Start of the movement path</param>
		/// <param name="end">End of the movement path</param>
		/// <param name="time">Time along the path from start to stop</param>
		public void MoveAdjusted( Point start, Point end, float time )
		{
			int deltaX = end.X - start.X;
			int deltaY = end.Y - start.Y;

			int dxSign = Math.Sign( deltaX );
			int dySign = Math.Sign( deltaY );
			
			int absDeltaX = Math.Abs( deltaX );
			int absDeltaY = Math.Abs( deltaY );
			
			Point position = this.rectangle.Location;			

			if( absDeltaX > absDeltaY )
			{
				// The position is floored along the major axis and then pulled back one pixel
				// toward start, so the box stops just before the contact time. The minor axis is
				// then set from the line's slope.
				position.X = start.X + dxSign * (int) Math.Floor( time * absDeltaX );
				
				if( position.X != start.X )
				{
					position.X -= dxSign;
				}
				
				// For example, start (0,0), end (10,4) and time 0.55 give floor(5.5)=5, pulled
				// back to 4, then y = floor(4/10*4) = 1.
				position.Y = dySign * (int) Math.Floor( (float)(position.X - start.X) / (float)deltaX * absDeltaY ) + start.Y;
			}
			else if( absDeltaY > absDeltaX )
			{
				position.Y = start.Y + dySign * (int) Math.Floor( time * absDeltaY );
				
				if( position.Y != start.Y )
				{
					position.Y -= dySign;
				}
				
				position.X = dxSign * (int) Math.Floor( (float)(position.Y - start.Y) / (float)deltaY * absDeltaX ) + start.X;
			}
			else
			{
				// On a diagonal both axes are moved and pulled back the same way. With time 0 the
				// box stays at start.
				position.X = start.X + dxSign * (int) Math.Floor( time * absDeltaX );
				
				if( position.X != start.X )
				{
					position.X -= dxSign;
				}
				
				position.Y = start.Y + dySign * (int) Math.Floor( time * absDeltaY );
				
				if( position.Y != start.Y )
				{
					position.Y -= dySign;
				}
			}
			
			Position = position;
		}

		/// <summary>
		/// Core method that computes whether or not two boxes collide when the sweep box is transversing along the path defined by start and end.  The
		/// static box must not move during the collision test.
		/// </summary>
		/// <param name="start">Start position of the sweep</param>
		/// <param name="end">End position of the sweep</param>
		/// <param name="sweepBox">The moving box</param>
		/// <param name="staticBox">The non-moving box</param>
		/// <param name="intersectTime">Float value set calculated to indicate the point in time in the interval [0.0, 1.0] that the boxes collided, where 0.0 is the time corresonding
		/// to the sweep's start position and 1.0 corresponds to the time at the sweep's end position</param>
		/// <returns>True if the boxes collide</returns>
		public static bool CollideBoxSweep( Point start, Point end, BoundingBox sweepBox, BoundingBox staticBox, out float intersectTime, out BoundingBoxSide collisionSide )
		{
			// intersectTime starts above the valid 0–1 range and is replaced only when a hit is
			// found.
			intersectTime = 2.0f;
			collisionSide = BoundingBoxSide.None;
			
			// Over a large portion of the collision tests, we trivially reject here without
			// performing expensive arithmetic/conditional logic
			if( SweepRegionOverlaps( start, end, sweepBox, staticBox ) == false )
			{
				return false;
			}
			
			// Extents of the sweep
			float dx = end.X - start.X;
			float dy = end.Y - start.Y;

			// Extents of the bounding box
			Point staticBoxMin = staticBox.Min;
			Point staticBoxMax = staticBox.Max;

			// Times when the sweep box is between the coordinates of the static box:
			// (e.g. The left side of the sweep box is to right of
			// the static box's minimum, and the sweep box is not to
			// the right of the static box's maximum)
			float tInsideMinX;
			float tInsideMaxX; 
			
			// X intersection interval
			if( dx < 0 )
			{
				// Sweeping left, so we never intersect with minimum bounds of the static box.
				// Sweep box's right side is Right hand movement distance (dx)
				// Pass in the sweep box's position, call it Start.
				// static box's min would be Smin
				// The difference Smin.X - Start.X is the distance in x in which
				// the left side of the box would be equal to the minimum of the static box.
				// Divide this value by Sweep box's width difference of Right - dx
				// dx is positive and represents the span that the box will occupy
				// against the static box if this it is inside or touching the static box
				tInsideMinX = (Math.Min( start.X, staticBoxMax.X ) - start.X) / dx;
				// Moving left, this is the time the sweep box's left edge passes the static box's
				// right edge; the clamps keep the value inside the sweep.
				tInsideMaxX = (Math.Max( end.X + sweepBox.Width, staticBoxMin.X ) - sweepBox.Width - start.X) / dx;
			}
			else if( dx > 0 )
			{
				// Sweeping right, so we never intersect with maximum bounds of the static box
				// Take the difference between sweep box left side and static minimum x to get
				// the time in which the sweep box strikes the static box
				tInsideMinX = (Math.Max( start.X + sweepBox.Width, staticBoxMin.X ) - sweepBox.Width - start.X) / dx;

				// Difference between the sweep box right side (at its destination) and the static
				// box left side gives the time at which the sweep box's right side is to the right side of the
				// static box
				tInsideMaxX = (Math.Min( end.X, staticBoxMax.X ) - start.X) / dx;
			}
			else // No horizontal movement
			{
				// No horizontal movement, but we're within the bounds of the static box.  Set the intersection
				// time to 0
				tInsideMinX = 0.0f;
				// With no x motion the x interval covers the whole sweep, and the y axis alone
				// decides.
				tInsideMaxX = 1.0f;
			}

			// Times when the sweep box is between the coordinates of the static box:
			// (e.g. The top side of the sweep box is below
			// the static box's minimum bounds, and the sweep box
			// is not below the static box's maximum bounds
			float tInsideMinY;
			float tInsideMaxY;
			
			if( dy < 0 )
			{
				// Sweep box top side starts outside static top side
				// Time when it is at static box's bottom bound (though static has no direct bottom bound, the min.Y is analog)
				// Is difference of temporal top and static top divided by resulting height
				// Sweep box bottom side starts outside static bottom side
				// Time when it is at static box's bottom bound is:
				// difference of final destination and static top
				tInsideMinY = (Math.Min( start.Y, staticBoxMax.Y ) - start.Y) / dy;
				tInsideMaxY = (Math.Max( end.Y + sweepBox.Height, staticBoxMin.Y ) - sweepBox.Height - start.Y) / dy;
			}
			else if( dy > 0 )
			{
				// Sweep box is on top of static bounds and is moving downward
				// Determine time when top side of sweep box crosses top side of static box
				// Will be positive
				tInsideMinY = (Math.Max( start.Y + sweepBox.Height, staticBoxMin.Y ) - sweepBox.Height - start.Y) / dy;

				// When the bottom side of the sweep box is at the top side of bounding box
				// Negative
				tInsideMaxY = (Math.Min( end.Y, staticBoxMax.Y ) - start.Y) / dy;
			}
			else // No vertical movement
			{
				// No vertical movement, but we're within the bounds of the static box.  Set the intersection
				// time to 0
				tInsideMinY = 0.0f;
				tInsideMaxY = 1.0f;
			}

			// The intersection region of the X intervals is defined by
			// interval [minX, maxX]

			// The intersection region of the Y intervals is defined by
			// interval [minY, maxY]

			// The largest (in time) minimum of the two intervals
			// Since we early out if the two densely packed params describing the coordinates do not
			// overlap, we can safely assume that there will be a nonzero time of collision.  The data
			// dealing with collision normals (the collision side in the end) will be safe
			float minT;
			
			// Determine the collision sides
			if( tInsideMinX > tInsideMinY )
			{
				// The later entry time decides contact, because the boxes overlap only once both
				// axes overlap. The side is the one facing the direction of motion on that axis.
				minT = tInsideMinX;

				// Set the collision side
				// Add to the set of possible collision sides; this box's vertical max comes into contact with the static
				// box first
				if( dx > 0 )
				{
					collisionSide = BoundingBoxSide.VerticalMax;
				}
				else if( dx < 0 )
				{
					collisionSide = BoundingBoxSide.VerticalMin;
				}
				else
				{
					// BUG: There's a chance that this condition never gets hit;
					// The early out function for region overlap may reject a sweep
					// if the two bounding boxes have the same x coord for instance
					collisionSide = BoundingBoxSide.Vertical;
				}
			}
			else if( tInsideMinY > tInsideMinX )
			{
				minT = tInsideMinY;
				
				// Set the collision side
				// Add to the set of possible collision sides; this box's horizontal max comes into contact with the static
				// box first
				if( dy > 0 )
				{
					collisionSide = BoundingBoxSide.HorizontalMax;
				}
				else if( dy < 0 )
				{
					collisionSide = BoundingBoxSide.HorizontalMin;
				}
				else
				{
					// BUG: There's a chance that this condition never gets hit;
					// The early out function for region overlap may reject a sweep
					// if the two bounding boxes have the same y coord for instance
					collisionSide = BoundingBoxSide.Horizontal;
				}
			}
			else // tInsideMinY == tInsideMinX
			{
				minT = tInsideMinX;
				
				// If we have an equal time of intersection, we mark all four sides arriving early in the collision
				collisionSide = BoundingBoxSide.VerticalMax | BoundingBoxSide.VerticalMin |
					BoundingBoxSide.HorizontalMax | BoundingBoxSide.HorizontalMin;
			}

			// Compute the smallest maximum time in the intersection regions.  This is the time
			// where the two intervals cease to overlap; the point where they divert
			float maxT = Math.Min( tInsideMaxX, tInsideMaxY );

			// In this form, the intervals [minX, maxX] and [minY, maxY] will overlap
			// iff maxT >= minT (if the two lines cross at the latest point that one of them
			// intersects the other)
			if( maxT < minT ) // No overlap
			{
				return false;
			}
			else // Found atleast once place that the two rectangular regions overlap
			{
				intersectTime = minT;
				return true;
			}
		}
		
		private static bool SweepRegionOverlaps( Point start, Point end, BoundingBox sweepBox, BoundingBox staticBox )
		{
			int deltaX = end.X - start.X;
			int deltaY = end.Y - start.Y;
			
			// The region of the Xss, Xog overlap
			// X region of overlap is start.X->sweepBox.Width
			// We will sweep start.X + sweepBox.Width
			Point xoMin = Point.Empty;
			Point xoMax = Point.Empty;
			
			// The swept region spans from the earlier position to the later one, plus the box size
			// on the far side.
			if( deltaX < 0 )
			{
				xoMin.X = end.X;
				xoMax.X = start.X + sweepBox.Width;
			}
			else
			{  // sweeping right assumed
				xoMin.X = start.X;
				xoMax.X = end.X + sweepBox.Width;
			}
			
			// Analagous for the Y region overlap
			if( deltaY < 0 )
			{
				xoMin.Y = end.Y;
				xoMax.Y = start.Y + sweepBox.Height;
			}
			else
			{  // sweeping down assumed
				xoMin.Y = start.Y;
				xoMax.Y = end.Y + sweepBox.Height;
			}
			
			// Determine if the overlap region and bounding box region overlap
			Point staticBoxMin = staticBox.Min;
			Point staticBoxMax = staticBox.Max;

			// Invert the test to produce an early out; none of the other bounding box side test produces another
			// early out.  What we're testing for is if the xonMin is above or left (in the Cartesian plane) and the
			// xonMax is to the left/above...
			// causing the regions not to overlap
			// xon a+b, xog c+d
			// a > d == !(a <= d)
			// b < c == !(b >= c)
			if( xoMin.X < staticBoxMin.X && xoMax.X <= staticBoxMin.X ||
				xoMin.X >= staticBoxMax.X && xoMax.X > staticBoxMax.X ||
				xoMin.Y < staticBoxMin.Y && xoMax.Y <= staticBoxMin.Y ||
				xoMin.Y >= staticBoxMax.Y && xoMax.Y > staticBoxMax.Y )
			{
				return false;
			}

			return true;
		}
	}
}
