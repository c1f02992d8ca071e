/*
 * Describes one slide loaded from XML: image name, display time, which navigation buttons it
 * allows and how the move onto it is animated. Static helpers load and free the images of a whole
 * slide array. CSlideshow expects cSlideImage to be filled before it shows a slide.
 */
namespace Cavemen
{
    using Cavemen.Engine;

    public class CSlide
    {
        /// <summary>
        /// Seconds before the slideshow advances on its own; only values above zero are timed, so 0
        /// waits for Next.
        /// </summary>
        public float Time = 0f;
        public bool EnableBack = true;
        public bool EnableSkip = true;
        public bool EnableNext = true;
        public string SlideImage = null;
        /// <summary>
        /// Mode and direction describe the move onto this slide from the one before it; going back
        /// reuses them with the direction reversed.
        /// </summary>
        public SlideTransitionMode TransitionMode = SlideTransitionMode.None;
        public SlideTransitionDirection TransitionDirection = SlideTransitionDirection.Left;
        internal CBitmap cSlideImage = null;

        internal void CacheResources(CResourceManager resourceManager)
        {
            // Loads only when no bitmap is held yet, so repeated calls keep the existing one.
            if ((this.SlideImage != null) && (this.cSlideImage == null))
            {
                this.cSlideImage = resourceManager.GetBitmapUnmanaged(this.SlideImage);
            }
        }

        internal static void CacheResources(CResourceManager resourceManager, CSlide[] slideshow, CResourceManager.LoadingProgressIndicator loadingProgress)
        {
            // Example: 4 slides give a step of 0.25, reported before each load as 0, 0.25, 0.5 and
            // 0.75; 1 is not reported here.
            float progressStep = 1f / ((float) slideshow.Length);
            for (int i = 0; i < slideshow.Length; i++)
            {
                // The progress indicator may be null, in which case images are loaded without
                // reporting.
                if (loadingProgress != null)
                {
                    loadingProgress.UpdateLoadingProgress(progressStep * i, "Slideshow image " + (i + 1) + " of " + slideshow.Length);
                }
                slideshow[i].CacheResources(resourceManager);
            }
        }

        internal void DisposeCachedResources()
        {
            if (this.cSlideImage != null)
            {
                this.cSlideImage.Dispose();
            }
            // Clearing the field lets a later CacheResources load the image again.
            this.cSlideImage = null;
        }

        internal static void DisposeCachedResources(CSlide[] slideshow)
        {
            for (int i = 0; i < slideshow.Length; i++)
            {
                slideshow[i].DisposeCachedResources();
            }
        }

        public static SlideTransitionDirection Opposite(SlideTransitionDirection direction)
        {
            if (direction == SlideTransitionDirection.Left)
            {
                return SlideTransitionDirection.Right;
            }
            if (direction == SlideTransitionDirection.Right)
            {
                return SlideTransitionDirection.Left;
            }
            if (direction == SlideTransitionDirection.Top)
            {
                return SlideTransitionDirection.Bottom;
            }
            // Every value other than Left, Right and Top, Bottom included, maps to Top.
            return SlideTransitionDirection.Top;
        }

        public static void SaveDefault(string filename)
        {
            // Sample of two timed slides: the first allows only Next, the second only Back and
            // Skip.
            CSlide slide = new CSlide();
            CSlide slide2 = new CSlide();
            CSlide[] slideArray = new CSlide[2];
            slide.SlideImage = "Image1";
            slide.Time = 5f;
            slide.EnableBack = false;
            slide.EnableNext = true;
            slide.EnableSkip = false;
            slide.TransitionMode = SlideTransitionMode.OnTop;
            slide.TransitionDirection = SlideTransitionDirection.Left;
            slide2.SlideImage = "Image2";
            slide2.Time = 5f;
            slide2.EnableBack = true;
            slide2.EnableNext = false;
            slide2.EnableSkip = true;
            slide2.TransitionMode = SlideTransitionMode.OnTop;
            slide2.TransitionDirection = SlideTransitionDirection.Left;
            slideArray[0] = slide;
            slideArray[1] = slide2;
            SimpleXmlSerializer.Serialize(slideArray, filename);
        }

        public enum SlideTransitionDirection
        {
            Left,
            Top,
            Right,
            Bottom
        }

        public enum SlideTransitionMode
        {
            None,
            Connected,
            OnTop
        }
    }
}
