// Part of the stand-in for the outside RpsCommon library: the text form of one header or details
// field, shared by the .vcax header and the recording details XML.
using System.Globalization;
using System.Xml;

namespace RpsCommon.Idfs;

internal static class FieldText
{
    public static string Format(object value) => value switch
    {
        DateTime dateTime => XmlConvert.ToString(dateTime, XmlDateTimeSerializationMode.RoundtripKind),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? "",
    };

    public static object Parse(Type type, string text) =>
        type == typeof(string) ? text
        : type == typeof(DateTime) ? XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind)
        : type == typeof(Guid) ? Guid.Parse(text)
        : type.IsEnum ? Enum.Parse(type, text)
        : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
}
