/*
 * Hosts a password entry whose masking the user toggles with an image button, exposing the entry's
 * text and length limit as plain properties of this view.
 */
using ElveMex.Global;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElveMex.Components.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisiblePassword : ContentView
    {
        public VisiblePassword()
        {
            // Creates PasswordContent from the XAML, so the properties below can only be used
            // after this runs.
            InitializeComponent();
        }

        void ImageButton_Clicked(object sender, System.EventArgs e)
        {
            // Each click flips the mask, so two clicks restore the original state.
            PasswordContent.IsPassword = !PasswordContent.IsPassword;
        }

        public string Text
        {
            // Reads and writes go straight to the inner entry; this view keeps no copy.
            get { return PasswordContent.Text; }
            set { PasswordContent.Text = value; }
        }

        public int MaxLength
        {
            get { return PasswordContent.MaxLength; }
            set { PasswordContent.MaxLength = value; }
        }
    }
}
