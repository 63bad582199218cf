/*
 * Shows the notifications passed to the constructor in a list, with the page as its own binding
 * context; tapping a row opens that notification, and the about button opens an info page.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElveMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoricoNotifiche : ContentPage
    {
        public ObservableCollection<Notifica> _items;
        public ObservableCollection<Notifica> Items
        {
            // Creates an empty collection on first read, so the binding never gets null.
            get { return _items ?? (_items = new ObservableCollection<Notifica>()); }
            set
            {
                // Raises the change only for a new instance.
                if (_items != value)
                {
                    _items = value;
                    OnPropertyChanged("Items");
                }
            }
        }
        public StoricoNotifiche(Notifica[] notifiche)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // A null array throws here.
            Items = new ObservableCollection<Notifica>(notifiche);
            BindingContext = this;
        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;
            // After the push, the selection is cleared so the same row can be tapped again.
            await Navigation.PushAsync(new VisualizzaNotifica(e.Item as Notifica));
            ((ListView)sender).SelectedItem = null;
        }

        private async void AboutBtn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Info());
            // The menu closes only once the info page has been pushed.
            page.CloseMenu();
        }
    }
}
