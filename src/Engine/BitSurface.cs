using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;

namespace Cavemen.Engine
{
	/// <summary>
	/// BitSurface is a utility class that allows you to represent and manipulate a bitmap surface as an array of bits
	/// </summary>
	public partial class BitSurface
	{
		#region Builder Methods

		/// <summary>
		/// Creates a byte array that can be used to create a BitSurface instance
		/// </summary>
		/// <param name="bitmap">Bitmap used to create the byte array</param>
		/// <param name="clearColor">Bitmap color that maps to 0</param>
		/// <returns>Byte array of bits from the Bitmap, 1 for non-clear pixels, 0 for clear pixels</returns>
		public static byte[] CreateBitArrayFromBitmap( Bitmap bitmap, Color clearColor )
		{
			int clearColorArgb = clearColor.ToArgb();
			// Each pixel takes one bit, so the array holds Width*Height bits rounded up to whole
			// bytes; for example 10x3 gives 30 bits and 4 bytes.
			int byteCount = (bitmap.Width * bitmap.Height + 7) / 8;
			byte[] bitArray = new byte[byteCount];

			// Individual byte to construct in the loop
			byte currentByte = 0;
			// The mask that selects the location in the given byte to write the next bit
			byte bitMask = (byte) 0x80;
			// Bits are packed row-major with the most significant bit first, the same layout
			// GetBit, SetBit and ScanSurface read back.
			int arrayIndex = 0;

			for( int y = 0; y < bitmap.Height; y++ )
			{
				for( int x = 0; x < bitmap.Width; x++ )
				{
					// Only an exact ARGB match counts as clear, so a pixel with the same RGB but
					// another alpha becomes a one bit.
					if( bitmap.GetPixel( x, y ).ToArgb() != clearColorArgb )
					{
						currentByte |= bitMask;
					}

					// The mask has reached the lowest bit, so the byte is full: store it and
					// restart at 0x80 for the next pixel.
					if( bitMask == 0x01 )
					{
						bitArray[arrayIndex++] = currentByte;
						currentByte = 0;
						bitMask = (byte) 0x80;
					}
					else
					{
						bitMask >>= 1;
					}
				}
			}

			// If we have a trailing currentByte, put it in at the end
			if( arrayIndex < bitArray.Length )
			{
				// When Width*Height is not a multiple of 8 the last byte is only partly filled and
				// never reaches the 0x01 flush above, so it is written here. Its unused low bits
				// stay zero.
				bitArray[arrayIndex] = currentByte;
			}

			return bitArray;
		}

		/// <summary>
		/// Creates a bit surface from a source bitmap
		/// </summary>
		/// <param name="bitmap">Bitmap used to define the bit surface</param>
		/// <param name="clearColor">Bitmap color that will be treated as zero (all other colors are taken as one)</param>
		/// <returns>New bit surface instance</returns>
		public static BitSurface CreateBitSurfaceFromBitmap( Bitmap bitmap, Color clearColor )
		{
			byte[] bitArray = CreateBitArrayFromBitmap( bitmap, clearColor );
			// The array and the bitmap size must match, because every later index is computed as x
			// + y * Width.
			return new BitSurface( bitArray, bitmap.Size );
		}

		#endregion

		#region Binary Operators

		// Binary operator delegates
		static BinaryOperator andOperatorDelegate = new BinaryOperator( ANDOperator );
		/// <summary>
		/// The delegates are created once and shared, so the operator properties always return the
		/// same instance for a given operation.
		/// </summary>
		static BinaryOperator andNotOperatorDelegate = new BinaryOperator( ANDNOTOperator );
		static BinaryOperator orOperatorDelegate = new BinaryOperator( OROperator );
		static BinaryOperator orNotOperatorDelegate = new BinaryOperator( ORNOTOperator );
		static BinaryOperator xorOperatorDelegate = new BinaryOperator( XOROperator );
		static BinaryOperator xorNotOperatorDelegate = new BinaryOperator( XORNOTOperator );
		static BinaryOperator setOperatorDelegate = new BinaryOperator( SetOperator );

		/// <summary>
		/// Binary operator function prototype
		/// </summary>
		/// <param name="a">First operand</param>
		/// <param name="b">Second operand</param>
		/// <returns>Boolean result of the binary operation</returns>
		public delegate bool BinaryOperator( bool a, bool b );

		/// <summary>
		/// Returns and and binary operator that performs the AND operation on the two operands
		/// </summary>
		public static BinaryOperator AND { get { return andOperatorDelegate; } }

