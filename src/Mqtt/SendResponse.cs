namespace zendavio.time.Mqtt;

public class SendResponse
{
    public enum State
    {
        SendSuccess,
        SendError,
        ConnectionError
    }

    public State RequestState { get; set; }
    public string SendRequest { get; set; }
    public string ExceptionMessage { get; set; }
    public string ExceptionInner { get; set; }
}
