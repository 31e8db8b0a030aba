using Newtonsoft.Json.Linq;

namespace zendavio.time.Mqtt;

internal class Message
{
    internal Message(string message, string topic, string deviceId)
    {
        try
        {
            JMessage = JObject.Parse(message);
        }
        catch
        {
            SMessage = message;
        }
        Topic = topic;
        DeviceId = deviceId;
        Mqtt = $"{topic} => {message}";
    }

    public JObject JMessage { get; private set; }
    public string SMessage { get; private set; }
    public string Topic { get; private set; }
    public string Mqtt { get; private set; }
    public string DeviceId { get; private set; }
}
