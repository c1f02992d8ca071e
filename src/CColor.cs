/*
 * Holds an RGB color in public int fields and converts implicitly both ways with
 * System.Drawing.Color.
 */
using System.Drawing;

namespace Cavemen {
  /// <summary>
  /// Simple serializable color, basically equals System.Drawing.Color
  /// </summary>
  public class CColor {
    /// <summary>
    /// Each channel defaults to 255, so the parameterless constructor gives white.
    /// </summary>
    public int R=255, G=255, B=255;

    public CColor() {
    }

    public CColor(int R, int G, int B) {
      this.R = R;
      this.G = G;
      this.B = B;
    }

    static public implicit operator CColor(Color color) {
      return new CColor((int)color.R, (int)color.G, (int)color.B);
    }

    static public implicit operator Color(CColor instance) {
      return Color.FromArgb(instance.R, instance.G, instance.B);
    }
  }
}
