/*
 * Drives the BDE booking screen: it loads favorite tasks from the local database into
 * FavCollection and marks which favorite or custom task is running, based on the newest project
 * start or end booking. OnAppearing loads the favorites, evaluates that status and subscribes to
 * App.bookings so each booking change evaluates it again. OnDisappearing removes that
 * subscription. Tapping a favorite or the custom task tile toggles the on-screen state and
 * navigates either to the clock confirmation page with a serialized TaskModel or, when no custom
 * task is running, to the custom task page. The custom tile's colors, title and active flag follow
 * CustomTaskStatus, and its height follows the title's line count.
 */
using zendavio.time.Data;
using zendavio.time.Models;
using zendavio.time.Mqtt;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows.Input;

namespace zendavio.time.ViewModels
{
    public class BDEViewModel : BaseViewModel
    {
        public ObservableCollection<FavoriteViewModel> FavCollection { get; set; } = new ObservableCollection<FavoriteViewModel>();

        private bool noFavorites;
        private Command<FavoriteViewModel> favoriteTapped;
        private Command customTaskTapped;
        /// <summary>
        /// The favorite currently shown as running, or null; every path here that activates another
        /// favorite first sets the previous one Inactive.
        /// </summary>
        private FavoriteViewModel activeFavorite;
        private string customTaskTitle;
        private bool customTaskActive;
        /// <summary>
        /// Base height of the custom tile; SetCustomTaskTitel adds 20 for each extra title line.
        /// </summary>
        private int customTaskHeight = 50;
        private TaskModelStatus customTaskStatus;
        private Color customTaskBackgroundColor;
        private Color customTaskTextColor;
        private Color customTaskBorderColor;

        internal void OnAppearing()
        {
            // Favorites must be loaded first because DeterminBDEStatus matches the latest
            // booking's MTZID against FavCollection.
            PrepareData();
            DeterminBDEStatus();
            // Every booking change re-runs the status evaluation; OnDisappearing has to remove
            // this handler, otherwise each new appearance would add another subscription.
            App.bookings.CollectionChanged += UpdateBDE;
        }

        internal void OnDisappearing()
        {
            App.bookings.CollectionChanged -= UpdateBDE;
        }

        private void UpdateBDE(object sender, NotifyCollectionChangedEventArgs e)
        {
            DeterminBDEStatus();
        }

        public BDEViewModel() 
        {
            NoFavorites = false;
        }

