/*
 * Draws a vertical bar chart with five labelled horizontal grid lines, gradient-filled bars and a
 * footer of entry labels that can be shaped for Arabic. DrawContent first rounds MaxValue for
 * whole-number charts and builds the axis labels, whose measured size sets the left margin and
 * header height. Footer height comes from the entry labels. These sizes give the item size, the
 * baseline origin and one point per entry (bar centre X, bar top Y), which every later step reads.
 * Grid lines go first, then the base chart's bar areas, the gradient bars, the base chart's points
 * and finally the footer.
 */
using Microcharts;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using HarfBuzzSharp;
using SkiaSharp.HarfBuzz;
using ElveMex;

namespace Microcharts
{
    public class TMWChartV2 : BarChart
    {
        /// <summary>
        /// When false, MaxValue is rounded up to a multiple of 4 and axis labels use "0"; when
        /// true, axis labels use format.
        /// </summary>
        private bool isDecimal;
        private string format = "0";
        /// <summary>
        /// Bottom gap below the plot and footer spacing; it stays 15 when the two-argument
        /// constructor is used.
        /// </summary>
        private int heightMargin = 15;

        /// <summary>
        /// Gradient colours are read from the application's resources when the chart is created, so
        /// Application.Current must be set and must hold Color values under these keys.
        /// </summary>
        SKColor MinTemperatureColor = SKColor.Parse(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["ConsumiMinTemp"]).ToHex());
        SKColor MaxTemperatureColor = SKColor.Parse(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["ConsumiMaxTemp"]).ToHex());

        public TMWChartV2(bool isDecimal, string format, int heightMargin)
        {
            this.isDecimal = isDecimal;
            this.format = format;
            this.heightMargin = heightMargin;
        }

        public TMWChartV2(bool isDecimal, string format)
        {
            this.isDecimal = isDecimal;
            this.format = format;
        }

        /// <summary>
        /// Denominator of the value scaling in CalculatePoints.
        /// </summary>
        private float ValueRange => MaxValue - MinValue;

        public override void DrawContent(SKCanvas canvas, int width, int height)
        {
            // Rounds MaxValue up so the quarter steps are whole numbers: 13 becomes ceil(3.25) * 4
            // = 16, giving 0, 4, 8, 12 and 16. A multiple of 4 stays unchanged, so repeated draws
            // keep the same value.
            if (!isDecimal)
            {
                MaxValue = (float)Math.Ceiling((MaxValue) / (4)) * 4;
            }

            //DRAW LEFT SIDE OF CHART
            string[] leftValues = new string[5];

            for (int i = 0; i < 5; i++)
            {
                // Label i is the value at the i-th quarter, with index 0 on the bottom line.
                var temperature = MaxValue * i / 4;

                leftValues[i] = isDecimal ? temperature.ToString(format) : temperature.ToString("0");
            }

            // The widest axis label plus 15 sets where the plot begins, and the tallest plus 15
            // sets the header height above it.
            var leftMargin = leftValues.Max(x => MeasureLabel(x).Width);
            var leftLabelHeight = leftValues.Max(x => MeasureLabel(x).Height);

            var MarginLeft = leftMargin + 15;

            var labels = Entries.Select(x => x.Label).ToArray();
            var labelSizes = MeasureLabels(labels);

            var footerHeight = CalculateFooterHeaderHeight(labelSizes, LabelOrientation, heightMargin);
            var headerHeight = leftLabelHeight + 15;
            var itemSize = CalculateItemSize(width, height, footerHeight, headerHeight, MarginLeft);

            // origin is the bar baseline from the base chart. The first grid line and every bar's
            // base sit on it, and CalculatePoints animates from it.
            var origin = CalculateYOrigin(itemSize.Height, headerHeight);
            var points = CalculatePoints(itemSize, origin, headerHeight, MarginLeft);

            // With a positive MaxValue, the lines step up from origin by a quarter of the item
            // height. For example, origin 215 and item height 200 give lines at 215, 165, 115, 65
            // and 15.
            if (MaxValue > 0)
            {
                for (int i = 0; i < 5; i++)
                {
                    using (var paint = new SKPaint())
                    {
                        var textX = MarginLeft;
                        var textY = origin - i * (itemSize.Height / 4);

                        var start = new SKPoint(textX, textY);
                        var end = new SKPoint(width, textY);

                        var text = leftValues[i];
                        var textSize = MeasureLabel(text);

                        // Right-aligns each label 5 pixels left of the plot and centres it
                        // vertically on its line.
                        var textPoint = new SKPoint(MarginLeft - textSize.Width - 5, textY + textSize.Height / 2 - 1);

                        paint.TextSize = LabelTextSize;
                        paint.IsAntialias = true;
                        paint.IsStroke = false;
                        paint.Typeface = Typeface;

                        canvas.DrawText(text, textPoint, paint);
                        // The line uses the text paint, so it shares its colour; it runs from the
                        // plot's left edge to the canvas's right edge.
                        canvas.DrawLine(start, end, paint);
                    }
                }
            }
            else
            {
                // With MaxValue 0 or below, the labels are the fixed numbers 0 to 4 and the lines
                // are spread evenly from the plot bottom up to headerHeight. For example, height
                // 300, footer 45 and heightMargin 15 put the bottom at 240, and a header of 30
                // gives a step of 52.5.
                var height1 = height - footerHeight - heightMargin;
                var upperLine = (height1 - headerHeight) / 4;

                for (int i = 0; i < 5; i++)
                {
                    using (var paint = new SKPaint())
                    {
                        var textX = MarginLeft;
                        var textY = height1 - upperLine * i;

                        var start = new SKPoint(textX, textY);
                        var end = new SKPoint(width, textY);

                        var text = i.ToString();
                        var textSize = MeasureLabel(text);

                        var textPoint = new SKPoint(MarginLeft - textSize.Width - 5, textY + textSize.Height / 2 - 1);

                        paint.TextSize = LabelTextSize;
                        paint.IsAntialias = true;
                        paint.IsStroke = false;
                        paint.Typeface = Typeface;

                        canvas.DrawText(text, textPoint, paint);
                        canvas.DrawLine(start, end, paint);
                    }
                }
            }

            DrawBarAreas(canvas, points, itemSize, headerHeight);
            // The gradient puts the max colour at each bar's top-left corner and the min colour at
            // its bottom-right.
            var colors = new SKColor[2] { MaxTemperatureColor, MinTemperatureColor };
            DrawBars(canvas, points, itemSize, origin, headerHeight, colors);
            DrawPoints(canvas, points);
            DrawFooter(canvas, labels, labelSizes, points, itemSize, height, footerHeight, heightMargin);
        }

        /// <summary>
        /// Places each entry label under its bar's centre at height - footerHeight + Margin. Here
        /// Margin is the heightMargin passed in, which hides the base chart's Margin.
        /// </summary>
        protected void DrawFooter(SKCanvas canvas, string[] labels, SKRect[] labelSizes, SKPoint[] points, SKSize itemSize, int height, float footerHeight, float Margin)
        {
            DrawLabelsWithArabic(
                canvas,
                labels,
                points.Select(p => new SKPoint(p.X, height - footerHeight + Margin)).ToArray(),
                labelSizes,
                Entries.Select(x => LabelColor).ToArray(),
                LabelOrientation,
                false,
                itemSize,
                height);
        }


        /// <summary>
        /// Draws each label with the canvas moved to its point. When Settings.Language is "ar", the
        /// typeface is the font that matches the label's first character, HarfBuzz shaping gives
        /// the width, and SKShaper draws the shaped glyphs. Otherwise the chart typeface and the
        /// measured rect width are used. Entries are read by index, so they must line up with
        /// points.
        /// </summary>
        protected void DrawLabelsWithArabic(SKCanvas canvas, string[] texts, SKPoint[] points, SKRect[] sizes, SKColor[] colors, Orientation orientation, bool isTop, SKSize itemSize, float height)
        {
            if (points.Length == 0)
            {
                return;
            }

            for (int i = 0; i < points.Length; i++)
            {
                var entry = Entries.ElementAt(i);
                var point = points[i];

                // The check is on the entry's ValueLabel and on the text drawn, texts[i].
                // Entries without a value label or a label get no footer label.
                if (!string.IsNullOrEmpty(entry.ValueLabel) && !string.IsNullOrEmpty(texts[i]))
                {
                    // Restores the canvas after each label, so the rotate and translate below
                    // never carry over to the next one.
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

                            float textWidth;
                            if ("ar".Equals(Settings.Language))
                            {
                                // text[0] cannot fail here because empty texts were skipped above.
                                paint.Typeface = SKFontManager.Default.MatchCharacter(text[0]);
                                // Convert Typeface to HarfBuzzSharp.Face blob; the native objects
                                // are released once the width is measured.
                                using var blob = paint.Typeface.OpenStream().ToHarfBuzzBlob();
                                using var face = new Face(blob, 0);
                                // Create HarfBuzzSharp font
                                using var font = new Font(face);

                                using var buffer = new HarfBuzzSharp.Buffer();
                                buffer.AddUtf16(text);
                                buffer.GuessSegmentProperties();

                                font.Shape(buffer);

                                font.GetScale(out int xscale, out int yscale);
                                // Advances come in the font's scale units, and multiplying by
                                // TextSize / xscale turns them into pixels. For example, advances
                                // summing 4096 at scale 2048 and TextSize 20 give 40 pixels.
                                var ppem = paint.TextSize / xscale;
                                textWidth = buffer.GlyphPositions.Sum(x => x.XAdvance) * ppem;
                            }
                            else
                            {
                                paint.Typeface = this.Typeface;
                                textWidth = size.Width;
                            }


                            // Vertical labels are rotated 90 degrees, so the translate works in
                            // rotated axes: its first value moves along the column and its second
                            // across it, offset by half the text height.
                            if (orientation == Orientation.Vertical)
                            {
                                var textPointY = point.Y;

                                if (isTop)
                                {
                                    textPointY -= size.Width;
                                }

                                canvas.RotateDegrees(90);
                                canvas.Translate(textPointY, -point.X + size.Height / 2);
                            }
                            else
                            {
                                var textPointY = point.Y;

                                if (isTop)
                                {
                                    textPointY -= size.Height;
                                }

                                // Centres horizontal labels on the bar by moving left half the
                                // text width. For Arabic this is the shaped width, so the centring
                                // matches the drawn glyphs.
                                canvas.Translate(point.X - textWidth / 2, textPointY);
                            }

                            if ("ar".Equals(Settings.Language))
                            {
                                using var shaper = new SKShaper(paint.Typeface);
                                // Draws at 0, 0 because the canvas has already been moved to the
                                // label's position.
                                canvas.DrawShapedText(shaper, text, 0, 0, paint);
                            }
                            else
                            {
                                canvas.DrawText(text, 0, 0, paint);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts from Margin and, when any entry has a label, adds the widest label (vertical) or
        /// LabelTextSize (horizontal) plus another Margin. For example, Margin 15 and text size 20
        /// give 15 + 20 + 15 = 50.
        /// </summary>
        protected float CalculateFooterHeaderHeight(SKRect[] valueLabelSizes, Orientation orientation, float Margin)
        {
            var height = Margin * 1;

            if (Entries.Any(e => !string.IsNullOrEmpty(e.Label)))
            {
                if (orientation == Orientation.Vertical)
                {
                    var width = valueLabelSizes.Max(x => x.Width);

                    if (width > 0)
                    {
                        height += width + Margin;
                    }
                }
                else
                {
                    height += LabelTextSize + Margin;
                }
            }

            return height;
        }

        /// <summary>
        /// Each bar spans from origin to its point: top is the smaller Y and height is the
        /// distance, so values above and below the baseline both draw.
        /// </summary>
        protected void DrawBars(SKCanvas canvas, SKPoint[] points, SKSize itemSize, float origin, float headerHeight, SKColor[] colors)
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

                    // The gradient runs along each bar's diagonal, so every bar shows the full
                    // blend from max to min colour whatever its height.
                    paint.Shader = SKShader.CreateLinearGradient(
                        new SKPoint(rect.Left, rect.Top),
                        new SKPoint(rect.Right, rect.Bottom),
                        colors,
                        new float[] { 0f, 1f },
                        SKShaderTileMode.Repeat);

                    canvas.DrawRect(rect, paint);
                }
            }
        }

        /// <summary>
        /// Item width shares the space right of leftMargin among count bars with count + 1 Margin
        /// gaps. For example, width 400, leftMargin 40, Margin 20 and 4 entries give (400 - 40 -
        /// 100) / 4 = 65. Item height is what is left after heightMargin, footer and header.
        /// </summary>
        protected SKSize CalculateItemSize(int width, int height, float footerHeight, float headerHeight, float leftMargin)
        {
            var count = Entries.Count();

            var itemWidth = (width - (leftMargin) - ((count + 1) * Margin)) / count;
            var itemHeight = (height - heightMargin) - footerHeight - headerHeight;

            return new SKSize(itemWidth, itemHeight);
        }

        /// <summary>
        /// X is the centre of bar i. Y blends from origin at AnimationProgress 0 to the value's
        /// place at 1, where MaxValue maps to headerHeight and MinValue to headerHeight plus item
        /// height. With Max 16, Min 0, value 4, header 30 and item height 200, the final Y is 30 +
        /// 12 / 16 * 200 = 180.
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
        /// Measures with the chart's typeface and text size; null or empty labels give SKRect.Empty
        /// and so add nothing to the maxima.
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
