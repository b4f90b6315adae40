// Stand-in for SkiaSharp.Views.Forms (SKCanvasView, SKPaintSurfaceEventArgs): the view paints on a real raster SKSurface
// of its laid-out size (its requested size, 1080 x 1080 when none, once it is on a page); InvalidateSurface repaints on the main loop.
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        private SKSurface _surface;
        private SKImageInfo _info;
        private int _queued;

        public SKCanvasView()
        {
            SizeChanged += (sender, e) => InvalidateSurface();
        }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        // The size of the drawing surface in pixels.
        public SKSize CanvasSize => new SKSize(_info.Width, _info.Height);

        public void InvalidateSurface()
        {
            if (Interlocked.Exchange(ref _queued, 1) == 0)
            {
                HostLoop.Post(Paint);
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null && Width <= 0)
            {
                // Giving the view a size when it joins a page is this stub's own step; the real
                // SKCanvasView gets its bounds from the page's layout pass.
                SetBounds(new Rectangle(0, 0, WidthRequest > 0 ? WidthRequest : 1080, HeightRequest > 0 ? HeightRequest : 1080));
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        private void Paint()
        {
            Interlocked.Exchange(ref _queued, 0);
            var width = Width > 0 ? (int)Math.Ceiling(Width) : 1080;
            var height = Height > 0 ? (int)Math.Ceiling(Height) : 1080;
            if (_surface == null || _info.Width != width || _info.Height != height)
            {
                _surface?.Dispose();
                _info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
                // The surface is an off-screen raster kept between paints and rebuilt only when
                // the size changes, unlike the real view, which paints into an on-screen platform
                // view.
                _surface = SKSurface.Create(_info);
            }
            OnPaintSurface(new SKPaintSurfaceEventArgs(_surface, _info));
            _surface.Canvas.Flush();
        }
    }
}
