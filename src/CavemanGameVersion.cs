using Cavemen.Engine;

namespace Cavemen
{
	/// <summary>
	/// This class contains version information for the game.  This should be
	/// updated *IMMEDIATELY* when the kernel version is updated.  Since this
	/// class is not in the kernel, it will not be updated in time with the
	/// kernel version.
	/// </summary>
	public class CavemanGameVersion
	{
		/// <summary>
		/// The major revision of the game.
		/// </summary>
		public int Major;

		/// <summary>
		/// The minor revision of the game.
		/// </summary>
		public int Minor;

		/// <summary>
		/// The platform on which the game is running.  This is only really
		/// important for save-game versioning.
		/// </summary>
		public int Platform;

		/// <summary>
		/// The current version of the game.
		/// </summary>
		[CNonSerialized]
		public static readonly CavemanGameVersion CurrentVersion =
			new CavemanGameVersion(1, 0, 0);

		/// <summary>
		/// Create an empty game version.
		/// </summary>
		public CavemanGameVersion()
		{	// Empty major/minor version numbers.
		}

		/// <summary>
		/// Create a game version with the specified major, minor and platform
		/// numbers.
		/// </summary>
		/// <param name="major">The major version of this object.</param>
		/// <param name="minor">The minor version of this object.</param>
		/// <param name="platform">The platform the game is running on.</param>
		public CavemanGameVersion(int major, int minor, int platform)
		{
			Major = major;
			Minor = minor;
			Platform = platform;
		}

		/// <summary>
		/// The copy constructor that is referenced by the serializer.  Creates
		/// a game version using the same major/minor version numbers as the
		/// specified game version.
		/// </summary>
		/// <returns>A new game version constructed by copying the major minor
		/// version from the specified game version object.</returns>
		public CavemanGameVersion Copy()
		{	// Create the game version.
			// Platform is carried over along with Major and Minor, so a copy always compares equal
			// to its source.
			CavemanGameVersion copy = new CavemanGameVersion(Major, Minor,
				Platform);

			// Return back the game version.
			return (copy);
		}

        public int Compare(CavemanGameVersion other)
        {
            // Returns 1 when this version is newer, 0 when Major and Minor match and -1 when
            // older. Platform is never compared, so 1.0 on platform 0 equals 1.0 on platform 2. A
            // null other throws NullReferenceException.
            if (Major > other.Major)
                return 1;

            if (Major == other.Major)
            {
                if (Minor > other.Minor)
                    return 1;
                else if (Minor == other.Minor)
                    return 0;
                else
                    return -1;
            }

            // Reached only when Major is lower, because a higher Major returned above and an equal
            // Major returned inside the block. For example, 1.5 against 2.0 gives -1.
            return -1;
        }
	}
}