        /// <summary>
        /// Rebuilds FavCollection from scratch, keeping only tasks of type Favorite. The database
        /// read runs on a worker task and is waited on with Result, so the caller blocks until it
        /// finishes. NoFavorites ends true exactly when nothing matched; for example, three tasks
        /// all of type Custom give an empty collection and true.
        /// </summary>
        private void PrepareData()
        {
            FavCollection.Clear();
            var tdb = new TimeDatabase();
            List<TaskModel> tasks = Task.Run(async () => await tdb.GetTasks()).Result;
            foreach(TaskModel task in tasks)
            {
                if (task.Type.Equals(TaskModelType.Favorite))
                {
                    FavCollection.Add(new FavoriteViewModel(task));
                }
            }
            if (FavCollection.Count == 0) 
            {
                NoFavorites = true;
            }
            else
            {
                NoFavorites = false;
            }
        }
        /// <summary>
        /// First resets the view so that no task is running. It then picks the booking source: the
        /// in-memory App.bookings while MQTT is connected and the backend status is exactly
        /// "Online", otherwise the ordered local time bookings. Being async void, it returns to its
        /// caller at the database await, so the reset state is what shows until that read
        /// completes.
        /// </summary>
        private async void DeterminBDEStatus()
        {
            if (activeFavorite != null )
            {
                activeFavorite.Status = TaskModelStatus.Inactive;
                activeFavorite = null;
            }
            CustomTaskTitle = "BDE Buchung erstellen"; // default
            CustomTaskHeight = 50;
            CustomTaskStatus = TaskModelStatus.Inactive;

            List<BookingModel> bookings = new List<BookingModel>();
            if (DependencyService.Get<MqttInstance>().MqttHandler.MqttClientConnectionState.Equals(Mqtt.Handler.MqttClientConnectionStateEnum.Connected)
                && App.backendStatus.Status.Equals("Online"))
            {
                bookings.AddRange(App.bookings);
            }
            else
            {
                bookings.AddRange(await new TimeDatabase().GetTimeBookingsOrdered());
            }

            // With no bookings at all, the reset state from above stays.
            if (bookings.Count.Equals(0))
            {
                return;
            }

            // Only ProjectStart and ProjectEnd bookings count. The strict comparison keeps the
            // first of several bookings that share the newest TimeStamp. For example, a start at
            // 08:00 and an end at 12:00 select the end, which leaves everything inactive.
            BookingModel latestBooking = null;
            foreach (BookingModel booking in bookings)
            {
                if (booking.Type.Equals(BookingModelType.ProjectStart) || booking.Type.Equals(BookingModelType.ProjectEnd))
                {
                    if (latestBooking == null)
                    {
                        latestBooking = booking;
                    } else if (latestBooking.TimeStamp.CompareTo(booking.TimeStamp) < 0)
                    {
                        latestBooking = booking;
                    }
                }
            }
            if (latestBooking != null)
            {
                // ProjectDetails holds the task as JSON; it is deserialized even for a ProjectEnd,
                // though only a ProjectStart uses it.
                TaskModel t = JsonConvert.DeserializeObject<TaskModel>(latestBooking.ProjectDetails);
                if (latestBooking.Type.Equals(BookingModelType.ProjectStart))
                {
                    // MTZID 0 marks a custom task, shown on the custom tile with its titles and
                    // start time. Any other value is looked up among the favorites, and if none
                    // matches, nothing is marked.
                    if (t.MTZID.Equals(0))
                    {
                        if (activeFavorite != null)
                        {
                            activeFavorite.Status = TaskModelStatus.Inactive;
                            activeFavorite = null;
                        }
                        CustomTaskStatus = TaskModelStatus.Active;
                        SetCustomTaskTitel(t, latestBooking);
                    } else
                    {
                        CustomTaskHeight = 50;
                        foreach (FavoriteViewModel fav in FavCollection)
                        {
                            if (fav.MTZID.Equals(t.MTZID))
                            {
                                if (activeFavorite != null)
                                {
                                    activeFavorite.Status = TaskModelStatus.Inactive;
                                    activeFavorite = null;
                                }
                                fav.Status = TaskModelStatus.Active;
                                activeFavorite = fav;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a multi-line title from the order title, the cost center title and the booking
        /// time as HH:mm - dd.MM.yy, adding 20 to the height for each non-blank title. Both titles
        /// present give three lines and 50 + 20 + 20 = 90; neither gives the time alone at 50.
        /// </summary>
        private void SetCustomTaskTitel(TaskModel task, BookingModel booking)
        {
            string orderTitel = "";
            string costCenterTitel = "";
            int height = 50;
            if (!string.IsNullOrWhiteSpace(task.OrderTitel))
            {
                orderTitel = task.OrderTitel + "\n";
                height += 20;
            }
            if (!string.IsNullOrWhiteSpace(task.CostCenterTitel))
            {
                costCenterTitel = task.CostCenterTitel + "\n";
                height += 20;
            }

            CustomTaskTitle = $"{orderTitel}{costCenterTitel}{booking.TimeStamp:HH:mm - dd.MM.yy}";
            CustomTaskHeight = height;
        }

        /// <summary>
        /// Toggles a favorite and passes the intended state to the confirmation page as a TaskModel
        /// that carries only MTZID, Type and Status. The previous favorite and an active custom
        /// task are set Inactive first. Tapping the favorite that was already active sends Inactive
        /// and clears the selection; tapping any other sends Active and makes it the active one.
        /// </summary>
        private void OnFavoriteSelected(FavoriteViewModel favorite)
        {
            TaskModel t = new TaskModel
            {
                MTZID = favorite.MTZID,
                Type = TaskModelType.Favorite
            };

            if (activeFavorite != null)
            {
                activeFavorite.Status = TaskModelStatus.Inactive;
            }
            if (CustomTaskActive)
            {
                CustomTaskStatus = TaskModelStatus.Inactive;
            }
            // This is a reference comparison, so it holds only for the same FavoriteViewModel
            // instance that was stored, not for another with an equal MTZID.
            if (activeFavorite == favorite)
            {
                t.Status = TaskModelStatus.Inactive;
                favorite.Status = TaskModelStatus.Inactive;
                activeFavorite = null;
            } else
            {
                t.Status = TaskModelStatus.Active;
                favorite.Status = TaskModelStatus.Active;
                activeFavorite = favorite;
            }
            OpenConfirmationPage(t);
        }

        /// <summary>
        /// An active custom task is stopped through the confirmation page with an Inactive custom
        /// TaskModel; otherwise the user is sent to create one. In both cases any highlighted
        /// favorite is cleared.
        /// </summary>
        private void PerformCustomTaskTapped()
        {
            if (activeFavorite != null)
            {
                activeFavorite.Status = TaskModelStatus.Inactive;
                activeFavorite = null;
            }
            if (CustomTaskActive)
            {
                TaskModel t = new TaskModel
                {
                    Type = TaskModelType.Custom,
                    Status = TaskModelStatus.Inactive
                };
                OpenConfirmationPage(t);
            }
            else
            {
                OpenCustomTaskPage();
            }
        }

        private async void OpenConfirmationPage(TaskModel task)
        {
            // The task travels as a JSON query value under BDEClockViewModel.Param.
            await Shell.Current.GoToAsync($"{nameof(Views.BDEClockPage)}?{nameof(BDEClockViewModel.Param)}={JsonConvert.SerializeObject(task)}");
        }

        private async void OpenCustomTaskPage()
        {
            await Shell.Current.GoToAsync(nameof(Views.CustomBDEPage));
        }

        /// <summary>
        /// Both commands are created on first read and reused afterwards.
        /// </summary>
        public ICommand FavoriteTapped
        {
            get { return favoriteTapped ?? (favoriteTapped = new Command<FavoriteViewModel>(OnFavoriteSelected)); }
        }

        public ICommand CustomTaskTapped
        {
            get { return customTaskTapped ?? (customTaskTapped = new Command(PerformCustomTaskTapped)); }
        }

        public bool NoFavorites
        {
            get { return noFavorites; }
            set { this.SetProperty(ref noFavorites, value); }
        }

        public String Time
        {
            get { return $"{DateTime.Now:HH:mm}"; }
        }

        public string CustomTaskTitle
        {
            get { return customTaskTitle; }
            set { this.SetProperty(ref customTaskTitle, value); }
        }

        public bool CustomTaskActive
        {
            get { return customTaskActive; }
            set { this.SetProperty(ref customTaskActive, value); }
        }

        public Color CustomTaskBackgroundColor
        {
            get { return customTaskBackgroundColor; }
            set { this.SetProperty(ref customTaskBackgroundColor, value); }
        }

        public Color CustomTaskTextColor
        {
            get { return customTaskTextColor; }
            set { this.SetProperty(ref customTaskTextColor, value); }
        }

        public Color CustomTaskBorderColor
        {
            get { return customTaskBorderColor; }
            set { this.SetProperty(ref customTaskBorderColor, value); }
        }

        public TaskModelStatus CustomTaskStatus
        {
            get { return customTaskStatus; }
            set
            {
                this.SetProperty(ref customTaskStatus, value);
                // The switch runs after every assignment, whatever SetProperty does with the
                // value. The resource keys it reads must exist in the application resources for
                // the Color casts to succeed.
                switch (value)
                {
                    case TaskModelStatus.Active:
                        CustomTaskBackgroundColor = (Color)Microsoft.Maui.Controls.Application.Current.Resources["TaskColorBackgroundActive"];
                        CustomTaskTextColor = (Color)Microsoft.Maui.Controls.Application.Current.Resources["TextColorLight"];
                        CustomTaskBorderColor = (Color)Microsoft.Maui.Controls.Application.Current.Resources["TaskColorBorderActive"];
                        CustomTaskActive = true;
                        break;
                    // Going inactive also replaces the title with the localized create-task text
                    // and clears CustomTaskActive, which the tap handlers read. The height is not
                    // reset here.
                    case TaskModelStatus.Inactive:
                        CustomTaskBackgroundColor = (Color)Microsoft.Maui.Controls.Application.Current.Resources["TaskColorBackground"];
                        CustomTaskTextColor = (Color)Microsoft.Maui.Controls.Application.Current.Resources["TextColorDark"];
                        CustomTaskBorderColor = (Color)Microsoft.Maui.Controls.Application.Current.Resources["TaskColorBorder"];
                        CustomTaskTitle = Resources.Languages.Languages.projectCreateNewBDETask ?? "";
                        CustomTaskActive = false;
                        break;
                    default:
                        break;
                }
            }
        }

        public int CustomTaskHeight
        {
            get { return customTaskHeight; }
            set { this.SetProperty(ref customTaskHeight, value); }
        }
    }
}
