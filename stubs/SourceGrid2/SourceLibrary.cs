/*
 * Stands in for SourceGrid2 / SourceLibrary, which no registry serves. SourceLibrary's parts: a
 * date-time converter with a display format and exact parse formats, the validator that turns
 * edited text into a value through a TypeConverter, and content alignment with the placing of a
 * box inside a rectangle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace SourceLibrary.ComponentModel.Converter {

  /// <summary>
  /// Shows a DateTime in one format and reads text only in the parse formats, with the given
  /// styles, in the culture asked for or else the current one.
  /// </summary>
  public class DateTimeTypeConverter: TypeConverter {
    private readonly string format;
    private readonly string[] parseFormats;
    private readonly DateTimeStyles styles;

    public DateTimeTypeConverter(string format, string[] parseFormats, DateTimeStyles styles) {
      this.format = format;
      this.parseFormats = parseFormats;
      this.styles = styles;
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
      return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture,
      object value) {
      string text = value as string;
      if(text == null) {
        return base.ConvertFrom(context, culture, value);
      }
      return DateTime.ParseExact(text, parseFormats, culture ?? CultureInfo.CurrentCulture, styles);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
      Type destinationType) {
      if(destinationType == typeof(string) && value is DateTime) {
        return ((DateTime)value).ToString(format, culture ?? CultureInfo.CurrentCulture);
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }
  }
}

namespace SourceLibrary.ComponentModel.Validator {

  // Converts between values of a type and text through a TypeConverter, in the current culture.
  public class ValidatorTypeConverter {
    public ValidatorTypeConverter(Type valueType) {
      ValueType = valueType;
      TypeConverter = TypeDescriptor.GetConverter(valueType);
    }

    public Type ValueType { get; private set; }
    public TypeConverter TypeConverter { get; set; }

    public string ValueToString(object value) {
      return value == null ? "" :
        TypeConverter.ConvertToString(null, CultureInfo.CurrentCulture, value);
    }

    /// <summary>
    /// False, with value null, when the converter rejects the text. Converters report that with
    /// different exception types, plain Exception among them, so any exception counts.
    /// </summary>
    public bool TryStringToValue(string text, out object value) {
      try {
        value = TypeConverter.ConvertFromString(null, CultureInfo.CurrentCulture, text);
        return true;
      } catch(Exception) {
        value = null;
        return false;
      }
    }
  }
}

namespace SourceLibrary.Drawing {

  // Where content sits in a rectangle; the values match System.Drawing.ContentAlignment.
  public enum ContentAlignment {
    TopLeft = 0x001, TopCenter = 0x002, TopRight = 0x004,
    MiddleLeft = 0x010, MiddleCenter = 0x020, MiddleRight = 0x040,
    BottomLeft = 0x100, BottomCenter = 0x200, BottomRight = 0x400
  }

  public static class AlignUtility {
    // The top-left corner that places a box of the given size in the area at the alignment.
    public static Point Place(Size size, Rectangle area, ContentAlignment alignment) {
      int a = (int)alignment;
      int x = (a & 0x111) != 0 ? area.Left :
        (a & 0x222) != 0 ? area.Left + (area.Width - size.Width) / 2 : area.Right - size.Width;
      int y = a < 0x010 ? area.Top :
        a < 0x100 ? area.Top + (area.Height - size.Height) / 2 : area.Bottom - size.Height;
      return new Point(x, y);
    }
  }
}
