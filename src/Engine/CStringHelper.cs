/*
 * Scans text from start down to index 0 for c, returning its index or -1.
 */
namespace Cavemen.Engine
{
	public sealed class CStringHelper
	{
		public CStringHelper()
		{
		}

		public static int IndexOfBackward(string text, char c, int start)
		{
			for(int i = start; i >= 0; i--)
			{
				if(text[i] == c)
				{
					return i;
				}
			}

			return -1;
		}
	}
}
