/*
 * Code-behind for a popup that binds to its own new view model and calls Close when dismissed.
 */
using zendavio.time.ViewModels;

namespace zendavio.time.Views;

public partial class SaldoInfoPopup
{
    SaldoInfoPopupViewModel viewModel;

    public SaldoInfoPopup()
    {
        InitializeComponent();
        // Each popup instance gets a separate view model, held in the field and used as binding
        // context.
        BindingContext = viewModel = new SaldoInfoPopupViewModel();

    }

    private void Dismiss_Clicked(object sender, EventArgs e)
    {
        Close();
    }
}
