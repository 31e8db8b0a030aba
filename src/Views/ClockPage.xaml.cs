using zendavio.time.ViewModels;

namespace zendavio.time.Views;

public partial class ClockPage : ContentPage
{
    private readonly ClockViewModel viewModel;

    public ClockPage()
    {
        InitializeComponent();
        BindingContext = viewModel = new ClockViewModel();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        viewModel.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        viewModel.OnDisappearing();
    }
}
