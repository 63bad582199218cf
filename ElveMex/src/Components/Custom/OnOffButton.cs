/*
 * An image that acts as a two-state toggle: setting ON shows either the on or the off image and
 * raises a change for ON. Both images must be assigned before ON, because changing them later does
 * not refresh the displayed Source.
 */
using Xamarin.Forms;

namespace ElveMex.Components.Custom
{
    public class OnOffButton : Image
    {
        public static readonly BindableProperty DescProperty = BindableProperty.Create(nameof(Desc),
           typeof(string),
           typeof(OnOffButton), "",
          BindingMode.TwoWay);

        bool _on = false;

        ImageSource _onResource;
        ImageSource _offResource;
        public bool ON
        {
            get { return _on; }
            set
            {
                // The null check lets the first assignment show an image even when it matches the
                // default false, for example setting ON to false on a new control.
                if (Source == null || _on != value)
                {
                    _on = value;
                    Source = _on ? onResource : offResource;
                    OnPropertyChanged(nameof(ON));
                }
            }
        }

        /// <summary>
        /// A plain property rather than a bindable one, so it cannot be bound from XAML and
        /// changing it has no effect until ON next changes.
        /// </summary>
        public ImageSource onResource
        {
            get { return _onResource; }
            set
            {
                if (_onResource != value) { _onResource = value; }
            }
        }

        public ImageSource offResource
        {
            get { return _offResource; }
            set
            {
                if (_offResource != value) { _offResource = value; }
            }
        }

        public string Desc
        {
            get { return (string)GetValue(DescProperty); }
            set
            {
                SetValue(DescProperty, value);
            }
        }
    }
}
