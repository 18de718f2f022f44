// Stands in for YouTube's web service, as the YoutubeExplode library uses it; it is not YouTube.
// It listens on 127.0.0.1:8888 as an HTTP proxy, speaks TLS inside each CONNECT tunnel with a
// self-signed certificate made at start, and answers the requests there from catalog.json.
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

public static class Program
{
    static X509Certificate2 Certificate;

    public static async Task Main()
    {
        Certificate = MakeCertificate();
        string pemFile = Path.Combine(Path.GetTempPath(), "YoutubeStandIn.pem");
        File.WriteAllText(pemFile, Certificate.ExportCertificatePem());
        var listener = new TcpListener(IPAddress.Loopback, 8888);
        listener.Start();
        Console.WriteLine("Certificate: " + pemFile);
        Console.WriteLine("Ready: proxy at 127.0.0.1:8888");
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(client));
        }
    }

    static X509Certificate2 MakeCertificate()
    {
        using var key = ECDsa.Create();
        var request = new CertificateRequest("CN=www.youtube.com", key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("www.youtube.com");
        names.AddDnsName("youtube.com");
        request.CertificateExtensions.Add(names.Build());
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    }

    /// <summary>
    /// Takes one CONNECT tunnel and answers the HTTP/1.1 requests in it until the client closes it.
    /// </summary>
    static async Task Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                if (!(await ReadHead(stream)).StartsWith("CONNECT "))
                    return;
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                using var tls = new SslStream(stream);
                await tls.AuthenticateAsServerAsync(Certificate);
                string head;
                while ((head = await ReadHead(tls)) != "")
                {
                    var lines = head.Split("\r\n");
                    var start = lines[0].Split(' ');
                    int length = lines.Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        .Select(l => int.Parse(l[15..])).FirstOrDefault();
                    var body = new byte[length];
                    await tls.ReadExactlyAsync(body);
                    var (status, type, content) = Answers.Answer(new Uri("https://www.youtube.com" + start[1]), Encoding.UTF8.GetString(body));
                    string reply = $"HTTP/1.1 {status} {(status == 200 ? "OK" : "Not Found")}\r\nContent-Type: {type}\r\nContent-Length: {content.Length}\r\n\r\n";
                    await tls.WriteAsync(Encoding.ASCII.GetBytes(reply));
                    if (start[0] != "HEAD")
                        await tls.WriteAsync(content);
                }
            }
            catch (Exception e) when (e is IOException or AuthenticationException)
            {
            }
        }
    }

    /// <summary>
    /// Reads a request's line and headers, up to the blank line; "" when the client has closed.
    /// </summary>
    static async Task<string> ReadHead(Stream stream)
    {
        var head = new StringBuilder();
        var one = new byte[1];
        while (!head.ToString().EndsWith("\r\n\r\n"))
        {
            if (await stream.ReadAsync(one) == 0)
                return "";
            head.Append((char)one[0]);
        }
        return head.ToString();
    }
}
