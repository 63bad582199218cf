// Stand-in for the Microcharts.Forms package: ChartView, a canvas view that draws its Chart and
// redraws when the chart is replaced or invalidated.
using System;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Microcharts.Forms
{
    public class ChartView : SKCanvasView
    {
        public static readonly BindableProperty ChartProperty =
            BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView), null, propertyChanged: OnChartChanged);

        public Chart Chart
        {
            get => (Chart)GetValue(ChartProperty);
            set => SetValue(ChartProperty, value);
        }

        static void OnChartChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ChartView)bindable;
            if (oldValue is Chart oldChart)
            {
                oldChart.Invalidated -= view.OnChartInvalidated;
            }
            if (newValue is Chart newChart)
            {
                newChart.Invalidated += view.OnChartInvalidated;
            }
            view.InvalidateSurface();
        }

        void OnChartInvalidated(object sender, EventArgs e)
        {
            InvalidateSurface();
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            Chart?.Draw(e.Surface.Canvas, e.Info.Width, e.Info.Height);
            base.OnPaintSurface(e);
        }
    }
}
