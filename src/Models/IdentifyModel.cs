using System;
using System.ComponentModel;
using SQLite;

namespace zendavio.time.Models
{
    public class IdentifyModel : INotifyPropertyChanged
    {
        private bool verified;

        public IdentifyModel()
        {
        }

        public IdentifyModel(Guid uniqueAppId)
        {
            UniqueAppId = uniqueAppId;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public Guid UniqueAppId { get; set; }
        public string RegToken { get; set; }
        public int CustomerId { get; set; }
        public string Name { get; set; }
        public string EmployeeAvatar { get; set; }
        public string Initials { get; set; }

        public bool Verified
        {
            get { return verified; }
            set
            {
                if (verified == value)
                    return;
                verified = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Verified)));
            }
        }
    }
}
