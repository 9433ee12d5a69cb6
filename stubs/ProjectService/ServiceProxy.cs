// Part of the stand-in for the author's web service (see Program.cs): the proxy that the client's
// https://service.example URLs reach through https_proxy (WebRequest.DefaultWebProxy in the tests).
// A CONNECT request is answered and its connection piped to the service's TLS endpoint, which holds
// a self-signed certificate for service.example; any other (plain proxied http) request is piped to
// its http endpoint. The tests link this file.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace ProjectService
{
    /// <summary>
    /// Listens on 127.0.0.1 and pipes each connection to the service's http or TLS endpoint.
    /// </summary>
    public sealed class ServiceProxy : IDisposable
    {
        public const string Host = "service.example";

        private readonly TcpListener _listener;
        private readonly int _httpPort, _httpsPort;

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public ServiceProxy(int port, int httpPort, int httpsPort)
        {
            _httpPort = httpPort;
            _httpsPort = httpsPort;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Task.Run(Accept);
        }

        /// <summary>
        /// A self-signed certificate for service.example, for the service's TLS endpoint.
        /// </summary>
        public static X509Certificate2 CreateCertificate()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=" + Host, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName(Host);
                request.CertificateExtensions.Add(names.Build());
                return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            }
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Pipe(client);
            }
        }

        /// <summary>
        /// Reads the request head; CONNECT is answered and the rest piped to the TLS endpoint, any
        /// other request is piped, head included, to the http endpoint.
        /// </summary>
        private async Task Pipe(TcpClient client)
        {
            using (client)
            using (var service = new TcpClient())
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    var head = new MemoryStream();
                    var one = new byte[1];
                    while (!Encoding.ASCII.GetString(head.ToArray()).EndsWith("\r\n\r\n") && await stream.ReadAsync(one, 0, 1) == 1)
                        head.WriteByte(one[0]);
                    bool connect = Encoding.ASCII.GetString(head.ToArray()).StartsWith("CONNECT ");
                    await service.ConnectAsync(IPAddress.Loopback, connect ? _httpsPort : _httpPort);
                    NetworkStream serviceStream = service.GetStream();
                    if (connect)
                        await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                    else
                        await serviceStream.WriteAsync(head.ToArray());
                    await Task.WhenAny(stream.CopyToAsync(serviceStream), serviceStream.CopyToAsync(stream));
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
