/*
 * Reads values bit by bit, most significant bit first, from a byte stream. It caches one byte and
 * a mask that walks from 0x80 down to zero before the next byte is fetched.
 */
using System;
using System.IO;

namespace Cavemen.Engine
{
	public class BitReader : IDisposable
	{
		public Stream BaseStream
		{
			get {return stream;}
		}
		
		private Stream stream = null;


		private int cacheByte = 0;
		private int cacheMask = 0;
		

		public BitReader(Stream stream)
		{
			this.stream = stream;
		}


		public int ReadBits(int numBits)
		{
			int result = 0;

			for(int i = numBits; i > 0; i--)
			{
				if(cacheMask == 0)
				{
					cacheByte = stream.ReadByte();
					if(cacheByte == -1)
					{
						// At end of stream the whole call returns -1, dropping any bits already
						// gathered.
						return -1;
					}

					cacheMask = 0x80;
				}
				
				bool bit = (cacheByte & cacheMask) > 0;
				cacheMask >>= 1;

				result <<= 1;
				result += bit ? 1 : 0;
			}

			return result;
		}

		public void Close()
		{
			stream.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}
}