		/// <summary>
		/// Returns an AND-NOT binary operator that performs the left operand AND NOT_OPERATOR right operand operation on the two operands
		/// </summary>
		public static BinaryOperator ANDNOT { get { return andNotOperatorDelegate; } }

		/// <summary>
		/// Returns an OR binary operator that performs the OR operation on the two operands
		/// </summary>
		public static BinaryOperator OR { get { return orOperatorDelegate; } }

		/// <summary>
		/// Returns an OR-NOT binary operator that performs the left operand OR NOT_OPERATOR right operand operation on the two operands
		/// </summary>
		public static BinaryOperator ORNOT { get { return orNotOperatorDelegate; } }

		/// <summary>
		/// Returns an XOR binary operator that performs the XOR operation on the two operands
		/// </summary>
		public static BinaryOperator XOR { get { return xorOperatorDelegate; } }

		/// <summary>
		/// Returns an XOR-NOT binary operator that performs the left operand XOR NOT_OPERATOR right operand operation on the two operands
		/// </summary>
		public static BinaryOperator XORNOT { get { return xorNotOperatorDelegate; } }

		/// <summary>
		/// Returns a SET binary operator that performs the source operation on the two operands
		/// </summary>
		public static BinaryOperator SET { get { return setOperatorDelegate; } }

		/// <summary>
		/// Logical AND of the two arguments.  This corresponds to the C# '&' operator.
		/// </summary>
		/// <param name="a">Left operand</param>
		/// <param name="b">Right operand</param>
		/// <returns>The result of a && b</returns>
		static bool ANDOperator( bool a, bool b ) { if( a ) return b; return false; }
		
		/// <summary>
		/// Logical AND-NOT of the two arguments.  This corresponds to the expression 'a & !b' in C#.
		/// </summary>
		/// <param name="a">Left operand</param>
		/// <param name="b">Right operand</param>
		/// <returns>The result of a && !b</returns>
		static bool ANDNOTOperator( bool a, bool b ) { return a && !b; }
		
		/// <summary>
		/// Logical OR of the two arguments.  This corresponds to the C# '||' operator.
		/// </summary>
		/// <param name="a">Left operand</param>
		/// <param name="b">Right operand</param>
		/// <returns>The result of a || b</returns>
		static bool OROperator( bool a, bool b ) { if( !a ) return b; return true; }
		
		/// <summary>
		/// Logical OR-NOT of the two arguments.  This corresponds to the expression 'a || !b' in C#.
		/// </summary>
		/// <param name="a">Left operand</param>
		/// <param name="b">Right operand</param>
		/// <returns>The result of a || !b</returns>
		static bool ORNOTOperator( bool a, bool b ) { return a || !b; }
		
		/// <summary>
		/// Logical XOR of the two arguments.  This corresponds to the C# '^' operator.
		/// </summary>
		/// <param name="a">Left operand</param>
		/// <param name="b">Right operand</param>
		/// <returns>The result of a ^ b</returns>
		static bool XOROperator( bool a, bool b ) { return a ^ b; }
		
		/// <summary>
		/// Logical XOR-NOT of the two arguments.  This corresponds to the C# expression 'a ^ !b'.
		/// </summary>
		/// <param name="a">Left operand</param>
		/// <param name="b">Right operand</param>
		/// <returns>The result of a ^ !b</returns>
		static bool XORNOTOperator( bool a, bool b ) { return a ^ !b; }
		
		/// <summary>
		/// Non-operation binary operator that returns the right operand.  This can be used for implementing straight copy operations when combining 
		/// two BitSurface instances.
		/// </summary>
		/// <param name="a">Left operand - unused</param>
		/// <param name="b">Right operand - target of the operation</param>
		/// <returns>The right operand</returns>
		static bool SetOperator( bool a, bool b ) { return b; }

		#endregion

		#region Visualization Functions

		/// <summary>
		/// Creates a bitmap that can visualize the contents of the bit surface.
		/// </summary>
		/// <returns>Bitmap representing the contents of the bit surface</returns>
		public Bitmap CreateVisualizationBitmap()
		{
			// Set bits are drawn white and clear bits black. SetPixel makes this slow on large
			// surfaces.
			Bitmap visualizationBitmap = new Bitmap( size.Width, size.Height );

			for( int x = 0; x < size.Width; x++ )
			{
				for( int y = 0; y < size.Height; y++ )
				{
					if( this[x, y] == true )
					{
						visualizationBitmap.SetPixel( x, y, Color.White );
					}
					else
					{
						visualizationBitmap.SetPixel( x, y, Color.Black );
					}
				}
			}

			return visualizationBitmap;
		}

