/*
 * Page whose controls bind to a TimeViewModel it creates itself. Two reason pickers are wired to
 * view-model properties in code, and the page passes its appearing and disappearing events on to
 * the same view model.
 */
using zendavio.time.ViewModels;

namespace zendavio.time.Views;

public partial class TimePage : ContentPage
{
	TimeViewModel viewModel;
    public TimePage()
	{
		InitializeComponent();

		// The field and BindingContext hold the same instance, so the lifecycle calls reach the
		// model the bindings read.
		BindingContext = viewModel = new TimeViewModel();

		SetPicker();
    }

	void SetPicker()
	{
        //Absenture
        absentReasonPicker.SetBinding(Picker.ItemsSourceProperty, "AbsentReasons");
        // Each picker entry shows its item's ReasonTitel value as text.
        absentReasonPicker.ItemDisplayBinding = new Binding("ReasonTitel");
        absentReasonPicker.SetBinding(Picker.SelectedItemProperty, "SelectedAbsenceReason");
        // Visibility follows a view-model flag, so each picker can be hidden separately.
        absentReasonPicker.SetBinding(VisualElement.IsVisibleProperty, "ShowAbsentReasons");


        attendanceReasonPicker.SetBinding(Picker.ItemsSourceProperty, "AttendanceReasons");
        attendanceReasonPicker.ItemDisplayBinding = new Binding("ReasonTitel");
        attendanceReasonPicker.SetBinding(Picker.SelectedItemProperty, "SelectedAttendanceReason");
        attendanceReasonPicker.SetBinding(VisualElement.IsVisibleProperty, "ShowAttendanceReasons");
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
