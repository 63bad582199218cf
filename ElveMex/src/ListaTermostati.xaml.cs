/*
 * Shows the user's thermostats from a bound observable collection and lets the user rename, remove
 * or share one, or open the settings and add pages. Rename and remove post form-encoded
 * credentials and the thermostat serial to a server URL. A non-200 status, or a body starting with
 * "KO", becomes a WebException whose message is shown in an alert. After a successful call the
 * list is changed while the GestioneTermostato singleton's binding is detached, then reattached,
 * and the current thermostat is switched first if it is the one affected. Sharing derives a
 * lowercase hex SHA-256 token and passes it to the Condividi page.
 */
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Plugin.FirebasePushNotification;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElveMex.Resx;

namespace ElveMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaTermostati : ContentPage
    {
        private ObservableCollection<Termostato> _items;
        /// <summary>
        /// One static client is shared by every instance of this page, so all rename and remove
        /// requests go through it.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        public ObservableCollection<Termostato> Items
        {
            get
            {
                // Lazily creates an empty collection, so bindings never read null before the
                // constructor assigns a list.
                return _items ?? (_items = new ObservableCollection<Termostato>());
            }
            set
            {
                // Change notification is raised only when a different collection instance is
                // assigned.
                if (_items != value) {
                    _items = value;
                    OnPropertyChanged("Items");
                }
            }
        }

        public ListaTermostati(ObservableCollection<Termostato> termostati)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The page is its own binding context, so the XAML binds directly to Items.
            BindingContext = this;
            // The caller's collection is stored by reference, so removals and renames made here
            // are also visible to whoever passed it in.
            Items = termostati;
            
        }

        private async void ImpostazioniBtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage(false));
            page.CloseMenu();
        }

        private async void AddButton_Clicked(object sender, EventArgs e)
        {
            Utils.PreventMultiClick(sender as Button);
            await Navigation.PushAsync(new AggiungiImportaTermostato());
        }

        private async void CestinoBtn_Clicked(object sender, EventArgs e)
        {
            Utils.PreventMultiClick(sender as Button);
            // Two checks with different messages: first the reported network access, then
            // Utils.CheckForInternetConnection, which gets the timeout message when it fails.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet) {
                await DisplayAlert(AppResources.error_msg, AppResources.internet_msg, AppResources.close_msg);
                return;
            }
            if (!Utils.CheckForInternetConnection()) {
                await DisplayAlert(AppResources.error_msg, AppResources.timeoutWifi, AppResources.close_msg);
                return;
            }
            var button = sender as Button;
            // The row's button carries the thermostat serial in CommandParameter.
            var seriale = button.CommandParameter.ToString();
            // Nothing is sent unless the user confirms.
            var res = await DisplayAlert(AppResources.listaTermostatiCS_cestino_title, AppResources.listaTermostatiCS_cestino_msg, AppResources.yes_msg, AppResources.no_msg);
            if (!res) {
                return;
            }
            var values = new Dictionary<string, string> {
                { "email", Settings.Username},
                { "password", Settings.Password},
                { "seriale", seriale},
                {"version",App.Version },
                {"lang", Settings.Language },
                {"app",App.Name }
            };
            var content = new FormUrlEncodedContent(values);
            try {
                var response = await client.PostAsync(Settings.DissociaTermostatoUrl, content);
                if (response.StatusCode != HttpStatusCode.OK) {
                    // A non-OK status is raised as a WebException, so the first catch shows the
                    // timeout message instead of the generic error.
                    throw new WebException(AppResources.timeoutWifi);
                }
                var result = await response.Content.ReadAsStringAsync();
                if (result.StartsWith("KO")) {
                    // The server's error text follows "KO" and one more character, so "KO:Not
                    // found" shows "Not found". A bare "KO" makes Substring throw, and the general
                    // catch then shows unexpected_error.
                    throw new WebException(result.Substring(3));
                }
                //Unsubscribe, once the server has dissociated the thermostat
                foreach (var topic in CrossFirebasePushNotification.Current.SubscribedTopics) {
                    // Topics whose name begins with the serial and a dash belong to the
                    // thermostat being removed.
                    if (topic.StartsWith(seriale + "-")) {
                        CrossFirebasePushNotification.Current.Unsubscribe(topic);
                    }
                }
                var gtermostato = GestioneTermostato.GetInstance();
                var oldSeriale = gtermostato.Termostato.Seriale; 
                //Gestione se attuale termostato da eliminare
                if (Items.Count > 1) {
                    // If the current thermostat is the one being removed, the first other item in
                    // the list becomes current before the removal.
                    if (oldSeriale.Equals(seriale)) {
                        //Setto default termostato se l'utente sta eliminando il termostato attuale
                        var t = Items.First(t => !t.Seriale.Equals(oldSeriale));
                        gtermostato.CambiaTermostatoSenzaRefresh(t);
                    }
                    // The binding is detached before Items changes and restored afterwards, so the
                    // current thermostat is rebound only after the list edit is done.
                    gtermostato.RemoveTermostatoBinding();
                    //Dissocio e rimuovo termostato
                    Items.Remove(Items.First(t => t.Seriale.Equals(seriale)));
                    gtermostato.SetTermostatoBinding();
                }
                else {
                    //ultimo termostato
                    Items.Remove(Items.First(t => t.Seriale.Equals(seriale)));
                    //Rimuovo tutto fino a lista termostati
                    for (int i = Navigation.NavigationStack.Count - 2; i > 0 ; i--) {
                        // Removes pages from index Count-2 down to 1, keeping only the root and
                        // the top page. For example, a stack of four pages loses indices 2 and 1.
                        Navigation.RemovePage(Navigation.NavigationStack[i]);
                    }
                }

            } catch (WebException ex) {
                // Server and status errors show their own message. Any other failure shows the
                // generic unexpected_error.
                await DisplayAlert(AppResources.error_msg, ex.Message, AppResources.close_msg);
            } catch (Exception) {
                await DisplayAlert(AppResources.error_msg, AppResources.unexpected_error, AppResources.close_msg);
            }
        }

        private async void CondividiBtn_Clicked(object sender, EventArgs e)
        {
            Utils.PreventMultiClick(sender as Button);
            var button = sender as Button;
            var id = button.CommandParameter.ToString();
            var alg = System.Security.Cryptography.SHA256.Create();
            // The token is sha256hex(lowercase username + sha256hex(password) + id), with both
            // hashes written as lowercase hex without dashes.
            var tmpStr = Settings.Username.ToLower();
            tmpStr += BitConverter.ToString(alg.ComputeHash(Encoding.UTF8.GetBytes(Settings.Password))).Replace("-", "").ToLower();
            tmpStr += id;
            tmpStr = BitConverter.ToString(alg.ComputeHash(Encoding.UTF8.GetBytes(tmpStr))).Replace("-", "").ToLower();
            await Navigation.PushAsync(new Condividi(tmpStr));
        }

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A null tapped item is ignored.
            if (e.Item == null)
            {
                return;
            }
            var t = (Termostato)e.Item;
            // The prompt is prefilled with the current name.
            var result = await UserDialogs.Instance.PromptAsync(AppResources.rename_message, AppResources.rename_title, AppResources.save_msg, AppResources.cancel_msg, t.Nome);
            if (result.Ok)
            {
                var newName = result.Value.Trim();
                // An unchanged or blank name returns before any request. Like the other early
                // returns, this skips the deselection at the end of the method.
                if (t.Nome.Equals(newName) || newName.Length == 0)
                {
                    return;
                }
                // The limit applies to the trimmed name, so a name of at most 20 characters after
                // trimming is accepted.
                if (newName.Length > 20)
                {
                    await DisplayAlert(AppResources.error_msg, AppResources.rename_length_error, AppResources.close_msg);
                    return;
                }
                if (Connectivity.NetworkAccess != NetworkAccess.Internet) {
                    await DisplayAlert(AppResources.error_msg, AppResources.internet_msg, AppResources.close_msg);
                    return;
                }
                if (!Utils.CheckForInternetConnection()) {
                    await DisplayAlert(AppResources.error_msg, AppResources.timeoutWifi, AppResources.close_msg);
                    return;
                }
                var values = new Dictionary<string, string> {
                    { "email", Settings.Username},
                    { "password", Settings.Password},
                    { "seriale", t.Seriale},
                    { "nome", newName},
                    {"version",App.Version },
                    {"lang", Settings.Language },
                    {"app",App.Name }
                };
                var content = new FormUrlEncodedContent(values);
                try
                {
                    var response = await client.PostAsync(Settings.RinominaTermostatoUrl, content);
                    if (response.StatusCode != HttpStatusCode.OK) {
                        throw new WebException(AppResources.timeoutWifi);
                    }
                    var r = await response.Content.ReadAsStringAsync();

                    if (r.StartsWith("KO")) {
                        throw new WebException(r.Substring(3));
                    }

                    // A new Termostato replaces the old object instead of the old one being edited
                    // in place, carrying over Id and Seriale.
                    var newT = new Termostato() {
                        Nome = newName,
                        Id = t.Id,
                        Seriale = t.Seriale
                    };
                    var gtermostato = GestioneTermostato.GetInstance();
                    var oldSeriale = gtermostato.Termostato.Seriale;
                    gtermostato.RemoveTermostatoBinding();
                    // newT is inserted right after t and t is removed afterwards, so newT ends up
                    // at t's old index. For example, t at 2 puts newT at 3, then removing t leaves
                    // newT at 2.
                    Items.Insert(Items.IndexOf(t) + 1, newT);
                    // If the renamed thermostat is the current one, the current thermostat is
                    // switched to newT, so it carries the new name before t is removed.
                    if (t.Seriale.Equals(oldSeriale)) {
                        GestioneTermostato.GetInstance().CambiaTermostatoSenzaRefresh(newT);
                    }
                    Items.Remove(t);
                    gtermostato.SetTermostatoBinding();

                }
                catch (WebException ex)
                {
                    await DisplayAlert(AppResources.error_msg, ex.Message, AppResources.close_msg);
                }
                catch (Exception)
                {
                    await DisplayAlert(AppResources.error_msg, AppResources.unexpected_error, AppResources.close_msg);
                }
            }
            ((ListView)sender).SelectedItem = null;
        }
        
    }
}
