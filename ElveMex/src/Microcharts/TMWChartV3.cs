/*
 * Draws a vertical bar chart in solid entry colours, with a black tick beside every sixth bar and
 * footer labels only for entries whose label is a multiple of 6. DrawContent rounds MaxValue and
 * measures five axis values only to size the left margin and header; no grid lines are drawn.
 * Footer height, item size, the base chart's origin and one point per entry follow from those
 * sizes. The tick, bar, point and footer steps all read the same points.
 */
using Microcharts;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microcharts
{
    public class TMWChartV3 : BarChart
    {
        private bool isDecimal;

        public int Index { get; set; }

        private string format = "0";

        private int heightMargin = 15;

        public TMWChartV3(bool isDecimal, string format, int heightMargin)
        {
            this.isDecimal = isDecimal;
            this.format = format;
            this.heightMargin = heightMargin;
        }

        public TMWChartV3(bool isDecimal, string format)
        {
            this.isDecimal = isDecimal;
            this.format = format;
        }

        private float ValueRange => MaxValue - MinValue;

        public override void DrawContent(SKCanvas canvas, int width, int height)
        {
            // Rounds MaxValue up to a multiple of 4 before the axis values are built; for example,
            // 9 becomes 12.
            if (!isDecimal)
            {
                MaxValue = (float)Math.Ceiling((MaxValue) / (4)) * 4;
            }

            //DRAW LEFT SIDE OF CHART
            string[] leftValues = new string[5];

            for (int i = 0; i < 5; i++)
            {
                var temperature = MaxValue * i / 4;

                leftValues[i] = isDecimal ? temperature.ToString(format) : temperature.ToString("0");
            }

            // These values are measured, not drawn: the widest plus 15 gives the left margin and
            // the tallest plus 15 the header height.
            var leftMargin = leftValues.Max(x => MeasureLabel(x).Width);
            var leftLabelHeight = leftValues.Max(x => MeasureLabel(x).Height);

            var MarginLeft = leftMargin + 15;

            var labels = Entries.Select(x => x.Label).ToArray();
            var labelSizes = MeasureLabels(labels);

            // Footer height depends only on whether any label exists, not on label widths.
            var footerHeight = CalculateFooterHeaderHeight(labelSizes, heightMargin);
            var headerHeight = leftLabelHeight + 15;
            var itemSize = CalculateItemSize(width, height, footerHeight, headerHeight, MarginLeft);

            var origin = CalculateYOrigin(itemSize.Height, headerHeight);
            var points = CalculatePoints(itemSize, origin, headerHeight, MarginLeft);

            //DRAWBACKGROUND
            DrawBarLines(canvas, points, itemSize, origin, headerHeight);
            DrawBarsV2(canvas, points, itemSize, origin, headerHeight);
            DrawPoints(canvas, points);
            DrawFooter(canvas, labels, labelSizes, points, itemSize, height, footerHeight, heightMargin);
        }

        /// <summary>
        /// Every sixth point, starting at 0, gets a 2-pixel black rect just left of its bar,
        /// running from the bar top to 12 pixels past its base. For example, 24 points give ticks
        /// at 0, 6, 12 and 18.
        /// </summary>
        protected void DrawBarLines(SKCanvas canvas, SKPoint[] points, SKSize itemSize, float origin, float headerHeight)
        {
            for (int i = 0; i < points.Length; i++)
            {
                if (i % 6 == 0)
                {
                    var point = points[i];

                    using (var paint = new SKPaint
                    {
                        Style = SKPaintStyle.Fill
                    })
                    {
                        var left = point.X - itemSize.Width / 2;
                        var top = Math.Min(origin, point.Y);
                        var height = Math.Max(0f, Math.Abs(origin - point.Y));

                        //Check if top is out of bounds
                        if (height < 0)
                        {
                            height = 0;
                            if (top + height > heightMargin + itemSize.Height)
                            {
                                top = headerHeight + itemSize.Height - height;
                            }
                        }

                        // left - 2 with width 2 makes the tick end at the bar's left edge.
                        var rect = SKRect.Create(left - 2, top, 2, height + 12);

                        paint.Shader = SKShader.CreateColor(SKColors.Black);

                        canvas.DrawRect(rect, paint);
                    }
                }
            }
        }

        /// <summary>
        /// Places each label at its bar's X and at height - footerHeight + Margin, where Margin is
        /// the heightMargin passed in.
        /// </summary>
        protected void DrawFooter(SKCanvas canvas, string[] labels, SKRect[] labelSizes, SKPoint[] points, SKSize itemSize, int height, float footerHeight, float Margin)
        {
            DrawLabels(
                canvas,
                labels,
                points.Select(p => new SKPoint(p.X, height - footerHeight + Margin)).ToArray(),
                labelSizes,
                Entries.Select(x => LabelColor).ToArray(),
                false,
                itemSize,
                height);
        }

        /// <summary>
        /// Non-empty labels must be integer text within Int16 range, because Convert.ToInt16 throws
        /// on anything else. Only values divisible by 6 are drawn.
        /// </summary>
        protected void DrawLabels(SKCanvas canvas, string[] texts, SKPoint[] points, SKRect[] sizes, SKColor[] colors, bool isTop, SKSize itemSize, float height)
        {
            if (points.Length == 0)
            {
                return;
            }

            for (int i = 0; i < points.Length; i++)
            {
                var entry = Entries.ElementAt(i);
                var point = points[i];

                if (!string.IsNullOrEmpty(entry.Label) && Convert.ToInt16(entry.Label) % 6 == 0)
                {
                    using (new SKAutoCanvasRestore(canvas))
                    {
                        using (var paint = new SKPaint())
                        {
                            paint.TextSize = LabelTextSize;
                            paint.IsAntialias = true;
                            paint.Color = colors[i];
                            paint.IsStroke = false;
                            SKRect size = sizes[i];
                            var text = texts[i];
                            var textWidth = size.Width;

                            paint.Typeface = this.Typeface;

                            var textPointY = point.Y;

                            if (isTop)
                            {
                                textPointY -= size.Height;
                            }

                            // X starts a full item width left of the bar centre and moves right by
                            // half the text width for one-character labels. With item width 10 and
                            // an 8-pixel-wide "6", X is point.X - 6. The baseline sits 16 pixels
                            // below the footer point.
                            canvas.DrawText(text, point.X - itemSize.Width + ((text.Length > 1) ? 0 : textWidth / 2), point.Y + 16, paint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns Margin, plus LabelTextSize and another Margin when any entry has a label; Margin
        /// 15 and text size 20 give 50.
        /// </summary>
        protected float CalculateFooterHeaderHeight(SKRect[] valueLabelSize, float Margin)
        {
            var height = Margin * 1;

            if (Entries.Any(e => !string.IsNullOrEmpty(e.Label)))
            {
                height += LabelTextSize + Margin;
            }

            return height;
        }

        /// <summary>
        /// Fills a rect from origin to each point in the entry's colour. The loop stops one short
        /// of the entry count, so the last entry gets a point but no bar.
        /// </summary>
        protected void DrawBarsV2(SKCanvas canvas, SKPoint[] points, SKSize itemSize, float origin, float headerHeight)
        {
            if (points.Length == 0)
            {
                return;
            }

            for (int i = 0; i < Entries.Count() - 1; i++)
            {
                var entry = Entries.ElementAt(i);
                var point = points[i];

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill
                })
                {
                    var left = point.X - itemSize.Width / 2;

                    var top = Math.Min(origin, point.Y);
                    var height = Math.Max(0f, Math.Abs(origin - point.Y));

                    //Check if top is out of bounds
                    if (height < 0)
                    {
                        height = 0;
                        if (top + height > heightMargin + itemSize.Height)
                        {
                            top = headerHeight + itemSize.Height - height;
                        }
                    }

                    var rect = SKRect.Create(left, top, itemSize.Width, height);

                    paint.Shader = SKShader.CreateColor(entry.Color);

                    canvas.DrawRect(rect, paint);
                }
            }
        }

        /// <summary>
        /// Width shares the space right of leftMargin among count bars with count + 1 Margin gaps;
        /// height is what heightMargin, footer and header leave.
        /// </summary>
        protected SKSize CalculateItemSize(int width, int height, float footerHeight, float headerHeight, float leftMargin)
        {
            var count = Entries.Count();

            var itemWidth = (width - (leftMargin) - ((count + 1) * Margin)) / count;
            var itemHeight = (height - heightMargin) - footerHeight - headerHeight;

            return new SKSize(itemWidth, itemHeight);
        }

        /// <summary>
        /// X is bar i's centre. Y moves from origin at AnimationProgress 0 to where the value falls
        /// between MaxValue (headerHeight) and MinValue (headerHeight plus item height) at 1.
        /// </summary>
        protected SKPoint[] CalculatePoints(SKSize itemSize, float origin, float headerHeight, float leftMargin)
        {
            var points = new List<SKPoint>();

            for (int i = 0; i < Entries.Count(); i++)
            {
                var value = Entries.ElementAt(i).Value;

                var x = leftMargin + Margin + itemSize.Width / 2 + i * (itemSize.Width + Margin);
                var y = headerHeight + ((1 - AnimationProgress) * (origin - headerHeight)
                    + ((MaxValue - value) / ValueRange) * itemSize.Height * AnimationProgress);

                var point = new SKPoint(x, y);

                points.Add(point);
            }

            return points.ToArray();
        }

        /// <summary>
        /// Measures one label at LabelTextSize with the chart typeface; null or empty text gives
        /// SKRect.Empty.
        /// </summary>
        protected SKRect MeasureLabel(string label)
        {
            if (string.IsNullOrEmpty(label))
            {
                return SKRect.Empty;
            }

            using (var paint = new SKPaint())
            {
                paint.TextSize = LabelTextSize;
                paint.IsAntialias = true;
                paint.IsStroke = false;
                paint.Typeface = Typeface;

                SKRect rect = new SKRect();
                paint.MeasureText(label, ref rect);

                return rect;
            }
        }
    }
}
