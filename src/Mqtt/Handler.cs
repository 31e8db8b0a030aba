using System.ComponentModel;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MqttLib;
using MqttLib.Messages;
using zendavio.time.Data;
using zendavio.time.Models;
using Newtonsoft.Json.Linq;

namespace zendavio.time.Mqtt;

public class Handler : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged(string propertyName = "") =>
        PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));

    public enum MqttClientConnectionStateEnum
    {
        Undefined,
        Connected,
        Disconnected,
        IsConnecting
    }

    public MqttClientConnectionStateEnum MqttClientConnectionState
    {
        get => mqttClientConnectionState;
        private set
        {
            mqttClientConnectionState = value;
            NotifyPropertyChanged("clientConnectionState");
        }
    }

    private readonly int brokerPort;
    private readonly List<string> ips;
    private string electedBrokerIpAddress;
    private int connectionCounter;
    private string uID;
    private string customerID;
    private MqttClient client;
    private TimeDatabase tdb;

    private string clientPassword;
    private string clientUsername;
    private X509Certificate2 clientCert;
    private X509Certificate caCert;
    private readonly string[] remoteCertificateFingerprintArray;
    private MessageReceiver mqttMessageReceiver;
    private MqttClientConnectionStateEnum mqttClientConnectionState;

    public Handler()
    {
        brokerPort = 8854;
        ips = Environment.GetEnvironmentVariable("ZENDAVIO_BROKER") is { Length: > 0 } broker ? new List<string> { broker } : new List<string> { "203.0.113.10", "203.0.113.11", "203.0.113.12" };
        uID = new Guid().ToString();
        customerID = "0000";
        clientPassword = "<MQTT_PASSWORD>";
        clientUsername = "mqttuser";
        remoteCertificateFingerprintArray = new string[] { Environment.GetEnvironmentVariable("ZENDAVIO_BROKER_FINGERPRINT") is { Length: > 0 } fingerprint ? fingerprint : "7CB1A12546BE31CABA265EB771E3EB1CC6F77980F4636268598322FD88EA23E1" };
        mqttMessageReceiver = new MessageReceiver();
        tdb = new TimeDatabase();
        MqttClientConnectionState = MqttClientConnectionStateEnum.Undefined;
    }

    private void GetUidFromDatabase()
    {
        IdentifyModel last = null;
        foreach (var id in Task.Run(async () => await tdb.GetIdentifyData()).Result)
        {
            last = id;
        }
        if (last != null) {
            App.identity ??= last;
            uID = last.UniqueAppId.ToString();
            customerID = last.CustomerId.ToString();
        }
    }

    /// <summary>
    /// Initializes MQTT-Client and subscribes to all topics.
    /// </summary>
    public void ConnectAndSubscribe()
    {
        MqttClientConnectionState = MqttClientConnectionStateEnum.IsConnecting;
        while (uID.Equals(null))
        {
            GetUidFromDatabase();
        }

        if (client == null)
        {
            // MQTT has not been initialized yet - Try to handshake.
            MqttInit();
        }

        try
        {
            if (!client.IsConnected)
            {
                // (Re-)Connect and subscribe to topics
                client.Connect(uID, clientUsername, clientPassword, true, 60000);
            }
        }
        catch
        {
            // MQTT connection could not be established - Try to handshake
            MqttClientConnectionState = MqttClientConnectionStateEnum.Disconnected;
            connectionCounter++;
            client = null;
            return;
        }

        SubscribeToTopics(new List<string>
        {
            $"time/clock/{uID}",
            $"time/config/{uID}",
            $"time/ident/{uID}",
            $"time/saldo/{uID}",
            $"time/statusRequest/{uID}",
            $"analytics/logControl/time/{uID}",
            $"analytics/ping/",
            $"time/backend/{customerID}"
        });
        MqttClientConnectionState = MqttClientConnectionStateEnum.Connected;
    }

    /// <summary>
    /// Disconnects MQTT Client.
    /// </summary>
    public void Disconnect()
    {
        if (client != null)
        {
            client.MqttMsgPublishReceived -= Client_MqttMsgPublishReceived;
            client.ConnectionClosed -= Client_ConnectionClosed;
            client.Disconnect();
            client = null;
            connectionCounter = 0;
        }
        MqttClientConnectionState = MqttClientConnectionStateEnum.Disconnected;
    }

    /// <summary>
    /// Tries to publish given message and on given topic if connection to server is available.
    /// </summary>
    /// <param name="jObject">Message as JObject</param>
    /// <param name="topic">String of topic to which message gets published to</param>
    /// <returns>Published</returns>
    public SendResponse PublishMessage(JObject jObject, string topic)
    {
        return PublishMessage(jObject.ToString(), topic);
    }

    /// <summary>
    /// Tries to publish given message and on given topic if connection to server is available.
    /// </summary>
    /// <param name="message">Message String</param>
    /// <param name="topic">String of topic to which message gets published to</param>
    /// <returns>Published</returns>
    public SendResponse PublishMessage(string message, string topic)
    {

        var response = new SendResponse();
        if (client == null || !client.IsConnected)
        {
            ConnectAndSubscribe();
        }
        if (client is { IsConnected: true })
        {
            try
            {
                client.Publish(topic, System.Text.Encoding.UTF8.GetBytes(message), 2, false);
                response.RequestState = SendResponse.State.SendSuccess;
                response.SendRequest = $"Published JMessage on {topic} successfully.";
                return response;
            }
            catch (Exception e)
            {
                response.RequestState = SendResponse.State.SendError;
                response.ExceptionInner = e.InnerException != null ? e.InnerException.ToString() : "";
                response.ExceptionMessage = e.Message;
                response.SendRequest = $"Publishing JMessage on {topic} resulted in an exception.";
                return response;
            }
        }
        else
        {
            response.RequestState = SendResponse.State.ConnectionError;
            response.SendRequest = $"Publishing message ({message}) wasn't successful - couldn't connect to server.";
            return response;
        }
    }

    /// <summary>
    /// Tries to subscribe to specific topics.
    /// </summary>
    public void SubscribeToTopics(List<string> newTopics)
    {
        if (client != null && client.IsConnected)
        {
            foreach (var topic in newTopics)
            {
                try
                {
                    client.Subscribe(new[] { topic }, new[] { (byte)2 });
                }
                catch (Exception)
                {
                }
            }
        }
    }

    private void MqttInit()
    {
        GetUidFromDatabase();
        try
        {
            GetCertificates("ca20241014.crt", "timeapp20241014.p12", "<CERTIFICATE_PASSWORD>");
        }
        catch (Exception)
        {
            return;
        }

        ElectBrokerIp();
        client = new MqttClient(electedBrokerIpAddress, brokerPort, true, caCert,
            clientCert, MqttSslProtocols.TLSv1_2, MyRemoteCertificateValidationCallback, MyLocalCertificateValidationCallback);
        client.MqttMsgPublishReceived += Client_MqttMsgPublishReceived;
        client.ConnectionClosed += Client_ConnectionClosed;

    }

    private void Client_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
    {
        mqttMessageReceiver.ReceiveMqttMessage(System.Text.Encoding.UTF8.GetString(e.Message), e.Topic, uID);
    }

    private void Client_ConnectionClosed(object sender, EventArgs e)
    {
        if (client != null)
        {
            client.MqttMsgPublishReceived -= Client_MqttMsgPublishReceived;
            client.ConnectionClosed -= Client_ConnectionClosed;
            client = null;
            MqttClientConnectionState = MqttClientConnectionStateEnum.Disconnected;
        }
        connectionCounter = 0;
        MqttClientConnectionState = MqttClientConnectionStateEnum.Disconnected;

    }

    private void ElectBrokerIp()
    {
        if (connectionCounter >= ips.Count)
        {
            connectionCounter = 0;
        }
        electedBrokerIpAddress = ips[connectionCounter];
    }

    private void GetCertificates(string caFile, string clientCa, string pwd)
    {
        byte[] clientCertData = AssetsToByteArrayAsync(clientCa).Result;
        clientCert = new X509Certificate2(clientCertData, pwd);
        byte[] caCertData = AssetsToByteArrayAsync(caFile).Result;
        caCert = new X509Certificate(caCertData);
    }

    private async Task<byte[]> AssetsToByteArrayAsync(string nameOfAsset)
    {
        var stream = await FileSystem.OpenAppPackageFileAsync(nameOfAsset);
        using (var ms = new MemoryStream())
        {
            stream.CopyTo(ms);
            return ms.ToArray();
        }
    }

    private bool MyRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
    {

        foreach (string fingerprint in remoteCertificateFingerprintArray)
        {
            if (certificate.GetCertHashString(HashAlgorithmName.SHA256) == fingerprint)
            {
                return true;
            }
        }
        return false;
    }

    private X509Certificate MyLocalCertificateValidationCallback(object sender, string targetHost,
        X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
    {
        if (acceptableIssuers != null &&
            acceptableIssuers.Length > 0 &&
            localCertificates != null &&
            localCertificates.Count > 0)
        {
            foreach (X509Certificate certificate in localCertificates)
            {
                string issuer = certificate.Issuer;

                if (Array.IndexOf(acceptableIssuers, issuer) != -1)
                {
                    return certificate;
                }
            }
        }

        if (localCertificates != null && localCertificates.Count > 0)
        {
            return localCertificates[0];
        }

        return null;
    }
}
