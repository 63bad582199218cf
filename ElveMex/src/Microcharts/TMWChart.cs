/*
 * Draws a horizontal bar chart with one row per entry, entry labels in a left column and value
 * labels in a right column. DrawContent measures both label columns to find where the bar track
 * starts and how wide the right column is. From those it derives a row size and one point per
 * entry: X is where the bar ends and Y is the row centre. Bar areas, bars and both label sets are
 * all drawn from these same points.
 */
using Microcharts;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microcharts
{
    public class TMWChart : Chart
    {
        /// <summary>
        /// Alpha of the faint fill behind each bar, out of 255. DrawBarAreas multiplies it by
        /// AnimationProgress, so at half progress it is 16.
        /// </summary>
        public byte BarAreaAlpha { get; set; } = 32;

        public TMWChart()
        {
        }

        public override void DrawContent(SKCanvas canvas, int width, int height)
        {
            // Max throws on an empty sequence, so a chart with no entries draws nothing.
            if (Entries != null && Entries.Any())
            {
                var labels = Entries.Select(x => x.Label).ToArray();
                var labelSizes = MeasureLabels(labels);
                // Left column width is the widest label plus a margin on each side.
                var origin = Margin + labelSizes.Max(x => x.Width) + Margin;

                var valueLabelSizes = MeasureLabels(Entries.Select(x => x.ValueLabel).ToArray());
                // This right column holds the value labels: the widest value label plus a margin
                // on each side. CalculateItemSize takes it off the bar track.
                var valueLabelMargin = Margin + valueLabelSizes.Max(x => x.Width) + Margin;

                var itemSize = CalculateItemSize(width, height, origin, valueLabelMargin);
                var points = CalculatePoints(itemSize, origin);
                // Value labels reuse the bar points only for their row centre, because DrawLabels
                // takes the X position as a separate argument.
                var valuePoints = points;

                // Areas are drawn first, so the solid bar is on top wherever a bar and an area
                // overlap.
                DrawBarAreas(canvas, points, itemSize, origin);
                DrawBars(canvas, points, itemSize, origin);

                // Entry labels start at the canvas's left edge and value labels at the right
                // column; DrawLabels shifts both in by Margin.
                DrawLabels(canvas, labels, points, Entries.Select(x => LabelColor).ToArray(), labelSizes, 0);

                DrawLabels(canvas, Entries.Select(x => x.ValueLabel).ToArray(), valuePoints, Entries.Select(x => x.ValueLabelColor).ToArray(), valueLabelSizes, width - valueLabelMargin);
            }
        }

        /// <summary>
        /// Measures every label with one shared paint at LabelTextSize. Null or empty labels give
        /// SKRect.Empty, so they add no width to the column maxima.
        /// </summary>
        protected SKRect[] MeasureLabels(string[] labels)
        {
            using (var paint = new SKPaint())
            {
                paint.TextSize = LabelTextSize;

                return labels.Select((text) =>
                {
                    if (string.IsNullOrEmpty(text))
                    {
                        return SKRect.Empty;
                    }

                    SKRect rect = new SKRect();
                    paint.MeasureText(text, ref rect);

                    return rect;
                }).ToArray();
            }
        }

        /// <summary>
        /// Splits the height into equal rows with count + 1 Margin gaps above, between and below
        /// them. For example, height 200, Margin 20 and 3 entries give (200 - 80) / 3 = 40 per row.
        /// The returned width is the bar track between the two label columns.
        /// </summary>
        protected SKSize CalculateItemSize(int width, int height, float labelWidth, float valueLabelWidth)
        {
            var count = Entries.Count();
            var itemHeight = (height - ((count + 1) * Margin)) / count;

            return new SKSize(width - labelWidth - valueLabelWidth, itemHeight);
        }

        /// <summary>
        /// With track 300, value 50, MaxValue 100 and labelWidth 40, X is 190. With Margin 20 and
        /// row height 40, row 1 has Y = 20 + 20 + 60 = 100. If MaxValue is 0 or less, every X sits
        /// at the track start.
        /// </summary>
        protected SKPoint[] CalculatePoints(SKSize itemSize, float labelWidth)
        {
            var points = new List<SKPoint>();

            for (int i = 0; i < Entries.Count(); i++)
            {
                var entry = Entries.ElementAt(i);

                var x = (MaxValue > 0) ? ((itemSize.Width * entry.Value) / MaxValue + labelWidth) : labelWidth;
                var y = Margin + itemSize.Height / 2 + i * (itemSize.Height + Margin);

                var point = new SKPoint(x, y);

                points.Add(point);
            }

            return points.ToArray();
        }

        /// <summary>
        /// Bars run from the track start to each point's X. An entry whose value is 0 or less gets
        /// a fixed 4-pixel-wide bar instead.
        /// </summary>
        protected void DrawBars(SKCanvas canvas, SKPoint[] points, SKSize itemSize, float labelWidth)
        {
            if (points.Length == 0)
            {
                return;
            }

            for (int i = 0; i < Entries.Count(); i++)
            {
                var entry = Entries.ElementAt(i);
                var point = points[i];

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = entry.Color
                })
                {
                    var rect = SKRect.Create(labelWidth, point.Y - (itemSize.Height / 2), (entry.Value > 0) ? point.X - labelWidth : 4, itemSize.Height);

                    canvas.DrawRect(rect, paint);
                }
            }
        }

        /// <summary>
        /// Fills the rest of each row's track, from the bar end to labelWidth + itemSize.Width, in
        /// the entry colour at the scaled BarAreaAlpha.
        /// </summary>
        protected void DrawBarAreas(SKCanvas canvas, SKPoint[] points, SKSize itemSize, float labelWidth)
        {
            if (points.Length == 0)
            {
                return;
            }

            for (int i = 0; i < Entries.Count(); i++)
            {
                var entry = Entries.ElementAt(i);
                var point = points[i];

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = entry.Color.WithAlpha((byte)(this.BarAreaAlpha * AnimationProgress))
                })
                {
                    var rect = SKRect.Create(point.X, point.Y - (itemSize.Height / 2), itemSize.Width - (point.X - labelWidth), itemSize.Height);

                    canvas.DrawRect(rect, paint);
                }
            }
        }

        /// <summary>
        /// Draws one text per point at X + Margin, with the baseline at the row centre plus half
        /// the measured text height. texts, colors and sizes each need at least as many items as
        /// points.
        /// </summary>
        protected void DrawLabels(SKCanvas canvas, string[] texts, SKPoint[] points, SKColor[] colors, SKRect[] sizes, float X)
        {
            if (points.Length == 0)
            {
                return;
            }

            for (int i = 0; i < points.Length; i++)
            {
                var point = points[i];

                using (var paint = new SKPaint())
                {
                    paint.TextSize = LabelTextSize;
                    paint.IsAntialias = true;
                    paint.Color = colors[i];
                    paint.IsStroke = false;
                    paint.Typeface = this.Typeface;
                    canvas.DrawText(texts[i] ?? "", X + Margin, point.Y + sizes[i].Height / 2, paint);
                }
            }
        }
    }
}
