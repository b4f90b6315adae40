// Stand-in for Xamarin.Forms.Core type converters (TypeConverter, Color/Thickness/GridLength/LayoutOptions/Font/Keyboard/ImageSource converters) and the value conversion the bindings and the XAML loader share.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type)
        {
            ConverterTypeName = type.AssemblyQualifiedName;
        }

        public TypeConverterAttribute(string typeName)
        {
            ConverterTypeName = typeName;
        }

        public string ConverterTypeName { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class TypeConverter
    {
        /// <summary>
        /// This is abstract in the stub, with no CanConvertFrom or ConvertFrom members, whereas in
        /// Xamarin.Forms ConvertFromInvariantString is virtual and sits alongside the older
        /// ConvertFrom overloads.
        /// </summary>
        public abstract object ConvertFromInvariantString(string value);

        /// <summary>The public static field or property <paramref name="name"/> (optionally written "Type.Name") of type T.</summary>
        internal static T StaticMember<T>(string name)
        {
            var text = (name ?? "").Trim();
            if (text.StartsWith(typeof(T).Name + ".", StringComparison.Ordinal))
            {
                text = text.Substring(typeof(T).Name.Length + 1);
            }
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            var value = typeof(T).GetField(text, flags)?.GetValue(null) ?? typeof(T).GetProperty(text, flags)?.GetValue(null);
            return value is T found ? found : throw new InvalidOperationException($"Cannot convert \"{name}\" into {typeof(T).FullName}");
        }

        internal static double Number(string text) => double.Parse(text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture);
    }

    /// <summary>"#RGB", "#ARGB", "#RRGGBB", "#AARRGGBB" or a color name ("Red", "Color.Red").</summary>
    public class ColorTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            // Only "#" hex strings and named static colors are accepted here, while the
            // Xamarin.Forms ColorTypeConverter also parses functional forms such as "rgb(...)",
            // "rgba(...)", "hsl(...)" and "hsla(...)"; those strings reach StaticMember here and
            // throw.
            var color = value != null && value.Trim().StartsWith("#", StringComparison.Ordinal) ? Color.FromHex(value) : Color.Default;
            return color.IsDefault ? StaticMember<Color>(value) : color;
        }
    }

    /// <summary>"uniform", "horizontal,vertical" or "left,top,right,bottom".</summary>
    public class ThicknessTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var n = (value ?? "").Split(',').Select(Number).ToArray();
            return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : n.Length == 4 ? new Thickness(n[0], n[1], n[2], n[3])
                : throw new InvalidOperationException($"Cannot convert \"{value}\" into Xamarin.Forms.Thickness");
        }
    }

    public class LayoutOptionsConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => StaticMember<LayoutOptions>(value);
    }

    /// <summary>"Auto", "*", "2*" or an absolute size.</summary>
    public class GridLengthTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var text = (value ?? "").Trim();
            if (text.Equals("auto", StringComparison.OrdinalIgnoreCase))
            {
                return GridLength.Auto;
            }
            if (text.EndsWith("*", StringComparison.Ordinal))
            {
                return text == "*" ? GridLength.Star : new GridLength(Number(text.TrimEnd('*')), GridUnitType.Star);
            }
            return new GridLength(Number(text));
        }
    }

    /// <summary>"Bold", "Italic", "Bold,Italic" (also with | or spaces), "None".</summary>
    public class FontAttributesConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            return (value ?? "").Split(',', '|', ' ').Where(p => p.Length > 0)
                .Aggregate(FontAttributes.None, (all, part) => all | (FontAttributes)Enum.Parse(typeof(FontAttributes), part, true));
        }
    }

    /// <summary>A number, or a NamedSize ("Large", "NamedSize.Large") through Device.GetNamedSize.</summary>
    public class FontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var text = (value ?? "").Trim();
            if (double.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var size))
            {
                return size;
            }
            text = text.StartsWith("NamedSize.", StringComparison.Ordinal) ? text.Substring(10) : text;
            return Device.GetNamedSize((NamedSize)Enum.Parse(typeof(NamedSize), text, true), typeof(Label));
        }
    }

    public class KeyboardTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => StaticMember<Keyboard>(value);
    }

    /// <summary>A file name: a FileImageSource.</summary>
    public sealed class ImageSourceConverter : TypeConverter
    {
        /// <summary>
        /// Every non-null string becomes a file source in this stub, and null gives null, whereas
        /// the Xamarin.Forms ImageSourceConverter turns an absolute non-file URI such as an http
        /// address into a UriImageSource and throws InvalidOperationException for null.
        /// </summary>
        public override object ConvertFromInvariantString(string value) => value == null ? null : ImageSource.FromFile(value);
    }

    public sealed class FileImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => value == null ? null : (FileImageSource)ImageSource.FromFile(value);
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>Value conversion used by bindings, setters and the XAML loader: type converters, enums, numbers, implicit operators.</summary>
    public static class TypeConversion
    {
        private static readonly Dictionary<string, object> _converters = new Dictionary<string, object>();

        public static bool TryConvert(object value, Type targetType, out object result)
        {
            return TryConvert(value, targetType, null, out result);
        }

        /// <summary>Like TryConvert; a [TypeConverter] on <paramref name="member"/> (e.g. Label.FontSize) wins for strings.</summary>
        public static bool TryConvert(object value, Type targetType, MemberInfo member, out object result)
        {
            result = value;
            if (targetType == null || targetType == typeof(object))
            {
                return true;
            }
            if (value == null)
            {
                return !targetType.IsValueType || Nullable.GetUnderlyingType(targetType) != null;
            }
            if (targetType.IsInstanceOfType(value))
            {
                return true;
            }
            var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            try
            {
                if (type.IsInstanceOfType(value))
                {
                    return true;
                }
                if (value is string text)
                {
                    var converter = FindConverter(member) ?? FindConverter(type);
                    if (converter != null)
                    {
                        result = Invoke(converter, text);
                        return result == null || type.IsInstanceOfType(result) || TryConvert(result, type, out result);
                    }
                    if (type.IsEnum)
                    {
                        result = Enum.Parse(type, text.Replace('|', ',').Trim(), true);
                        return true;
                    }
                    if (type == typeof(TimeSpan))
                    {
                        result = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                        return true;
                    }
                    if (type == typeof(Uri))
                    {
                        result = new Uri(text, UriKind.RelativeOrAbsolute);
                        return true;
                    }
                    if (type == typeof(Guid))
                    {
                        result = Guid.Parse(text);
                        return true;
                    }
                }
                if (type == typeof(string))
                {
                    result = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
                    return true;
                }
                var implicitOperator = FindImplicit(value.GetType(), type);
                if (implicitOperator != null)
                {
                    result = implicitOperator.Invoke(null, new[] { value });
                    return true;
                }
                if (type.IsEnum && value is IConvertible)
                {
                    result = Enum.ToObject(type, value);
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
            }
            result = null;
            return false;
        }

        /// <summary>Converts for a bindable property, honouring a [TypeConverter] on its CLR property or static Get accessor.</summary>
        public static bool TryConvertForProperty(object value, BindableProperty property, out object result)
        {
            var declaring = property.DeclaringType;
            MemberInfo member = declaring?.GetProperty(property.PropertyName, BindingFlags.Public | BindingFlags.Instance)
                ?? (MemberInfo)declaring?.GetMethod("Get" + property.PropertyName, BindingFlags.Public | BindingFlags.Static);
            return TryConvert(value, property.ReturnType, member, out result);
        }

        private static object FindConverter(MemberInfo member)
        {
            if (member == null)
            {
                return null;
            }
            string name = null;
            foreach (var attribute in member.GetCustomAttributes(true))
            {
                if (attribute is TypeConverterAttribute forms)
                {
                    name = forms.ConverterTypeName;
                }
                else if (attribute is System.ComponentModel.TypeConverterAttribute component)
                {
                    name = component.ConverterTypeName;
                }
            }
            if (name == null)
            {
                return null;
            }
            lock (_converters)
            {
                if (!_converters.TryGetValue(name, out var converter))
                {
                    var type = Type.GetType(name) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name.Split(',')[0])).FirstOrDefault(t => t != null);
                    converter = type == null ? null : Activator.CreateInstance(type);
                    _converters[name] = converter;
                }
                return converter;
            }
        }

        private static object Invoke(object converter, string text)
        {
            if (converter is TypeConverter forms)
            {
                return forms.ConvertFromInvariantString(text);
            }
            return ((System.ComponentModel.TypeConverter)converter).ConvertFromInvariantString(text);
        }

        private static MethodInfo FindImplicit(Type from, Type to)
        {
            foreach (var type in new[] { to, from })
            {
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if ((method.Name == "op_Implicit" || method.Name == "op_Explicit") && method.ReturnType == to)
                    {
                        var parameters = method.GetParameters();
                        if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(from))
                        {
                            return method;
                        }
                    }
                }
            }
            return null;
        }
    }
}
