/*
 * A text element on a canvas answer, kept as a base-line start point. Bounds measures the text
 * with a default-typeface SKFont of FontSize, so hit tests cover the glyph box. Transform moves
 * only that point, so dragging relocates the text without changing its size.
 */
using SkiaSharp;

namespace Questionnaire.Core.Tranforms
{
    // A text written with the TEXT tool; (XCoord, YCoord) is the start of its base line.
    public class TouchManipulationText : TouchManipulationObject
    {
        public TouchManipulationText(string text, int index, SKPoint location, SKColor textColor, float fontSize) : base(index)
        {
            // Null becomes empty, so measuring and drawing never get null.
            Text = text ?? string.Empty;
            XCoord = location.X;
            YCoord = location.Y;
            TextColor = textColor;
            FontSize = fontSize;
        }

        public string Text { get; }

        public float FontSize { get; }

        public SKColor TextColor { get; }

        public float XCoord { get; private set; }

        public float YCoord { get; private set; }

        protected override SKRect Bounds
        {
            get
            {
                using (var font = new SKFont(SKTypeface.Default, FontSize))
                {
                    var width = font.MeasureText(Text);
                    font.GetFontMetrics(out var metrics);
                    // Skia's Ascent is negative and Descent positive: YCoord 100, ascent -15 and
                    // descent 4 give a box from 85 to 104.
                    return new SKRect(XCoord, YCoord + metrics.Ascent, XCoord + width, YCoord + metrics.Descent);
                }
            }
        }

        public override void Paint(SKCanvas canvas)
        {
            using (var font = new SKFont(SKTypeface.Default, FontSize))
            using (var paint = new SKPaint { Color = TextColor, IsAntialias = true })
            {
                canvas.DrawText(Text, XCoord, YCoord, SKTextAlign.Left, font, paint);
            }
        }

        protected override void Transform(SKMatrix matrix)
        {
            var point = matrix.MapPoint(XCoord, YCoord);
            XCoord = point.X;
            YCoord = point.Y;
        }
    }
}
