using SkiaSharp;

namespace Questionnaire.Core.Tranforms
{
    // A free-hand line drawn with the DRAW tool.
    public class TouchManipulationPath : TouchManipulationObject
    {
        public TouchManipulationPath(SKPath path, int index, SKColor stokeColor, float stokeWidth) : base(index)
        {
            Path = path;
            StokeColor = stokeColor;
            StokeWidth = stokeWidth;
        }

        public SKPath Path { get; }

        public SKColor StokeColor { get; }

        public float StokeWidth { get; }

        // The line's box widened so that a finger near a thin line still hits it.
        protected override SKRect Bounds
        {
            get
            {
                var bounds = Path.Bounds;
                var margin = System.Math.Max(StokeWidth, 12f);
                bounds.Inflate(margin, margin);
                return bounds;
            }
        }

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = StrokePaint(StokeColor, StokeWidth))
            {
                canvas.DrawPath(Path, paint);
            }
        }

        protected override void Transform(SKMatrix matrix)
        {
            Path.Transform(matrix);
        }
    }
}
