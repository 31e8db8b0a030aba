// Stand-in for the MQTT client library that Handler.cs uses, not the real thing.
namespace MqttLib.Messages;

public class MqttMsgPublishEventArgs : EventArgs
{
    public MqttMsgPublishEventArgs(string topic, byte[] message)
    {
        Topic = topic;
        Message = message;
    }

    public string Topic { get; }
    public byte[] Message { get; }
}
