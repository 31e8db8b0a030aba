using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite;

namespace zendavio.time.Models
{
    public class ConfigModel : INotifyPropertyChanged
    {
        private bool hasBDE;
        private bool gpsAcquisition;
        private DateTime lastUpdate;

        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public bool HasBDE
        {
            get { return hasBDE; }
            set { hasBDE = value; OnPropertyChanged(); }
        }

        public bool GPSAcquisition
        {
            get { return gpsAcquisition; }
            set { gpsAcquisition = value; OnPropertyChanged(); }
        }

        public DateTime LastUpdate
        {
            get { return lastUpdate; }
            set { lastUpdate = value; OnPropertyChanged(); }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
