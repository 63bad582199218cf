// Stand-in for the Microcharts package: the chart base class, its entries and BarChart, with the
// members that TMWChart, TMWChartV2, TMWChartV3 and the pages use. Charts draw with SkiaSharp and
// are drawn complete (no animation). Setting a drawing property raises Invalidated.
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public class ChartEntry
    {
        public ChartEntry(float value)
        {
            Value = value;
        }

        public float Value { get; }

        public string Label { get; set; }

        public string ValueLabel { get; set; }

        public SKColor Color { get; set; } = SKColors.Black;

        public SKColor ValueLabelColor { get; set; } = SKColors.Black;
    }

    public abstract class Chart
    {
        IEnumerable<ChartEntry> entries = new ChartEntry[0];
        float margin = 20;
        float labelTextSize = 16;
        SKColor labelColor = SKColors.Gray;
        SKColor backgroundColor = SKColors.White;
        SKTypeface typeface;
        float? maxValue;

        /// <summary>
        /// Raised when a property that changes the drawing is set.
        /// </summary>
        public event EventHandler Invalidated;

        public IEnumerable<ChartEntry> Entries
        {
            get => entries;
            set => Set(ref entries, value);
        }

        public float Margin
        {
            get => margin;
            set => Set(ref margin, value);
        }

        public float LabelTextSize
        {
            get => labelTextSize;
            set => Set(ref labelTextSize, value);
        }

        public SKColor LabelColor
        {
            get => labelColor;
            set => Set(ref labelColor, value);
        }

        public SKColor BackgroundColor
        {
            get => backgroundColor;
            set => Set(ref backgroundColor, value);
        }

        public SKTypeface Typeface
        {
            get => typeface;
            set => Set(ref typeface, value);
        }

        /// <summary>
        /// The largest entry value (0 at least) unless set. Charts set it while drawing, so setting
        /// it does not invalidate.
        /// </summary>
        public float MaxValue
        {
            get => maxValue ?? Math.Max(0, Entries.Select(x => x.Value).DefaultIfEmpty().Max());
            set => maxValue = value;
        }

        /// <summary>
        /// The smallest entry value (0 at most), so bars grow from the zero line.
        /// </summary>
        public float MinValue => Math.Min(0, Entries.Select(x => x.Value).DefaultIfEmpty().Min());

        /// <summary>
        /// Charts are drawn complete here: there is no animation.
        /// </summary>
        public float AnimationProgress => 1;

        public void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(BackgroundColor);
            DrawContent(canvas, width, height);
        }

        public abstract void DrawContent(SKCanvas canvas, int width, int height);

        protected void Set<T>(ref T field, T value)
        {
            field = value;
            Invalidated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The helpers of vertical bar charts; subclasses draw the content.
    /// </summary>
    public abstract class BarChart : Chart
    {
        Orientation labelOrientation;
        byte barAreaAlpha = 32;

        public Orientation LabelOrientation
        {
            get => labelOrientation;
            set => Set(ref labelOrientation, value);
        }

        public byte BarAreaAlpha
        {
            get => barAreaAlpha;
            set => Set(ref barAreaAlpha, value);
        }

        protected SKRect[] MeasureLabels(string[] labels)
        {
            using (var paint = new SKPaint { TextSize = LabelTextSize, Typeface = Typeface })
            {
                return labels.Select(text =>
                {
                    var rect = new SKRect();
                    if (!string.IsNullOrEmpty(text))
                    {
                        paint.MeasureText(text, ref rect);
                    }
                    return rect;
                }).ToArray();
            }
        }

        /// <summary>
        /// The y of the zero line in an item area of the given height that starts at headerHeight.
        /// </summary>
        protected float CalculateYOrigin(float itemHeight, float headerHeight)
        {
            var range = MaxValue - MinValue;
            return range > 0 ? headerHeight + MaxValue / range * itemHeight : headerHeight + itemHeight;
        }

        protected void DrawBarAreas(SKCanvas canvas, SKPoint[] points, SKSize itemSize, float headerHeight)
        {
            for (int i = 0; i < points.Length; i++)
            {
                var alpha = (byte)(BarAreaAlpha * AnimationProgress);
                using (var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = Entries.ElementAt(i).Color.WithAlpha(alpha) })
                {
                    canvas.DrawRect(SKRect.Create(points[i].X - itemSize.Width / 2, headerHeight, itemSize.Width, itemSize.Height), paint);
                }
            }
        }

        /// <summary>
        /// A bar chart marks no points: its bars are the marks.
        /// </summary>
        protected void DrawPoints(SKCanvas canvas, SKPoint[] points)
        {
        }
    }
}
