using SQLite;

namespace zendavio.time.Models
{
    public class ReasonModel
    {
        [PrimaryKey]
        public int ReasonId { get; set; }
        public string ReasonTitel { get; set; }
        public bool IsAbsentReason { get; set; }
    }
}
