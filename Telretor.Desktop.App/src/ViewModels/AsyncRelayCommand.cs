/*
 * Adapts an async delegate to ICommand so that a bound control turns itself off while the delegate
 * runs. Execute checks CanExecute, sets a running flag and raises CanExecuteChanged, then awaits
 * the delegate. In finally it clears the flag and raises the event again, so the control comes
 * back on even when the delegate throws.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Telretor.Desktop.App.ViewModels;

public sealed class AsyncRelayCommand : ICommand
{
    private readonly Func<Task> _executeAsync;
    private readonly Func<bool>? _canExecute;
    private bool _isRunning;

    public AsyncRelayCommand(Func<Task> executeAsync, Func<bool>? canExecute = null)
    {
        _executeAsync = executeAsync;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// With no predicate given this defaults to true, but a running command always reports false.
    /// </summary>
    public bool CanExecute(object? parameter)
        => !_isRunning && (_canExecute?.Invoke() ?? true);

    public async void Execute(object? parameter)
    {
        if (!CanExecute(parameter))
        {
            return;
        }

        try
        {
            _isRunning = true;
            RaiseCanExecuteChanged();
            await _executeAsync();
        }
        finally
        {
            _isRunning = false;
            RaiseCanExecuteChanged();
        }
    }

    public void RaiseCanExecuteChanged()
        => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
