/*
 * Code-behind for the server list view: the SSH and SCP button handlers take the Server bound to
 * the clicked button's row and pass it to the matching method on the view's ServerViewModel.
 * Double-tapping a text box opens its text as a web link.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using DorneVel.Plugins.HetznerServer.Models;
using DorneVel.Plugins.HetznerServer.ViewModels;

namespace DorneVel.Plugins.HetznerServer.Views;

public partial class ServerView : UserControl
{
    /// <summary>
    ///     Initialisiert  die Listansicht des Plugins
    /// </summary>
    public ServerView()
    {
        // Must run before anything else so the XAML-declared controls and their event handlers are
        // connected.
        InitializeComponent(true);
    }

    /// <summary>
    ///     öffnet SSH 
    /// </summary>
    private void openSSH(object sender, RoutedEventArgs e)
    {
        ((ServerViewModel)DataContext!).SSH(((Button)sender).DataContext as Server);
    }

    /// <summary>
    ///     öffnet die SCP
    /// </summary>
    private void openSCP(object sender, RoutedEventArgs e)
    {
        ((ServerViewModel)DataContext!).SCP(((Button)sender).DataContext as Server);
    }

    /// <summary>
    ///     öffnet den Inhalt eines Textfelds als Link
    /// </summary>
    private void InputElement_OnDoubleTapped(object? sender, TappedEventArgs e)
    {
        // The text is prefixed with the https scheme, so a plain host name becomes an absolute
        // link; if the result is not a valid absolute URI, nothing is opened.
        if (Uri.TryCreate("https://" + ((TextBox)sender!).Text, UriKind.Absolute, out var linkUri))
            Dispatcher.UIThread.Post(async () =>
            {
                // The launcher is reached through the top-level window hosting this control, so
                // the view must still be attached when the posted action runs.
                await TopLevel.GetTopLevel(this)!.Launcher.LaunchUriAsync(linkUri);
            });
    }
}
