/*
 * Collects startup options for display and camera speed, filled from command-line name/value pairs
 * or from an XML config whose settings sit under the root element. Each Decode helper swallows
 * parse errors and returns a default instead of throwing.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Cavemen {
  public class StartupParameters {
    /// <summary>
    /// Set by DecodeCommandLine or DecodeConfigFile; AlternateRenderTarget, TestMenu and TestLevel
    /// are set by neither.
    /// </summary>
    public bool     Fullscreen;
    public bool     Border;
    public Control  AlternateRenderTarget;
    public Size     ScreenSize;
    public float    GameCameraScrollSpeed;

    public string   TestMenu;
    public string   TestLevel;

    void Init(string[] commandline) {
      if (commandline!=null)
        DecodeCommandLine(commandline);
    }

    public void DecodeCommandLine(string[] commandline) {
      // Arguments are read as pairs like "-fullscreen true"; a trailing unpaired argument is
      // ignored, as are unknown names.
      for (int i=0; (i+1)<commandline.Length; i+=2) {
        // Strips the first character whatever it is and lowercases both parts, so names match
        // case-insensitively.
        string par      = commandline[i].Substring(1).ToLower(); //Parameter without dash "-" or slash "/"
        string val      = commandline[i+1].ToLower();
        switch (par) {
          case "fullscreen":
            this.Fullscreen=DecodeBool(val);
            break;
          case "border":
            this.Border=DecodeBool(val);
            break;
          case "screensize":
            this.ScreenSize=DecodeSize(val);
            break;
          case "gamecamerascrollspeed":
            this.GameCameraScrollSpeed = DecodeSingle(val);
            break;
        }
      }
    }

    /// <summary>
    /// Expects the settings as direct children of the root element; GetElement does not search
    /// below them.
    /// </summary>
    public void DecodeConfigFile(Stream stream) {
      XmlDocument doc   = new XmlDocument();
      // A null resolver keeps the loader from fetching external DTDs or entities.
      doc.XmlResolver   = null;
      doc.Load(stream);
      XmlElement elem;
      
      elem              = GetElement(doc.DocumentElement, "Fullscreen");
      Fullscreen        = DecodeBool(elem.InnerText);

      elem              = GetElement(doc.DocumentElement, "Border");
      Border            = DecodeBool(elem.InnerText);

      elem              = GetElement(doc.DocumentElement, "ScreenSize");
      ScreenSize        = DecodeSize(elem.InnerText);

      elem              = GetElement(doc.DocumentElement, "GameCameraScrollSpeed");
      GameCameraScrollSpeed = DecodeSingle(elem.InnerText);
    }

    public void SaveToConfigFile(Stream stream) {
      XmlDocument doc   = new XmlDocument();
      XmlElement elem   = doc.CreateElement("Fullscreen");
      elem.InnerText    = Fullscreen ? "true" : "false";

      elem              = doc.CreateElement("Border");
      elem.InnerText    = Border ? "true" : "false";

      elem              = doc.CreateElement("ScreenSize");
      elem.InnerText    = (this.ScreenSize.Width).ToString()+"x"+(this.ScreenSize.Height).ToString();

      elem              = doc.CreateElement("GameCameraScrollSpeed");
      elem.InnerText    = GameCameraScrollSpeed.ToString();
    }

    Size DecodeSize(string size) {
      // Falls back to 240x320 if there is no 'x' or parsing fails; "100xabc" gives 100x320 because
      // width is assigned before height fails.
      int width=240, height=320;
      try {
        int idx=size.IndexOf('x');
        if (idx>-1) {
          width  = int.Parse(size.Substring(0, idx), CGame.CavemenNumberFormat);
          height = int.Parse(size.Substring(idx+1), CGame.CavemenNumberFormat);
        }
      } catch {}
      return new Size(width, height);
    }

    bool DecodeBool(string boolValue) {
      try {
        // bool.Parse accepts "true" or "false" in any case with surrounding whitespace; anything
        // else, including null, returns false.
        return bool.Parse(boolValue);
      } catch {}
      return false;
    }
    float DecodeSingle(string stringValue) {
      try {
        // Unparsable or null text gives 0.
        return float.Parse(stringValue, CGame.CavemenNumberFormat);
      } catch {}
      return 0;
    }
    /// <summary>
    /// Returns the first child element whose name matches ignoring case, or null when none does.
    /// </summary>
    XmlElement GetElement(XmlNode parent, string elementName) {
      XmlNodeList subNodes = parent.ChildNodes;
      XmlElement element   = null;
      XmlNode currentNode  = null;

      for (int i=0; i<subNodes.Count; i++) {
        currentNode =  subNodes[i];
        if (currentNode is XmlElement && currentNode.Name.ToLower().Equals(elementName.ToLower())) {
          element = (XmlElement)currentNode;
          break;
        }
      }
      return element;
    }

  }
}
