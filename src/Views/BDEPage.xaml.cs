using zendavio.time.ViewModels;

namespace zendavio.time.Views;

public partial class BDEPage : ContentPage
{
    private readonly BDEViewModel viewModel;

    public BDEPage()
    {
        InitializeComponent();
        BindingContext = viewModel = new BDEViewModel();
    }

    private void Favorite_Tapped(object sender, ItemTappedEventArgs e)
    {
        viewModel.FavoriteTapped.Execute(e.Item);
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
