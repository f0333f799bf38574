using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// Change notification shared by every view model. Setters call SetProperty, and derived values
/// are announced by hand with RaisePropertyChanged.
/// </summary>
public abstract class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Stores the value and raises the change only when it differs from the current one; the
    /// result tells the caller whether anything changed.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        RaisePropertyChanged(propertyName);
        return true;
    }

    protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
