/*
 * Backs a summary screen that lists time bookings and BDE bookings (project start and end), holds
 * a SaldoViewModel and sizes up to three saldo rows. OnAppearing resolves the MQTT instance,
 * subscribes to connection, backend status and booking collection changes, and then fills the
 * lists. OnDisappearing removes those handlers and reads the MQTT instance set in OnAppearing, so
 * it must follow it. Every subscribed event reruns FillBookings, which reads App.bookings while
 * online and the local TimeDatabase while offline.
 */
using zendavio.time.Data;
using zendavio.time.Models;
using zendavio.time.Mqtt;
using static zendavio.time.Mqtt.Handler;
using zendavio.time.Resources.Languages;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace zendavio.time.ViewModels
{
    public class SummaryViewModel : BaseViewModel
    {
        public SaldoViewModel SaldoModel { get; set; }
        public ObservableCollection<BookingViewModel> TimeBookings { get; set; } = new ObservableCollection<BookingViewModel>();
        public ObservableCollection<BookingViewModel> BdeBookings { get; set; } = new ObservableCollection<BookingViewModel>();

        MqttInstance mqttConnection;
        private bool bdeIsExpanded;
        private bool impressumIsExpanded;
        private bool timeIsEmpty;
        private bool bdeIsEmpty;
        private bool online;
        private string timeInfo;
        private string bdeInfo;
        private bool hasBde;
        /// <summary>
        /// Starts true so the time list is open on first display.
        /// </summary>
        private bool timeIsExpanded = true;
        /// <summary>
        /// Row heights for the three saldo lines, set by AdjustSaldoTable: 20 for a slot that has a
        /// dictionary entry, 0 for one that does not.
        /// </summary>
        private int saldoRow1;
        private int saldoRow2;
        private int saldoRow3;

        public SummaryViewModel()
        {
            // Created once per SummaryViewModel, so its constructor-time subscriptions happen once
            // and are not repeated on each appearance.
            SaldoModel = new SaldoViewModel();
        }

        public bool TimeIsExpanded
        {
            get { return timeIsExpanded; }
            set
            {
                SetProperty(ref timeIsExpanded, value);
            }
        }

        public bool BdeIsExpanded
        {
            get { return bdeIsExpanded; }
            set
            {
                SetProperty(ref bdeIsExpanded, value);
            }
        }

        public bool ImpressumIsExpanded
        {
            get { return impressumIsExpanded; }
            set
            {
                SetProperty(ref impressumIsExpanded, value);
            }
        }

        public bool TimeIsEmpty
        {
            get { return timeIsEmpty; }
            set
            {
                SetProperty(ref  timeIsEmpty, value);
            }
        }

        public bool BdeIsEmpty
        {
            get { return bdeIsEmpty; }
            set
            {
                SetProperty(ref  bdeIsEmpty, value);
            }
        }

        public string TimeInfo
        {
            get => timeInfo;
            set
            {
                SetProperty(ref timeInfo, value);
            }
        }

        public string BdeInfo
        {
            get => bdeInfo;
            set
            {
                SetProperty(ref bdeInfo, value);
            }
        }

        public bool HasBde
        {
            get => hasBde;
            set
            {
                SetProperty(ref hasBde, value);
            }
        }

        /// <summary>
        /// Rebuilt on every read from the current version and build reported by VersionTracking.
        /// </summary>
        public string VersionAndBuild
        {
            get => "Version: " + VersionTracking.CurrentVersion + " Build: " + VersionTracking.CurrentBuild;
        }

        public int SaldoRow1
        {
            get => saldoRow1;
            set => SetProperty(ref saldoRow1, value);
        }

        public int SaldoRow2
        {
            get => saldoRow2;
            set => SetProperty(ref saldoRow2, value);
        }

        public int SaldoRow3
        {
            get => saldoRow3;
            set => SetProperty(ref saldoRow3, value);
        }

        /// <summary>
        /// ConnectionHandling must run before FillBookings so the online flag selects the right
        /// booking source. Each call adds handlers that only OnDisappearing removes, so unpaired
        /// calls make every event trigger FillBookings more than once. Saldo rows are sized only
        /// here and are not updated when the dictionary changes later.
        /// </summary>
        internal void OnAppearing()
        {
            mqttConnection = DependencyService.Get<MqttInstance>();

            ConnectionHandling();
            mqttConnection.MqttHandler.PropertyChanged += ProcessConnectionStatusChange;
            App.backendStatus.PropertyChanged += ProcessConnectionStatusChange;
            App.bookings.CollectionChanged += ProcessBookings;

            FillBookings();
            AdjustSaldoTable();
            HasBde = App.config.HasBDE;
            // Without BDE the time list is forced open, even if it was collapsed before.
            if (!HasBde)
            {
                TimeIsExpanded = true;
            }
        }

        /// <summary>
        /// Gives 20 to each row that has a dictionary entry: one entry yields 20, 0, 0 and three
        /// entries yield 20, 20, 20. A null or empty dictionary zeroes all rows, and more than
        /// three entries match no case, so the previous values stay.
        /// </summary>
        private void AdjustSaldoTable()
        {
            if(App.saldo.SaldoInfoDic == null || App.saldo.SaldoInfoDic.Count == 0)
            {
                SaldoRow1 = 0;
                SaldoRow2 = 0;
                SaldoRow3 = 0;
                return;
            }
            if (App.saldo.SaldoInfoDic.Count == 1)
            {
                SaldoRow1 = 20;
                SaldoRow2 = 0;
                SaldoRow3 = 0;
                return;
            }
            if (App.saldo.SaldoInfoDic.Count == 2)
            {
                SaldoRow1 = 20;
                SaldoRow2 = 20;
                SaldoRow3 = 0;
                return;
            }
            if (App.saldo.SaldoInfoDic.Count == 3)
            {
                SaldoRow1 = 20;
                SaldoRow2 = 20;
                SaldoRow3 = 20;
            }
        }

        internal void OnDisappearing()
        {
            mqttConnection.MqttHandler.PropertyChanged -= ProcessConnectionStatusChange;
            App.backendStatus.PropertyChanged -= ProcessConnectionStatusChange;
            App.bookings.CollectionChanged -= ProcessBookings;
        }

        /// <summary>
        /// Any property change on either source re-evaluates the online flag and reloads the lists,
        /// even when the connection state itself is unchanged.
        /// </summary>
        private void ProcessConnectionStatusChange(object sender, PropertyChangedEventArgs e)
        {
            ConnectionHandling();
            FillBookings();
        }

        /// <summary>
        /// Declared async void so event handlers can call it. The lists are cleared and both empty
        /// flags set before the offline database read is awaited, so the lists stay empty until
        /// that read finishes. Bookings of any other type go into neither list.
        /// </summary>
        private async void FillBookings()
        {
            TimeBookings.Clear();
            BdeBookings.Clear();
            BdeIsEmpty = true;
            TimeIsEmpty = true;

            List<BookingModel> bookings = new List<BookingModel>();

            if (online)
            {
                TimeInfo = Languages.timeInfoHeadline ?? "";
                BdeInfo = Languages.bdeInfoHeadline ?? "";

                // Copies the shared collection into a local list, so the loop below works on that
                // copy.
                bookings.AddRange(App.bookings);
            }
            else
            {
                TimeInfo = Languages.timeInfoHeadlineOffline ?? "";
                BdeInfo = Languages.bdeIndoHeadlineOffline ?? "";

                TimeDatabase tDb = new TimeDatabase();
                bookings.AddRange(await tDb.GetTimeBookingsOrdered());
            }

            foreach(var booking in bookings)
            {
                if (booking.Type.Equals(BookingModelType.Begin) || booking.Type.Equals(BookingModelType.End))
                {
                    TimeBookings.Add(new BookingViewModel(booking));
                }

                if (booking.Type.Equals(BookingModelType.ProjectEnd) || booking.Type.Equals(BookingModelType.ProjectStart))
                {
                    BdeBookings.Add(new BookingViewModel(booking));
                }
                // Checked after each booking, so a flag clears as soon as its list gets an entry;
                // with no bookings both flags stay true.
                if(TimeBookings.Count > 0) { TimeIsEmpty = false; }
                if(BdeBookings.Count > 0) { BdeIsEmpty = false; }
            }

        }

        /// <summary>
        /// Uses the same test as SaldoViewModel: the flag is set only when the MQTT client is
        /// connected and the backend status is exactly "Online", compared case-sensitively.
        /// </summary>
        private void ConnectionHandling()
        {
            if (mqttConnection.MqttHandler.MqttClientConnectionState.Equals(MqttClientConnectionStateEnum.Connected)
            && App.backendStatus.Status.Equals("Online"))
            {
                online = true;
            }
            else
            {
                online = false;
            }

        }

        /// <summary>
        /// Any add, remove or reset of App.bookings rebuilds both lists from scratch rather than
        /// applying the single change.
        /// </summary>
        private void ProcessBookings(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            FillBookings();
        }
    }
}
