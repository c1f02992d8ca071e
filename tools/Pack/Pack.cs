using System;
using System.IO;

using Cavemen.Engine;

namespace Cavemen.Tools
{
	/// <summary>
	/// Packs a folder, with its subfolders, into a .pak archive through the game's own
	/// ArchiveUtility.Pack. The build makes Core/Menu.pak and Core/Data.pak with it, and it makes
	/// custom levels and campaigns the same way.
	/// </summary>
	public static class Pack
	{
		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: mono Pack.exe <folder> <archive.pak>");
				return 1;
			}

			string folder = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar);
			ArchiveUtility.Pack(folder, args[1], "*", true);
			return 0;
		}
	}
}
