/*
 * A two-option toggle whose SelectedIndex decides how its two option labels and their backgrounds
 * are colored. Tapping either option sets the index through the public handlers, and the index's
 * change callback repaints both options and then raises SelectedIndexChanged. The color defaults
 * are read from Application.Current.Resources when the type's static fields are first initialized,
 * so those resource keys must already exist by then. A change to a color property alone repaints
 * nothing; the new colors show only on the next index change.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElveMex.Components.Custom
{
    public partial class Switch : ContentView
    {
        public Switch()
        {
            InitializeComponent();
            // The registered default is 1, so setting -1 is a real change and runs
            // OnSelectedIndexChanged. Since -1 matches neither branch, both options keep their
            // XAML colors and only the border color is applied. This must follow
            // InitializeComponent, because the callback writes to the named child elements.
            SelectedIndex = -1;
        }
        /// <summary>
        /// Two-way, so a bound source receives the index after a tap sets it.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Switch), 1, BindingMode.TwoWay, propertyChanged: OnSelectedIndexChanged);
        /// <summary>
        /// OnBorderColorChanged runs only when the value changes, not for the resource default.
        /// OnSelectedIndexChanged therefore also applies the border color.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Switch), Application.Current.Resources["SwitchBorderColor"], BindingMode.OneWay, propertyChanged: OnBorderColorChanged);
        public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(Switch), Application.Current.Resources["SwitchSelectedColor"]);
        public static readonly BindableProperty UnselectedColorProperty = BindableProperty.Create(nameof(UnselectedColor), typeof(Color), typeof(Switch), Application.Current.Resources["SwitchUnselectedColor"]);
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(nameof(SelectedBackgroundColor), typeof(Color), typeof(Switch), Application.Current.Resources["SwitchSelectedBackgroundColor"]);
        public static readonly BindableProperty UnselectedBackgroundColorProperty = BindableProperty.Create(nameof(UnselectedBackgroundColor), typeof(Color), typeof(Switch), Application.Current.Resources["SwitchUnselectedBackgroundColor"]);
        public static readonly BindableProperty FirstOptionProperty = BindableProperty.Create(nameof(FirstOption), typeof(string), typeof(Switch), null, BindingMode.OneWay, propertyChanged: OnFirstOptionChanged);
        public static readonly BindableProperty SecondOptionProperty = BindableProperty.Create(nameof(SecondOption), typeof(string), typeof(Switch), null, BindingMode.OneWay, propertyChanged: OnSecondOptionChanged);


        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }
        public Color UnselectedColor
        {
            get { return (Color)GetValue(UnselectedColorProperty); }
            set { SetValue(UnselectedColorProperty, value); }
        }
        public Color SelectedBackgroundColor
        {
            get { return (Color)GetValue(SelectedBackgroundColorProperty); }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }
        public Color UnselectedBackgroundColor
        {
            get { return (Color)GetValue(UnselectedBackgroundColorProperty); }
            set { SetValue(UnselectedBackgroundColorProperty, value); }
        }
        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
        public string FirstOption
        {
            get { return (string)GetValue(FirstOptionProperty); }
            set { SetValue(FirstOptionProperty, value); }
        }
        public string SecondOption
        {
            get { return (string)GetValue(SecondOptionProperty); }
            set { SetValue(SecondOptionProperty, value); }
        }
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }
        private static void OnFirstOptionChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((Switch)bindable).firstOption.Text = (string)newvalue;
        }
        private static void OnSecondOptionChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((Switch)bindable).secondOption.Text = (string)newvalue;
        }
        /// <summary>
        /// The border color is painted as the BackgroundColor of the two border elements.
        /// </summary>
        private static void OnBorderColorChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            Switch selfSwitch;
            selfSwitch = (Switch)bindable;

            selfSwitch.firstOptionBorder.BackgroundColor = (Color)newvalue;
            selfSwitch.secondOptionBorder.BackgroundColor = (Color)newvalue;
        }

        /// <summary>
        /// The callback reads the color properties as they are when it runs. For example, with
        /// newvalue 0 the first label gets SelectedColor and SelectedBackgroundColor, and the
        /// second gets the unselected pair. A value other than 0 or 1 skips both branches but still
        /// reapplies the border and raises the event.
        /// </summary>
        private static void OnSelectedIndexChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            Switch selfSwitch;
            selfSwitch = (Switch)bindable;

            if ((int)newvalue == 0)
            {
                selfSwitch.firstOption.TextColor = selfSwitch.SelectedColor;
                selfSwitch.firstOptionBackground.BackgroundColor = selfSwitch.SelectedBackgroundColor;
                selfSwitch.secondOption.TextColor = selfSwitch.UnselectedColor;
                selfSwitch.secondOptionBackground.BackgroundColor = selfSwitch.UnselectedBackgroundColor;

            }
            else if ((int)newvalue == 1)
            {
                selfSwitch.secondOption.TextColor = selfSwitch.SelectedColor;
                selfSwitch.secondOptionBackground.BackgroundColor = selfSwitch.SelectedBackgroundColor;
                selfSwitch.firstOption.TextColor = selfSwitch.UnselectedColor;
                selfSwitch.firstOptionBackground.BackgroundColor = selfSwitch.UnselectedBackgroundColor;

            }

            // Because of this, a border color that never changed still reaches the border elements
            // on every index change.
            selfSwitch.firstOptionBorder.BackgroundColor = selfSwitch.BorderColor;
            selfSwitch.secondOptionBorder.BackgroundColor = selfSwitch.BorderColor;
            // Raised only after the repaint, so handlers see the updated colors. The sender is
            // this switch.
            if (selfSwitch.SelectedIndexChanged != null)
            {
                EventArgs args = new EventArgs();
                selfSwitch.SelectedIndexChanged(bindable, args);
            }
        }

        public delegate void SelectedIndexChangedHandler(Object sender, EventArgs e);
        public event SelectedIndexChangedHandler SelectedIndexChanged;

        /// <summary>
        /// Has the standard event-handler signature so it can be attached to an element's tap or
        /// click event. Setting an index equal to the current one does not run the change callback,
        /// so tapping the already selected option raises no event.
        /// </summary>
        public void FirstOptionSelected(object sender, EventArgs e)
        {
            SelectedIndex = 0;
        }
        public void SecondOptionSelected(object sender, EventArgs e)
        {
            SelectedIndex = 1;
        }
    }
}
