/*
 * Converts objects to and from XElement trees using XmlSerializer, with XmlSerializerFactory
 * supplying one cached serializer per type for both directions. Serialize reports failures as an
 * Error element, while Deserialize reports them as null.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using ZalbeLio.Helpers;

namespace ZalbeLio.Extensions {

  /// <summary>Simple class to StringList with serialization so that I don't need to write the name twice!</summary>
  public class StringListWithSerialization : List<string> { }

  public static class SerializationExtensions {
    public static XElement Serialize(object source) {
      if (source == null) return null;
      try {
        var serializer = XmlSerializerFactory.GetSerializerFor(source.GetType());
        var doc = new XDocument();
        using (var writer = doc.CreateWriter()) {
          // Mapping the empty prefix to the empty namespace keeps the default xsi and xsd
          // declarations off the root element.
          serializer.Serialize(writer, source, new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, string.Empty) }));
        }

        return doc.Document != null ? doc.Document.Root : new XElement("Error", "Document Missing");
      } catch (Exception e) {
        HelperFunctions.DebugLine(e.ToString());
        // Failures are logged and returned as an Error element, so callers get an element instead
        // of an exception.
        return new XElement("Error", e.ToString());
      }
    }

    public static T Deserialize<T>(XElement source) where T : class => (T)Deserialize(source, typeof(T));

    public static object Deserialize(XElement source, Type t) {
      try {
        var serializer = XmlSerializerFactory.GetSerializerFor(t);
        using (var reader = source.CreateReader()) {
          return serializer.Deserialize(reader);
        }
      } catch {
        // Any failure yields null, which Deserialize<T> then casts through to a null T.
        return null;
      }
    }
  }

  public static class XmlSerializerFactory {
    private static readonly Dictionary<Type, XmlSerializer> Serializers = new Dictionary<Type, XmlSerializer>();

    public static XmlSerializer GetSerializerFor(Type typeOfT) {
      // Returns the cached serializer when one exists; otherwise it builds one, stores it and
      // returns it.
      if (Serializers.ContainsKey(typeOfT)) return Serializers[typeOfT];
      var serializer = XmlSerializer.FromTypes(new[] { typeOfT })[0];
      if (!Serializers.ContainsKey(typeOfT) && !Serializers.ContainsValue(serializer))
        Serializers.Add(typeOfT, serializer);
      return Serializers[typeOfT];
    }
  }
}