		/// <summary>
		/// Creates a bitmap that can visualize the contents of the bit surface.
		/// </summary>
		/// <param name="color0">Color used for zero bits in the visualization</param>
		/// <param name="color1">Color used for one bits in the visualization</param>
		/// <returns>Bitmap representing the contents of the bit surface</returns>
		public Bitmap CreateVisualizationBitmap( Color color0, Color color1 )
		{
			Bitmap visualizationBitmap = new Bitmap( size.Width, size.Height );

			for( int x = 0; x < size.Width; x++ )
			{
				for( int y = 0; y < size.Height; y++ )
				{
					if( this[x, y] == true )
					{
						visualizationBitmap.SetPixel( x, y, color1 );
					}
					else
					{
						visualizationBitmap.SetPixel( x, y, color0 );
					}
				}
			}

			return visualizationBitmap;
		}

		/// <summary>
		/// Creates a bitmap that can visualize the contents of the bit surface.
		/// </summary>
		/// <param name="color0">Color used for zero bits in the visualization</param>
		/// <param name="color1">Color used for one bits in the visualization</param>
		/// <returns>Bitmap representing the contents of the bit surface</returns>
		public CBitmap CreateVisualizationCBitmap( Color color0, Color color1 )
		{
			// This does the same as the Bitmap overloads but targets CBitmap, with the same
			// x-outer, y-inner order of SetPixel calls.
			CBitmap visualizationBitmap = new CBitmap( size.Width, size.Height );

			for( int x = 0; x < size.Width; x++ )
			{
				for( int y = 0; y < size.Height; y++ )
				{
					if( this[x, y] == true )
					{
						visualizationBitmap.SetPixel( x, y, color1 );
					}
					else
					{
						visualizationBitmap.SetPixel( x, y, color0 );
					}
				}
			}

			return visualizationBitmap;
		}

		#endregion

		#region Operations

		/// <summary>
		/// Combines the contents of this BitSurface instance with another BitSurface instance.
		/// </summary>
		/// <param name="offset">Offset of the other BitSurface instance (the other instance will be drawn at this location).  Can be negative.</param>
		/// <param name="other">Other BitSurface instance</param>
		/// <param name="operation">Binary operator that defines how to combine the two BitSurface instances</param>
		/// <returns>True if the operation was successful, false otherwise</returns>
		public bool Combine( Point offset, BitSurface other, BinaryOperator operation )
		{
			// The region of this BitSurface instance to cover.  We use this to determine the size of the region we have to update
			Point min = new Point(0, 0);
			Point max = new Point(0, 0);
			min.X = Math.Max( 0, offset.X );
			min.Y = Math.Max( 0, offset.Y );
			// The upper bounds are inclusive: the last column is the smaller of this surface's
			// right edge and the other surface's right edge shifted by offset.
			max.X = Math.Min( size.Width - 1, offset.X + other.Size.Width - 1 );
			max.Y = Math.Min( size.Height - 1, offset.Y + other.Size.Height - 1 );

			// If there's zero overlap, we We don't proceed with the operation
			if( (min.X > max.X) || (min.Y > max.Y) )
			{
				// No bits change and no Modified notification is sent when the two surfaces do not
				// overlap.
				return false;
			}

			// The resulting bit value must be constant for each of the four possible outcomes of the combining operation (1 OP 1, 1 OP 0, 0 OP 1, 0 OP 0).
			// Precompute the result of the operation to make the inner-loop faster
			bool trueTrueOperationResult = operation( true, true );			// 1 OP 1
			// A two-input boolean operator has only four possible results, so they are computed
			// once here and the operator is not called per pixel. This assumes the operator
			// depends only on its inputs.
			bool trueFalseOperationResult = operation( true, false );		// 1 OP 0
			bool falseTrueOperationResult = operation( false, true );		// 0 OP 1
			bool falseFalseOperationResult = operation( false, false );		// 0 OP 0

			// Run the main loop over the overlap region
			for( int x = min.X; x <= max.X; x++ )
			{
				for( int y = min.Y; y <= max.Y; y++ )
				{
					bool sourceBit = this[x, y];
					// Subtracting the offset turns this surface's coordinates into the other
					// surface's coordinates. The clamped bounds keep both inside their surfaces.
					bool otherBit = other[x - offset.X, y - offset.Y];

					if( sourceBit == true )
					{
						if( otherBit == true )
						{
							SetBit( x, y, trueTrueOperationResult );
						}
						else
						{
							SetBit( x, y, trueFalseOperationResult );
						}
					}
					else
					{
						if( otherBit == true )
						{
							SetBit( x, y, falseTrueOperationResult );
						}
						else
						{
							SetBit( x, y, falseFalseOperationResult );
						}
					}
				}
			}

			// Send notifications that the clip region was updated
			if( modifiedHandlers != null )
			{
				// Listeners get only the rectangle that was touched, as a width and height derived
				// from the inclusive bounds.
				modifiedHandlers( this, new Rectangle( min.X, min.Y, max.X - min.X + 1, max.Y - min.Y + 1 ) );
			}

			return true;
		}

