/*
 * Base for view models that raise PropertyChanged: Definir stores a value and notifies only when
 * it differs, returning whether it changed so setters can announce dependent properties through
 * Notificar.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DradeLia.Wpf.ViewModels;

/// <summary>
/// Base do que a janela mostra.
/// </summary>
public abstract class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected bool Definir<T>(ref T campo, T valor, [CallerMemberName] string? propriedade = null)
    {
        // An equal value returns false without raising the event, so setters skip notifying their
        // dependents.
        if (EqualityComparer<T>.Default.Equals(campo, valor))
        {
            return false;
        }

        campo = valor;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propriedade));
        return true;
    }

    protected void Notificar([CallerMemberName] string? propriedade = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propriedade));
    }
}
