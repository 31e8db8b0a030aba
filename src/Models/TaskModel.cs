using SQLite;

namespace zendavio.time.Models
{
    public class TaskModel
    {
        [PrimaryKey]
        public int ID { get; set; }
        public int MTZID { get; set; }
        public string Titel { get; set; }
        public string TaskNotes { get; set; }
        public TaskModelType Type { get; set; }
        public TaskModelStatus Status { get; set; }
        public int OrderID { get; set; }
        public string OrderTitel { get; set; }
        public int CostCenterID { get; set; }
        public string CostCenterTitel { get; set; }
    }
}
