/*
 * Lets the user build a custom task from an order and/or a cost center, a title and a comment,
 * then hands it on to the clock page. On appearing it loads orders and cost centers from the local
 * database and appends a placeholder entry with id -1 to each list. Choosing a placeholder stores
 * null instead. Every selection or title change re-evaluates the create button, which needs at
 * least one of order or cost center. The create command copies the inputs into an active custom
 * TaskModel, serializes it to JSON and navigates with it as an escaped query parameter, while
 * CloseView navigates back.
 */
using zendavio.time.Data;
using zendavio.time.Models;
using zendavio.time.Views;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace zendavio.time.ViewModels
{
    public class CustomBDEViewModel : BaseViewModel
    {
        private string titel;
        private ObservableCollection<CostCenterModel> costCenters;
        private string comment;
        private ObservableCollection<OrderModel> orders;
        private OrderModel selectedOrder;
        private CostCenterModel selectedCostCenter;
        private Command createBDETask;
        private Command closeView;
        private string bDETaskButtonImage;
        private bool buttonEnabled;
        private bool displayOrders;
        private bool displayCostCenters;

        /// <summary>
        /// Created on first access and then cached. The Command has no CanExecute, so the enabled
        /// state is exposed only through ButtonEnabled.
        /// </summary>
        public ICommand ToggleTime => createBDETask ?? (createBDETask = new Command(CreateCustomBDE));

        public ICommand CloseView => closeView ?? (closeView = new Command(CloseCustomBDEView));

        private async void CloseCustomBDEView(object obj)
        {
            // In Shell routing ".." goes back one level to the previous page.
            await Shell.Current.GoToAsync("..");
        }
        private void CreateCustomBDE()
        {
            // When no order or cost center is selected, those fields keep the defaults of a new
            // TaskModel.
            TaskModel bde = new();
            if (SelectedCostCenter != null)
            {
                bde.CostCenterID = SelectedCostCenter.CostCenterId;
                bde.CostCenterTitel = SelectedCostCenter.CostCenterTitel;
            }
            if (SelectedOrder != null)
            {
                bde.OrderID = SelectedOrder.PDAOrderId;
                bde.OrderTitel = SelectedOrder.PDAOrderTitel;
            }
            bde.Titel = Titel;
            bde.TaskNotes = Comment;
            bde.Status = TaskModelStatus.Active;
            bde.Type = TaskModelType.Custom;
            // The whole task travels through navigation as one JSON string rather than as an
            // object reference.
            OpenConfirmationPage(JsonConvert.SerializeObject(bde));
        }
        private async void OpenConfirmationPage(string task)
        {
            // Escaping is needed because the JSON contains quotes, braces and possibly '&' or '=',
            // which would otherwise break the query string the BDEClockViewModel.Param property is
            // filled from.
            await Shell.Current.GoToAsync($"{nameof(BDEClockPage)}?{nameof(BDEClockViewModel.Param)}={Uri.EscapeDataString(task)}");
        }

        public string BDETaskButtonImage
        {
            get { return bDETaskButtonImage; }
            set { SetProperty(ref bDETaskButtonImage, value); }
        }

        public bool ButtonEnabled
        {
            get { return buttonEnabled; }
            set { SetProperty(ref buttonEnabled, value); }
        }

        public ObservableCollection<CostCenterModel> CostCenters
        {
            get { return costCenters; }
            set { SetProperty(ref costCenters, value); }
        }

        public ObservableCollection<OrderModel> Orders
        {
            get { return orders; }
            set { SetProperty(ref orders, value); }
        }

        public string Titel
        {
            get { return titel; }
            set 
            {
                SetProperty(ref titel, value);
                EnableButton();
            }
        }

        public OrderModel SelectedOrder
        {
            get { return selectedOrder; }
            set 
            {
                if (value != null)
                {
                    // Id -1 marks the placeholder added by PrepareData. Storing null makes
                    // choosing it the same as choosing nothing, both for EnableButton and for
                    // CreateCustomBDE.
                    if(value.PDAOrderId.Equals(-1))
                    {
                        value = null;
                    }                    
                }
                SetProperty(ref selectedOrder, value);
                EnableButton();
            }
        }

        public CostCenterModel SelectedCostCenter
        {
            get { return selectedCostCenter; }
            set 
            {
                if (value != null)
                {
                    if (value.CostCenterId.Equals(-1))
                    {
                        value = null;
                    }
                }
                SetProperty(ref selectedCostCenter, value);
                EnableButton();
            }
        }

        public string Comment
        {
            get { return comment; }
            set { SetProperty(ref comment, value); }
        }        
        public bool DisplayOrders
        {
            get { return displayOrders; }
            set { SetProperty(ref displayOrders, value); }
        }

        public bool DisplayCostCenters
        {
            get { return displayCostCenters; }
            set { SetProperty(ref displayCostCenters, value); }
        }

        internal void OnAppearing()
        {
            BDETaskButtonImage = "bde_icon_grau.png";
            // The button is reset to disabled on every appearance, together with the icon set on
            // the line above.
            ButtonEnabled = false;
            PrepareData();
        }

        private void EnableButton()
        {
            // The title alone never enables the button. For example, title "Meeting" with no order
            // and no cost center keeps it disabled, while any selected order enables it even with
            // an empty title.
            if (SelectedCostCenter != null || SelectedOrder != null)
            {
                ButtonEnabled = true;
                BDETaskButtonImage = "bde_icon_gruen.png";
            }
            else
            {
                BDETaskButtonImage = "bde_icon_grau.png";
                ButtonEnabled = false;
            }
            
        }

        private void PrepareData()
        {
            TimeDatabase tdb = new();
            // Each query is run on the thread pool and its Result is read, so this method does not
            // return until both lists are loaded.
            List<OrderModel> orders = Task.Run(async () => await tdb.GetOrders()).Result;
            List<CostCenterModel> costCenters = Task.Run(async () => await tdb.GetCostCenters()).Result;
            DisplayOrders = true;
            DisplayCostCenters = true;
            // The counts are checked before the placeholders are added. A list with no real
            // entries is therefore hidden even though it ends up holding the placeholder.
            if(orders.Count == 0)
            {
                DisplayOrders = false;
            }
            if(costCenters.Count == 0)
            {
                DisplayCostCenters = false;
            }
            // The placeholder is appended after the real entries, so it is the last item in each
            // list.
            orders.Add(new OrderModel { PDAOrderId = -1, PDAOrderTitel = "- kein -" });
            costCenters.Add(new CostCenterModel { CostCenterId = -1, CostCenterTitel = "- kein -" });
            // Fresh collections are built on each appearance, so repeated visits don't accumulate
            // placeholders.
            CostCenters = new ObservableCollection<CostCenterModel>(costCenters);
            Orders = new ObservableCollection<OrderModel>(orders);
        }
    }
}
