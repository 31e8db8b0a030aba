/*
 * Page that creates its own summary view model as binding context and forwards the page's
 * appearing and disappearing events to it.
 */
using zendavio.time.ViewModels;

namespace zendavio.time.Views 
{
    public partial class SummaryPage : ContentPage
    {
        private SummaryViewModel summaryViewModel;

        public SummaryPage()
        {
            InitializeComponent();
            // Keeping the same instance in the field makes the lifecycle calls reach the object
            // the bindings use.
            BindingContext = summaryViewModel = new();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            summaryViewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            summaryViewModel.OnDisappearing();
        }
    }
}
