using SQLite;

namespace zendavio.time.Models
{
    public class CostCenterModel
    {
        [PrimaryKey]
        public int CostCenterId { get; set; }
        public string CostCenterTitel { get; set; }
    }
}
