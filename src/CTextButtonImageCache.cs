/*
 * Keeps up to a fixed number of prebuilt four-state text bitmap sets, keyed by button text, so a
 * CTextButton can reuse them instead of redrawing. Each entry counts its requests. A hit through
 * GetCache bumps the count and moves the entry to the end of the list. When CacheImages adds to a
 * full list, the entry with the lowest count is dropped, every remaining count is reset to zero,
 * and the new entry starts at one.
 */
using System;
using System.Collections;

using Cavemen.Engine;

namespace Cavemen
{
	public class CTextButtonImageCache
	{
		#region Inner Classes
		public class Cache
		{
			#region Fields
			public int							Request			= 0;
			public string						Text			= null;
			public CBitmap						DefaultImage	= null;
			public CBitmap						DisabledImage	= null;
			public CBitmap						HighlightedImage= null;
			public CBitmap						PressedImage	= null;
			#endregion

			public Cache()
			{
			}

			public Cache(string text, CBitmap imgDefault, CBitmap imgDisabled, CBitmap imgHighlighted, CBitmap imgPressed)
			{
				Text			= text;
				DefaultImage	= imgDefault;
				DisabledImage	= imgDisabled;
				HighlightedImage= imgHighlighted;
				PressedImage	= imgPressed;
			}

			public void Save(string text, CBitmapButtonConfig config)
			{
				Request			= 0;
				Text			= text;
				DefaultImage	= config.cDefaultImage;
				DisabledImage	= config.cDisabledImage;
				HighlightedImage= config.cHighlightedImage;
				PressedImage	= config.cPressedImage;
			}

			/// <summary>
			/// Points the config's image fields at this entry's bitmaps, so the button and the
			/// cache share the same bitmap objects.
			/// </summary>
			public void Restore(CBitmapButtonConfig config)
			{
				config.cDefaultImage		= DefaultImage;
				config.cDisabledImage		= DisabledImage;
				config.cHighlightedImage	= HighlightedImage;
				config.cPressedImage		= PressedImage;
			}
		}
		#endregion

		#region Fields
		private int maxSize = 0;
		ArrayList buttonImageCache = null;
		#endregion

		public CTextButtonImageCache(int size)
		{
			maxSize = size;
			buttonImageCache = new ArrayList(size);
		}

		public Cache GetCache(string text)
		{
			Cache oCache = FindCache(text);
			if (oCache!= null)
			{
				buttonImageCache.Remove(oCache);
				buttonImageCache.Add(oCache);
				oCache.Request++;
			}
			return oCache;
		}

		/// <summary>
		/// Does nothing if the text already has an entry. Example with capacity 2 holding A (count
		/// 3) and B (count 1): adding C drops B, resets A to 0 and appends C at 1, leaving A then
		/// C.
		/// </summary>
		public void CacheImages(string text, CBitmapButtonConfig config)
		{
			if (FindCache(text) != null) return;

			Cache newCache = new Cache();
			newCache.Save(text, config);
			newCache.Request = 1;

			if (buttonImageCache.Count < maxSize)
			{
				buttonImageCache.Add(newCache);
			}
			else
			{
				RemoveMinUseCache();
				ResetRequestCount();
				buttonImageCache.Add(newCache);
			}
		}

		#region Private Functions
		private Cache FindCache(string text)
		{
			for (int i = 0; i < buttonImageCache.Count; i++)
			{
				Cache cache = buttonImageCache[i] as Cache;
				if (cache.Text == text)
				{
					return cache;
				}
			}
			return null;
		}

		private void RemoveMinUseCache()
		{
			Cache cache = GetMinUseCache();
			if (cache != null)
			{
				buttonImageCache.Remove(cache);
			}
		}

		private void ResetRequestCount()
		{
			Cache cache = null;
			for (int i = 0; i < buttonImageCache.Count; i++)
			{
				cache = buttonImageCache[i] as Cache;
				cache.Request = 0;
			}
		}

		private Cache GetMinUseCache()
		{
			Cache minCache = null;
			if (buttonImageCache.Count > 0)
			{
				minCache = buttonImageCache[0] as Cache;
			}
			Cache cache = null;
			// Strict less-than keeps the earliest entry on ties, so among equal counts the one
			// nearest the front is evicted.
			for (int i = 1; i < buttonImageCache.Count; i++)
			{
				cache = buttonImageCache[i] as Cache;
				if (cache.Request < minCache.Request)
				{
					minCache = cache;
				}
			}
			return minCache;
		}
		#endregion
	}
}
