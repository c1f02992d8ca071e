/*
 * Packs values into bytes most significant bit first and writes each byte once eight bits are
 * gathered. Flush pads a partial byte with zero bits at the low end and returns the pad count.
 * Close flushes before closing.
 */
using System;
using System.IO;

namespace Cavemen.Engine
{
	public class BitWriter : IDisposable
	{
		public Stream BaseStream
		{
			get {return stream;}
		}
		
		private Stream stream = null;

		private byte cacheByte = 0;
		private int numBitsInCache = 0;

		public BitWriter(Stream stream)
		{
			this.stream = stream;
		}

		public void WriteBits(int intValue, int numBits)
		{
			int bitsToGo = numBits;
			bool bit = false;
			// Only the low numBits bits of intValue are written, highest first. WriteBits(5,4)
			// emits 0,1,0,1.
			uint mask = 1u << (numBits - 1);
			while(bitsToGo > 0)
			{
				bit = ((uint)intValue & mask) != 0;
				mask >>= 1;
				
				bitsToGo--;
				
				cacheByte <<= 1;
				cacheByte += (byte)((bit) ? 1 : 0);
				numBitsInCache++;

				if(numBitsInCache == 8)
				{
					stream.WriteByte(cacheByte);
					cacheByte = 0;
					numBitsInCache = 0;
				}
			}
		}

		public int Flush()
		{
			int numSpareBits = 0;
			if(numBitsInCache > 0)
			{
				numSpareBits = (8 - numBitsInCache);
				cacheByte <<= numSpareBits;
				stream.WriteByte(cacheByte);
				cacheByte = 0;
				numBitsInCache = 0;
			}
			
			stream.Flush();

			return numSpareBits;
		}

		public void Close()
		{
			Flush();
			stream.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}
}
