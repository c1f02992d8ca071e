using System;
using System.Drawing;

namespace Cavemen.Engine
{
	/// <summary>
	/// Provides collision detection between linear segments/bounding boxes and a BitSurface instance.  This class works on the assumption
	/// that the BitSurface instance is the only collision object in the "collision world"
	/// </summary>
	public class BitSurfaceCollisionDomain
	{
		protected BitSurface bitSurface = null;
		
		/// <summary>
		/// Returns the BitSurface instance that collisions are tested against
		/// </summary>
		public BitSurface BitSurface
		{
			get { return bitSurface; }
		}

		/// <summary>
		/// Creates a BitSurface collision domain using the given BitSurface instance
		/// </summary>
		/// <param name="bitSurfaceRef">BitSurface instance</param>
		public BitSurfaceCollisionDomain( BitSurface bitSurfaceRef )
		{
			// The surface is held by reference, so later changes to it affect later collision
			// tests.
			bitSurface = bitSurfaceRef;
		}

		/// <summary>
		/// Determines if a point collides with the collision domain
		/// The point is considered off the surface if:
		/// (point.X < 0 || point.X >= size.Width || point.Y < 0 || point.Y >= size.Height) == true
		/// </summary>
		/// <param name="point">Test point</param>
		/// <returns>True if the point collided with the surface, false otherwise</returns>
		public bool CollideWithPoint( Point point )
		{
			// A point on the surface collides where its bit is set; a point off it never does
			if( bitSurface.IsOnSurface( point ) == true )
			{
				return bitSurface[point];
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Determines if a horizontal sweep collides with the surface.  A sweep is assumed to have its width and height equal to 1 (a line).
		/// </summary>
		/// <param name="start">Start point of the sweep</param>
		/// <param name="endX">Ending X coordinate of the sweep (the sweeping object is considered to have its y coordinate constant for the entire sweep motion)</param>
		/// <param name="time">Float value set by the function to indicate the time of collision in the space 0.0-1.0 where 0.0 corresponds to the start
		/// of the sweep and 1.0 corresponds to the end of the sweep.</param>
		/// <returns>True if the sweep collides with the surface, false otherwise</returns>
		public bool CollideWithHPointSweep( Point start, int endX, out float time )
		{
			// We always start out going right
			// Set to left if deltaX is negative
			BitSurface.ScanDirection scanDirection = BitSurface.ScanDirection.Right;

			// The horizontal distance to sweep
			int deltaX = endX - start.X;

			// ScanSurface will set this value
			int pixelsScanned = 0;

			// If we're going left, mirror the delta to treat it as positive and scan left
			if( deltaX < 0 )
			{
				// The distance is made positive and the direction is flipped, because ScanSurface
				// takes a non-negative pixel count.
				deltaX *= -1;
				scanDirection = BitSurface.ScanDirection.Left;
			}

			// Test for collisions on the bit surface
			if( bitSurface.ScanSurface( start, scanDirection, true, deltaX, out pixelsScanned ) )
			{
				// Compute the collision time
				if( deltaX == 0 )
				{
					// A zero-length sweep that starts on a set bit reports time 1 rather than
					// dividing by zero.
					time = 1.0f;
				}
				else
				{
					// For example, a hit 3 pixels into a 12-pixel sweep gives time 0.25.
					time = (float) pixelsScanned / (float) deltaX;
				}

				return true;
			}
			else
			{
				time = 1.0f;
				return false;
			}
		}

		/// <summary>
		/// Determines if a vertical sweep collides with the surface.  A sweep is assumed to have its width and height equal to 1 (a line).
		/// </summary>
		/// <param name="start">Start point of the sweep</param>
		/// <param name="endY">Ending Y coordinate of the sweep (the sweeping object is considered to have its x coordinate constant for the entire sweep motion)</param>
		/// <param name="time">Float value set by the function to indicate the time of collision in the space 0.0-1.0 where 0.0 corresponds to the start
		/// of the sweep and 1.0 corresponds to the end of the sweep.</param>
		/// <returns>True if the sweep collides with the surface, false otherwise</returns>
		public bool CollideWithVPointSweep( Point start, int endY, out float time )
		{
			// We always start out going down
			// Set to up if deltaY is negative
			BitSurface.ScanDirection scanDirection = BitSurface.ScanDirection.Down;

			// The vertical distance to sweep
			int deltaY = endY - start.Y;

			// ScanSurface will set this value
			int pixelsScanned = 0;

			// If we're going up, mirror the delta to treat it as positive and scan up
			if( deltaY < 0 )
			{
				deltaY *= -1;
				scanDirection = BitSurface.ScanDirection.Up;
			}

			// Test for collisions on the bit surface
			if( bitSurface.ScanSurface( start, scanDirection, true, deltaY, out pixelsScanned ) )
			{
				// Compute the collision time
				if( deltaY == 0 )
				{
					time = 1.0f;
				}
				else
				{
					time = (float) pixelsScanned / (float) deltaY;
				}

				return true;
			}
			else
			{
				time = 1.0f;
				return false;
			}
		}

		/// <summary>
		/// Determines if a bounding box collides with the collision domain 
		/// </summary>
		/// <param name="boundingBox">BoundingBox instance to test collisions with</param>
		/// <returns>True if a collision occurs, false otherwise</returns>
		public bool CollideWithBoundingBox( BoundingBox boundingBox )
		{
			Point start = boundingBox.Position;

			// yEnd is the last row of the box and is tested too. Each row is swept from the left
			// edge to xEnd inclusive.
			int yEnd = start.Y + boundingBox.Size.Height - 1;
			int xEnd = start.X + boundingBox.Size.Width - 1;

			for( int y = boundingBox.Position.Y; y <= yEnd; y++ )
			{
				start.Y = y;
				if( CollideWithHPointSweep( start, xEnd, out float time ) )
				{
					// Early out
					return true;
				}
			}

			// No collision
			return false;
		}

		/// <summary>
		/// Determines if a bounding box sweep collides with the collision domain
		/// </summary>
		/// <param name="start">Start position of the sweep</param>
		/// <param name="end">End position of the sweep</param>
		/// <param name="sweepBox">The bounding box being swept along the path indicated by start and end</param>
		/// <param name="time">Float value set by the function to indicate the time of collision in the space 0.0-1.0 where 0.0 corresponds to the start
		/// of the sweep and 1.0 corresponds to the end of the sweep.</param>
		/// <returns>True if the bounding box collides with the bit surface on its sweep path, false otherwise</returns>
		public bool CollideWithBoxSweep( Point start, Point end, BoundingBox sweepBox, out float time, out BoundingBoxSide collisionSide )
		{
			// Default collision time is the end of the sweep
			time = 1.0f;
			collisionSide = BoundingBoxSide.None;

			// Did a collision occur
			bool didCollide = false;

			// Test to see if the start position of the box already is colliding with the bit surface
			Point oldPosition = sweepBox.Position;
			// The box is moved to the start position temporarily for the overlap test and then put
			// back, so the caller's box keeps its position.
			sweepBox.Position = start;

			// We've got an immediate collision
			if( CollideWithBoundingBox( sweepBox ) == true )
			{
				sweepBox.Position = oldPosition;
				time = 0.0f;

				return true;
			}

			sweepBox.Position = oldPosition;

			int deltaX = end.X - start.X;
			int deltaY = end.Y - start.Y;
			int absDeltaX = Math.Abs( deltaX );
			int absDeltaY = Math.Abs( deltaY );

			// The dominant axis drives the stepping, in the manner of Bresenham. slope is at most
			// 1 and adds into acc to decide when the minor axis advances one pixel.
			if( absDeltaX >= absDeltaY )
			{
				int xDir = Math.Sign( deltaX );
				int yDir = Math.Sign( deltaY );

				// ending X position
				int xEnd = end.X + xDir;

				// "slope" = dy/dx
				float slope = Math.Abs( (float) deltaY / (float) deltaX );

				// accumulator
				float acc = 0.0f;

				// staring line for H sweeps
				int yStart = start.Y;
				// yEnd tracks the leading edge in y: the top row when moving up or level, the
				// bottom row when moving down.
				int yEnd = start.Y; // end is start on the first iteration

				if( yDir > 0 )
				{
					// y end = start + height - 1 when we're moving b/r
					yEnd = start.Y + sweepBox.Height - 1;
				}

				// starting line for v sweeps
				int xStart = start.X;

				// xStart tracks the leading column in x: the right edge when moving right, the
				// left edge otherwise.
				if( xDir > 0 )
				{
					// x end = start + width - 1 when we're moving b/r
					xStart = start.X + sweepBox.Width - 1;
				}

				// X going from start to end
				for( int x = start.X + xDir; x != xEnd; x += xDir )
				{
					xStart += xDir;

					// Sum the slope
					acc += slope;

					// assume we're pretty much always moving left or right
					// instead of zigzagging
					if( acc >= 1.0f )
					{
						// Move one pixel early in the direction we're going.
						// We don't overreach b/c +/- 1 puts us at the last
						// value to test (end).
						yEnd += yDir;

						// Adjust the accumulator
						acc -= 1.0f;

						// Add / Subtract when we're not starting from zero
						yStart += yDir;

						// This tests the row the box just moved into along the minor axis, across
						// its full width at the new x.
						if( CollideWithHPointSweep( new Point( x, yEnd ), x + sweepBox.Width - 1, out time ) == true )
						{
							// Set collision side
							// When yDir is positive, then we're hitting our box's top side
							// When it is negative, then we're hitting our box's bottom side
							if( yDir > 0 )
							{
								collisionSide |= BoundingBoxSide.HorizontalMax;
							}
							else
							{
								collisionSide |= BoundingBoxSide.HorizontalMin;
							}

							didCollide = true;
						}
					}

					// When we're moving left or right we'll always test
					// a vertical sweep along the way
					if( CollideWithVPointSweep( new Point( xStart, yStart ), yStart + sweepBox.Height - 1, out time ) == true )
					{
						// Set collision side
						// When xDir is positive, then we're hitting our box's right side
						// When it is negative, then we're hitting our box's left side
						if( xDir > 0 )
						{
							collisionSide |= BoundingBoxSide.VerticalMax;
						}
						else
						{
							collisionSide |= BoundingBoxSide.VerticalMin;
						}
						
						didCollide = true;
					}

					// Once we collide we can stop
					if( didCollide == true )
					{
						// Build the time of collision
						if( deltaX == 0 )
						{
							time = 0.0f;
						}
						else
						{
							// The time comes from the major-axis step count; the time values set
							// by the point sweeps are overwritten. For example, a hit at step 4 of
							// 8 gives 0.5.
							time = (float) (x - start.X) / (float) deltaX;
						}

						return true;
					}
				}
			}
			else // Yslope > Xslope
			{
				int xDir = Math.Sign( deltaX );
				int yDir = Math.Sign( deltaY );

				// The actual ending Y-coordinate of the sweep
				int yEnd = end.Y + yDir;
				// deltaY is nonzero here because |deltaY| > |deltaX| >= 0, so this division and
				// the time division below are safe.
				float slope = Math.Abs( (float) deltaX / (float) deltaY );
				float acc = 0.0f;

				int xStart = start.X;
				int xEnd = start.X;

				if( xDir > 0 )
				{
					xEnd = start.X + sweepBox.Width - 1;
				}

				int yStart = start.Y;

				if( yDir > 0 )
				{
					yStart = start.Y + sweepBox.Height - 1;
				}

				// Y going from start to end
				for( int y = start.Y + yDir; y != yEnd; y += yDir )
				{
					yStart += yDir;

					// Sum the slope
					acc += slope;

					// assume we're pretty much always moving up or down
					// instead of zigzagging
					if( acc >= 1.0f )
					{
						// Move one pixel early in the direction we're going.
						xEnd += xDir;

						// Adjust the accumulator
						acc -= 1.0f;

						// Add / Subtract when we're not starting from zero
						xStart += xDir;

						if( CollideWithVPointSweep( new Point( xEnd, y ), y + sweepBox.Height - 1, out time ) == true )
						{
							// Set collision side
							// When xDir is positive, then we're hitting our box's right side
							// When it is negative, then we're hitting our box's left side
							if( xDir > 0 )
							{
								collisionSide |= BoundingBoxSide.VerticalMax;
							}
							else
							{
								collisionSide |= BoundingBoxSide.VerticalMin;
							}
	
							didCollide = true;
						}
					}

					// When we're moving up or down we'll always test
					// a horizontal sweep along the way
					if( CollideWithHPointSweep( new Point( xStart, yStart ), xStart + sweepBox.Width - 1, out time ) == true )
					{
						// Set collision side
						// When yDir is positive, then we're hitting our box's top side
						// When it is negative, then we're hitting our box's bottom side
						if( yDir > 0 )
						{
							collisionSide |= BoundingBoxSide.HorizontalMax;
						}
						else
						{
							collisionSide |= BoundingBoxSide.HorizontalMin;
						}
						
						didCollide = true;
					}

					// Once we collide we can stop
					if( didCollide == true )
					{
						time = (float) (y - start.Y) / (float) deltaY;

						return true;
					}
				}
			}

			// No hit was found along the path, and time keeps its last value.
			return false;
		}
	}
}