		/// <summary>
		/// Combines the contents of this BitSurface instance with another BitSurface instance within a given clipping region.
		/// </summary>
		/// <param name="offset">Offset of the other BitSurface instance (the other instance will be drawn at this location).  Can be negative.</param>
		/// <param name="other">Other BitSurface instance</param>
		/// <param name="operation">Binary operator that defines how to combine the two BitSurface instances</param>
		/// <param name="clip">Rectangle defining the portion of this BitSurface instance that may be modifed</param>
		/// <returns>True if the operation was successful, false otherwise</returns>
		public bool CombineClip( Point offset, BitSurface other, BinaryOperator operation, Rectangle clip )
		{
			// The region of this BitSurface instance to cover.  We use this to determine the size of the region we have to update
			Point min = new Point(0, 0);
			Point max = new Point(0, 0);
			// The region is the intersection of this surface, the placed other surface and the
			// clip rectangle. clip.Right and clip.Bottom are exclusive, so 1 is subtracted from
			// each.
			min.X = Math.Max( 0, Math.Max( offset.X, clip.X ) );
			min.Y = Math.Max( 0, Math.Max( offset.Y, clip.Y ) );
			max.X = Math.Min( size.Width - 1, Math.Min( offset.X + other.Size.Width - 1, clip.Right - 1 ) );
			max.Y = Math.Min( size.Height - 1, Math.Min( offset.Y + other.Size.Height - 1, clip.Bottom - 1 ) );

			// If there's zero overlap, we We don't proceed with the operation
			if( (min.X > max.X) || (min.Y > max.Y) )
			{
				return false;
			}

			// Run the main loop over the overlap region
			for( int x = min.X; x <= max.X; x++ )
			{
				for( int y = min.Y; y <= max.Y; y++ )
				{
					bool sourceBit = this[x, y];
					bool otherBit = other[x - offset.X, y - offset.Y];

					// The operator is called for every pixel here, unlike Combine, which
					// precomputes its four results.
					SetBit( x, y, operation( sourceBit, otherBit ) );
				}
			}

            // Send notifications that the clip region was updated
			if( modifiedHandlers != null )
			{
				modifiedHandlers( this, new Rectangle( min.X, min.Y, max.X - min.X + 1, max.Y - min.Y + 1 ) );
			}

			return true;
		}

		/// <summary>
		/// This is CombineClip with OR written inline, without a delegate call per pixel. It
		/// returns false and sends no notification when the regions do not overlap.
		/// </summary>
		public bool CombineClipOR( Point offset, BitSurface other, Rectangle clip )
		{
			// The region of this BitSurface instance to cover.  We use this to determine the size of the region we have to update
			Point min = new Point(0, 0);
			Point max = new Point(0, 0);
			min.X = Math.Max( 0, Math.Max( offset.X, clip.X ) );
			min.Y = Math.Max( 0, Math.Max( offset.Y, clip.Y ) );
			max.X = Math.Min( size.Width - 1, Math.Min( offset.X + other.Size.Width - 1, clip.Right - 1 ) );
			max.Y = Math.Min( size.Height - 1, Math.Min( offset.Y + other.Size.Height - 1, clip.Bottom - 1 ) );

			// If there's zero overlap, we We don't proceed with the operation
			if( (min.X > max.X) || (min.Y > max.Y) )
			{
				return false;
			}

			// Run the main loop over the overlap region
			for( int x = min.X; x <= max.X; x++ )
			{
				for( int y = min.Y; y <= max.Y; y++ )
				{
					SetBit( x, y, this[x, y] || other[x - offset.X, y - offset.Y] );
				}
			}

            // Send notifications that the clip region was updated
			if( modifiedHandlers != null )
			{
				modifiedHandlers( this, new Rectangle( min.X, min.Y, max.X - min.X + 1, max.Y - min.Y + 1 ) );
			}

			return true;
		}

