using System.Drawing;

namespace Cavemen {
  /// <summary>
  /// Simple serializable point, basically equals System.Drawing.Point
  /// </summary>
  public class CPoint {
    public int X, Y;

    public CPoint() {
    }

    public CPoint(int X, int Y) {
      this.X = X;
      this.Y = Y;
    }

    static public implicit operator Point(CPoint instance) {
      return new Point(instance.X, instance.Y);
    }
  }
}
