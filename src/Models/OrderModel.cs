using SQLite;

namespace zendavio.time.Models
{
    public class OrderModel
    {
        [PrimaryKey]
        public int PDAOrderId { get; set; }
        public string PDAOrderTitel { get; set; }
    }
}
