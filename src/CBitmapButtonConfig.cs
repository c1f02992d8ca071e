/*
 * Describes a bitmap button by naming an image and an animation for each of four states: Default,
 * Disabled, Highlighted and Pressed. The name strings are what gets serialized. CacheResources
 * turns each non-null name into a loaded object in the matching c-prefixed field. CBitmapButton
 * reads those fields when picking a sprite, and for a state it prefers the animation over the
 * image. AddCachedResources goes the other way and hands the loaded objects back to the resource
 * manager.
 */
using Cavemen.Engine;

namespace Cavemen
{
	public class CBitmapButtonConfig : CButtonMenuItemConfig
	{
		/// <summary>
		/// A null name gives that state nothing from this config, so CBitmapButton falls back to
		/// the default sprite for Disabled, Highlighted and Pressed.
		/// </summary>
		public string DefaultImage = null;
		public string DefaultAnimation = null;
		public string DisabledImage = null;
		public string DisabledAnimation = null;
		public string HighlightedImage = null;
		public string HighlightedAnimation = null;
		public string PressedImage = null;
		public string PressedAnimation = null;

		/// <summary>
		/// Loaded objects are kept out of serialization; they are filled by CacheResources or
		/// assigned directly, as CTextButton does with its proxy config.
		/// </summary>
		[CNonSerialized]
		public CBitmap cDefaultImage = null;
		[CNonSerialized]
		public AnimationResource cDefaultAnimation = null;
		[CNonSerialized]
		public CBitmap cDisabledImage = null;
		[CNonSerialized]
		public AnimationResource cDisabledAnimation = null;
		[CNonSerialized]
		public CBitmap cHighlightedImage = null;
		[CNonSerialized]
		public AnimationResource cHighlightedAnimation = null;
		[CNonSerialized]
		public CBitmap cPressedImage = null;
		[CNonSerialized]
		public AnimationResource cPressedAnimation = null;

		/// <summary>
		/// Writes a sample config of 10 by 5 to the given file, with both an image and an animation
		/// named for every state.
		/// </summary>
		public static void SaveDefault(string filename)
		{
			CBitmapButtonConfig config = new CBitmapButtonConfig();
			config.Width = 10;
			config.Height = 5;
			config.DefaultImage = "BitmapButtonDefaultImage.bmp";
			config.DefaultAnimation = "BitmapButtonDefaultAnimation.xml.txt";
			config.DisabledImage = "BitmapButtonDisabledImage.bmp";
			config.DisabledAnimation = "BitmapButtonDisabledAnimation.xml.txt";
			config.HighlightedImage = "BitmapButtonHighlightedImage.bmp";
			config.HighlightedAnimation = "BitmapButtonHighlightedAnimation.xml.txt";
			config.PressedImage = "BitmapButtonPressedImage.bmp";
			config.PressedAnimation = "BitmapButtonPressedAnimation.xml.txt";

			SimpleXmlSerializer.Serialize(config, filename);
		}

		public override CMenuItem CreateMenuItem()
		{
			return new CBitmapButton(this);
		}

		/// <summary>
		/// Each name is looked up only when non-null; a null name skips the lookup and leaves the
		/// current c-field as it was rather than clearing it.
		/// </summary>
		internal override void CacheResources(CResourceManager resourceManager)
		{
			if (DefaultImage != null)
			{
				cDefaultImage = resourceManager.GetMenuBitmap(DefaultImage);
			}
			if (DefaultAnimation != null)
			{
				cDefaultAnimation = resourceManager.GetMenuAnimationResource(DefaultAnimation);
			}

			if (DisabledImage != null)
			{
				cDisabledImage = resourceManager.GetMenuBitmap(DisabledImage);
			}
			if (DisabledAnimation != null)
			{
				cDisabledAnimation = resourceManager.GetMenuAnimationResource(DisabledAnimation);
			}

			if (HighlightedImage != null)
			{
				cHighlightedImage = resourceManager.GetMenuBitmap(HighlightedImage);
			}
			if (HighlightedAnimation != null)
			{
				cHighlightedAnimation = resourceManager.GetMenuAnimationResource(HighlightedAnimation);
			}

			if (PressedImage != null)
			{
				cPressedImage = resourceManager.GetMenuBitmap(PressedImage);
			}
			if (PressedAnimation != null)
			{
				cPressedAnimation = resourceManager.GetMenuAnimationResource(PressedAnimation);
			}
		}

		/// <summary>
		/// Mirror of CacheResources keyed on the loaded objects: each non-null object is passed
		/// along with the name field of the same state.
		/// </summary>
		internal override void AddCachedResources(CResourceManager resourceManager)
		{
			if (cDefaultImage != null)
			{
				resourceManager.AddUniqueMenuBitmap(DefaultImage, cDefaultImage);
			}
			if (cDefaultAnimation != null)
			{
				resourceManager.AddUniqueMenuAnimationResource(DefaultAnimation, cDefaultAnimation);
			}

			if (cDisabledImage != null)
			{
				resourceManager.AddUniqueMenuBitmap(DisabledImage, cDisabledImage);
			}
			if (cDisabledAnimation != null)
			{
				resourceManager.AddUniqueMenuAnimationResource(DisabledAnimation, cDisabledAnimation);
			}

			if (cHighlightedImage != null)
			{
				resourceManager.AddUniqueMenuBitmap(HighlightedImage, cHighlightedImage);
			}
			if (cHighlightedAnimation != null)
			{
				resourceManager.AddUniqueMenuAnimationResource(HighlightedAnimation, cHighlightedAnimation);
			}

			if (cPressedImage != null)
			{
				resourceManager.AddUniqueMenuBitmap(PressedImage, cPressedImage);
			}
			if (cPressedAnimation != null)
			{
				resourceManager.AddUniqueMenuAnimationResource(PressedAnimation, cPressedAnimation);
			}
		}
	}
}