		/// <summary>
		/// Sets all internal bits to the given bit value
		/// </summary>
		/// <param name="bit">Bit value to array.  True = bit value of one, false = bit value of zero.</param>
		public void Clear( bool bit )
		{
			byte bitVal = 0x00;
			
			if( bit )
			{
				bitVal = 0xff;
			}

			// Whole bytes are written, so when Width*Height is not a multiple of 8, the padding
			// bits in the last byte are set as well.
			for( int i = 0; i < bitArray.Length; i++ )
			{
				bitArray[i] = bitVal;
			}

			// Notify
			if( modifiedHandlers != null )
			{
				// The whole surface is reported as modified.
				modifiedHandlers( this, new Rectangle( 0, 0, size.Width, size.Height ) );
			}
		}

		/// <summary>
		/// Sets the value of an entire rectangle on the bit surface to the given bit value
		/// </summary>
		/// <param name="rectangle">Destination rectangle to fill.  Any parts of the rectangle outside of the bit surface are ignored.</param>
		/// <param name="bitValue">Bit value combined with each pixel of the destination rectangle</param>
		/// <param name="operation">Binary operator that defines how the bit value should be combined with each destination pixel</param>
		/// <returns>True if the fill operation was performed, false otherwise</returns>
		public bool FillRect( Rectangle rectangle, bool bitValue, BinaryOperator operation )
		{
			Point min = new Point(0, 0);
			Point max = new Point(0, 0);
			min.X = Math.Max( 0, rectangle.X );
			min.Y = Math.Max( 0, rectangle.Y );
			max.X = Math.Min( size.Width - 1, rectangle.X + rectangle.Width - 1 );
			max.Y = Math.Min( size.Height - 1, rectangle.Y + rectangle.Height - 1 );

			// Don't proceed if we have a zero overlap region
			if( (IsOnSurface( min ) == false) || (IsOnSurface( max ) == false ) )
			{
				return false;
			}

			// The operator gets the existing pixel on the left and the fill value on the right.
			// With one fixed fill value, only the pixel's current state decides the result.
			bool zeroToOp = operation( false, bitValue );
			bool oneToOp = operation( true, bitValue );

			// Loop over the region and write to the destination
			for( int x = min.X; x <= max.X; x++ )
			{
				for( int y = min.Y; y <= max.Y; y++ )
				{
					if( this[x, y] == true )
					{
						SetBit( x, y, oneToOp );
					}
					else
					{
						SetBit( x, y, zeroToOp );
					}
				}
			}

            // Send notifications that the clip region was updated
			if( modifiedHandlers != null )
			{
				modifiedHandlers( this, new Rectangle( min.X, min.Y, max.X - min.X + 1, max.Y - min.Y + 1 ) );
			}

			return true;
		}

		/// <summary>
		/// Copies the contents of the other BitSurface into this BitSurface instance.  The bit surfaces must be the same size.
		/// </summary>
		/// <param name="other">The other BitSurface instance to copy contents from</param>
		/// <returns>True if the operation was successful, false otherwise</returns>
		public bool DirectCopy( BitSurface other )
		{
			// We can only directy copy if the surface sizes are the same
			if( this.size != other.size )
			{
				// Only the sizes are compared, and the bytes are copied as a whole. This method
				// does not raise Modified.
				return false;
			}

			// There us a direct copy method on arrays
			other.bitArray.CopyTo( this.bitArray, 0 );

			return true;
		}

		#endregion

		#region Width/Height Scanning

		/// <summary>
		/// Defines the scan direction used in the ScanSurface method.
		/// </summary>
		public enum ScanDirection
		{
			/// <summary>
			/// Select Left ScanDirection
			/// </summary>
			Left = 0,
			/// <summary>
			/// Select Right ScanDirection
			/// </summary>
			Right,
			/// <summary>
			/// Select Up ScanDirection
			/// </summary>
			Up,
			/// <summary>
			/// Select Down ScanDirection
			/// </summary>
			Down
		}


