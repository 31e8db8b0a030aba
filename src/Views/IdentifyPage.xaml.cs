/*
 * Code-behind that makes a view model the page's binding context, sets its size value to 40 while
 * an entry has focus and 160 after, and passes page appearance on to it.
 */
using zendavio.time.ViewModels;

namespace zendavio.time.Views;

public partial class IdentifyPage : ContentPage
{
    private readonly IdentifyViewModel viewModel;
    public IdentifyPage()
    {
        InitializeComponent();
        // The same instance is kept in the field, so the focus handlers and OnAppearing change the
        // object that the bindings read.
        BindingContext = viewModel = new IdentifyViewModel();
    }
    
    public void EntryFocused(object sender, FocusEventArgs e)
    {
        viewModel.SizeOnInputFocus = 40;
    }
    
    public void EntryUnfocused(object sender, FocusEventArgs e)
    {
        viewModel.SizeOnInputFocus = 160;
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
       viewModel.OnAppearing();
    }
}
