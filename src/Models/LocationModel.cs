using System;

namespace zendavio.time.Models
{
    public class LocationModel
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Accuracy { get; set; }
        public DateTimeOffset Time { get; set; }
        public string SysMessage { get; set; }
    }
}
