using SkiaSharp;

namespace Questionnaire.Core.Tranforms
{
    // A picture placed into the rectangle the user dragged out (UPLOAD / TAKE_PHOTO); a mere tap places it at its
    // own size.
    public class TouchManipulationBitmap : TouchManipulationObject
    {
        private SKRect _rect;

        public TouchManipulationBitmap(SKBitmap bitmap, int index, SKRect rect) : base(index)
        {
            Bitmap = bitmap;
            // A drag under 2 pixels in either direction counts as a tap, and the bitmap is placed
            // at its own size from the rect's Left/Top. Example: a tap at (50,80) with a 400×300
            // bitmap gives (50,80,450,380). Otherwise the standardized rect is used, so dragging
            // toward the top-left works too.
            _rect = rect.Standardized.Width < 2 || rect.Standardized.Height < 2
                ? SKRect.Create(rect.Left, rect.Top, bitmap.Width, bitmap.Height)
                : rect.Standardized;
        }

        public SKBitmap Bitmap { get; }

        public SKRect SelectionRect => _rect;

        // The picture encoded for storage (a blob that SKImage.FromEncodedData reads back).
        public byte[] GetBitmapBytes
        {
            get
            {
                // JPEG at quality 90, re-encoded on every read.
                using (var data = Bitmap.Encode(SKEncodedImageFormat.Jpeg, 90))
                {
                    return data.ToArray();
                }
            }
        }

        protected override SKRect Bounds => _rect;

        public override void Paint(SKCanvas canvas)
        {
            canvas.DrawBitmap(Bitmap, _rect);
        }

        protected override void Transform(SKMatrix matrix)
        {
            // The bitmap is drawn stretched into the mapped rect, which is the bounding box of the
            // transformed corners.
            _rect = matrix.MapRect(_rect);
        }
    }
}
