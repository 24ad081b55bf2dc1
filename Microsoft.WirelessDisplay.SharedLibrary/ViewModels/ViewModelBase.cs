/*
 * Gives screen models a shared base for property change notification and for starting asynchronous
 * work from synchronous handlers. SetProperty stores a new value and raises PropertyChanged only
 * when it differs, while AsyncCall awaits a task, logs any failure through ModernLogging and
 * rethrows.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Windows.Foundation.Metadata;
using Windows.UI.Xaml.Shapes;

namespace Microsoft.WirelessDisplay.SharedLibrary.ViewModels
{
    [WebHostHidden]
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(
            ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the static object.Equals, so two nulls or two equal values count as unchanged
            // and raise nothing.
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public async void AsyncCall(Func<Task> func)
        {
            try
            {
                await func();
            }
            catch (Exception ex)
            {
                ModernLogging.Error(ex);
                throw;
            }
        }
    }
}
