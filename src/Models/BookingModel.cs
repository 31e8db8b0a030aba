using System;
using SQLite;

namespace zendavio.time.Models
{
    public class BookingModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public DateTime TimeStamp { get; set; }
        public BookingModelType Type { get; set; }
        public BookingState State { get; set; }
        public int AbsentReasonId { get; set; }
        public Guid DeviceID { get; set; }
        public string ProjectDetails { get; set; }
    }
}
