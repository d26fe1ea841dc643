// Stand-in for the CysaNix SOAP service: an HTTPS server on localhost that answers
// /wse/CysaNixService.asmx with the CysaNixService operations (see Service.cs). It asks for a
// TLS client certificate and closes connections without one from its own CA.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace CysaNixServer
{
    public class Program
    {
        private const string PATH = "/wse/CysaNixService.asmx";

        /// <summary>
        /// --port N (0 takes a free one) --user NAME --password PASS [--cert FILE.pfx]
        /// [--cert-password PASS] [--run-seconds N]; prints the port it listens on.
        /// </summary>
        public static int Main(string[] a_args)
        {
            Hashtable options = new Hashtable();
            options["--cert"] = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "../../../../certs/server.pfx");
            options["--cert-password"] = "test";
            options["--run-seconds"] = "20";
            for (int i = 0; i + 1 < a_args.Length; i += 2)
            {
                options[a_args[i]] = a_args[i + 1];
            }
            if (options["--port"] == null || options["--user"] == null || options["--password"] == null)
            {
                Console.Error.WriteLine("usage: CysaNixServer --port N --user NAME --password PASS [--cert FILE.pfx] [--cert-password PASS] [--run-seconds N]");
                return 2;
            }
            X509Certificate2 certificate = new X509Certificate2((string)options["--cert"], (string)options["--cert-password"]);
            Service service = new Service((string)options["--user"], (string)options["--password"], certificate,
                                          int.Parse((string)options["--run-seconds"]));
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse((string)options["--port"]));
            listener.Start();
            Console.WriteLine("CysaNix stand-in listening on https://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + PATH);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(delegate { Serve(client, service, certificate); });
            }
        }

        /// <summary>
        /// Answers one HTTP request of the connection, then closes it.
        /// </summary>
        private static void Serve(TcpClient a_client, Service a_service, X509Certificate2 a_certificate)
        {
            try
            {
                using (a_client)
                // Takes only a client certificate that the service's own CA issued; the chain
                // status is not used, as Mono reports UntrustedRoot for that CA on this side.
                using (SslStream ssl = new SslStream(a_client.GetStream(), false,
                    delegate(object a_sender, X509Certificate a_client_cert, X509Chain a_chain, SslPolicyErrors a_errors)
                    {
                        return a_client_cert != null && a_client_cert.Issuer == a_certificate.Issuer;
                    }))
                {
                    ssl.AuthenticateAsServer(a_certificate, true, SslProtocols.Tls12, false);
                    string[] request_line = ReadLine(ssl).Split(' ');
                    Hashtable headers = new Hashtable(StringComparer.OrdinalIgnoreCase);
                    for (string line = ReadLine(ssl); line.Length > 0; line = ReadLine(ssl))
                    {
                        int colon = line.IndexOf(':');
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    if ("100-continue".Equals(headers["Expect"]))
                    {
                        Write(ssl, "HTTP/1.1 100 Continue\r\n\r\n");
                    }
                    byte[] body = new byte[int.Parse((string)headers["Content-Length"] ?? "0")];
                    for (int read = 0; read < body.Length; )
                    {
                        int count = ssl.Read(body, read, body.Length - read);
                        if (count == 0) throw new EndOfStreamException();
                        read += count;
                    }
                    int status = 404;
                    byte[] answer = new byte[0];
                    if (request_line.Length > 1 && request_line[0] == "POST" && request_line[1] == PATH)
                    {
                        answer = a_service.Handle(((string)headers["SOAPAction"] ?? "").Trim('"'), body, out status);
                    }
                    Write(ssl, "HTTP/1.1 " + status + " " + (status == 200 ? "OK" : status == 500 ? "Internal Server Error" : "Not Found") +
                               "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + answer.Length +
                               "\r\nConnection: close\r\n\r\n");
                    ssl.Write(answer);
                    ssl.Flush();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }

        private static string ReadLine(Stream a_stream)
        {
            StringBuilder line = new StringBuilder();
            for (int b = a_stream.ReadByte(); b != '\n'; b = a_stream.ReadByte())
            {
                if (b < 0) throw new EndOfStreamException();
                if (b != '\r') line.Append((char)b);
            }
            return line.ToString();
        }

        private static void Write(Stream a_stream, string a_text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(a_text);
            a_stream.Write(bytes, 0, bytes.Length);
        }
    }
}
