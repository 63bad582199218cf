/*
 * Wraps an inner label from the XAML half of the class and exposes two bindable properties, Text
 * and CSS, whose change callbacks copy each new value onto that label. The label is only touched
 * when a property changes, so a label whose properties keep their null defaults is left as the
 * XAML sets it.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace ElveMex.Components.Custom
{
    public partial class CustomLabel : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(CustomLabel), null,
                propertyChanged: OnTextChanged);
        public string CSS
        {
            get => (string)GetValue(CSSProperty);
            set { SetValue(CSSProperty, value); }
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Runs only after InitializeComponent has built the label, since the callbacks fire on
        /// value changes and not during construction.
        /// </summary>
        private static void OnTextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = (CustomLabel)bindable;
            control.label.Text = (string)newvalue;
        }
        public static readonly BindableProperty CSSProperty =
             BindableProperty.Create("CSS", typeof(string), typeof(CustomLabel), null,
                 propertyChanged: OnCSSChanged);
        /// <summary>
        /// Replaces the whole style class list with a one-item list, so an earlier class is dropped
        /// rather than added to.
        /// </summary>
        private static void OnCSSChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = (CustomLabel)bindable;
            control.label.StyleClass = new List<string> { (string)newvalue };
        }
        public CustomLabel()
        {
            InitializeComponent();
        }

    }
}
