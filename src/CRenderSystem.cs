using System;
using System.Drawing;
using System.Windows.Forms;
using Cavemen.Engine;

namespace Cavemen
{
    /// <summary>
    /// Handles the rendering output
    /// </summary>
    public sealed class CRenderSystem : ISystem, IUpdate, IDisposable   
    {
        /// <summary>
        /// Only set when Activate creates its own window. Deactivate closes and disposes this
        /// window only, and leaves a supplied control alone.
        /// </summary>
        private CRenderForm renderWindow = null;
        /// <summary>
        /// Takes effect only on the next Activate. Assignments made while active are ignored.
        /// </summary>
        private Control customRenderTarget = null;
        /// <summary>
        /// The control actually drawn to while active. It is null while inactive.
        /// </summary>
        private Control renderTarget = null;

        private CGraphics renderGraphics = null;

        private EventHandler OnRenderTargetResizeHandler = null;
        private PaintEventHandler OnRenderTargetPaintHandler = null;
        
        /// <summary>
        /// Off-screen image that the canvas draws into on every update. It is then copied to the
        /// screen in one call, and it is sized to the target's full Width and Height rather than
        /// its client size.
        /// </summary>
        private CBitmap backbuffer = null;
        private CGraphics backbufferGraphics = null;

        // Graphics output variables
        private Canvas canvas = new Canvas(2);

        private ILayer2D worldLayer = null;
        private ILayer2D menuLayer = null;

        /// <summary>
        /// The area of the world that is visible.
        /// </summary>
        private Camera camera = new Camera();

        /// <summary>
        /// Specifies the bounds of where the camera will viewport will be drawn.
        /// </summary>
        private Viewport viewport = new Viewport();

        private bool autoSyncViewportSize = false;
        private bool autoSyncCameraSize = false;
        private bool isActive = false;

        private CRegion globalRegion = new CRegion();
        /// <summary>
        /// Set by resize and paint events. While it is set, Update skips dirty-region clipping and
        /// redraws the whole target, then clears it.
        /// </summary>
        private bool redrawScreen = false;

        /// <summary>
        /// True if the CRenderSystem has been activated.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
        }

        /// <summary>
        /// Gets and sets the world layer of the CRenderSystem.
        /// </summary>
        public ILayer2D WorldLayer
        {
            get { return worldLayer; }
            set
            {
                // The old layer is removed first so a replaced layer no longer stays in the
                // canvas.
                if (worldLayer != null)
                    canvas.RemoveLayer(worldLayer);

                worldLayer = value;

                if (worldLayer != null)
                {
                    canvas.AddLayer(worldLayer);
                    // The world layer always sits below every other layer.
                    canvas.SendToBack(worldLayer);
                }
            }
        }

        /// <summary>
        /// Gets and sets the menu layer of the CRenderSystem.
        /// </summary>
        public ILayer2D MenuLayer
        {
            get { return menuLayer; }
            set
            {
                if (menuLayer != null)
                    canvas.RemoveLayer(menuLayer);

                menuLayer = value;

                if (menuLayer != null)
                {
                    canvas.AddLayer(menuLayer);
                    // The menu layer is drawn last, on top of the world.
                    canvas.BringToFront(menuLayer);
                }
            }
        }
        
        /// <summary>
        /// The visible portion of the camera window.
        /// </summary>
        public Camera Camera
        {
            get { return camera; }
        }

        /// <summary>
        /// gets the viewport
        /// </summary>
        public Viewport Viewport
        {
            get { return viewport; }
        }

        /// <summary>
        /// If true, the size of the camera will be the size of the RenderTarget
        /// during each OnResize event.
        /// </summary>
        public bool AutoSyncCameraSize
        {
            get { return autoSyncCameraSize; }
            set { autoSyncCameraSize = value; }
        }

        /// <summary>
        /// If true, the size of the Viewport will be the size of the RenderTarget
        /// during every OnResize event.
        /// </summary>
        public bool AutoSyncViewportSize
        {
            get { return autoSyncViewportSize; }
            set { autoSyncViewportSize = value; }
        }

        /// <summary>
        /// gets and sets the Render Target control or screen.
        /// </summary>
        public Control RenderTarget
        {
            get
            {
                // While active, this returns the control in use, which may be the created window.
                // Otherwise it returns the pending custom target.
                if (isActive)
                    return renderTarget;
                else
                    return customRenderTarget;
            }
            set
            {
                // Switching targets while active would leave the handlers attached to the old
                // control, so changes wait until deactivation.
                if (!isActive)
                    customRenderTarget = value;
            }
        }

