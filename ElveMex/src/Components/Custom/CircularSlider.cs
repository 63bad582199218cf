using System;
using ElveMex.Global;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace ElveMex.Components.Custom
{
    /// <summary>
    /// Round temperature dial: a 270° arc open at the bottom, from MinTemperature at the lower left
    /// to MaxTemperature at the lower right. The current temperature is written in the middle; while
    /// active, the desired temperature is a knob that can be dragged along the arc. Temperatures are
    /// in Celsius and shown in the unit of the settings.
    /// </summary>
    public class CircularSlider : SKCanvasView
    {
        // Angles as Utils.PointOnCircleToAngle gives them: 0 on the left, 90 on top, growing
        // clockwise. The arc starts at the lower left (315) and runs 270° to the lower right (225).
        const double StartAngle = 315;
        const double SweepAngle = 270;

        public static readonly BindableProperty MinTemperatureProperty = BindableProperty.Create(nameof(MinTemperature), typeof(double), typeof(CircularSlider), 0.0, propertyChanged: Redraw);
        public static readonly BindableProperty MaxTemperatureProperty = BindableProperty.Create(nameof(MaxTemperature), typeof(double), typeof(CircularSlider), 100.0, propertyChanged: Redraw);
        public static readonly BindableProperty DesiredTemperatureProperty = BindableProperty.Create(nameof(DesiredTemperature), typeof(double), typeof(CircularSlider), 0.0, BindingMode.TwoWay, propertyChanged: Redraw);
        public static readonly BindableProperty CurrentTemperatureProperty = BindableProperty.Create(nameof(CurrentTemperature), typeof(double), typeof(CircularSlider), 0.0, propertyChanged: Redraw);
        public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(CircularSlider), false, propertyChanged: Redraw);
        public static readonly BindableProperty IsSamplingProperty = BindableProperty.Create(nameof(IsSampling), typeof(bool), typeof(CircularSlider), false, propertyChanged: Redraw);
        public static readonly BindableProperty IsHeaterEnabledProperty = BindableProperty.Create(nameof(IsHeaterEnabled), typeof(bool), typeof(CircularSlider), false, propertyChanged: Redraw);

        public double MinTemperature
        {
            get => (double)GetValue(MinTemperatureProperty);
            set => SetValue(MinTemperatureProperty, value);
        }

        public double MaxTemperature
        {
            get => (double)GetValue(MaxTemperatureProperty);
            set => SetValue(MaxTemperatureProperty, value);
        }

        public double DesiredTemperature
        {
            get => (double)GetValue(DesiredTemperatureProperty);
            set => SetValue(DesiredTemperatureProperty, value);
        }

        public double CurrentTemperature
        {
            get => (double)GetValue(CurrentTemperatureProperty);
            set => SetValue(CurrentTemperatureProperty, value);
        }

        /// <summary>
        /// The desired temperature is shown and can be dragged only while active.
        /// </summary>
        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        /// <summary>
        /// Set once a status has been read; until then the current temperature shows as "--".
        /// </summary>
        public bool IsSampling
        {
            get => (bool)GetValue(IsSamplingProperty);
            set => SetValue(IsSamplingProperty, value);
        }

        /// <summary>
        /// The heater is heating: a dot is drawn under the current temperature.
        /// </summary>
        public bool IsHeaterEnabled
        {
            get => (bool)GetValue(IsHeaterEnabledProperty);
            set => SetValue(IsHeaterEnabledProperty, value);
        }

        public event EventHandler DragStarted;
        public event EventHandler DragCompleted;

        bool dragging;
        float cx, cy, radius, stroke;

        public CircularSlider()
        {
            EnableTouchEvents = true;
        }

        public void Invalidate()
        {
            InvalidateSurface();
        }

        static void Redraw(BindableObject bindable, object oldValue, object newValue)
        {
            ((CircularSlider)bindable).InvalidateSurface();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                InvalidateSurface();
            }
        }

        static SKColor GetColor(string key)
        {
            return SKColor.Parse(((Color)Application.Current.Resources[key]).ToHex());
        }

        double TemperatureToAngle(double t)
        {
            double range = MaxTemperature - MinTemperature;
            double fraction = range > 0 ? Math.Min(Math.Max((t - MinTemperature) / range, 0), 1) : 0;
            return StartAngle + fraction * SweepAngle;
        }

        /// <summary>
        /// Whole degrees; an angle in the gap at the bottom goes to the nearer end of the arc.
        /// </summary>
        double AngleToTemperature(double angle)
        {
            double endAngle = StartAngle + SweepAngle;
            if (!Utils.IsInRange(StartAngle, endAngle, angle))
            {
                angle = Math.Abs(Utils.AbsoluteDiff(angle, StartAngle)) < Math.Abs(Utils.AbsoluteDiff(angle, endAngle)) ? StartAngle : endAngle;
            }
            double fraction = Utils.Modulo(angle - StartAngle, 360) / SweepAngle;
            return Math.Round(MinTemperature + fraction * (MaxTemperature - MinTemperature));
        }

        /// <summary>
        /// Utils angles are turned by 180° to give SkiaSharp's, which start on the right.
        /// </summary>
        SKPoint PointAt(double angle, float r)
        {
            double radians = Utils.ToRadians(angle + 180);
            return new SKPoint(cx + r * (float)Math.Cos(radians), cy + r * (float)Math.Sin(radians));
        }

        string FormatTemperature(double celsius)
        {
            double t = GlobalResources.Current.MeasureUnit == MeasureUnit.Fahrenheit ? Utils.FromCelsiusToFahrenheit(celsius) : Math.Round(celsius);
            return t.ToString("0") + "°" + GlobalResources.Current.MeasureUnitValue;
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);
            var canvas = e.Surface.Canvas;
            float size = Math.Min(e.Info.Width, e.Info.Height);
            stroke = size / 14;
            cx = e.Info.Width / 2f;
            cy = e.Info.Height / 2f;
            radius = size / 2 - stroke;
            var rect = new SKRect(cx - radius, cy - radius, cx + radius, cy + radius);
            bool active = IsActive && IsEnabled;

            using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = stroke, StrokeCap = SKStrokeCap.Round })
            {
                paint.Color = GetColor("SliderInnerArc");
                canvas.DrawArc(rect, (float)StartAngle + 180, (float)SweepAngle, false, paint);

                if (active)
                {
                    // From blue at the minimum to red at the maximum, up to the desired temperature.
                    // The gradient starts 10° early so the round cap at the minimum stays blue.
                    paint.Shader = SKShader.CreateSweepGradient(new SKPoint(cx, cy),
                        new[] { GetColor("SliderMinTemp"), GetColor("SliderMaxTemp") },
                        new[] { 10f / 360, (float)((SweepAngle + 10) / 360) },
                        SKMatrix.CreateRotationDegrees((float)StartAngle + 180 - 10, cx, cy));
                    canvas.DrawArc(rect, (float)StartAngle + 180, (float)(TemperatureToAngle(DesiredTemperature) - StartAngle), false, paint);
                    paint.Shader = null;
                }
            }

            using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill })
            {
                if (IsSampling)
                {
                    paint.Color = GetColor("SliderKnob");
                    canvas.DrawCircle(PointAt(TemperatureToAngle(CurrentTemperature), radius), stroke / 4, paint);
                }
                if (active)
                {
                    paint.Color = GetColor("SliderDesiredTempKnob");
                    canvas.DrawCircle(PointAt(TemperatureToAngle(DesiredTemperature), radius), stroke * 0.8f, paint);
                }
                if (IsHeaterEnabled)
                {
                    paint.Color = GetColor("SliderMaxTemp");
                    canvas.DrawCircle(cx, cy + size / 5, stroke / 3, paint);
                }

                paint.TextAlign = SKTextAlign.Center;
                paint.Color = GetColor("SliderText");
                paint.TextSize = size / 6;
                canvas.DrawText(IsSampling ? FormatTemperature(CurrentTemperature) : "--", cx, cy + paint.TextSize / 3, paint);
                if (active)
                {
                    paint.TextSize = size / 12;
                    paint.Color = GetColor("SliderDesiredTempKnob");
                    canvas.DrawText(FormatTemperature(DesiredTemperature), cx, cy - size / 6, paint);
                }

                paint.TextSize = size / 16;
                var minPoint = PointAt(StartAngle, radius);
                var maxPoint = PointAt(StartAngle + SweepAngle, radius);
                paint.Color = GetColor("SliderMinTemp");
                canvas.DrawText(FormatTemperature(MinTemperature), minPoint.X, minPoint.Y + stroke * 2, paint);
                paint.Color = GetColor("SliderMaxTemp");
                canvas.DrawText(FormatTemperature(MaxTemperature), maxPoint.X, maxPoint.Y + stroke * 2, paint);
            }
        }

        /// <summary>
        /// A press near the arc starts a drag, moves set the desired temperature from the angle of
        /// the finger, and the release ends it. Only while enabled and active.
        /// </summary>
        protected override void OnTouch(SKTouchEventArgs e)
        {
            base.OnTouch(e);
            if (!IsEnabled || !IsActive || radius <= 0)
            {
                return;
            }
            double x = e.Location.X;
            double y = e.Location.Y;
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    var onCircle = Utils.PointOnCircle(cx, cy, radius, x, y);
                    double distance = Math.Sqrt(Math.Pow(onCircle.X - x, 2) + Math.Pow(onCircle.Y - y, 2));
                    // A press on the centre has no angle (NaN), so it is not near the arc either.
                    if (!(distance <= stroke * 1.5) || !Utils.IsInRange(StartAngle, StartAngle + SweepAngle, Utils.PointOnCircleToAngle(cx, cy, x, y)))
                    {
                        return;
                    }
                    dragging = true;
                    DragStarted?.Invoke(this, EventArgs.Empty);
                    DesiredTemperature = AngleToTemperature(Utils.PointOnCircleToAngle(cx, cy, x, y));
                    e.Handled = true;
                    break;
                case SKTouchAction.Moved:
                    if (dragging)
                    {
                        DesiredTemperature = AngleToTemperature(Utils.PointOnCircleToAngle(cx, cy, x, y));
                        e.Handled = true;
                    }
                    break;
                case SKTouchAction.Released:
                case SKTouchAction.Cancelled:
                    if (dragging)
                    {
                        dragging = false;
                        DragCompleted?.Invoke(this, EventArgs.Empty);
                        e.Handled = true;
                    }
                    break;
            }
        }
    }
}