		/// <summary>
		/// Finds the next location on the bit surface starting at a given point and moving in a given direction that contains a target bit value.  
		/// Scanning terminates when the target bit value is found.  The function sets pixelsMoved to the number of pixels that it went prior to finding the target bit.
		/// </summary>
		/// <param name="testPoint">Starting point of the scan</param>
		/// <param name="direction">Direction of the scan</param>
		/// <param name="targetBit">Bit value being scanned for</param>
		/// <param name="maxPixels">Maximumm number of pixels to scan</param>
		/// <param name="pixelsMoved">Function sets this value to the number of pixels that were required to advance before the target bit was found</param>
		/// <returns>True if the target bit was found, false otherwise</returns>
		public bool ScanSurface( Point testPoint, ScanDirection direction, bool targetBit, int maxPixels, out int pixelsMoved )
		{
			bool returnValue = false;
			pixelsMoved = maxPixels;

			if( direction == ScanDirection.Left )
			{
				// The scan starts clamped to the last column, so a start point right of the
				// surface still scans back into it. pixelsMoved is counted from the original
				// testPoint.X.
				if( (testPoint.X >= 0) && ((testPoint.X - maxPixels) < size.Width) && (testPoint.Y >= 0) && (testPoint.Y < size.Height) )
				{
					// Start and end points to scan
					int startX = Math.Min( size.Width - 1, testPoint.X );
					int endX = Math.Max( 0, testPoint.X - maxPixels );

					// The current bit index
					int bitIndex = startX + testPoint.Y * size.Width;
					// The mask and byte index are stepped as the scan moves instead of being
					// recomputed. This works because a row's bits follow each other in the array,
					// even across byte boundaries.
					int byteIndex = bitIndex / 8;

					// The current bit mask
					byte bitMask = (byte) (1 << (7 - (bitIndex % 8)));

					for( int x = startX; x >= endX; x-- )
					{
						// Determine if we're at the target bit
						if( ((bitArray[byteIndex] & bitMask) > 0) == targetBit )
						{
							returnValue = true;
							// The distance is measured from the requested start, not the clamped
							// one, so it can be larger than the number of pixels actually read.
							pixelsMoved = testPoint.X - x;

							break;
						}

						// Try to advance the bit mask one bit to the left
						bitMask <<= 1;

						// If the bit mask was X00000000, bitMask's bit has exploded out of the byte, we need to advance the byte
						// if we can.  The new bit mask becomes 000000001.
						if( bitMask == 0 )
						{
							bitMask = 0x01;
							byteIndex--;
						}
					}
				}
			}
			else if( direction == ScanDirection.Right )
			{
				// This mirrors the left scan: a start left of the surface is clamped to column 0.
				if( (testPoint.X + maxPixels >= 0) && ((testPoint.X) < size.Width) && (testPoint.Y >= 0) && (testPoint.Y < size.Height) )
				{
					// Start and end points to scan
					int startX = Math.Max( 0, testPoint.X );
					// The endpoint is inclusive, so up to maxPixels+1 pixels are tested, counting
					// the start pixel at distance 0.
					int endX = Math.Min( size.Width - 1, testPoint.X + maxPixels );

					// The current bit index
					int bitIndex = startX + testPoint.Y * size.Width;
					int byteIndex = bitIndex / 8;

					// The current bit mask
					byte bitMask = (byte) (1 << (7 - (bitIndex % 8)));

					for( int x = startX; x <= endX; x++ )
					{
						// Determine if we're at the target bit
						if( ((bitArray[byteIndex] & bitMask) > 0) == targetBit )
						{
							returnValue = true;
							pixelsMoved = x - testPoint.X;

							break;
						}

						// Try to advance the bit mask one bit to the right
						bitMask >>= 1;

						// If the bit mask became zero (the last bit in the byte was processed)
						// we need to advance the byte index to the next byte, reset the bitMask
						if( bitMask == 0 )
						{
							bitMask = 0x80;
							byteIndex++;
						}
					}
				}
			}
			else if( direction == ScanDirection.Up )
			{
				if( (testPoint.Y >= 0) && ((testPoint.Y - maxPixels) < size.Height) && (testPoint.X >= 0) && (testPoint.X < size.Width) )
				{
					// Start and end points to scan
					int startY = Math.Min( size.Height - 1, testPoint.Y );
					// Vertical neighbours are Width bits apart, so the bit index is recomputed for
					// each row instead of shifting the mask.
					int endY = Math.Max( 0, testPoint.Y - maxPixels );

					for( int y = startY; y >= endY; y-- )
					{
						// The current bit index
						int bitIndex = testPoint.X + y * size.Width;
						int byteIndex = bitIndex / 8;

						// The current bit mask
						byte bitMask = (byte) (1 << (7 - (bitIndex % 8)));

						// Determine if we're at the target bit
						if( ((bitArray[byteIndex] & bitMask) > 0) == targetBit )
						{
							returnValue = true;
							pixelsMoved = testPoint.Y - y;

							break;
						}
					}
				}
			}
			else if( direction == ScanDirection.Down )
			{
				if( (testPoint.Y < size.Height) && ((testPoint.Y + maxPixels) >= 0) && (testPoint.X >= 0) && (testPoint.X < size.Width) )
				{
					// Start and end points to scan
					int startY = Math.Max( 0, testPoint.Y );
					int endY = Math.Min( size.Height - 1, testPoint.Y + maxPixels );

					for( int y = startY; y <= endY; y++ )
					{
						// The current bit index
						int bitIndex = testPoint.X + y * size.Width;
						int byteIndex = bitIndex / 8;

						// The current bit mask
						byte bitMask = (byte) (1 << (7 - (bitIndex % 8)));

						// Determine if we're at the target bit
						if( ((bitArray[byteIndex] & bitMask) > 0) == targetBit )
						{
							returnValue = true;
							pixelsMoved = y - testPoint.Y;

							break;
						}
					}
				}
			}

			// When the target is not found, pixelsMoved keeps the maxPixels value set at the
			// start. It also keeps that value when the start is off the surface.
			return returnValue;
		}

