/*
 * Holds one thermostat's numeric id, serial and display name. Only setting the name raises
 * PropertyChanged, so views bound to this object are told about changes to that field alone.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace ElveMex
{
    public class Termostato : INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Seriale { get; set; }
        private string _nome;

        public string Nome
        {
            get { return _nome; }
            set {
                _nome = value;
   
                // Raised on every assignment, even when the new name equals the old one; Id and
                // Seriale raise nothing.
                OnPropertyChanged($"Nome");
                }
        }


        public Termostato()
        {

        }

        public Termostato(int id, string seriale, string nome)
        {
            this.Id = id;
            this.Seriale = seriale;
            this.Nome = nome;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
