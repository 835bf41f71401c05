// A stand-in for Microsoft's sign-in service, not the service: for the tests only. It listens on
// 127.0.0.1 as an HTTP proxy; a CONNECT to login.microsoftonline.com is answered over TLS with a
// certificate signed by a throwaway CA, which sits in the CurrentUser Root store until Dispose.
// It serves one endpoint, POST /{tenant}/oauth2/v2.0/token with the password grant, and its
// access_token only names the tenant, the client id and the user: no real token, no check of the secret.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SignInStandIn;

public sealed class SignInServer : IDisposable
{
    const string Host = "login.microsoftonline.com";

    readonly X509Certificate2 _authority; // the CA, public part only, as it stands in the store
    readonly X509Certificate2 _certificate;
    TcpListener? _listener;

    public SignInServer()
    {
        var now = DateTimeOffset.UtcNow;
        using var authorityKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var authorityRequest = new CertificateRequest("CN=Sign-in stand-in CA", authorityKey, HashAlgorithmName.SHA256);
        authorityRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        authorityRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
        using var authority = authorityRequest.CreateSelfSigned(now.AddMinutes(-5), now.AddDays(1));

        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=" + Host, key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName(Host);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using var certificate = request.Create(authority, now.AddMinutes(-5), now.AddHours(12), RandomNumberGenerator.GetBytes(8));
        _certificate = certificate.CopyWithPrivateKey(key);

        _authority = X509CertificateLoader.LoadCertificate(authority.RawData);
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(_authority);
    }

    /// <summary>Listens on 127.0.0.1 at the port (0 for any free one) and returns the port.</summary>
    public int Start(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = Task.Run(AcceptAsync);
        return ((IPEndPoint)_listener.LocalEndpoint).Port;
    }

    public void Dispose()
    {
        _listener?.Stop();
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Remove(_authority);
    }

    async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener!.AcceptTcpClientAsync(); }
            catch (Exception) { return; } // stopped
            _ = Task.Run(() => ServeAsync(client));
        }
    }

    async Task ServeAsync(TcpClient client)
    {
        using var connection = client;
        try
        {
            var stream = client.GetStream();
            if (!ReadHead(stream).StartsWith("CONNECT " + Host + ":443 ")) return;
            await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));

            using var tls = new SslStream(stream);
            await tls.AuthenticateAsServerAsync(_certificate);
            var head = ReadHead(tls);
            var length = Regex.Match(head, @"\r\nContent-Length:\s*(\d+)", RegexOptions.IgnoreCase);
            var body = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
            await tls.ReadExactlyAsync(body);

            var (status, reply) = Answer(head, Encoding.ASCII.GetString(body));
            var json = Encoding.UTF8.GetBytes(reply);
            await tls.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: application/json\r\nContent-Length: {json.Length}\r\nConnection: close\r\n\r\n"));
            await tls.WriteAsync(json);
        }
        catch (Exception e) when (e is IOException or AuthenticationException) { } // the client went away
    }

    // The token endpoint: a token for the password grant with a user name and password, else invalid_grant.
    static (string Status, string Json) Answer(string head, string body)
    {
        var path = Regex.Match(head, @"^POST /([^/ ]+)/oauth2/v2\.0/token HTTP/");
        if (!path.Success) return ("404 Not Found", "{}");
        var form = body.Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(pair => pair.Split('=', 2))
            .ToDictionary(pair => WebUtility.UrlDecode(pair[0]), pair => WebUtility.UrlDecode(pair.ElementAtOrDefault(1) ?? ""));
        string Field(string name) => form.TryGetValue(name, out var value) ? value : "";

        if (Field("grant_type") != "password" || Field("username") == "" || Field("password") == "")
            return ("400 Bad Request", JsonSerializer.Serialize(new { error = "invalid_grant" }));
        var token = $"stand-in:{WebUtility.UrlDecode(path.Groups[1].Value)}:{Field("client_id")}:{Field("username")}";
        return ("200 OK", JsonSerializer.Serialize(new { access_token = token, token_type = "Bearer", expires_in = 3600 }));
    }

    // Reads a request line and its headers, up to the empty line, a byte at a time so that nothing after it is taken.
    static string ReadHead(Stream stream)
    {
        var head = new StringBuilder();
        while (!head.ToString().EndsWith("\r\n\r\n"))
        {
            var b = stream.ReadByte();
            if (b < 0) throw new IOException("the client closed the connection");
            head.Append((char)b);
        }
        return head.ToString();
    }
}
