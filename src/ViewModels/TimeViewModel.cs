using zendavio.time.Data;
using zendavio.time.Models;
using zendavio.time.Mqtt;
using zendavio.time.Views;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace zendavio.time.ViewModels
{
    public class TimeViewModel : BaseViewModel
    {
        private MqttInstance mqttConnection;
        private ObservableCollection<ReasonModel> absentReasons = new ObservableCollection<ReasonModel>();
        private ObservableCollection<ReasonModel> attendanceReasons = new ObservableCollection<ReasonModel>();
        private ReasonModel selectedAbsenceReason;
        private ReasonModel selectedAttendanceReason;
        private bool showAbsentReasons;
        private bool showAttendanceReasons;
        private Thickness attendancePickerMargin;
        private bool onlineOption;
        private bool presentOfflineClock;
        private string onlineButtonImageSource;
        private Command startTime;
        private Command stopTime;
        private Command toggleTime;

        public ObservableCollection<ReasonModel> AbsentReasons
        {
            get { return absentReasons; }
            set { SetProperty(ref absentReasons, value); }
        }

        public ObservableCollection<ReasonModel> AttendanceReasons
        {
            get { return attendanceReasons; }
            set { SetProperty(ref attendanceReasons, value); }
        }

        public ReasonModel SelectedAbsenceReason
        {
            get { return selectedAbsenceReason; }
            set { SetProperty(ref selectedAbsenceReason, value); }
        }

        public ReasonModel SelectedAttendanceReason
        {
            get { return selectedAttendanceReason; }
            set { SetProperty(ref selectedAttendanceReason, value); }
        }

        public bool ShowAbsentReasons
        {
            get { return showAbsentReasons; }
            set { SetProperty(ref showAbsentReasons, value); }
        }

        public bool ShowAttendanceReasons
        {
            get { return showAttendanceReasons; }
            set { SetProperty(ref showAttendanceReasons, value); }
        }

        public Thickness AbsencePickerMargin => new Thickness(0, 20, 0, 10);

        public Thickness AttendancePickerMargin
        {
            get { return attendancePickerMargin; }
            set { SetProperty(ref attendancePickerMargin, value); }
        }

        public bool OnlineOption
        {
            get { return onlineOption; }
            set { SetProperty(ref onlineOption, value); }
        }

        public string OnlineButtonImageSource
        {
            get { return onlineButtonImageSource; }
            set { SetProperty(ref onlineButtonImageSource, value); }
        }

        public bool PresentOfflineClockIn
        {
            get { return presentOfflineClock; }
            set
            {
                SetProperty(ref presentOfflineClock, value);
                OnPropertyChanged(nameof(PresentOfflineClockOut));
            }
        }

        public bool PresentOfflineClockOut => presentOfflineClock;

        public int ClockInButtonsize => 100;

        public int ClockOutButtonSize => 100;

        public int OfflineClockInTranslationX => -60;

        public int OfflineClockOutTranslationX => 60;

        public ICommand StartTime => startTime ?? (startTime = new Command(() => OpenClockPage(SelectedAttendanceReason, RequestStatusEnum.ClockedOut.ToString())));

        public ICommand StopTime => stopTime ?? (stopTime = new Command(() => OpenClockPage(SelectedAbsenceReason, RequestStatusEnum.ClockedIn.ToString())));

        public ICommand ToggleTime => toggleTime ?? (toggleTime = new Command(() =>
            OpenClockPage(ClockedIn ? SelectedAbsenceReason : SelectedAttendanceReason, App.requestStatus.Status)));

        private static bool ClockedIn => App.requestStatus.Status.Equals(RequestStatusEnum.ClockedIn.ToString());

        internal void OnAppearing()
        {
            mqttConnection = DependencyService.Get<MqttInstance>();
            mqttConnection.MqttHandler.PropertyChanged += ProcessStatusChange;
            App.backendStatus.PropertyChanged += ProcessStatusChange;
            App.requestStatus.PropertyChanged += ProcessStatusChange;

            SelectedAbsenceReason = null;
            SelectedAttendanceReason = null;
            OnlineOption = false;
            LoadReasons();
            UpdateView();
        }

        internal void OnDisappearing()
        {
            mqttConnection.MqttHandler.PropertyChanged -= ProcessStatusChange;
            App.backendStatus.PropertyChanged -= ProcessStatusChange;
            App.requestStatus.PropertyChanged -= ProcessStatusChange;
        }

        private bool Online => mqttConnection.MqttHandler.MqttClientConnectionState.Equals(Handler.MqttClientConnectionStateEnum.Connected)
            && App.backendStatus.Status.Equals("Online");

        private void ProcessStatusChange(object sender, PropertyChangedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(UpdateView);
        }

        private void UpdateView()
        {
            if (AbsentReasons.Count == 0 && AttendanceReasons.Count == 0)
            {
                // Reasons are stored with the configuration, which arrives before the first status.
                LoadReasons();
            }

            bool online = Online;
            if (online && !OnlineOption)
            {
                // Coming online: the toggle needs the current status.
                mqttConnection.SendStatusRequest();
            }
            OnlineOption = online;
            PresentOfflineClockIn = !online;
            if (App.config.GPSAcquisition)
            {
                // The toggle sends the position it finds.
                App.geoLoc.GetCurrentLocation();
            }
            OnlineButtonImageSource = ClockedIn ? "uhr_orange.png" : "uhr_gruen.png";

            // Online, the picker fits the next action; offline, both actions are offered.
            ShowAbsentReasons = AbsentReasons.Count > 0 && (!online || ClockedIn);
            ShowAttendanceReasons = AttendanceReasons.Count > 0 && (!online || !ClockedIn);
            AttendancePickerMargin = ShowAbsentReasons ? new Thickness(0, 0, 0, 10) : new Thickness(0, 20, 0, 10);
        }

        private void LoadReasons()
        {
            var tdb = new TimeDatabase();
            AbsentReasons = new ObservableCollection<ReasonModel>(Task.Run(async () => await tdb.GetAbsentReasons()).Result);
            AttendanceReasons = new ObservableCollection<ReasonModel>(Task.Run(async () => await tdb.GetAttendanceReasons()).Result);
        }

        private async void OpenClockPage(ReasonModel reason, string status)
        {
            ClockParam param = new ClockParam { ReasonId = reason?.ReasonId ?? 0, Status = status };
            await Shell.Current.GoToAsync($"{nameof(ClockPage)}?Param={JsonConvert.SerializeObject(param)}");
        }
    }
}
