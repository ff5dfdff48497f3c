/*
 * Base class for view models that raises PropertyChanged; when no name is passed, the compiler
 * supplies the calling member's name.
 */
using System.ComponentModel;

namespace FenlaTo.MVVM
{
    class ViewModelBase : INotifyPropertyChanged
    {
        
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
