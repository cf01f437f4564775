// Stand-in for Prism.Mvvm.BindableBase (Prism library): a small working replacement
// holding only what VolCurveManager calls, property-change notification by name.
using System.ComponentModel;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
