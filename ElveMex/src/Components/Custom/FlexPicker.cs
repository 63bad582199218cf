/*
 * A picker that carries localized Cancel and Done texts as bindable properties and re-measures
 * itself whenever the selection changes, so its size follows the text of the chosen item.
 * ForceInvalidate lets callers request the same re-measure at other times.
 */
using Xamarin.Forms;

namespace ElveMex.Components.Custom
{
    public class FlexPicker : Picker
    {
        public FlexPicker() { }


        public string Cancel { 
            get => (string)GetValue(CancelProperty); 
            set => SetValue(CancelProperty, value); 
        }

        public string Done
        {
            get => (string)GetValue(DoneProperty);
            set => SetValue(DoneProperty, value);
        }

        /// <summary>
        /// The default is read from the resources once, when the static field is initialized, so a
        /// later change of culture does not alter it.
        /// </summary>
        public static readonly BindableProperty CancelProperty = BindableProperty.Create(
    propertyName: "Cancel", 
    returnType: typeof(string), 
    declaringType: typeof(FlexPicker), 
    defaultValue: Resx.AppResources.cancel_msg);

        public static readonly BindableProperty DoneProperty = BindableProperty.Create(
            propertyName: "Done",
            returnType: typeof(string),
            declaringType: typeof(FlexPicker),
            defaultValue: Resx.AppResources.done_msg);
        /// <summary>
        /// Without the InvalidateMeasure call the picker keeps the width measured for the
        /// previously selected item, which can cut off longer text.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == SelectedIndexProperty.PropertyName)
            {
                this.InvalidateMeasure();
            }
        }

        public void ForceInvalidate()
        {
            this.InvalidateMeasure();
        }
    }
}
