using System;
using Xamarin.Forms;

namespace ElveMex.Components.Custom
{
    /// <summary>
    /// A DatePicker that can hold no date: NullableDate is null until a date is picked, and the
    /// picker then shows no text.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(NullableDatePicker), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((NullableDatePicker)bindable).UpdateDate());

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        public NullableDatePicker()
        {
            DateSelected += (sender, e) => NullableDate = e.NewDate;
            UpdateDate();
        }

        void UpdateDate()
        {
            if (NullableDate.HasValue)
            {
                Date = NullableDate.Value;
            }
            Format = NullableDate.HasValue ? "dd/MM/yyyy" : "' '";
        }
    }
}
