/*
 * An LZ-style compressor and decompressor over a bit stream. Each token starts with a 1-bit flag.
 * A 0 is followed by an 8-bit literal byte. A 1 is followed by a 12-bit offset minus 2 and a 4-bit
 * length minus 2, so matches of 2 to 17 bytes are copied from up to 4097 bytes back. The array
 * overloads work in memory. The stream overloads compress a bounded number of bytes from the
 * current position and decompress a bounded number of compressed bytes. Compression tries every
 * earlier position in the window for the longest match.
 */
using System.Collections;
using System.IO;


namespace Cavemen.Engine
{
	public sealed class CompressionUtility
	{
		private static int MAX_OFFSET = 4097;
		private static int MIN_LENGTH = 2;
		private static int MAX_LENGTH = 17;


		public CompressionUtility()
		{
		}

		public static Stream Compress(byte[] input)
		{
			MemoryStream outputStream = new MemoryStream();
			BitWriter writer = new BitWriter(outputStream);
			
			
			for(int i = 0; i < input.Length; i++)
			{
				bool encodedText = false;
				int matchOffset = 0;
				int matchLength = 0;

				int matchStart = 0;
				if(i > MAX_OFFSET)
				{
					matchStart = i - MAX_OFFSET;
				}

				// j stops before i - 1, so offsets are at least 2, which matches the minus-2
				// encoding. The match source also may not reach i - 1, so a copy never overlaps
				// the bytes being encoded.
				for(int j = matchStart; j < i - 1; j++)
				{
					if(input[j] == input[i])
					{
						int matchChars = 0;
						while((i + matchChars < input.Length) && (matchChars < MAX_LENGTH) && (j + matchChars < i - 1) && (input[j + matchChars] == input[i + matchChars]))
						{
							matchChars++;
						}

						// Strict greater-than keeps the farthest-back source among equal-length
						// matches, since j runs from oldest to newest.
						if((matchChars > matchLength) && (matchChars >= MIN_LENGTH))
						{
							encodedText = true;
							matchLength = matchChars;
							matchOffset = i - j;
						}
					}
				}

				if(encodedText)
				{
					// Skips the matched bytes; the loop increment moves past the last one. A
					// 3-byte match at i = 10 continues at i = 13.
					i += matchLength - 1;
				}

				if(encodedText)
				{
					// Offset 5 with length 3 is written as 1, then 000000000011, then 0001.
					writer.WriteBits(1,1);
					writer.WriteBits(matchOffset - 2,12);
					writer.WriteBits(matchLength - 2,4);
				}
				else
				{
					writer.WriteBits(0,1);
					writer.WriteBits(input[i],8);
				}
			}

			writer.Flush();

			outputStream.Position = 0;
			return outputStream;
		}

		public static byte[] Decompress(Stream input)
		{
			ArrayList output = new ArrayList();
			BitReader reader = new BitReader(input);
			

			// Stops once the final byte has been fetched, so the zero padding added by Flush is
			// never decoded as a token.
			while(reader.BaseStream.Position < reader.BaseStream.Length)
			{
				int readCode = reader.ReadBits(1);
				
				if(readCode == 0)
				{
					output.Add((byte)reader.ReadBits(8));
				}
				else
				{

					int matchOffset = reader.ReadBits(12) + 2;
					int matchLength = reader.ReadBits(4) + 2;
				
					// Copies byte by byte from matchOffset back. After "abc", offset 3 with length
					// 2 appends "ab".
					int start = output.Count - matchOffset;
					for(int j = 0; j < matchLength; j++)
					{
						output.Add(output[start + j]);
					}
				}
			}

			return (byte[])output.ToArray(typeof(byte));
		}

		public static void Compress(Stream inputStream, Stream outputStream, int numBytes)
		{
			BitWriter writer = new BitWriter(outputStream);


			// A count of 0 means the whole stream length. Any count is then cut to the bytes left
			// after the current position.
			if(numBytes == 0)
			{
				numBytes = (int)inputStream.Length;
			}


			if(numBytes > inputStream.Length - inputStream.Position)
			{
				numBytes = (int)inputStream.Length - (int)inputStream.Position;
			}

			// Read in the bytes to compress.
			byte[] input = new BinaryReader(inputStream).ReadBytes(numBytes);
			
			for(int i = 0; i < input.Length; i++)
			{
				bool encodedText = false;
				int matchOffset = 0;
				int matchLength = 0;

				int matchStart = 0;
				if(i > MAX_OFFSET)
				{
					matchStart = i - MAX_OFFSET;
				}

				for(int j = matchStart; j < i - 1; j++)
				{
					if(input[j] == input[i])
					{
						int matchChars = 0;
						while((i + matchChars < input.Length) && (matchChars < MAX_LENGTH) && (j + matchChars < i - 1) && (input[j + matchChars] == input[i + matchChars]))
						{
							matchChars++;
						}

						if((matchChars > matchLength) && (matchChars >= MIN_LENGTH))
						{
							encodedText = true;
							matchLength = matchChars;
							matchOffset = i - j;
						}
					}
				}

				if(encodedText)
				{
					i += matchLength - 1;
				}

				if(encodedText)
				{
					writer.WriteBits(1,1);
					writer.WriteBits(matchOffset - 2,12);
					writer.WriteBits(matchLength - 2,4);
				}
				else
				{
					writer.WriteBits(0,1);
					writer.WriteBits(input[i],8);
				}
			}

			writer.Flush();
		}

		public static void Decompress(Stream inputStream, Stream outputStream, int numBytes)
		{
			ArrayList output = new ArrayList();
			BitReader reader = new BitReader(inputStream);


			int startPos = (int)reader.BaseStream.Position;
			// numBytes limits the compressed bytes consumed from startPos, not the bytes produced;
			// -1 means no limit.
			while(reader.BaseStream.Position < reader.BaseStream.Length && (numBytes == -1 || reader.BaseStream.Position - startPos < numBytes))
			{
				int readCode = reader.ReadBits(1);
				
				if(readCode == 0)
				{
					byte c = (byte)reader.ReadBits(8);
					outputStream.WriteByte(c);
					// output keeps every decoded byte so back-references can copy from it, since
					// outputStream is never read back.
					output.Add(c);
				}
				else
				{

					int matchOffset = reader.ReadBits(12) + 2;
					int matchLength = reader.ReadBits(4) + 2;
				
					int start = output.Count - matchOffset;
					for(int j = 0; j < matchLength; j++)
					{
						outputStream.WriteByte((byte)output[start + j]);
						output.Add(output[start + j]);
					}
				}
			}
		}
	}
}
