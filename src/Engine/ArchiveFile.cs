using System;
using System.IO;
using System.Text;
using System.Collections;

namespace Cavemen.Engine
{
    /// <summary>
    /// Represents an 'archived' data file.  ArchiveFile can list the files and directories
    /// in the archive (shallow), or it's entire hierarchial structure, as wel as retrieve
    /// the raw data of each file.
    /// </summary>
    public sealed class ArchiveFile
    {
        private string archiveFilename;
        /// <summary>
        /// Table size read from the first four bytes; data offsets are measured from 4 + this size.
        /// </summary>
        private int fileInfoSize = 0;
        private string[] directoryNames = null;
        private string[] fileNames = null; 
        private int[] fileSizes = null;
        private int[] fileOffsets = null;

        /// <summary>
        /// Takes the name of the archive to load.  Loads the archive's file name section into memory
        /// and parses it for querying later.
        /// 
        /// See ArchiveUtility.Pack() for format.
        /// </summary>
        /// <param name="archiveFilename"></param>
        public ArchiveFile(string archiveFilename)
        {
            this.archiveFilename = archiveFilename;

            // array lists are used to build where we aren't sure how big the
            // array will be.  Plus ArrayList does a nice string -> string[] conversion for
            // us in ToArray();
            ArrayList outDirectoryNames = new ArrayList();
            ArrayList outFileNames = new ArrayList();
            ArrayList outFileSizes = new ArrayList();
            ArrayList outFileOffsets = new ArrayList();

            // read in the size..
            byte[] fileInfoSizeData = new byte[BitConverter.GetBytes(fileInfoSize).Length];
            byte[] data = null;
            ASCIIEncoding encoding = new ASCIIEncoding();
            FileStream stream = new FileStream(archiveFilename, FileMode.Open, FileAccess.Read);
            // read in the fileinfo block size
            stream.Read(fileInfoSizeData, 0, BitConverter.GetBytes(fileInfoSize).Length);
            // convert back to raw int
            this.fileInfoSize = BitConverter.ToInt32(fileInfoSizeData, 0);
            // if we're given an archive that claims to have a trillion or so bytes, we have a serious
            // corruption issue.
            if(fileInfoSize > 8388608)
            {
                throw new InvalidOperationException("Attempting to read a ArchiveFile FileInfoBlock that is greater than 8MB! This may be an invalid file or file corruption may have occurred.");
            }
            // retrieve the block
            data = new byte[fileInfoSize];
            // Only the table is kept; file data is read again on each request.
            stream.Read(data, 0, fileInfoSize);
            stream.Close();

            // work on the data
            int nameLength = 0;
            string filename = null;
            int fileSize = 0;
            int fileOffset = 0;
            int index = 0;
            // Index starts at 0 here because the header was already consumed from the stream.
            while(index < fileInfoSize)
            {
                // bytes in fileinfoblock that constitute the next file name
                nameLength = BitConverter.ToInt32(data, index);
                index += BitConverter.GetBytes(nameLength).Length;

                // the next file name in the fileinfo block
                filename = encoding.GetString(data, index, nameLength);
                index += nameLength;

                // size of the next file in fileinfoblock
                fileSize = BitConverter.ToInt32(data, index);
                index += BitConverter.GetBytes(fileSize).Length;

                // offset of the file in the fileinfoblock
                fileOffset = BitConverter.ToInt32(data, index);
                index += BitConverter.GetBytes(fileOffset).Length;

                // if we have -1 in either size field, we are dealing with a directory
                // entry, so only add the directory name.
                if(fileSize == -1 || fileOffset == -1)
                {
                    outDirectoryNames.Add(filename);
                }
                // otherwise add the raw file parameters..
                else
                {
                    outFileNames.Add(filename);
                    outFileSizes.Add(fileSize);
                    outFileOffsets.Add(fileOffset);
                }
            }
            // copy over our parsed data
            directoryNames = (string[])outDirectoryNames.ToArray(typeof(string));
            fileNames = (string[])outFileNames.ToArray(typeof(string));
            fileSizes = (int[])outFileSizes.ToArray(typeof(int));
            fileOffsets = (int[])outFileOffsets.ToArray(typeof(int));
        }

