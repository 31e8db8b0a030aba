using System.ComponentModel;

namespace zendavio.time.Models
{
    public class BackendStatusModel : INotifyPropertyChanged
    {
        private string status;

        public BackendStatusModel(string status)
        {
            this.status = status;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }
    }
}
