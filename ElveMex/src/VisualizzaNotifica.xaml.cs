/*
 * Shows the details of one notification. The constructor binds the page to itself, then copies the
 * notification's time, thermostat, error code and instructions into four properties that the XAML
 * bindings read. Each setter ignores null or unchanged values and otherwise raises
 * PropertyChanged. The about button opens the Info page.
 */
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Newtonsoft.Json;
using Xamarin.Forms.Xaml;
using static ElveMex.Info;

namespace ElveMex {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisualizzaNotifica : ContentPage {
        public string DataOra {
            get { return _dataOra; }

            set {
                // A null value is skipped, so a missing field keeps its earlier value, which is
                // null or, for Termostato, an empty string.
                if (value != null && !value.Equals(_dataOra)) {
                    _dataOra = value;
                    OnPropertyChanged(nameof(DataOra));
                }
            }
        }

        public string Termostato {
            get { return _termostato; }

            set {
                if (value != null && !value.Equals(_termostato)) {
                    _termostato = value;
                    OnPropertyChanged(nameof(Termostato));
                }
            }
        }

        public string ErrorCode {
            get { return _errorCode; }

            set {
                if (value != null && !value.Equals(_errorCode)) {
                    _errorCode = value;
                    OnPropertyChanged(nameof(ErrorCode));
                }
            }
        }

        public string WhatToDo {
            get { return _whatToDo; }

            set {
                if (value != null && !value.Equals(_whatToDo)) {
                    _whatToDo = value;
                    OnPropertyChanged(nameof(WhatToDo));
                }
            }
        }

        private string _dataOra;
        private string _termostato = "";
        private string _errorCode;
        private string _whatToDo;

        public VisualizzaNotifica(Notifica notifica) {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
			// The page is its own binding source, so the XAML binds directly to these properties.
			this.BindingContext = this;

            var dateTime = Utils.UnixTimeStampToDateTime(notifica.Timestamp).ToLocalTime();
            // Formats the date as day/month/year with 24-hour hours and minutes.
            this.DataOra = dateTime.ToString("dd/MM/yyyy HH:mm");
            this.Termostato = notifica.Termostato;
            this.ErrorCode = notifica.Errore;
            // Turns literal backslash-n pairs into real line breaks. A null WhatToDo stays null,
            // so the setter ignores it.
            this.WhatToDo = notifica.WhatToDo?.Replace("\\n","\n");
        }

        async void AboutBtn_Clicked(object sender, EventArgs e) {
            await Navigation.PushAsync(new Info());
            // Runs only after the push completes.
            page.CloseMenu();
        }
    }
}