        /// <summary>
        /// If true, a resize event occured and the screen, needs to be resampled.
        /// </summary>
        public bool RefreshWindow
        {
            get { return redrawScreen; }
        }
        
        public CRenderSystem()
        {
            // The delegates are created once so the same instances can be unsubscribed in
            // Deactivate.
            OnRenderTargetResizeHandler = new EventHandler(OnRenderTargetResize);
            OnRenderTargetPaintHandler = new PaintEventHandler(OnRenderTargetPaint);
        }
        
        /// <summary>
        /// Activate the CRenderSystem
        /// </summary>
        public void Activate()
        {
            // Calling Activate twice does nothing.
            if (isActive)
                return;

            if (customRenderTarget == null)
            {
                renderWindow = new CRenderForm(CGame.Instance.GameConfig.Fullscreen);
                renderWindow.Show();
                renderWindow.ControlBox = false;
                renderWindow.Menu = null;
                renderWindow.FormBorderStyle = FormBorderStyle.None;
                renderWindow.WindowState = FormWindowState.Maximized;
                renderTarget = renderWindow;
            }
            else
            {
                renderTarget = customRenderTarget;
            }

            // The handlers are attached before the first Update. The resize handler also rebuilds
            // the backbuffer.
            renderTarget.Resize += OnRenderTargetResizeHandler;
            renderTarget.Paint += OnRenderTargetPaintHandler;

            renderGraphics = CGraphics.FromControl(renderTarget);
            backbuffer = new CBitmap(renderTarget.Width, renderTarget.Height);
            backbufferGraphics = CGraphics.FromImage(backbuffer);

            // Setup camera and viewport size
            camera.Rectangle = new Rectangle(0, 0, renderTarget.ClientSize.Width, renderTarget.ClientSize.Height);
            // Camera and viewport both start at the origin covering the client area, so world and
            // screen map one to one until changed.
            viewport.Rectangle = new Rectangle(0, 0, renderTarget.ClientSize.Width, renderTarget.ClientSize.Height);

            isActive = true;
        }

        /// <summary>
        /// Performs Graphical updates for the CRenderSystem.
        /// </summary>
        /// <param name="dt">The amount of time that has elapsed since the last game cycle.</param>
        public void Update(float dt)
        {
            // Get infinite region
            globalRegion.MakeInfinite();

            // Update clip regions
            CWorld.Instance.UpdateAllClippingRegions();
            // Both systems refresh their dirty regions before the global region is built from
            // them.
            CMenuSystem.Instance.UpdateAllClippingRegions();

            // Calculate global clip region
            if (!CMenuSystem.Instance.MenuClipRegion.Infinite)
            {
                // Clipping is used only when the menu region is finite, the world is inactive or
                // finite, and no full redraw is pending. Otherwise the region stays infinite and
                // the whole surface is copied.
                if (!CWorld.Instance.IsActive || !CWorld.Instance.WorldClipRegion.Infinite)
                {
                    if (!redrawScreen)
                    {
                        // The clip becomes the union of the menu and world dirty regions.
                        globalRegion.MakeEmpty();
                        globalRegion.Union(CMenuSystem.Instance.MenuClipRegion);

                        if (CWorld.Instance.IsActive)
                            globalRegion.Union(CWorld.Instance.WorldClipRegion);

                        renderGraphics.Clip = globalRegion;
                    }
                }
            }

            // Dirty rect
            if( globalRegion.Infinite )
            {
                renderGraphics.ResetClip();
            }
            else
            {
                // This clip limits only the copy to the screen. backbufferGraphics gets no clip
                // here, so the canvas redraws the backbuffer in full.
                renderGraphics.Clip = globalRegion;
            }

            // Reset flag
            redrawScreen = false;

            // Draw if not empty
            if (!globalRegion.Empty)
                canvas.Draw(backbufferGraphics, camera.Rectangle, viewport.Rectangle);

            // Draw if not empty
            if (!globalRegion.Empty)
                renderGraphics.DrawImage(backbuffer, 0, 0);
        }

