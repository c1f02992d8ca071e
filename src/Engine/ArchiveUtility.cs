using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Cavemen.Engine
{
    /// <summary>
    /// Archive all files in a given directory (including subdirectories) and save out
    /// an archive file.  Restore saved archive files to the original directory and any
    /// subdirectories as well.
    /// </summary>
    public sealed class ArchiveUtility
    {
        /// <summary>
        /// Archive all files in the given directory.
        /// 
        /// Format:
        ///     Int FileInfoSize
        ///     <File Block> - FileInfoSize
        ///
        ///     where:
        ///             <FileInfoSize> = bytes_needed_to_store_<File Block>s
        ///
        ///             <File Block>    =
        ///                             Int FilenameSize                    // <FilenameSize> = bytes_needed_to_store_char_of_Filename
        ///                             char * FilenameSize                 // [Filename(s) are always stored relative to given directory]
        ///                             Int FileSizeInBytes                 // For a directory, this should be -1
        ///                             Int FileOffset                      // For a directory, this should be -1
        ///
        ///     The <File Block> section is stored in the file in 1 contiguous
        ///     chunck, followed by the raw data of all files.
        /// </summary>
        public static void Pack(string sourceDirectory, string destinationFilename, string filenameFilter, bool recursive)
        {
            // Entry table bytes; each file's data offset is relative to the start of the data
            // area, not of the file.
            ArrayList fileAccountingData = new ArrayList();
            ArrayList actualFileData = new ArrayList();
            int fileOffset = 0;
            // Directory entries come first with size and offset -1, so unpacking creates folders
            // before files.
            if(recursive == true)
            {
                // only add directories to the fileinfo block...
                string[] directories = GetDirectories(sourceDirectory);
                string directory = null;
                for(int i=0; i<directories.Length; i++)
                {
                    directory = directories[i];
                    string actualDir = directory;
                    // Paths are made relative by cutting the source prefix and one leading
                    // backslash.
                    if(actualDir.StartsWith(sourceDirectory))
                    {
                        actualDir = actualDir.Substring(sourceDirectory.Length);
                    }
                    // Entries are always named with '\\', whatever this system's separator.
                    actualDir = actualDir.Replace(Path.DirectorySeparatorChar, '\\');
                    // if we're on the actual directory, we'll start with '\\' since we've
                    // cut off the directory...
                    if(actualDir.StartsWith("\\"))
                    {
                        actualDir = actualDir.Substring(1);
                    }
                    // add the base filename...
                    fileAccountingData.AddRange(BitConverter.GetBytes(actualDir.Length));
                    // Names are stored as ASCII; the length field is the character count, which
                    // equals the byte count only for ASCII names.
                    fileAccountingData.AddRange(new ASCIIEncoding().GetBytes(actualDir));
                    fileAccountingData.AddRange(BitConverter.GetBytes(-1));
                    fileAccountingData.AddRange(BitConverter.GetBytes(-1));
                }
            }
            string[] files = GetFiles(sourceDirectory, recursive);
            foreach(string f in files)
            {
                string file = f;
                if(file.StartsWith(sourceDirectory))
                {
                    file = file.Substring(sourceDirectory.Length);
                }
                file = file.Replace(Path.DirectorySeparatorChar, '\\');
                if(file.StartsWith("\\"))
                {
                    file = file.Substring(1);
                }
                // add the base filename...
                fileAccountingData.AddRange(BitConverter.GetBytes(file.Length));
                fileAccountingData.AddRange(new ASCIIEncoding().GetBytes(file));

                // slurp in the actual file we are going to archive...
                FileStream stream = new FileStream(f, FileMode.Open, FileAccess.Read);
                // can't write to stream, we don't know the length, so stick in a memorystream.
                MemoryStream memoryStream = new MemoryStream();
                // Files are read byte by byte into memory, so each whole file is held in memory
                // before writing.
                for(int i=0; i<stream.Length; i++)
                {
                    int theByte = stream.ReadByte();
                    memoryStream.WriteByte((byte)theByte);
                }
                memoryStream.Position = 0;
                int size = (int) memoryStream.Length;
                fileAccountingData.AddRange(BitConverter.GetBytes(size));

                byte[] data = new byte[size];
                memoryStream.Read(data, 0, size);
                actualFileData.AddRange(data);
                stream.Close();
                memoryStream.Close();
                
                // set the accounting info...
                fileAccountingData.AddRange(BitConverter.GetBytes(fileOffset));
                fileOffset += size;
            }
            // assemble the backing store
            ArrayList backingStore = new ArrayList();
            // add file info size
            backingStore.AddRange(BitConverter.GetBytes(fileAccountingData.Count));
            // add file list
            backingStore.AddRange(fileAccountingData);
            // add actual file data
            backingStore.AddRange(actualFileData);
            // write it all out
            byte[] theData = (byte[])(backingStore.ToArray(typeof(Byte)));
            // The whole archive is built in memory and written in one call; an existing file is
            // replaced.
            FileStream writeStream = new FileStream(destinationFilename, FileMode.Create, FileAccess.Write);
            writeStream.Write(theData, 0, theData.Length);
            writeStream.Close();
        }

        private static string[] GetDirectories(string directory)
        {
            string[] directories = Directory.GetDirectories(directory);
            ArrayList allDirectories = new ArrayList(directories);
            // retrieve all subdirectories
            for(int i=0; i<directories.Length; i++)
            {
                allDirectories.AddRange(GetDirectories(directories[i]));
            }
            return (string[])allDirectories.ToArray(typeof(string));
        }

        private static string[] GetFiles(string directory, bool recursive)
        {
            ArrayList files = new ArrayList(Directory.GetFiles(directory));
            if(recursive == true)
            {
                string[] subDirs = Directory.GetDirectories(directory);
                for(int i=0; i<subDirs.Length; i++)
                {
                    files.AddRange(GetFiles(subDirs[i], true));
                }
            }
            return (string[])files.ToArray(typeof(string));
        }

        public static void Unpack(string sourceFile, string destinationDirectory, bool overwrite)
        {
            // read in the file
            FileStream stream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read);
            // The full archive is read into memory to parse the table, while file data is read
            // again from the stream.
            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, (int)stream.Length);

            // get the file info block size
            int fileBlockSize = BitConverter.ToInt32(data, 0);
            // scroll past it..
            int index = BitConverter.GetBytes(fileBlockSize).Length;
            // until we are at the end of the file info block, get the following
            // parms of each block and save out the file..
            while(index < fileBlockSize)
            {
                // read in the file name size
                int nameLength = BitConverter.ToInt32(data, index);
                index += BitConverter.GetBytes(nameLength).Length;
                
                // read in the file name
                string filename = new ASCIIEncoding().GetString(data, index, nameLength);
                index += nameLength;
                
                // read in the size of the file
                int numBytes = BitConverter.ToInt32(data, index);
                index += BitConverter.GetBytes(numBytes).Length;

                // read in the offset of the file
                int fileOffset = BitConverter.ToInt32(data, index);
                index += BitConverter.GetBytes(fileOffset).Length;

                // Each entry is resolved under the destination and rejected if its full path
                // leaves it.
                string targetPath = GetEntryPath(destinationDirectory, filename);

                // this is a directory...
                if(numBytes == -1 || fileOffset == -1)
                {
                    if(!Directory.Exists(targetPath))
                    {
                        Directory.CreateDirectory(targetPath);
                    }
                }
                else
                {
                    // skip to the offset of the file, plus how ever much we read and skipped
                    // already..
                    stream.Position = BitConverter.GetBytes(fileBlockSize).Length + fileBlockSize + fileOffset;
                
                    // copy the file out!
                    FileStream writeStream =  new FileStream(targetPath, FileMode.Create, FileAccess.Write);
                    for(int i=0; i<numBytes; i++)
                    {
                        int theByte = stream.ReadByte();
                        writeStream.WriteByte((byte)theByte);
                    }
                    writeStream.Close();
                }
            }
            stream.Close();
        }

        // resolve an archive entry name below the destination directory.
        private static string GetEntryPath(string destinationDirectory, string filename)
        {
            // The trailing separator keeps a sibling folder sharing the same name prefix from
            // passing the check.
            string basePath = Path.GetFullPath(destinationDirectory + "\\");
            string fullPath = Path.GetFullPath(destinationDirectory + "\\" + filename);
            // The comparison ignores case, matching file name handling on Windows.
            if(!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Archive entry '" + filename + "' lies outside the destination directory.");
            }
            return fullPath;
        }
    }
}
