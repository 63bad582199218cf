using System;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElveMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Info : ContentPage
    {
		/// <summary>
		/// Stays null when no cached status exists for the current thermostat, and the version
		/// getters then return an empty string.
		/// </summary>
		Status _status = null;
		public string appVersion
		{
			get
			{
				return App.Version;
			}
		}

		public string waterHeaterVersion
		{
			get
			{
				if (this._status == null || String.IsNullOrEmpty(this._status.Tmec_SW_Version))
					return "";

				return this._status.Tmec_SW_Version;
			}
		}

		public string wifiVersion
		{
			get
			{
				if (this._status == null || String.IsNullOrEmpty(this._status.Wifi_SW_Version))
					return "";

				return this._status.Wifi_SW_Version;
			}
		}
		public string serial
		{
			get
			{
				string serialeTestata = Settings.TermostatoCorrente;
				if (String.IsNullOrEmpty(serialeTestata))
					return "";

				if (serialeTestata.ToLower().StartsWith("demo") || serialeTestata.ToLower().StartsWith("tmec"))
					return serialeTestata;

				// Values shorter than 16 characters are returned whole, so the Substring calls
				// below never run past the end.
				if (serialeTestata.Length < 16)
					return serialeTestata;

				// For "0123456789ABCDEF", this joins "3456" (characters 3–6) with "9ABCDEF"
				// (characters 9–15) to give "34569ABCDEF".
				return serialeTestata.Substring(3, 4) + serialeTestata.Substring(9, 7);
			}
		}

        public Info()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			// The status is read from a JSON string in the application properties, under the
			// current thermostat value plus "_status".
			if (Application.Current.Properties.ContainsKey(Settings.TermostatoCorrente + "_status")){
				this._status = JsonConvert.DeserializeObject<Status>((string)Application.Current.Properties[Settings.TermostatoCorrente + "_status"]);
			}
			
			// This is set after _status is loaded, so the first binding pass already sees the
			// cached versions.
			this.BindingContext = this;

        }

		async void ImpostazioniBtn_Clicked(object sender, System.EventArgs e)
		{
			await Navigation.PushAsync(new SettingsPage(true));
			// The menu closes only after the push has completed.
			this.page.CloseMenu();
		}
    }
}
