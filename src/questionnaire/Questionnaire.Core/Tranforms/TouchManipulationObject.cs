using System.Collections.Generic;
using Questionnaire.Core.TouchTracking;
using SkiaSharp;

namespace Questionnaire.Core.Tranforms
{
    // An element drawn on a canvas answer that the PAN tool can drag. Each finger's last point is kept; a Moved step
    // translates the element by the distance since that point, so its stored geometry (what CanvasViewModel saves)
    // is always where it is drawn, and HitTest tests that geometry.
    public abstract class TouchManipulationObject
    {
        private readonly Dictionary<long, SKPoint> _touches = new Dictionary<long, SKPoint>();

        protected TouchManipulationObject(int index)
        {
            Index = index;
        }

        public int Index { get; }

        // Where the element is on the canvas, in canvas pixels.
        protected abstract SKRect Bounds { get; }

        public virtual bool HitTest(SKPoint location)
        {
            return Bounds.Contains(location);
        }

        public abstract void Paint(SKCanvas canvas);

        // location: the finger in canvas pixels; pixelLocation: the same point as Helpers.ConvertToPixel gives it.
        public void ProcessTouchEvent(long id, TouchActionType type, SKPoint location, SKPoint pixelLocation)
        {
            switch (type)
            {
                case TouchActionType.Pressed:
                    _touches[id] = location;
                    break;
                case TouchActionType.Moved:
                    if (_touches.TryGetValue(id, out var previous))
                    {
                        Transform(SKMatrix.CreateTranslation(location.X - previous.X, location.Y - previous.Y));
                        _touches[id] = location;
                    }
                    break;
                case TouchActionType.Released:
                case TouchActionType.Cancelled:
                    _touches.Remove(id);
                    break;
            }
        }

        protected abstract void Transform(SKMatrix matrix);

        protected static SKPaint StrokePaint(SKColor color, float width)
        {
            return new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = color,
                StrokeWidth = width,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                IsAntialias = true
            };
        }
    }
}
