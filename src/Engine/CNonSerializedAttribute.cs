/*
 * Marker attribute for fields. SimpleXmlSerializer skips any public instance field carrying it
 * when writing XML.
 */
using System;

namespace Cavemen.Engine {
  /// <summary>
  /// Attribute used to specify that a field should be ignored by the <see cref="SimpleXmlSerializer"/>.
  /// </summary>
  [AttributeUsage( AttributeTargets.Field )]
  public class CNonSerializedAttribute : Attribute {
    public CNonSerializedAttribute() { }
  }
}
