using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace zendavio.time.Models
{
    public class RequestStatus : INotifyPropertyChanged
    {
        private int reasonId;
        private Guid deviceId;
        private string status;

        public RequestStatus()
        {
        }

        public RequestStatus(Guid deviceId, string status)
        {
            DeviceId = deviceId;
            Status = status;
        }

        public RequestStatus(int reasonId)
        {
            ReasonId = reasonId;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int ReasonId
        {
            get { return reasonId; }
            set { reasonId = value; OnPropertyChanged(); }
        }

        public Guid DeviceId
        {
            get { return deviceId; }
            set { deviceId = value; OnPropertyChanged(); }
        }

        public string Status
        {
            get { return status; }
            set { status = value; OnPropertyChanged(); }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
