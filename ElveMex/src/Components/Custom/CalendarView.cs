/*
 * Draws one day's hours as a ring of wedges around a centre disc and toggles an hour when its
 * wedge is tapped. OnPaintSurface works out the centre and the ring's radii on each paint and
 * keeps them in fields, and OnTouch hit-tests taps against that last geometry. A new Hours or
 * Range value repaints through Redraw. A tap changes the bound dictionary in place, which raises
 * no property change, so OnTouch asks for the repaint itself.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace ElveMex.Components.Custom
{
    /// <summary>
    /// One day of the program as a clock: a ring of one segment per hour of Range, starting at the
    /// top and running clockwise, coloured by Hours (hour to heating permitted). A tap on a segment
    /// toggles that hour in Hours itself.
    /// </summary>
    public class CalendarView : SKCanvasView
    {
        /// <summary>
        /// Null by default; while null, every wedge draws as off and taps are ignored.
        /// </summary>
        public static readonly BindableProperty HoursProperty = BindableProperty.Create(nameof(Hours), typeof(Dictionary<int, bool>), typeof(CalendarView), null, propertyChanged: Redraw);
        /// <summary>
        /// The default is the whole day, 24 wedges of 15° each.
        /// </summary>
        public static readonly BindableProperty RangeProperty = BindableProperty.Create(nameof(Range), typeof(Interval<int>), typeof(CalendarView), new Interval<int>(0, 24), propertyChanged: Redraw);

        public Dictionary<int, bool> Hours
        {
            get => (Dictionary<int, bool>)GetValue(HoursProperty);
            set => SetValue(HoursProperty, value);
        }

        /// <summary>
        /// The hours shown, from Start to End excluded: 0-12, 12-24 or 0-24.
        /// </summary>
        public Interval<int> Range
        {
            get => (Interval<int>)GetValue(RangeProperty);
            set => SetValue(RangeProperty, value);
        }

        /// <summary>
        /// Geometry of the last paint, read by OnTouch to find which wedge a tap is on.
        /// </summary>
        float cx, cy, inner, outer;

        public CalendarView()
        {
            EnableTouchEvents = true;
        }

        static void Redraw(BindableObject bindable, object oldValue, object newValue)
        {
            ((CalendarView)bindable).InvalidateSurface();
        }

        static SKColor GetColor(string key)
        {
            // The resource is read as a Xamarin Color and turned into an SKColor through its hex
            // text.
            return SKColor.Parse(((Color)Application.Current.Resources[key]).ToHex());
        }

        bool IsOn(int hour)
        {
            // An hour missing from the dictionary counts as off, the same as false.
            return Hours != null && Hours.TryGetValue(hour, out bool on) && on;
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);
            var canvas = e.Surface.Canvas;
            // Example: a 300 by 200 view gives size 200, so outer is 98 and inner is 68.6.
            float size = Math.Min(e.Info.Width, e.Info.Height);
            cx = e.Info.Width / 2f;
            cy = e.Info.Height / 2f;
            outer = size / 2 - 2;
            inner = outer * 0.7f;
            // Example: the range 12 to 24 gives 12 wedges, so sweep is 30°.
            int count = Range.End - Range.Start;
            if (count <= 0 || outer <= 0)
            {
                return;
            }
            float sweep = 360f / count;

            using (var fill = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill })
            using (var border = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 1, Color = SKColors.Gray })
            {
                for (int i = 0; i < count; i++)
                {
                    // SkiaSharp angles start on the right; -90 puts the first hour on top.
                    float start = -90 + i * sweep;
                    using (var path = new SKPath())
                    {
                        // The outer arc runs clockwise and starts a new contour, and the inner arc
                        // comes back the other way, so each path is one closed wedge of the ring.
                        path.ArcTo(new SKRect(cx - outer, cy - outer, cx + outer, cy + outer), start, sweep, true);
                        path.ArcTo(new SKRect(cx - inner, cy - inner, cx + inner, cy + inner), start + sweep, -sweep, false);
                        path.Close();
                        fill.Color = GetColor(IsOn(Range.Start + i) ? "CalendarViewSegmentActive" : "CalendarViewSegmentInactive");
                        canvas.DrawPath(path, fill);
                        canvas.DrawPath(path, border);
                    }
                }

                fill.Color = GetColor("CalendarViewCenterItemBackground");
                // The disc sits 2 pixels inside the ring, so the wedges' inner borders stay
                // visible.
                canvas.DrawCircle(cx, cy, inner - 2, fill);

                fill.Color = GetColor("CalendarViewLabelText");
                fill.TextAlign = SKTextAlign.Center;
                fill.TextSize = size / 18;
                for (int i = 0; i < count; i++)
                {
                    int hour = Range.Start + i;
                    // Twelve hours are written as on a clock face, 12 then 1 to 11.
                    int label = count == 12 ? (hour % 12 == 0 ? 12 : hour % 12) : hour;
                    double radians = Utils.ToRadians(-90 + i * sweep);
                    // Labels go on the disc at 82% of the inner radius, and the text-size third
                    // lowers the baseline so the text sits about centred on that point.
                    float r = inner * 0.82f;
                    canvas.DrawText(label.ToString(), cx + r * (float)Math.Cos(radians), cy + r * (float)Math.Sin(radians) + fill.TextSize / 3, fill);
                }
            }
        }

        protected override void OnTouch(SKTouchEventArgs e)
        {
            base.OnTouch(e);
            int count = Range.End - Range.Start;
            if (e.ActionType != SKTouchAction.Pressed || Hours == null || count <= 0)
            {
                return;
            }
            double distance = Math.Sqrt(Math.Pow(e.Location.X - cx, 2) + Math.Pow(e.Location.Y - cy, 2));
            // Only a press inside the ring itself counts, not one on the disc or outside it.
            if (distance < inner || distance > outer)
            {
                return;
            }
            // Utils angles have 90 on top and grow clockwise, so the hour counts from the top.
            double fromTop = Utils.Modulo(Utils.PointOnCircleToAngle(cx, cy, e.Location.X, e.Location.Y) - 90, 360);
            // Example: with Range 0 to 24, fromTop 95° gives 95 / 15 = 6.33, so hour 6. The Min
            // keeps a result that rounds up to count on the last wedge.
            int hour = Range.Start + Math.Min((int)(fromTop / (360.0 / count)), count - 1);
            // A missing hour is added as on.
            Hours[hour] = !IsOn(hour);
            e.Handled = true;
            // The in-place edit raises no change, so the repaint is asked for here.
            InvalidateSurface();
        }
    }
}
