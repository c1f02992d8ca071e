/*
 * Shows a loading screen whose progress image and optional message follow a 0 to 1 proportion
 * reported through LoadingIndicator. The config loads a background, an ordered set of progress
 * bitmaps and a text label, and works out the proportion step between images. UpdateProgress picks
 * the nearest image, centres the message and draws straight away.
 */
using System;
using Cavemen.Engine;

namespace Cavemen {
    public class CLoadingMenuConfig : CMenuConfig {

        public string Background = null;
        public string[] ProgressImages = null;
        public CPoint ProgressImagePosition;
        public string ProgressText = null;
        public CPoint ProgressTextPosition;

        internal CBitmap cBackground = null;
        internal CBitmap[] cProgressImages = null;
        internal float cProgressImageIncrement = 0;
        internal CLabelMenuItem cProgressText = null;
        
        public static void SaveDefault(string filename) {
            CLoadingMenuConfig config = new CLoadingMenuConfig();

            config.Background = "Background.bmp"; 
            config.ProgressImages = new string[] {
                "0.bmp",
                "20.bmp",
                "40.bmp",
                "60.bmp",
                "80.bmp",
                "100.bmp"
            };
            config.ProgressImagePosition = new CPoint(0, 0);
            config.ProgressText = "ProgressText.xml.txt";
            config.ProgressTextPosition = new CPoint(0, 0);

            Engine.SimpleXmlSerializer.Serialize(config, filename);
        }

        public override CMenu CreateMenu() {
            return new CLoadingMenu(this);
        }
        
        internal override void CacheResources(CResourceManager resourceManager) {
            if (Background != null) {
                cBackground = resourceManager.GetMenuBitmap(Background);
            }
            if (ProgressImages != null) {
                cProgressImages = new CBitmap[ProgressImages.Length];
                for (int i = 0; i < ProgressImages.Length; i++) {
                    cProgressImages[i] = resourceManager.GetMenuBitmap(ProgressImages[i]);
                }
                // With six images the step is 1 / 5 = 0.2; with one image it is 1 / 0, which is
                // positive infinity for floats, so every proportion maps to index 0.
                cProgressImageIncrement = 1 / (float)(ProgressImages.Length - 1);
            }
            if (ProgressText != null) {
                cProgressText = (CLabelMenuItem)resourceManager.GetMenuItemConfig(ProgressText).CreateMenuItem();
            }
        }

        internal override void AddCachedResources(CResourceManager resourceManager) {
            if (cBackground != null) {
                resourceManager.AddUniqueMenuBitmap(Background, cBackground);
            }
            if (cProgressImages != null) {
                for (int i = 0; i < ProgressImages.Length; i++) {
                    resourceManager.AddUniqueMenuBitmap(ProgressImages[i], cProgressImages[i]);
                }
            }
            if (cProgressText != null) {
                resourceManager.AddUniqueMenuItemConfig(ProgressText, cProgressText.MenuItemConfigRef);
            }
        }
    }

    public class CLoadingMenu : CMenu {
        
        /// <summary>
        /// Indicator wired to UpdateProgress over the range 0 to 1, for the loading code to report
        /// progress into.
        /// </summary>
        public CResourceManager.LoadingProgressIndicator LoadingIndicator { get { return loadingIndicator; } }

        private CLoadingMenuConfig menuConfig = null;
        /// <summary>
        /// Starts with no bitmap; UpdateProgress chooses one.
        /// </summary>
        CImageMenuItem progressImage = new CImageMenuItem((CBitmap)null);
        private CResourceManager.LoadingProgressIndicator loadingIndicator = null;

        public CLoadingMenu(CLoadingMenuConfig menuConfig)
            : base(menuConfig) {
            this.menuConfig = menuConfig;
            Init();
        }

        private void Init() {
            loadingIndicator = new CResourceManager.LoadingProgressIndicator(new CResourceManager.LoadingProgressHandler(UpdateProgress), 0.0f, 1.0f);
            this.Background = menuConfig.cBackground;
            progressImage.Position = menuConfig.ProgressImagePosition;
            progressImage.UseAutoTransparency = true;
            AddMenuItem(progressImage);
            if (menuConfig.cProgressText != null) {
                menuConfig.cProgressText.Position = menuConfig.ProgressTextPosition;
                AddMenuItem(menuConfig.cProgressText);
            }
        }

        public void UpdateProgress(float proportion, string progressMessage) {
            // Nearest image index: 0.5 / 0.2 = 2.5, which Math.Round takes to the even 2, the
            // third image; 1.0 gives 5, the last of six.
            int progressIndex = (int) Math.Round(proportion / menuConfig.cProgressImageIncrement);
            if (menuConfig.cProgressImages != null) {
                progressImage.Image = menuConfig.cProgressImages[progressIndex];
            }
            if (menuConfig.cProgressText != null) {
                // A null message hides the label instead of showing empty text.
                if (progressMessage == null) {
                    menuConfig.cProgressText.Visible = false;
                } else {
                    menuConfig.cProgressText.Visible = true;
                    menuConfig.cProgressText.Text = progressMessage;
					System.Drawing.Point pos = menuConfig.cProgressText.Position;
					// Centred within a width of 240: a text 100 wide gets X = 70.
					pos.X = (240 - menuConfig.cProgressText.Size.Width) / 2;
					menuConfig.cProgressText.Position = pos;
		        }
            }
            CGame.Instance.RenderSystem.ForceDraw();
        }

        internal override void Activated() {
            // Resets to the first image with no message each time the menu appears.
            UpdateProgress(0.0f, null);

            base.Activated();
        }

        internal override void Deactivated() {
            base.Deactivated();
        }
    }
}