		#endregion

		#region Misc Methods

		/// <summary>
		/// Determines if any bits in a given rectangle match a given bit value
		/// </summary>
		/// <param name="rect">Rectangle to test</param>
		/// <param name="targetBit">Bit value to look for</param>
		/// <returns>True if the rectangle contains a bit with the given value, false otherwise</returns>
		public bool ScanSurface( Rectangle rect, bool targetBit )
		{
			Point min = new Point(0, 0);
			Point max = new Point(0, 0);
			min.X = Math.Max( 0, rect.X );
			min.Y = Math.Max( 0, rect.Y );
			// The bounds are inclusive and clamped to the surface, so only the part of rect that
			// lies on the surface is searched.
			max.X = Math.Min( size.Width - 1, rect.X + rect.Width - 1 );
			max.Y = Math.Min( size.Height - 1, rect.Y + rect.Height - 1 );

			// Don't proceed if we have a zero overlap region
			if( (IsOnSurface( min ) == false) || (IsOnSurface( max ) == false ) )
			{
				return false;
			}

			for( int x = min.X; x <= max.X; x++ )
			{
				for( int y = min.Y; y <= max.Y; y++ )
				{
					if( this[x, y] == targetBit )
					{
						return true;
					}
				}
			}

			return false;
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Writes a binary representation of the given bit surface to the desitnation stream.
		/// The binary format is:
		/// [size.Width (4 byte int)][size.Height (4 byte int)][bit array data (ceiling((size.Width * size.Height) / 8) byte chars)]
		/// </summary>
		/// <param name="stream">Destination stream</param>
		/// <param name="instance">Bit surface to write to the stream</param>
		public static void Serialize( Stream stream, BitSurface instance )
		{
			BinaryWriter writer = new BinaryWriter( stream );
			writer.Write( instance.size.Width );
			writer.Write( instance.size.Height );
			// This writes the raw packed array after two Int32 values, using BinaryWriter's
			// little-endian encoding. The writer is not disposed, so the caller's stream stays
			// open.
			writer.Write( instance.bitArray );
		}

		/// <summary>
		/// Writes a binary representation of the given bit surface to the specified destination file
		/// </summary>
		/// <param name="filename">Destination file name</param>
		/// <param name="instance">Bit surface to write to the stream</param>
		public static void Serialize( string filename, BitSurface instance )
		{
			// FileMode.Create overwrites an existing file.
			FileStream stream = new FileStream( filename, FileMode.Create );
			try
			{
				BitSurface.Serialize( stream, instance );
			}
			finally
			{
				stream.Close();
			}
		}

		/// <summary>
		/// Deserializes a BitSurface instance from the given input stream
		/// </summary>
		/// <param name="stream">Input stream</param>
		/// <returns>BitSurface instance, if the deserialization was successful.  If the input stream was invalid, this method will likely throw an exception.</returns>
		public static BitSurface Deserialize( Stream stream )
		{
			Size bitSurfaceSize = new Size();
			byte[] bitArray = null;

			BinaryReader reader = new BinaryReader( stream );

			// Get the incoming BitSurrface size
			bitSurfaceSize.Width = reader.ReadInt32();
			bitSurfaceSize.Height = reader.ReadInt32();

			// Get the bit data
			bitArray = reader.ReadBytes( (bitSurfaceSize.Width * bitSurfaceSize.Height + 7) / 8 );

			// Construct the instance
			return new BitSurface( bitArray, bitSurfaceSize );
		}

		/// <summary>
		/// Deserilzes a bit surface from the specified input file
		/// </summary>
		/// <param name="filename">Input file</param>
		/// <returns>BitSurface instance, if the deserialization was successful.  If the input stream was invalid, this method will likely throw an exception.</returns>
		public static BitSurface Deserialize( string filename )
		{
			FileStream stream = new FileStream( filename, FileMode.Open, FileAccess.Read );
			try
			{
				return Deserialize( stream );
			}
			finally
			{
				stream.Close();
			}
		}

		#endregion

		#region Core implementation details

		/// <summary>
		/// ModifiedHandler delegate is used by notification event
		/// </summary>
		public delegate void ModifiedHandler( BitSurface source, Rectangle clip );
		/// <summary>
		/// The handlers are kept in this field, not in a field-like event, so the operations above
		/// can raise them by calling modifiedHandlers directly.
		/// </summary>
		private ModifiedHandler modifiedHandlers = null;
		
		/// <summary>
		/// Event that is fired whenever the source BitSurface instance is modifed
		/// </summary>
		public event ModifiedHandler Modified
		{
			// Adding and removing handlers lock the instance so concurrent subscribers do not lose
			// each other's changes. Raising the event takes no lock.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				modifiedHandlers += value;
			}			
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				modifiedHandlers -= value;
			}
		}

