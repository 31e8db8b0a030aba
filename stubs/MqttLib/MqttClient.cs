// Stand-in for the MQTT client library that Handler.cs uses, not the real thing: the work is done by MQTTnet.
using System.Buffers;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Channels;
using MqttLib.Messages;
using MQTTnet;
using MQTTnet.Protocol;

namespace MqttLib;

public enum MqttSslProtocols
{
    None,
    TLSv1_2
}

public class MqttClient
{
    public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);

    public event MqttMsgPublishEventHandler MqttMsgPublishReceived;
    public event EventHandler ConnectionClosed;

    private readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();
    private readonly string host;
    private readonly int port;
    private readonly MqttClientTlsOptions tls;
    private Channel<Action> events;
    private volatile bool closing;
    private readonly object sendLock = new();
    private Task sending = Task.CompletedTask;

    public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert, X509Certificate clientCert,
        MqttSslProtocols sslProtocol, RemoteCertificateValidationCallback userCertificateValidationCallback,
        LocalCertificateSelectionCallback userCertificateSelectionCallback)
    {
        host = brokerHostName;
        port = brokerPort;
        var builder = new MqttClientTlsOptionsBuilder()
            .UseTls(secure)
            .WithSslProtocols(sslProtocol == MqttSslProtocols.TLSv1_2 ? SslProtocols.Tls12 : SslProtocols.None)
            .WithCertificateValidationHandler(e => userCertificateValidationCallback != null
                ? userCertificateValidationCallback(this, e.Certificate, e.Chain, e.SslPolicyErrors)
                : e.SslPolicyErrors == SslPolicyErrors.None);
        if (clientCert != null)
            builder.WithClientCertificates(new[] { clientCert as X509Certificate2 ?? new X509Certificate2(clientCert) });
        if (userCertificateSelectionCallback != null)
            builder.WithCertificateSelectionHandler(e => userCertificateSelectionCallback(this, e.TargetHost,
                e.LocalCertificates, e.RemoveCertificate, e.AcceptableIssuers));
        tls = builder.Build();

        client.ApplicationMessageReceivedAsync += e =>
        {
            var m = e.ApplicationMessage;
            var args = new MqttMsgPublishEventArgs(m.Topic, m.Payload.ToArray());
            events?.Writer.TryWrite(() => MqttMsgPublishReceived?.Invoke(this, args));
            return Task.CompletedTask;
        };
        client.DisconnectedAsync += e =>
        {
            if (e.ClientWasConnected && !closing)
            {
                events?.Writer.TryWrite(() => ConnectionClosed?.Invoke(this, EventArgs.Empty));
                events?.Writer.TryComplete();
            }
            return Task.CompletedTask;
        };
    }

    public bool IsConnected => client.IsConnected;

    public void Connect(string clientId, string username, string password, bool cleanSession, ushort keepAlivePeriod)
    {
        var options = new MqttClientOptionsBuilder()
            .WithTcpServer(host, port)
            .WithTlsOptions(tls)
            .WithClientId(clientId)
            .WithCredentials(username, password)
            .WithCleanSession(cleanSession)
            .WithKeepAlivePeriod(TimeSpan.FromSeconds(keepAlivePeriod))
            .Build();
        closing = false;
        events = Channel.CreateUnbounded<Action>();
        new Thread(Dispatch) { IsBackground = true, Name = "MqttLib events" }.Start(events.Reader);
        try
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            var result = Task.Run(() => client.ConnectAsync(options, timeout.Token)).GetAwaiter().GetResult();
            if (result.ResultCode != MqttClientConnectResultCode.Success)
                throw new InvalidOperationException($"Connect refused: {result.ResultCode}");
        }
        catch
        {
            events.Writer.TryComplete();
            throw;
        }
    }

    public void Publish(string topic, byte[] message, byte qosLevel, bool retain)
    {
        var m = new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(message)
            .WithQualityOfServiceLevel((MqttQualityOfServiceLevel)qosLevel).WithRetainFlag(retain).Build();
        lock (sendLock)
        {
            // Hands the message on and returns; one chain keeps the messages in the order they were published.
            sending = sending.ContinueWith(async _ =>
            {
                try { await client.PublishAsync(m); }
                catch (Exception e) { Console.Error.WriteLine($"MqttLib: publishing on {topic} failed: {e.Message}"); }
            }).Unwrap();
        }
    }

    public void Subscribe(string[] topics, byte[] qosLevels)
    {
        var builder = new MqttClientSubscribeOptionsBuilder();
        for (var i = 0; i < topics.Length; i++)
            builder.WithTopicFilter(topics[i], (MqttQualityOfServiceLevel)qosLevels[i]);
        Task.Run(() => client.SubscribeAsync(builder.Build())).GetAwaiter().GetResult();
    }

    public void Disconnect()
    {
        closing = true;
        events?.Writer.TryComplete();
        if (client.IsConnected)
            Task.Run(() => client.DisconnectAsync()).GetAwaiter().GetResult();
    }

    // Raises the events in order on a thread of its own, off MQTTnet's receive loop (handlers publish and block).
    private static void Dispatch(object queue)
    {
        var reader = (ChannelReader<Action>)queue;
        while (reader.WaitToReadAsync().AsTask().GetAwaiter().GetResult())
        {
            while (reader.TryRead(out var raise))
            {
                try { raise(); }
                catch (Exception e) { Console.Error.WriteLine($"MqttLib: event handler failed: {e}"); }
            }
        }
    }
}
