namespace zendavio.time.Views;

public partial class CheckPage : ContentPage
{
    public CheckPage()
    {
        InitializeComponent();
    }
}