		/// <summary>
		/// Creates a bit surface of the given size with every bit clear
		/// </summary>
		public BitSurface( Size size )
			: this( new byte[(size.Width * size.Height + 7) / 8], size )
		{
		}

		/// <summary>
		/// Creates a bit surface over the given bit array, which is used as it is, not copied
		/// </summary>
		public BitSurface( byte[] bitArray, Size size )
		{
			this.bitArray = bitArray;
			this.size = size;
		}

		private Size size;
		/// <summary>
		/// Gets the size of the bit surface
		/// </summary>
		public Size Size
		{
			get { return size; }
		}

		// The actual bit array
		private byte[] bitArray;
		/// <summary>
		/// Gets a reference to the bit array representing the BitSurface
		/// </summary>
		public byte[] BitArrayRef
		{
			// This returns the live array. Writes through it change the surface without raising
			// Modified.
			get { return bitArray; }
		}

		/// <summary>
		/// Returns true if the given point is within the size of the bit surface.
		/// </summary>
		/// <param name="point">Test point</param>
		/// <returns>True if the point is on the bit surface, false otherwise</returns>
		public bool IsOnSurface( Point point )
		{
			return (point.X >= 0 && point.X < size.Width && point.Y >= 0 && point.Y < size.Height);
		}

		/// <summary>
		/// Gets an individual bit from the bit surface.  x and y values must be within the bounds of the bit surface.
		/// </summary>
		public bool this[Point point]
		{
			get { return this[point.X, point.Y]; }
		}
		
		/// <summary>
		/// Gets an individual bit from the bit surface.  x and y values must be within the bounds of the bit surface.
		/// </summary>
		public bool this[int x, int y]
		{
			get 
			{
				return GetBit( x, y );
			}
		}

		/// <summary>
		/// No bounds check is made. An x outside 0..Width-1 wraps into a neighbouring row, and an
		/// index past the array throws.
		/// </summary>
		private bool GetBit( int x, int y )
		{
			// The current bit index
			int bitIndex = x + y * size.Width;
			int byteIndex = bitIndex / 8;

			// The current bit mask
			byte bitMask = (byte) (1 << (7 - (bitIndex % 8)));

			// Return the requested bit
			return ((bitArray[byteIndex] & bitMask) > 0);
		}
		
		private void SetBit( int x, int y, bool bit )
		{
			// The current bit index
			int bitIndex = x + y * size.Width;
			int byteIndex = bitIndex / 8;

			// The current bit mask
			byte bitMask = (byte) (1 << (7 - (bitIndex % 8)));

			if( bit )
			{
				bitArray[byteIndex] |= bitMask;
			}
			else
			{
				// The cast is needed because ~ on a byte produces an int.
				bitArray[byteIndex] &= (byte) ~bitMask;
			}
		}

		#endregion
	}
}
