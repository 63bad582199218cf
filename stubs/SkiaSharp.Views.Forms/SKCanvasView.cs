// Stand-in for the SkiaSharp.Views.Forms package: SKCanvasView and its renderer's part.
// Invalidating draws for real: PaintSurface paints a raster SKSurface of the view's size, and the
// drawn image is kept in LastSnapshot. The host delivers touches with SendTouch.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents { get; set; }

        /// <summary>
        /// The image of the last drawing, or null before the view was first drawn.
        /// </summary>
        public SKImage LastSnapshot { get; private set; }

        public void InvalidateSurface()
        {
            var width = (int)(Width > 0 ? Width : WidthRequest);
            var height = (int)(Height > 0 ? Height : HeightRequest);
            if (width <= 0 || height <= 0)
            {
                return;
            }

            var info = new SKImageInfo(width, height);
            using (var surface = SKSurface.Create(info))
            {
                surface.Canvas.Clear();
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
                LastSnapshot?.Dispose();
                LastSnapshot = surface.Snapshot();
            }
        }

        /// <summary>
        /// A touch from the screen: raises Touch when EnableTouchEvents is set.
        /// </summary>
        public void SendTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents)
            {
                OnTouch(e);
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        protected virtual void OnTouch(SKTouchEventArgs e)
        {
            Touch?.Invoke(this, e);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }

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

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location, bool inContact)
        {
            Id = id;
            ActionType = type;
            Location = location;
            InContact = inContact;
        }

        public long Id { get; }

        public SKTouchAction ActionType { get; }

        public SKPoint Location { get; }

        public bool InContact { get; }

        public bool Handled { get; set; }
    }

    public enum SKTouchAction
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Cancelled,
        Exited
    }
}
