// Stand-in for the host's DorneVel.Shared library: the base class of the plug-in's view models.
using System.Runtime.CompilerServices;
using ReactiveUI;

namespace DorneVel.Shared.ViewModels;

public class ViewModelBase : ReactiveObject
{
    private string _title = "";

    public string Title
    {
        get => _title;
        set => SetAndRaisePropertyChanged(ref _title, value);
    }

    protected void SetAndRaisePropertyChanged<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
    {
        this.RaiseAndSetIfChanged(ref field, value, propertyName);
    }
}
