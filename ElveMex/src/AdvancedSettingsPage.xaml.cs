/*
 * Shows stored timing and error-handling values as properties that read and write Settings
 * directly, with no copy kept on the page. The page binds to itself, so its view edits those
 * values. A button opens the general settings page.
 */
using System;

using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

using ElveMex.Components.Custom;

namespace ElveMex
{
	public partial class AdvancedSettingsPage : ContentPage
	{
		public int TimeAfterWifiSetup
		{
			get { return Settings.TimeAfterWifiSetup; }
			set { Settings.TimeAfterWifiSetup = value; }
		}

		public int TimeBeforeProgReload
		{
			get { return Settings.TimeBeforeProgReload; }
			set { Settings.TimeBeforeProgReload = value; }
		}

		public int CommandTimeout
		{
			get { return Settings.CommandTimeout; }
			set { Settings.CommandTimeout = value; }
		}

		public bool DisableButtonsOnError
		{
			get { return Settings.DisableButtonsOnError; }
			set { Settings.DisableButtonsOnError = value; }
		}

		public int TimeBeforeNextRefresh
		{
			get { return Settings.TimeBeforeNextRefresh; }
			set { Settings.TimeBeforeNextRefresh = value; }
		}

		public bool AdvancedUser
		{
			// With no setter, bindings to this flag are read-only, and it is recomputed on every
			// read.
			get { return Utils.IsAdvancedUser(); }
		}

		public AdvancedSettingsPage()
		{
			InitializeComponent();

			// Without this self-binding, the view's bindings would not reach the properties above.
			BindingContext = this; ;
			NavigationPage.SetHasNavigationBar(this, false);
		}

		async void ImpostazioniBtn_Clicked(object sender, System.EventArgs e)
		{
			await Navigation.PushAsync(new SettingsPage(isTComfortVisible: true));

			// Runs only after the pushed page has been awaited.
			page.CloseMenu();
		}
	}
}
