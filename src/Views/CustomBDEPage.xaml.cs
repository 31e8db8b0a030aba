/*
 * Code-behind for a page that makes its own view model the binding context, binds two pickers to
 * its lists and selections in code, and passes the appearing event on to it.
 */
using zendavio.time.ViewModels;
using Microsoft.Maui.Controls;

namespace zendavio.time.Views;
public partial class CustomBDEPage : ContentPage
{
    private readonly CustomBDEViewModel viewModel;

    public CustomBDEPage()
	{
        InitializeComponent();
        // The field holds the same instance as the binding context, so OnAppearing reaches the
        // object the pickers are bound to.
        BindingContext = viewModel = new CustomBDEViewModel();
        SetPicker();
    }

    void SetPicker()
    {
        orderPicker.SetBinding(Picker.ItemsSourceProperty, nameof(CustomBDEViewModel.Orders));
        // The item text comes from a string property path, which is not checked at compile time.
        orderPicker.ItemDisplayBinding = new Binding("PDAOrderTitel");
		orderPicker.SetBinding(Picker.SelectedItemProperty, nameof(CustomBDEViewModel.SelectedOrder));

        costCenterPicker.SetBinding(Picker.ItemsSourceProperty, nameof(CustomBDEViewModel.CostCenters));
        costCenterPicker.ItemDisplayBinding = new Binding("CostCenterTitel");
		costCenterPicker.SetBinding(Picker.SelectedItemProperty, nameof(CustomBDEViewModel.SelectedCostCenter));
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        viewModel.OnAppearing();
    }

}
