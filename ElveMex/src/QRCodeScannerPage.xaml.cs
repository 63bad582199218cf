/*
 * Scans a QR code and imports thermostats from it. The code's text is posted as a form, with the
 * stored email, password, version, language and app name, to the configured import URL. A JSON
 * reply fills the thermostat list on the GestioneTermostato page. Each scan switches analysis off,
 * and only the failure paths switch it back on. Camera scanning runs only while the page is
 * visible, and push-topic subscriptions are updated for each returned serial.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using ElveMex.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace ElveMex
{
	public partial class QRCodeScannerPage : ContentPage
	{
		/// <summary>
		/// One static client is shared by every instance of this page.
		/// </summary>
		private static readonly HttpClient client = new HttpClient();

		public QRCodeScannerPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
		}

		private async void ImpostazioniBtn_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new SettingsPage(false));
			// The menu is closed only after the settings page push has been awaited.
			page.CloseMenu();
		}

		private async void AboutBtn_Clicked(object sender, EventArgs e)
		{
			await DisplayAlert(ElveMex.Resx.AppResources.about_msg, String.Format(ElveMex.Resx.AppResources.version_msg, App.Version), ElveMex.Resx.AppResources.close_msg);
			page.CloseMenu();
		}

		private void ZXingScannerView_OnScanResult(Result result)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				// Analysis stops here so further scans cannot start a second request; the
				// connectivity checks and the catch block turn it back on.
				zxing.IsAnalyzing = false;

				if (Connectivity.NetworkAccess != NetworkAccess.Internet)
				{
					await DisplayAlert(ElveMex.Resx.AppResources.error_msg, ElveMex.Resx.AppResources.internet_msg, ElveMex.Resx.AppResources.close_msg);
					zxing.IsAnalyzing = true;
					return;
				}
				if (!Utils.CheckForInternetConnection())
				{
					await DisplayAlert(ElveMex.Resx.AppResources.error_msg, ElveMex.Resx.AppResources.timeoutWifi, ElveMex.Resx.AppResources.close_msg);
					zxing.IsAnalyzing = true;
					return;
				}

				try
				{

					var values = new System.Collections.Generic.Dictionary<string, string>
					{
						{ "qrcode", result.Text },
						{ "email", Settings.Username },
						{ "password" , Settings.Password },
						{ "version" , App.Version },
                        { "lang" , Settings.Language },
                        { "app", App.Name }
                    };
					var content = new FormUrlEncodedContent(values);

					HttpResponseMessage response = await client.PostAsync(Settings.ImportaTermostatoUrl, content);

					// Any status other than 200 throws with the Wi-Fi timeout text, which the
					// catch block shows.
					if (response.StatusCode != HttpStatusCode.OK)
					{
						throw new Exception(ElveMex.Resx.AppResources.timeoutWifi);
					}

					var responseString = await response.Content.ReadAsStringAsync();
					// An error reply starts with "KO". Substring(3) removes that marker and one
					// more character, so "KO bad code" shows as "bad code".
					if (responseString.StartsWith("KO"))
					{
						throw new Exception(responseString.Substring(3));
					}

					// If no GestioneTermostato is on the stack, a new instance is created and
					// pushed. Otherwise the existing instance is reused and the stack is popped
					// back to it.
					bool create = Navigation.NavigationStack.Count(p => p is GestioneTermostato) == 0;
					Termostato[] termostati = JsonConvert.DeserializeObject<Termostato[]>(responseString);
					GestioneTermostato gestioneTermostato = create ? GestioneTermostato.NewInstance() : GestioneTermostato.GetInstance();
					gestioneTermostato.Termostati = new ObservableCollection<Termostato>(termostati);

					var topics = CrossFirebasePushNotification.Current.SubscribedTopics;
					foreach (Termostato termostato in termostati)
					{
						// Topics are named serial-language. If serial 123 lacks "123-en" while the
						// language is "en", any other "123-" topic such as "123-it" is dropped
						// first, and then "123-en" is subscribed.
						if (!topics.Contains(termostato.Seriale + "-" + Settings.Language))
						{
							foreach(var p in topics)
							{
								if(p.StartsWith(termostato.Seriale + "-"))
										CrossFirebasePushNotification.Current.Unsubscribe(p);
							}
							CrossFirebasePushNotification.Current.Subscribe(termostato.Seriale + "-" + Settings.Language);
						}
					}

					// The saved current serial is preferred, and the loop stops at the first
					// match.
					if (!String.IsNullOrEmpty(Settings.TermostatoCorrente))
					{
						bool trovato = false;
						for (int i = 0; i < gestioneTermostato.Termostati.Count && !trovato; i++)
						{
							if (gestioneTermostato.Termostati[i].Seriale.Equals(Settings.TermostatoCorrente))
							{
								gestioneTermostato.Termostato = gestioneTermostato.Termostati[i];
								trovato = true;
							}
						}
					}

					// The last thermostat in the list is used only when none is selected yet. A
					// selection already held by a reused instance is kept.
					if (gestioneTermostato.Termostato == null && gestioneTermostato.Termostati.Count > 0)
					{
						gestioneTermostato.Termostato = gestioneTermostato.Termostati[gestioneTermostato.Termostati.Count - 1];
					}

					if (create)
						await Navigation.PushAsync(gestioneTermostato);
					else
						await Utils.PopToPage(Navigation, gestioneTermostato);
				}
				catch (Exception ex)
				{
					// Network, "KO" and JSON failures all land here, and analysis resumes so the
					// user can scan again. After a successful import, analysis stays off.
					await DisplayAlert(ElveMex.Resx.AppResources.error_msg, ex.Message, ElveMex.Resx.AppResources.close_msg);
					zxing.IsAnalyzing = true;
					return;
				}
			});
		}

		private void ContentPage_Appearing(object sender, EventArgs e)
		{
			base.OnAppearing();
			// Scanning starts each time the page appears and stops in the disappearing handler.
			zxing.IsScanning = true;
		}

		private void ContentPage_Disappearing(object sender, EventArgs e)
		{
			zxing.IsScanning = false;
			base.OnDisappearing();
		}

		private void ZXingDefaultOverlay_FlashButtonClicked(object sender, EventArgs e)
		{
			// Each press of the flash button flips the torch state.
			zxing.IsTorchOn = !zxing.IsTorchOn;
		}
	}
}
