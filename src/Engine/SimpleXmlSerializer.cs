/*
 * Writes the public instance fields of an object graph to compact XML and rebuilds objects from
 * that XML, using reflection throughout. Each object becomes a type element naming its type,
 * holding one field element per field or one item element per array slot. Primitives, strings and
 * enums are written as text, and anything else recurses. Deserialization creates instances through
 * a public parameterless constructor, or uninitialized when there is none, and sets fields by
 * name. Numbers use one shared NumberFormatInfo for both writing and reading, so changing it in
 * between can break parsing.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Text;
using System.Globalization;

namespace Cavemen.Engine {
  /// <summary>
  /// Serializes CLR objects to or from XML.
  /// </summary>
  public class SimpleXmlSerializer {
    // Xml elements
    private const string TYPE_INSTANCE_ELEMENT_NAME = "t";   private const string TYPE_INSTANCE_NAME_ATTRIBUTE_NAME = "n";

    // Xml attributes
    private const string FIELD_ELEMENT_NAME = "m";
    /// <summary>
    /// A field or instance carrying this attribute stands for null, and the serializer only ever
    /// writes the value true.
    /// </summary>
    private const string FIELD_NULL_ATTRIBUTE_NAME = "u";
    private const string FIELD_NAME_ATTRIBUTE_NAME = "f";
    private const string ARRAY_FIELD_SIZE_ATTRIBUTE_NAME = "s";

    // Name of array item elements.
    private const string ARRAY_ITEM_ELEMENT_NAME = "i";

    // Default constructor format.
    static private Type[] noArguments = new Type[] { };

    // Default NumberFormat used for converting numeric types to XML strings and vice versa.
    static private NumberFormatInfo numberFormat = NumberFormatInfo.InvariantInfo;

    /// <summary>
    /// Gets or sets the NumberFormatInfo used for converting string<->numeric types.
    /// </summary>
    static public NumberFormatInfo NumberFormat {
      // Affects every serializer call in the process, since the field is static.
      set { numberFormat = value; }
      get { return numberFormat; }
    }

    /// <summary>
    /// Serializes the given instance into a byte stream as XML.
    /// Serialization occurs on non-static fields of the object, unless they use the <see cref="CNonSerializedAttribute"/>.
    /// </summary>
    /// <param name="instance">The instance to be serialized into XML.</param>
    /// <param name="stream">The data stream used to output the XML.</param>
    static public void Serialize( object instance, Stream stream ) {
      // Uses UTF-8 without a byte-order mark and no indentation, keeping the output compact.
      XmlTextWriter xmlOut = new XmlTextWriter( stream, new UTF8Encoding( false ) );
      xmlOut.Formatting = Formatting.None;

      Serialize( instance, xmlOut );
      // Flushes but does not close the writer, which leaves the caller's stream open.
      xmlOut.Flush();
    }

    /// <summary>
    /// Serializes the given instance into a file as XML.
    /// Serialization occurs on non-static fields of the object, unless they use the <see cref="CNonSerializedAttribute"/>.
    /// </summary>
    /// <param name="instance">The instance to be serialized into XML.</param>
    /// <param name="filename">The filename used to output the XML.</param>
    static public void Serialize( object instance, string filename ) {
      // FileMode.Create truncates an existing file.
      FileStream file = new FileStream( filename, FileMode.Create );
      try {
        Serialize( instance, file );
      } finally {
        file.Close();
      }
    }

    /// <summary>
    /// Performs the actual process of serializing an instance into XML.
    /// </summary>
    /// <param name="instance">The instance to be serialized into XML.</param>
    /// <param name="output">The writer used to output the XML.</param>
    static private void Serialize( object instance, XmlWriter output ) {
      // Handle null instance
      if ( instance == null ) { output.WriteStartElement( TYPE_INSTANCE_ELEMENT_NAME ); output.WriteAttributeString( FIELD_NULL_ATTRIBUTE_NAME, "true" ); output.WriteEndElement(); return; }

      Type instanceType = instance.GetType();

      // Write out instance element open tag
      output.WriteStartElement( TYPE_INSTANCE_ELEMENT_NAME );
      // Writes the short full name when Type.GetType can resolve it back, which covers mscorlib
      // and the calling assembly. Otherwise it writes the assembly-qualified name, so that
      // Deserialize's Type.GetType call finds the same type.
      output.WriteAttributeString( TYPE_INSTANCE_NAME_ATTRIBUTE_NAME, Type.GetType( instanceType.FullName ) == instanceType ? instanceType.FullName : instanceType.AssemblyQualifiedName );

      // Determine how to serialize the given object
      if ( instanceType.IsArray ) // Handle an array
      {
        Array instanceArray = (Array)instance;
        output.WriteAttributeString( ARRAY_FIELD_SIZE_ATTRIBUTE_NAME, instanceArray.Length.ToString( numberFormat ) );
        for ( int i = 0; i < instanceArray.Length; i++ ) {
          output.WriteStartElement( ARRAY_ITEM_ELEMENT_NAME );
          object value = instanceArray.GetValue( i );
          // An item whose runtime type differs from the array's element type is written as a full
          // nested type element so that its real type survives; otherwise SerializeValue writes it
          // bare. Example: a string in an object[] gets its own type element, while a string in a
          // string[] is plain text.
          if ( value != null && value.GetType() != instanceType.GetElementType() ) { Serialize( value, output ); } else { SerializeValue( value, output ); }
          output.WriteEndElement();
        }
      } else {
        // Determine if this type has fields and thus needs to be handled as a complex type
        FieldInfo[] fields = instanceType.GetFields( BindingFlags.Public | BindingFlags.Instance );
        if ( fields.Length > 0 ) // Handle complex type
        {
          FieldInfo field = null;
          for ( int i = 0; i < fields.Length; i++ ) {
            // Skip non serializable fields
            field = (FieldInfo)fields.GetValue( i );
            bool skipField = false;
            object[] customAttributes = field.GetCustomAttributes( false );
            for ( int j = 0; j < customAttributes.Length; j++ ) {
              // Only the CNonSerializedAttribute marker matters here; other attributes are
              // ignored.
              if ( customAttributes.GetValue( j ) is CNonSerializedAttribute ) { skipField = true; break; }
            }
            if ( skipField ) { continue; }

            // Serialize the field
            output.WriteStartElement( FIELD_ELEMENT_NAME );
            output.WriteAttributeString( FIELD_NAME_ATTRIBUTE_NAME, field.Name );
            object value = field.GetValue( instance );
            // As with array items, a field holding a subtype of its declared type gets a nested
            // type element so the exact type can be recreated.
            if ( value != null && value.GetType() != field.FieldType ) { Serialize( value, output ); } else { SerializeValue( value, output ); }
            output.WriteEndElement();
          }
        } else { // Handle a simple type (ex. String, Int32, Boolean, etc.)
          // Primitives, strings and enums at the top level arrive here and are written as text
          // directly inside the type element.
          SerializeValue( instance, output );
        }
      }

      // Write out instance element close tag
      output.WriteEndElement();
    }

    /// <summary>
    /// Serializes an individual value.
    /// </summary>
    /// <param name="valueInstance">The instance representing the value to serialize.</param>
    /// <param name="output">The writer used to output the value.</param>
    static private void SerializeValue( object valueInstance, XmlWriter output ) {
      // Handle null instance
      if ( valueInstance == null ) { output.WriteAttributeString( FIELD_NULL_ATTRIBUTE_NAME, "true" ); return; }

      // Output string for primitive types
      Type valueType = valueInstance.GetType();

      // Enums are written by name through ToString. A flags combination becomes comma-separated
      // names, which Enum.Parse in DeserializeValue reads back.
      if ( valueType.IsEnum ) {
        output.WriteString( valueInstance.ToString() );
        return;
      }

      if ( valueType == typeof( string )
        || valueType == typeof( bool )
        || valueType == typeof( char ) ) {
        // Written with ToString, so booleans come out as True or False, which Boolean.Parse
        // accepts when reading.
        output.WriteString( valueInstance.ToString() );
        return;
      }
      // Numeric types use the shared numberFormat so that separators match what DeserializeValue
      // parses. IntPtr and UIntPtr use their plain ToString.
      if ( valueType == typeof( byte ) ) { output.WriteString( ( (byte)valueInstance ).ToString( numberFormat ) ); return; }
      if ( valueType == typeof( decimal ) ) { output.WriteString( ( (decimal)valueInstance ).ToString( numberFormat ) ); return; }
      if ( valueType == typeof( double ) ) { output.WriteString( ( (double)valueInstance ).ToString( numberFormat ) ); return; }
      if ( valueType == typeof( short ) ) { output.WriteString( ( (short)valueInstance ).ToString( numberFormat ) ); return; }
      if ( valueType == typeof( int ) ) { output.WriteString( ( (int)valueInstance ).ToString( numberFormat ) ); return; }
      if ( valueType == typeof( long ) ) { output.WriteString( ( (long)valueInstance ).ToString( numberFormat ) ); return; }
      if ( valueType == typeof( IntPtr ) ) { output.WriteString( ( (IntPtr)valueInstance ).ToString() ); return; }
      if ( valueType == typeof( sbyte ) ) { output.WriteString( ( (sbyte)valueInstance ).ToString( numberFormat ) ); return; }
      if ( valueType == typeof( float ) ) { output.WriteString( ( (float)valueInstance ).ToString( numberFormat ) ); return; }
      if ( valueType == typeof( ushort ) ) { output.WriteString( ( (ushort)valueInstance ).ToString( numberFormat ) ); return; }
      if ( valueType == typeof( uint ) ) { output.WriteString( ( (uint)valueInstance ).ToString( numberFormat ) ); return; }
      if ( valueType == typeof( ulong ) ) { output.WriteString( ( (ulong)valueInstance ).ToString( numberFormat ) ); return; }
      if ( valueType == typeof( UIntPtr ) ) { output.WriteString( ( (UIntPtr)valueInstance ).ToString() ); return; }

      // Otherwise serialize instance recursively, if it has fields to write
      if ( !valueType.IsArray && valueType.GetFields( BindingFlags.Public | BindingFlags.Instance ).Length == 0 ) { throw new NotSupportedException( "Type not supported: \"" + valueType.FullName + "\"" ); }
      Serialize( valueInstance, output );
    }

    /// <summary>
    /// Deserializes an instance from a byte stream of XML.
    /// </summary>
    /// <param name="stream">The data stream from which the XML is input.</param>
    /// <returns>A deserialized object.</returns>
    static public object Deserialize(Stream stream ) {
      // Ignoring whitespace keeps the reader on elements and text only, which the
      // element-by-element walk below relies on. A null resolver stops it from fetching external
      // DTDs or entities.
      XmlTextReader xmlIn = new XmlTextReader( stream );
      xmlIn.WhitespaceHandling = WhitespaceHandling.None;
      xmlIn.XmlResolver = null;

      return Deserialize( xmlIn );
    }

    /// <summary>
    /// Deserializes an instance from a file of XML.
    /// </summary>
    /// <param name="filename">The filename from which the XML is input.</param>
    /// <returns>A deserialized object.</returns>
    static public object Deserialize(string filename ) {
      // The file is opened read-only and always closed, even when deserialization throws.
      FileStream file = new FileStream( filename, FileMode.Open, FileAccess.Read );
      object ret;
      try {
        ret = Deserialize( file );
      } finally {
        file.Close();
      }

      return ret;
    }

    /// <summary>
    /// Performs the actual process of deserializing an instance from XML.
    /// </summary>
    /// <param name="input">The reader from which the XML is input.</param>
    /// <returns>A deserialized object.</returns>
    static private object Deserialize(XmlReader input) {
      // Advance to first node
      if ( input.NodeType == XmlNodeType.None ) { input.Read(); }

      // Handle null instance
      if ( input.GetAttribute( FIELD_NULL_ATTRIBUTE_NAME ) != null ) { input.Read(); return null; }

      // Retrieve type of instance
      Type instanceType = Type.GetType( input.GetAttribute( TYPE_INSTANCE_NAME_ATTRIBUTE_NAME ) );
      // A name that cannot be resolved stops deserialization here with the offending name in the
      // message.
      if ( instanceType == null ) { throw new InvalidOperationException( "Type not found: \"" + input.GetAttribute( TYPE_INSTANCE_NAME_ATTRIBUTE_NAME ) + "\"" ); }

      // Create required instance
      object instance = null;

      // Determine how to deserialize the instance based on type
      if ( instanceType.IsArray ) // Handle an array
      {
        // Create array
        int arraySize = Int32.Parse( input.GetAttribute( ARRAY_FIELD_SIZE_ATTRIBUTE_NAME ), numberFormat );
        // The array is sized from the s attribute rather than by counting item elements, and the
        // loop below reads exactly that many.
        Array instanceArray = Array.CreateInstance( instanceType.GetElementType(), arraySize );
        instance = instanceArray;

        // A self-closed array element has no items, so every slot keeps its default.
        if ( input.IsEmptyElement == false ) {
          // Advance past instance opening element
          input.ReadStartElement( TYPE_INSTANCE_ELEMENT_NAME );

          // Deserialize array values
          Type instanceElementType = instanceType.GetElementType();
          for ( int i = 0; i < arraySize; i++ ) {
            // For a string array, a self-closed item without the null attribute becomes an empty
            // string. With the attribute, or for any other element type, SetValue receives null.
            if ( input.IsEmptyElement == false ) {
              // Step into array element and deserialize value
              input.ReadStartElement( ARRAY_ITEM_ELEMENT_NAME );
              object elementValue = DeserializeValue( instanceElementType, input );
              instanceArray.SetValue( elementValue, i );

              // Step out of array element
              input.ReadEndElement();
            } else {
              instanceArray.SetValue( instanceElementType == typeof( string ) && input.GetAttribute( FIELD_NULL_ATTRIBUTE_NAME ) == null ? String.Empty : null, i );
              // ReadStartElement on a self-closed element consumes the whole element.
              input.ReadStartElement( ARRAY_ITEM_ELEMENT_NAME );
            }
          }
        }
      } else {
        // Determine if this type has instance/non-static fields and thus needs to be deserialized as a complex type
        FieldInfo[] fields = instanceType.GetFields( BindingFlags.Public | BindingFlags.Instance );
        if ( fields.Length > 0 ) // Handle complex type
        {
          // Create complex type instance
          ConstructorInfo instanceConstructor = instanceType.GetConstructor( noArguments );
          // Types without a public parameterless constructor are created uninitialized. No
          // constructor or field initializer runs, so fields missing from the XML stay zero or
          // null.
          instance = instanceConstructor != null ? instanceConstructor.Invoke( null ) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject( instanceType );
          if ( input.IsEmptyElement == false ) {
            // Advance past instance opening element
            input.ReadStartElement( TYPE_INSTANCE_ELEMENT_NAME );

            // Deserialize all fields
            while ( input.Name != TYPE_INSTANCE_ELEMENT_NAME ) {
              // Retrieve field
              string fieldName = input.GetAttribute( FIELD_NAME_ATTRIBUTE_NAME );
              // Looks the name up by exact, case-sensitive match among the public instance fields
              // gathered above.
              FieldInfo field = FindField( fieldName, fields );

              if ( input.GetAttribute( FIELD_NULL_ATTRIBUTE_NAME ) == "true" ) {
                field.SetValue( instance, null );
                input.ReadStartElement( FIELD_ELEMENT_NAME );
              } else if ( input.IsEmptyElement ) { // An empty string
                field.SetValue( instance, String.Empty );
                input.ReadStartElement( FIELD_ELEMENT_NAME );
              } else {
                // Step into field and deserialize value
                input.ReadStartElement( FIELD_ELEMENT_NAME );
                // DeserializeValue reads text for primitive field types and recurses into a nested
                // type element for everything else.
                field.SetValue( instance, DeserializeValue( field.FieldType, input ) );

                // Step out of field
                input.ReadEndElement();
              }
            }
          }
        } else { // Handle a simple type (ex. String, Int32, Boolean, etc.)
          // A self-closed simple instance is returned as an empty string, after Read moves past
          // it.
          if ( input.IsEmptyElement ) { input.Read(); return String.Empty; }
          input.ReadStartElement( TYPE_INSTANCE_ELEMENT_NAME );
          instance = DeserializeValue( instanceType, input );
        }
      }

      // Step out of instance
      input.Read();

      // By now the reader has moved past this instance's closing tag and sits on the caller's next
      // node.
      return instance;
    }

    /// <summary>
    /// Deserializes an individual value.
    /// </summary>
    /// <param name="type">The type of the value to deserialize.</param>
    /// <param name="input">The reader from which the value is input.</param>
    /// <returns>The deserialized value.</returns>
    static private object DeserializeValue(Type type, System.Xml.XmlReader input) {
      // Primitive parsing mirrors the formatting in SerializeValue. Values that are not
      // primitives, strings or enums are expected to be nested type elements.
      object valueInstance = null;

      // Create a primitive value instance
      Type valueInstanceType = type;

      // Enum text is first matched against the enum's field names, which finds single named
      // values. Anything else, such as a comma-separated flags combination or a number, falls
      // through to Enum.Parse.
      if ( type.IsEnum ) {
        string text = input.ReadString();
        FieldInfo fieldEnum = null;
        foreach(FieldInfo field in type.GetFields()) {
          fieldEnum = field;
          if ( fieldEnum.Name == text ) {
            valueInstance = fieldEnum.GetValue( valueInstance );
            break;
          }
        }
        // Unknown names make Enum.Parse throw ArgumentException.
        if ( valueInstance == null ) { valueInstance = Enum.Parse( type, text ); }
      } else if ( valueInstanceType == typeof( string )) {
        valueInstance = input.ReadString();
      } else if ( valueInstanceType == typeof( int )) {
        valueInstance = Int32.Parse( input.ReadString(), numberFormat );
      } else if ( valueInstanceType == typeof( float )) {
        valueInstance = Single.Parse( input.ReadString(), numberFormat );
      } else if ( valueInstanceType == typeof( bool )) {
        valueInstance = Boolean.Parse( input.ReadString() );
      } else if ( valueInstanceType == typeof( double )) {
        valueInstance = Double.Parse( input.ReadString(), numberFormat );
      } else if ( valueInstanceType == typeof( byte )) {
        valueInstance = Byte.Parse( input.ReadString(), NumberStyles.Integer, numberFormat );
      } else if ( valueInstanceType == typeof( char )) {
        string text = input.ReadString();
        if ( text.Length > 0 ) {
          valueInstance = text[ 0 ];
        } else {
          // An empty char element reads back as the NUL character, and only the first character of
          // longer text is kept.
          valueInstance = '\0';
        }
      } else if ( valueInstanceType == typeof( decimal )) {
        valueInstance = Decimal.Parse( input.ReadString(), numberFormat );
      } else if ( valueInstanceType == typeof( short )) {
        valueInstance = Int16.Parse( input.ReadString(), NumberStyles.Integer, numberFormat );
      } else if ( valueInstanceType == typeof( long )) {
        valueInstance = Int64.Parse( input.ReadString(), NumberStyles.Integer, numberFormat );
      } else if ( valueInstanceType == typeof( IntPtr )) {
        // Pointer-sized values are parsed at this process's pointer width and without
        // numberFormat, matching their plain ToString when written. A value too large for 32 bits
        // overflows in a 32-bit process.
        if ( IntPtr.Size == 4 ) {
          valueInstance = (System.IntPtr)( Int32.Parse( input.ReadString() ) );
        } else {
          valueInstance = (System.IntPtr)( Int64.Parse( input.ReadString() ) );
        }
      } else if ( valueInstanceType == typeof( sbyte )) {
        valueInstance = SByte.Parse( input.ReadString(), NumberStyles.Integer, numberFormat );
      } else if ( valueInstanceType == typeof( ushort )) {
        valueInstance = UInt16.Parse( input.ReadString(), NumberStyles.Integer, numberFormat );
      } else if ( valueInstanceType == typeof( uint )) {
        valueInstance = UInt32.Parse( input.ReadString(), NumberStyles.Integer, numberFormat );
      } else if ( valueInstanceType == typeof( ulong )) {
        valueInstance = UInt64.Parse( input.ReadString(), NumberStyles.Integer, numberFormat );
      } else if ( valueInstanceType == typeof( UIntPtr )) {
        if ( UIntPtr.Size == 4 ) {
          valueInstance = (UIntPtr)( UInt32.Parse( input.ReadString() ) );
        } else {
          valueInstance = (UIntPtr)( UInt64.Parse( input.ReadString() ) );
        }
      } else { // Otherwise deserialize instance recursively
        // Recursion expects the reader on a nested type element, which Serialize writes for struct
        // and class values.
        valueInstance = Deserialize( input );
      }

      // Converts the result to the enum type whichever branch produced it.
      if ( type.IsEnum ) {
        valueInstance = Enum.ToObject( type, valueInstance );
      }

      return valueInstance;
    }

    /// <summary>
    /// Finds a field given its name.
    /// </summary>
    /// <param name="fieldName">The name of the field to find.</param>
    /// <param name="fieldInfos">The <see cref="System.Reflection.FieldInfo"/> instances to search.</param>
    /// <returns>The <see cref="System.Reflection.FieldInfo"/> of the located field.</returns>
    static private System.Reflection.FieldInfo FindField(string fieldName, System.Reflection.FieldInfo[] fieldInfos) {
      // Searches in order by exact name and returns null when the name is absent.
      for ( int i = 0; i < fieldInfos.Length; i++ ) {
        if ( fieldInfos[ i ].Name == fieldName ) return fieldInfos[ i ];
      }
      return null;
    }
  }
}
