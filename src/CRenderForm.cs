using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Cavemen
{
    /// <summary>
    /// The window that the game is rendered into.
    /// </summary>
    public class CRenderForm : Form
    {
        /// <summary>
        /// The Load handler reads this flag. InitializeComponent already forces Maximized, whatever
        /// the flag says.
        /// </summary>
        private bool fullscreen = false;

        public CRenderForm(bool fullscreen)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.fullscreen = fullscreen;
        }

        /// <summary>
        /// Runs on the first show, after the constructor has stored the flag.
        /// </summary>
        private void CRenderForm_Load(object sender, EventArgs e)
        {
            if (fullscreen)
            {
                WindowState = FormWindowState.Maximized;
            }
        }

        /// <summary>
        /// Overrides the default OnPaitBackground command and thus prevent the
        /// background from being straight blacked out.
        /// </summary>
        /// <param name="e">Event Arguments</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            /* Do Nothing!  This prevents the background from being blacked out */
        }

        /// <summary>
        /// Cleans up the form by removing its resources.
        /// </summary>
        /// <param name="disposing">True for removal and false not to.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.WindowState = FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.CRenderForm_Load);

        }
    }
}
