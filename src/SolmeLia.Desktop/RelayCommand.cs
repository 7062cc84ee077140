/*
 * Adapts delegates to WPF's ICommand. RelayCommand runs an async delegate and disables itself
 * while that run is in progress. ParamCommand runs a synchronous action with the command parameter
 * and is always enabled.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SolmeLia.Desktop;

public class RelayCommand : ICommand
{
    private readonly Func<Task> _execute;
    private readonly Func<bool>? _canExecute;
    private bool _running;

    public RelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// Enabled only when no run is in progress and the optional predicate, if one was given,
    /// returns true.
    /// </summary>
    public bool CanExecute(object? parameter) => !_running && (_canExecute?.Invoke() ?? true);

    public async void Execute(object? parameter)
    {
        // Setting the flag and raising CanExecuteChanged before the first await lets bound
        // controls disable themselves, so a second click cannot start an overlapping run.
        _running = true;
        Raise();
        try
        {
            await _execute();
        }
        catch
        {
            // Errors are swallowed on the UI path.
        }
        finally
        {
            // Cleared in finally so the command re-enables even when the delegate throws.
            _running = false;
            Raise();
        }
    }

    public void Raise() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

/// <summary>Synchronous command with an object parameter.</summary>
public class ParamCommand : ICommand
{
    private readonly Action<object?> _execute;
    public ParamCommand(Action<object?> execute) => _execute = execute;
    public event EventHandler? CanExecuteChanged;
    public bool CanExecute(object? parameter) => true;
    public void Execute(object? parameter) => _execute(parameter);
}
