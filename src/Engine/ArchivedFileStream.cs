/*
 * Exposes one file stored inside an archive as a read-only stream over a byte range of the archive
 * file. All positions are relative to dataBlockOffset. Seek turns each origin into an absolute
 * archive offset, clamps it to the block end and returns the block-relative result. Length,
 * Position and the read methods are limited to dataBlockSize bytes. The constructor opens the
 * archive for reading and seeks to the block's first byte.
 */
using System;
using System.IO;

namespace Cavemen.Engine
{
	public sealed class ArchivedFileStream : FileStream
	{
		private int dataBlockOffset = 0;
		private int dataBlockSize = 0;
		
		private string filename = null;
		
		


		public override bool CanWrite
		{
			get {return false;}
		}


		public override long Length
		{
			get {return dataBlockSize;}
		}

		public string Name
		{
			get {return filename;}
		}

		public override long Position
		{
			// Example: a block at offset 1000 with an underlying position of 1010 reports Position
			// 10.
			get {return base.Position - dataBlockOffset;}
			set
			{
				if(value > dataBlockSize)
				{
					throw new EndOfStreamException("Position (" + value + ") is out of range (" + dataBlockSize + ").");
				}

				if(value < 0)
				{
					throw new ArgumentOutOfRangeException("Position (" + value + ") is negative!");
				}

				Seek(value, SeekOrigin.Begin);
			}
		}




		internal ArchivedFileStream(string archiveFilename, string filename, int dataBlockOffset, int dataBlockSize) : base(archiveFilename,FileMode.Open,FileAccess.Read)
		{
			this.filename = filename;
			this.dataBlockOffset = dataBlockOffset;
			this.dataBlockSize = dataBlockSize;

			Seek(0, SeekOrigin.Begin);
		}

		public override IAsyncResult BeginRead(byte[] array, int offset, int numBytes, AsyncCallback userCallback, object stateObject)
		{
			// Shrinks the request to the bytes left in the block. With 5 bytes left, a request for
			// 100 reads at most 5.
			numBytes = (int)Math.Min(Length - Position, numBytes);
			return base.BeginRead(array, offset, numBytes, userCallback, stateObject);
		}

		public override int Read(byte[] array, int offset, int count)
		{
			count = (int)(Math.Min(Length - Position, count));
			return base.Read(array, offset, count);
		}

		public override int ReadByte()
		{
			// Returns -1 at the block end even though the archive file continues past it.
			if(Length == Position)
			{
				return -1;
			}
			return base.ReadByte();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			if(origin == SeekOrigin.Begin)
			{
				offset = dataBlockOffset + offset;
			}
			else if(origin == SeekOrigin.Current)
			{
				// Current starts from the absolute archive position, so the result is already
				// absolute and needs no block offset added.
				offset = base.Position + offset;
			}
			else if(origin == SeekOrigin.End)
			{
				offset = dataBlockOffset + dataBlockSize + offset;
			}

			origin = SeekOrigin.Begin;
			if(offset < dataBlockOffset)
			{
				throw new ArgumentException("Attempting to seek before the start of the stream");
			}
			else if(offset > dataBlockOffset + dataBlockSize)
			{
				// Seeking past the end is clamped rather than thrown, so Seek(50, SeekOrigin.End)
				// lands at block-relative position Length.
				offset = dataBlockOffset + dataBlockSize;
			}

			return base.Seek(offset, origin) - dataBlockOffset;
		}

		/// <summary>
		/// This method cannot be used for an ArchivedFile, as I am not allowing modification to Archives. This is just here because there is an abstract member in FileStream.
		/// </summary>
		public override void SetLength(long value)
		{
			throw new NotSupportedException("Not supported for ArchivedFiles");
		}
	}
}
