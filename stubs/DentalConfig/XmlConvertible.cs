// Stand-in for the maker's DentalConfig library (not available): replaces the XML conversion
// interfaces that setting values implement, and the reflection-based deserialiser.
namespace DentalConfig;

using System;
using System.Xml;
using System.Xml.Serialization;

public enum XmlConvertibleWriteType
{
    NotApplicable,
    WriteXml,
    WriteObject,
}

public interface IXmlConvertible
{
    bool IsConvertible { get; }

    XmlConvertibleWriteType WriteType { get; }

    string GetObjectAsXML();

    void WriteObjectInNode(XmlElement node);
}

[AttributeUsage(AttributeTargets.Class)]
public class GenerateXmlSerializerIncludeAttribute : Attribute
{
}

public static class XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer
{
    /// <summary>
    /// The object of that type read from the reader's element, which serves as its root.
    /// </summary>
    public static object DeserializeXmlObjectDirect(Type type, XmlReader reader)
    {
        reader.MoveToContent();
        return new XmlSerializer(type, new XmlRootAttribute(reader.LocalName)).Deserialize(reader);
    }
}
