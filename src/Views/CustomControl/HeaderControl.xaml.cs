/*
 * Loads the header's XAML layout and makes a newly created HeaderViewModel its binding source.
 */
namespace zendavio.time.Views.CustomControl;

using Microsoft.Maui.Controls;

using zendavio.time.ViewModels;

/// <summary>
/// Interaction logic for HeaderControl.xaml
/// </summary>
public partial class HeaderControl : global::Microsoft.Maui.Controls.ContentView
{
HeaderViewModel viewmodel;

    public HeaderControl()
    {
        InitializeComponent();
        // The field and the binding context hold the same view-model instance.
        BindingContext = viewmodel = new HeaderViewModel();
    }
}