        /// <summary>
        /// Deactivates the CRenderSystem
        /// </summary>
        public void Deactivate()
        {
            if (!isActive)
                return;

            // The graphics object is disposed before the bitmap it draws on, the reverse of
            // creation order.
            backbufferGraphics.Dispose();
            backbuffer.Dispose();
            backbuffer = null;

            // Unsubscribed before the reference is dropped, so a supplied control no longer calls
            // into this instance.
            renderTarget.Resize -= OnRenderTargetResizeHandler;
            renderTarget.Paint -= OnRenderTargetPaintHandler;
            renderTarget = null;
            renderGraphics.Dispose();
            renderGraphics = null;

            // Only the window created by Activate is closed and disposed.
            if (renderWindow != null)
            {
                renderWindow.Close();
                renderWindow.Dispose();
                renderWindow = null;
            }

            isActive = false;
        }

        /// <summary>
        /// Cleans up the CRenderSystem
        /// </summary>
        public void Dispose()
        {
            // Deactivate does nothing when inactive, so repeated Dispose calls are harmless.
            Deactivate();
        }

        /// <summary>
        /// Forces a Re-Draw.
        /// </summary>
        public void ForceDraw()
        {
            // Update does not read dt, so zero does not change what is drawn.
            Update(0.0f);
        }

        /// <summary>
        /// Draws a fullscreen image, regardless of the viewport or camera regions.
        /// </summary>
        /// <param name="image">The image to draw</param>
        public void DrawFullScreenImage(CBitmap image)
        {
            if (!isActive)
                return;

            // The image is stretched to the client area, ignoring its aspect ratio.
            Rectangle destRectangle = renderTarget.ClientRectangle;
            // This clears any dirty-region clip left by Update so the whole image shows.
            renderGraphics.ResetClip();
            renderGraphics.DrawImage(image, destRectangle, 0, 0, image.Width, image.Height);
        }

        /// <summary>
        /// Draws an image in the centre.
        /// </summary>
        /// <param name="image">The image to draw in the centre of the device.</param>
        public void DrawCentredImage(CBitmap image)
        {
            if (!isActive)
                return;

            // Offsets go negative when the image is larger than the client area. For example, a
            // client 240 wide and an image 300 wide give x = -30, cropping both edges equally.
            Rectangle destRectangle = new Rectangle((renderTarget.ClientSize.Width - image.Width) / 2,
                (renderTarget.ClientSize.Height - image.Height) / 2,
                image.Width,
                image.Height);

            renderGraphics.ResetClip();
            renderGraphics.DrawImage(image, destRectangle, 0, 0, image.Width, image.Height);
        }

        /// <summary>
        /// Takes a screen point in viewport coordinates and transforms it into a world
        /// point in camera coordinates.
        /// </summary>
        /// <param name="point">The viewport point</param>
        /// <returns>The transformed camer coordinates</returns>
        public Point ScreenToWorld(Point point)
        {
            // Convert to between [0-1]
            float leftRatio = (float)(point.X - viewport.Position.X) / (float)viewport.Size.Width;
            // Example: viewport (0,0) 240x320 and camera (100,50) 480x640. Screen point (120,160)
            // gives ratios 0.5 and 0.5, which map to world (340,370).
            float topRatio = (float)(point.Y - viewport.Position.Y) / (float)viewport.Size.Height;

            return new Point((int) Math.Round(camera.Position.X + leftRatio*camera.Size.Width),
                (int) Math.Round(camera.Position.Y + topRatio*camera.Size.Height));
        }

        /// <summary>
        /// Takes a screen rectangle in viewport coordinates and transform it into a world
        /// rectangle in camera coordinates.
        /// </summary>
        /// <param name="rect">The viewport rectangle</param>
        /// <returns>The transformed camera coordinates</returns>
        public Rectangle ScreenToWorld(Rectangle rect)
        {
            // Size is scaled separately from position, and each value is rounded on its own. Right
            // and bottom edges can therefore differ by a pixel from converting the corners.
            float left = (float)(rect.Left - viewport.Position.X) / (float)viewport.Size.Width;
            float top = (float)(rect.Top - viewport.Position.Y) / (float)viewport.Size.Height;

            float width = (float)rect.Width / (float)viewport.Size.Width;
            float height = (float)rect.Height / (float)viewport.Size.Height;

            left = (camera.Position.X + left * camera.Size.Width);
            top = (camera.Position.Y + top * camera.Size.Height);
            width = width * camera.Size.Width;
            height = height * camera.Size.Height;

            return new Rectangle((int) Math.Round(left),
                (int) Math.Round(top),
                (int) Math.Round(width),
                (int) Math.Round(height));
        }

