// Stand-in for the ElveMex cloud service (which can't be had): its MQTT broker (MQTTnet.Server) on
// 127.0.0.1, TLS 1.2 with client certificates. At start it makes a CA of its own, trusts it in the
// user's root store while running, serves with a certificate for 127.0.0.1 signed by it and issues
// the client certificate the app loads (a PFX in base64 with a random password). The heaters it
// knows take their commands from P/<serial>/CMD/... and answer on P/<serial>/STATUS and PRG.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Server;

namespace ElveMexCloud
{
    public sealed partial class Cloud
    {
        public const string CaSubject = "CN=ElveMexCloud stand-in CA";

        X509Certificate2 ca;
        X509Certificate2 caPublic;
        X509Certificate2 serverCertificate;
        MqttServer mqttServer;

        /// <summary>
        /// The app's Settings.ClientCertificate: a PFX, base64.
        /// </summary>
        public string ClientCertificatePfxBase64 { get; private set; }

        /// <summary>
        /// The app's Settings.ClientCertificatePassword.
        /// </summary>
        public string ClientCertificatePassword { get; private set; }

        void StartBroker()
        {
            DateTimeOffset now = DateTimeOffset.UtcNow;
            using (RSA key = RSA.Create(2048))
            {
                var request = new CertificateRequest(CaSubject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
                ca = request.CreateSelfSigned(now.AddDays(-1), now.AddYears(2));
            }
            caPublic = X509CertificateLoader.LoadCertificate(ca.RawData);
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(caPublic);
            }

            serverCertificate = Issue("CN=127.0.0.1", true);
            using (X509Certificate2 client = Issue("CN=ElveMex app", false))
            {
                ClientCertificatePassword = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(12));
                ClientCertificatePfxBase64 = Convert.ToBase64String(client.Export(X509ContentType.Pfx, ClientCertificatePassword));
            }

            MqttServerOptions options = new MqttServerOptionsBuilder()
                .WithoutDefaultEndpoint()
                .WithEncryptedEndpoint()
                .WithEncryptedEndpointBoundIPAddress(IPAddress.Loopback)
                .WithEncryptedEndpointPort(MqttPort)
                .WithEncryptionCertificate(serverCertificate)
                .WithEncryptionSslProtocol(SslProtocols.Tls12)
                .WithClientCertificate(ValidateClientCertificate)
                .Build();
            mqttServer = new MqttServerFactory().CreateMqttServer(options);
            mqttServer.InterceptingPublishAsync += OnPublish;
            mqttServer.ClientSubscribedTopicAsync += OnSubscribed;
            mqttServer.StartAsync().GetAwaiter().GetResult();
        }

        void StopBroker()
        {
            mqttServer?.StopAsync(new MqttServerStopOptions()).GetAwaiter().GetResult();
            mqttServer?.Dispose();
            mqttServer = null;
            if (caPublic != null)
            {
                using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(caPublic);
                }
            }
        }

        /// <summary>
        /// A certificate signed by the CA, with its private key: for the server (127.0.0.1 and
        /// localhost) or for a client.
        /// </summary>
        X509Certificate2 Issue(string subject, bool server)
        {
            using (RSA key = RSA.Create(2048))
            {
                var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid(server ? "1.3.6.1.5.5.7.3.1" : "1.3.6.1.5.5.7.3.2") }, false));
                request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
                if (server)
                {
                    var names = new SubjectAlternativeNameBuilder();
                    names.AddIpAddress(IPAddress.Loopback);
                    names.AddDnsName("localhost");
                    request.CertificateExtensions.Add(names.Build());
                }
                byte[] serial = RandomNumberGenerator.GetBytes(12);
                serial[0] &= 0x7F;
                DateTimeOffset now = DateTimeOffset.UtcNow;
                using (X509Certificate2 signed = request.Create(ca, now.AddDays(-1), now.AddYears(1), serial))
                using (X509Certificate2 withKey = signed.CopyWithPrivateKey(key))
                {
                    return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pkcs12), null, X509KeyStorageFlags.Exportable);
                }
            }
        }

        /// <summary>
        /// A client must present a certificate issued by this cloud's CA.
        /// </summary>
        bool ValidateClientCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (certificate == null)
            {
                return false;
            }
            using (X509Certificate2 presented = X509CertificateLoader.LoadCertificate(certificate.GetRawCertData()))
            using (var own = new X509Chain())
            {
                own.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                own.ChainPolicy.CustomTrustStore.Add(caPublic);
                own.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return own.Build(presented);
            }
        }

        async Task OnPublish(InterceptingPublishEventArgs e)
        {
            string[] topic = e.ApplicationMessage.Topic.Split('/');
            if (topic.Length != 4 || topic[0] != "P" || topic[2] != "CMD")
            {
                return;
            }
            string payload = Encoding.UTF8.GetString(e.ApplicationMessage.Payload);
            List<(string Topic, string Payload)> replies = null;
            lock (Sync)
            {
                if (Heaters.TryGetValue(topic[1], out Heater heater))
                {
                    replies = heater.Handle(topic[3], payload);
                }
            }
            foreach ((string Topic, string Payload) reply in replies ?? new List<(string Topic, string Payload)>())
            {
                await Publish(topic[1], reply.Topic, reply.Payload);
            }
        }

        /// <summary>
        /// A heater just assigned sends its STATUS to the first client that subscribes to it.
        /// </summary>
        async Task OnSubscribed(ClientSubscribedTopicEventArgs e)
        {
            string[] topic = e.TopicFilter.Topic.Split('/');
            if (topic.Length != 3 || topic[0] != "P" || topic[2] != "STATUS")
            {
                return;
            }
            string status = null;
            lock (Sync)
            {
                if (Heaters.TryGetValue(topic[1], out Heater heater) && heater.Announce && !heater.Silent)
                {
                    heater.Announce = false;
                    status = heater.StatusJson();
                }
            }
            if (status != null)
            {
                await Publish(topic[1], "STATUS", status);
            }
        }

        /// <summary>
        /// Publishes on P/<serial>/<topic> as the heater.
        /// </summary>
        Task Publish(string serial, string topic, string payload)
        {
            MqttApplicationMessage message = new MqttApplicationMessageBuilder()
                .WithTopic("P/" + serial + "/" + topic)
                .WithPayload(payload)
                .Build();
            return mqttServer.InjectApplicationMessage(new InjectedMqttApplicationMessage(message) { SenderClientId = "heater-" + serial });
        }
    }
}
