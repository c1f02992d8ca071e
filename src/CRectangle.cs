/*
 * Stores a rectangle as four public int fields, exposes its corner and extent as Point and Size,
 * and converts explicitly to System.Drawing.Rectangle.
 */
using System.Drawing;

namespace Cavemen {
  /// <summary>
  /// Simple serializable rectagle, basically equals System.Drawing.Rectangle
  /// </summary>
  public class CRectangle {
    public int X, Y, Width, Height;
    
    /// <summary>
    /// Both properties build a new value from the fields on each read.
    /// </summary>
    public Point  Position { get { return new Point(X, Y);  }}
    public Size   Size     { get { return new Size(Width, Height); } }

    public CRectangle() {
    }

    public CRectangle(int X, int Y, int Width, int Height) {
      this.X      = X;
      this.Y      = Y;
      this.Width  = Width;
      this.Height = Height;
    }

    static public explicit operator Rectangle(CRectangle instance) {
      return new Rectangle(instance.X, instance.Y, instance.Width, instance.Height);
    }
  }
}
