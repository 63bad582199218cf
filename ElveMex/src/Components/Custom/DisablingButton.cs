/*
 * A button whose bindable IsDisabled flag switches the text color between two colors looked up in
 * the application resources; IsEnabled is left alone, so the button still takes taps.
 */
using Xamarin.Forms;
namespace ElveMex.Components.Custom
{
    public class DisablingButton : Button
    {
        public bool IsDisabled
        {
            get => (bool)GetValue(IsDisabledProperty);
            set { SetValue(IsDisabledProperty, value); }
        }

        public static readonly BindableProperty IsDisabledProperty =
                BindableProperty.Create("IsDisabled", typeof(bool), typeof(DisablingButton), false, BindingMode.TwoWay, propertyChanged: (obj, oldValue, newValue) =>
                {
                   
                });

        public DisablingButton()
        {
            this.PropertyChanged += DisablingButton_PropertyChanged;
        }
         
        /// <summary>
        /// Compares against the registered property name so that changes to other button properties
        /// are ignored. The resource indexer throws if either color key is missing, and the cast
        /// needs a Color value. While IsDisabled keeps its default false no change is raised, so
        /// the enabled color is not applied until the flag first changes.
        /// </summary>
        private void DisablingButton_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == IsDisabledProperty.PropertyName)
            {
                if (IsDisabled)
                {
                    TextColor = (Color)Application.Current.Resources["ButtonDisabledColor"];
                }
                else
                {
                    TextColor = (Color)Application.Current.Resources["ButtonEnabledColor"];
                }
            }
        }
    }
}
