/*
 * Gives view models a shared item store and change-notifying Title and IsBusy properties; setting
 * either one raises PropertyChanged with the property's name, which CallerMemberName fills in.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using MaintenanceLog.Services;

namespace MaintenanceLog
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every view model reads and writes the same items.
        /// </summary>
        static readonly ItemStore store = new ItemStore();

        public ItemStore DataStore => store;

        string title = "";
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event even when the value has not changed.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
