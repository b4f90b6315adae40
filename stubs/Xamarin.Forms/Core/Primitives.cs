// Stand-in for Xamarin.Forms.Core value types and enums (Color, Thickness, LayoutOptions, GridLength, Point/Size/Rectangle, Keyboard...).
using System;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms
{
    [TypeConverter(typeof(ColorTypeConverter))]
    public readonly record struct Color
    {
        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r);
            G = Clamp(g);
            B = Clamp(b);
            A = Clamp(a);
        }

        public static implicit operator System.Drawing.Color(Color color) => color.IsDefault ? System.Drawing.Color.Empty
            : System.Drawing.Color.FromArgb((int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));

        public static implicit operator Color(System.Drawing.Color color) => color.IsEmpty ? Default
            : FromRgba(color.R, color.G, color.B, color.A);

        public Color(double r, double g, double b) : this(r, g, b, 1)
        {
        }

        private Color(bool isDefault)
        {
            R = G = B = A = -1;
        }

        public static Color Default => new Color(true);

        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color Silver = FromRgb(192, 192, 192);
        public static readonly Color LightBlue = FromRgb(173, 216, 230);
        public static readonly Color LightSkyBlue = FromRgb(135, 206, 250);
        public static readonly Color Teal = FromRgb(0, 128, 128);
        public static readonly Color Orange = FromRgb(255, 165, 0);
        public static readonly Color LightYellow = FromRgb(255, 255, 224);
        public static readonly Color Yellow = FromRgb(255, 255, 0);
        public static readonly Color Navy = FromRgb(0, 0, 128);
        public static readonly Color Purple = FromRgb(128, 0, 128);

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => A < 0;

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);

        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255d, g / 255d, b / 255d, a / 255d);

        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);

        /// <summary>#RGB, #ARGB, #RRGGBB or #AARRGGBB (the leading # is optional).</summary>
        public static Color FromHex(string hex)
        {
            var h = (hex ?? "").Trim().TrimStart('#');
            if (h.Length == 3 || h.Length == 4)
            {
                h = string.Concat(h.Select(c => new string(c, 2)));
            }
            if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                return Default;
            }
            var a = h.Length == 8 ? (int)(value >> 24) & 0xFF : 255;
            return FromRgba((int)(value >> 16) & 0xFF, (int)(value >> 8) & 0xFF, (int)value & 0xFF, a);
        }

        public string ToHex() => IsDefault ? "Default" : "#" + Byte(A) + Byte(R) + Byte(G) + Byte(B);

        /// <summary>
        /// ToString gives the #AARRGGBB hex form here, or "Default" for the default color, unlike
        /// Xamarin.Forms, whose Color.ToString lists the A, R, G and B values together with hue,
        /// saturation and luminosity.
        /// </summary>
        public override string ToString() => ToHex();

        private static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        private static string Byte(double v) => ((int)Math.Round(v * 255)).ToString("X2");
    }

    [TypeConverter(typeof(ThicknessTypeConverter))]
    public record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

        public override string ToString() => FormattableString.Invariant($"{Left},{Top},{Right},{Bottom}");
    }

    public enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill
    }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public record struct LayoutOptions(LayoutAlignment Alignment, bool Expands)
    {
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        /// <summary>
        /// Xamarin.Forms also defines EndAndExpand beside these fields; this stub has no such
        /// field.
        /// </summary>
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public override string ToString() => Alignment + (Expands ? "AndExpand" : "");
    }

    public enum GridUnitType
    {
        Absolute,
        Star,
        Auto
    }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public readonly record struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            if (value < 0 || double.IsNaN(value))
            {
                throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
            }
            Value = value;
            GridUnitType = type;
        }

        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

        /// <summary>
        /// ToString gives forms such as "Auto", "2*" or "40" here, unlike Xamarin.Forms, whose
        /// GridLength.ToString joins the value and the unit type with a dot, as in "2.Star".
        /// </summary>
        public override string ToString() => GridUnitType == GridUnitType.Auto ? "Auto"
            : Value.ToString(CultureInfo.InvariantCulture) + (GridUnitType == GridUnitType.Star ? "*" : "");
    }

    public record struct Point(double X, double Y);

    public record struct Size(double Width, double Height);

    public record struct Rectangle(double X, double Y, double Width, double Height);

    public enum StackOrientation
    {
        Vertical,
        Horizontal
    }

    public enum ScrollToPosition
    {
        MakeVisible,
        Start,
        Center,
        End
    }

    [Flags]
    [TypeConverter(typeof(FontAttributesConverter))]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1,
        Italic = 2
    }

    public enum NamedSize
    {
        Default,
        Micro,
        Small,
        Medium,
        Large,
        Body,
        Header,
        Title,
        Subtitle,
        Caption
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End
    }

    public enum LineBreakMode
    {
        NoWrap,
        WordWrap,
        CharacterWrap,
        HeadTruncation,
        TailTruncation,
        MiddleTruncation
    }

    [Flags]
    public enum TextDecorations
    {
        None = 0,
        Underline = 1,
        Strikethrough = 2
    }

    public enum Aspect
    {
        AspectFit,
        AspectFill,
        Fill
    }

    public enum FlowDirection
    {
        MatchParent,
        LeftToRight,
        RightToLeft
    }

    public enum ListViewSelectionMode
    {
        None,
        Single
    }

    [TypeConverter(typeof(KeyboardTypeConverter))]
    [Flags]
    public enum KeyboardFlags
    {
        None = 0,
        CapitalizeSentence = 1,
        Spellcheck = 2,
        Suggestions = 4,
        CapitalizeWord = 8,
        CapitalizeCharacter = 16,
        CapitalizeNone = 32,
        All = -1,
    }

    public class Keyboard
    {
        private readonly string _name;

        internal Keyboard(string name)
        {
            _name = name;
        }

        public static Keyboard Plain { get; } = new Keyboard("Plain");
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Url { get; } = new Keyboard("Url");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");

        public static Keyboard Create(KeyboardFlags flags)
        {
            // The flags survive only as text in the name, unlike Xamarin.Forms, where Create
            // returns a CustomKeyboard that exposes the flags through its Flags property.
            return new Keyboard("Custom " + flags);
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