        /// <summary>
        /// Takes a camera point in camera coordinates and transform it into a screen
        /// point in viewport coordinates.
        /// </summary>
        /// <param name="point">The camera point</param>
        /// <returns>The transformed viewport coordinates</returns>
        public Point WorldToScreen(Point point)
        {
            // Convert to between [0-1]
            float leftRatio = (float)(point.X - camera.Position.X) / (float)camera.Size.Width;
            // This is the inverse of ScreenToWorld, with camera and viewport swapped.
            float topRatio = (float)(point.Y - camera.Position.Y) / (float)camera.Size.Height;

            return new Point((int) Math.Round(viewport.Position.X + leftRatio*viewport.Size.Width),
                (int) Math.Round(viewport.Position.Y + topRatio*viewport.Size.Height));
        }

        /// <summary>
        /// Takes a camera rectangle in camera coordinates and transform it into a screen
        /// rectangle in viewport coordinates.
        /// </summary>
        /// <param name="rect">The camera rectangle</param>
        /// <returns>The transformed viewport coordinates</returns>
        public Rectangle WorldToScreen(Rectangle rect)
        {
            float left = (float)(rect.Left - camera.Position.X) / (float)camera.Size.Width;
            float top = (float)(rect.Top - camera.Position.Y) / (float)camera.Size.Height;

            float width = (float)rect.Width / (float)camera.Size.Width;
            float height = (float)rect.Height / (float)camera.Size.Height;

            left = (viewport.Position.X + left * viewport.Size.Width);
            top = (viewport.Position.Y + top * viewport.Size.Height);
            width = width * viewport.Size.Width;
            height = height * viewport.Size.Height;

            return new Rectangle((int) Math.Round(left),
                (int) Math.Round(top),
                (int) Math.Round(width),
                (int) Math.Round(height));
        }

        /// <summary>
        /// Converts the world rectangle to screen coordinates, but it performs a clamping oprtation to make
        /// sure it stays within the screne's rectangle.
        /// </summary>
        /// <param name="rect">The rectangle you wsih to convert</param>
        /// <returns>The converted rectangle in screen space</returns>
        public Rectangle WorldToScreenClamp(Rectangle rect)
        {
            Rectangle ret = WorldToScreen(rect);
            // Rounding can leave a scaled image's edge a pixel outside the converted rectangle.
            ret.Inflate(1, 1);
            // Intersect leaves an empty rectangle when the result lies wholly outside the
            // viewport.
            ret.Intersect(viewport.Rectangle);

            return ret;
        }

        /// <summary>
        /// Calculates the size of a string
        /// </summary>
        public SizeF MeasureString(string testString, CFont font)
        {
            // Without activation there is no backbuffer graphics, so a zero size is returned.
            if (!IsActive)
                return new SizeF(0.0f, 0.0f);

            return backbufferGraphics.MeasureString(testString, font);
        }

        private void OnRenderTargetResize(object sender, EventArgs e)
        {
            // Zero-sized targets, such as a minimized window, skip rebuilding the buffer. The clip
            // regions and the redraw flag are still set below.
            if (isActive && (renderTarget.Width > 0) && (renderTarget.Height > 0))
            {
                backbufferGraphics.Dispose();
                backbuffer.Dispose();
                // The bitmap is replaced because its size is fixed at creation.
                backbuffer = new CBitmap(renderTarget.Width, RenderTarget.Height);
                backbufferGraphics = CGraphics.FromImage(backbuffer);

                // If we're a auto-size viewport, then adjust the viewport size to the parent form
                if (autoSyncViewportSize)
                    viewport.Size = renderTarget.ClientSize;

                // If we're a auto-size camera, then adjust the camera size to the parent form
                if (autoSyncCameraSize)
                    camera.Size = renderTarget.ClientSize;

                // The control's graphics object is recreated so it matches the resized control.
                renderGraphics.Dispose();
                renderGraphics = CGraphics.FromControl(renderTarget);
            }

            // Set clip regions
            CMenuSystem.Instance.MenuClipInfinite();
            // Marking both regions infinite makes the next Update redraw everything.
            CWorld.Instance.WorldClipInfinite();

            // Needs to redraw screen
            redrawScreen = true;
        }

        /// <summary>
        /// Paint only raises the flag; the actual drawing happens on the next Update.
        /// </summary>
        private void OnRenderTargetPaint(object sender, PaintEventArgs e)
        {
            // Needs to redraw screen
            redrawScreen = true;
        }
    }
}
