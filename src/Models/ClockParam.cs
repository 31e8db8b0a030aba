namespace zendavio.time.Models
{
    public class ClockParam
    {
        public int ReasonId { get; set; }
        public string Status { get; set; }
    }
}
