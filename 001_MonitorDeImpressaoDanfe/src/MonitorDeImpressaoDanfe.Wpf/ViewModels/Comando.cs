/*
 * Adapts an action and an optional guard to WPF's ICommand; the owner calls AtualizarPodeExecutar
 * whenever the guard's inputs change, so bound controls requery CanExecute.
 */
using System.Windows.Input;

namespace DradeLia.Wpf.ViewModels;

public sealed class Comando : ICommand
{
    private readonly Action _executar;
    private readonly Func<bool>? _podeExecutar;

    public Comando(Action executar, Func<bool>? podeExecutar = null)
    {
        _executar = executar;
        _podeExecutar = podeExecutar;
    }

    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// With no guard, the command is always enabled; the parameter is ignored.
    /// </summary>
    public bool CanExecute(object? parameter) => _podeExecutar?.Invoke() ?? true;

    public void Execute(object? parameter)
    {
        if (CanExecute(parameter))
        {
            _executar();
        }
    }

    public void AtualizarPodeExecutar()
    {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
