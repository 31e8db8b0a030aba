using zendavio.time.ViewModels;

namespace zendavio.time.Views;

public partial class BDEClockPage : ContentPage
{
    private readonly BDEClockViewModel viewModel;

    public BDEClockPage()
    {
        InitializeComponent();
        BindingContext = viewModel = new BDEClockViewModel();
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