        /// <summary>
        /// Get a list of files in the 'directory' of the archive.
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public string[] GetFiles(string directory)
        {
            // A trailing backslash is added so the comparison matches the folder part of an entry,
            // which ends in its last backslash.
            if(!directory.EndsWith("\\"))
            {
                directory += "\\";
            }
            directory = directory.ToLower();
            ArrayList outFileNames = new ArrayList();
            for(int i=0; i<fileNames.Length; i++)
            {
                string tmp = fileNames[i];
                // Only direct children match; files in deeper subfolders are excluded.
                if(tmp.Substring(0, tmp.LastIndexOf('\\') + 1).ToLower() == directory)
                {
                    outFileNames.Add(tmp);
                }
            }
            return (string[])outFileNames.ToArray(typeof(string));
        }

        /// <summary>
        /// Get a list of directories that start with the 'directory' specified.
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public string[] GetDirectories(string directory)
        {
            if(!directory.EndsWith("\\"))
            {
                directory += "\\";
            }
            directory = directory.ToLower();

            ArrayList outDirectoryNames = new ArrayList();
            for(int i=0; i<directoryNames.Length; i++)
            {
                string tmp = directoryNames[i];
                // Prefix match, so nested directories at any depth are returned.
                if(tmp.ToLower().StartsWith(directory))
                {
                    outDirectoryNames.Add(tmp);
                }
            }
            return (string[])outDirectoryNames.ToArray(typeof(string));
        }

        /// <summary>
        /// Access a raw reference of files in the archive.
        /// </summary>
        /// <returns></returns>
        public string[] GetAllFilesRef()
        {
            // The internal array is returned, so changes by the caller alter this archive's
            // listing.
            return fileNames;
        }

        /// <summary>
        /// Access a raw reference of directories in the archive.
        /// </summary>
        /// <returns></returns>
        public string[] GetAllDirectoriesRef()
        {
            return directoryNames;
        }

        /// <summary>
        /// Checks to see if a specified filename exists in the archive.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool FileExists(string filename)
        {
            // All name lookups ignore case.
            filename = filename.ToLower();
            for(int i=0; i<fileNames.Length; i++)
            {
                if(fileNames[i].ToLower() == filename)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks to see if a specified directory exists in the archive.
        /// </summary>
        /// <param name="directoryName"></param>
        /// <returns></returns>
        public bool DirectoryExists(string directoryName)
        {
            // One trailing backslash is dropped, since stored directory names have none.
            if(directoryName.EndsWith("\\"))
            {
                directoryName = directoryName.Substring(0, directoryName.Length - 1);
            }
            directoryName = directoryName.ToLower();
            for(int i=0; i<directoryNames.Length; i++)
            {
                if(directoryNames[i].ToLower() == directoryName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieve a stream of raw data for specified filename if it exists.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public Stream OpenFile(string filename)
        {
            for(int i=0; i<fileNames.Length; i++)
            {
                // The first matching entry wins if names repeat.
                if(fileNames[i].ToLower() == filename.ToLower())
                {
                    int fileSize = fileSizes[i];
                    int fileOffset = fileOffsets[i];
                    // retrieve the file contents
                    FileStream stream = new FileStream(archiveFilename, FileMode.Open, FileAccess.Read);
                    // skip the length of the fileinfo block and the preceeding int we wrote in pack
                    stream.Position = BitConverter.GetBytes(fileInfoSize).Length + fileInfoSize + fileOffset;
                    byte[] data = new byte[fileSize];
                    stream.Read(data, 0, fileSize);
                    stream.Close();
                    // The stream is read-only over a private buffer; the file stream is already
                    // closed.
                    MemoryStream returnStream = new MemoryStream(data, 0, data.Length, false, true);
                    returnStream.Seek(0, SeekOrigin.Begin);
                    return returnStream;
                }
            }
            // A missing name returns null, not an exception.
            return null;
        }

        /// <summary>
        /// Retrieve the raw file contents for the specified filename if it exists.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public byte[] GetFileData(string filename)
        {
            for(int i=0; i<fileNames.Length; i++)
            {
                if(fileNames[i].ToLower() == filename.ToLower())
                {
                    int fileSize = fileSizes[i];
                    int fileOffset = fileOffsets[i];
                    // retrieve the file contents
                    FileStream stream = new FileStream(archiveFilename, FileMode.Open, FileAccess.Read);
                    // skip the length of the fileinfo block and the preceeding int we wrote in pack
                    stream.Position = BitConverter.GetBytes(fileInfoSize).Length + fileInfoSize + fileOffset;
                    byte[] data = new byte[fileSize];
                    stream.Read(data, 0, fileSize);
                    stream.Close();
                    return data;
                }
            }
            // Null means the name was not found.
            return null;
        }
    }
}
