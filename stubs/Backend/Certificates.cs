// Stand-in for the time backend: makes its own test CA and certificates, not the real ones.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Backend;

internal static class Certificates
{
    internal const string CaFile = "ca20241014.crt";
    internal const string ClientFile = "timeapp20241014.p12";
    internal const string ClientPassword = "<CERTIFICATE_PASSWORD>";
    private const string BrokerFile = "broker.pfx";

    // Makes the CA, the broker certificate and the app's two files on first use; later reuses them.
    internal static (X509Certificate2 Broker, X509Certificate2 Ca) LoadOrCreate(string folder)
    {
        Directory.CreateDirectory(folder);
        string broker = Path.Combine(folder, BrokerFile), ca = Path.Combine(folder, CaFile), client = Path.Combine(folder, ClientFile);
        if (!File.Exists(broker) || !File.Exists(ca) || !File.Exists(client))
        {
            using var caKey = RSA.Create(2048);
            var request = new CertificateRequest("CN=zendavio.time Test-CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            using var caCert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            san.AddDnsName("localhost");
            File.WriteAllBytes(broker, Issue(caCert, "CN=127.0.0.1", san.Build(), "1.3.6.1.5.5.7.3.1", null));
            File.WriteAllBytes(client, Issue(caCert, "CN=timeapp", null, "1.3.6.1.5.5.7.3.2", ClientPassword));
            File.WriteAllBytes(ca, caCert.Export(X509ContentType.Cert));
        }
        // Loaded from the PFX file, not kept with its ephemeral key: SslStream on Linux wants it that way.
        return (new X509Certificate2(File.ReadAllBytes(broker)), new X509Certificate2(File.ReadAllBytes(ca)));
    }

    private static byte[] Issue(X509Certificate2 ca, string subject, X509Extension san, string usage, string password)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid(usage) }, false));
        if (san != null)
            request.CertificateExtensions.Add(san);
        using var cert = request.Create(ca, ca.NotBefore, ca.NotBefore.AddYears(5), RandomNumberGenerator.GetBytes(16));
        using var withKey = cert.CopyWithPrivateKey(key);
        return withKey.Export(X509ContentType.Pkcs12, password);
    }

    // Accepts a client certificate only when it chains up to the test CA.
    internal static bool IsSignedBy(X509Certificate certificate, X509Certificate2 ca)
    {
        if (certificate == null)
            return false;
        using var chain = new X509Chain();
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(ca);
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        return chain.Build(certificate as X509Certificate2 ?? new X509Certificate2(certificate));
    }
}
