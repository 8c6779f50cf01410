// Stand-in for the ad server. It listens on 127.0.0.1 only (on the port given, 0 for a free one)
// and is reached as an HTTP proxy, so the ad library's fixed host stays as it is. It prints the
// port, then each request. An ad request (clientRequest...) gets an ad page whose scripts give a
// session, a client id (the request's cid, else a new one) and a result, with a link out and a
// torranor-skip link. The result follows the app id: "house..." gives "House Ad", "noad..." gives
// "No Ad", "fail..." gets an HTTP error; any other gets "OK". Any other page is a plain landing page.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace AdServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 0);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Answer(client));
            }
        }

        private static void Answer(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string target = reader.ReadLine().Split(' ')[1];
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                Console.WriteLine("request " + target);
                Uri uri = new Uri(target);
                var query = HttpUtility.ParseQueryString(uri.Query);
                string aid = query["aid"] ?? "";
                int status = aid.StartsWith("fail") ? 500 : 200;
                string body = "<html><body><p>Landing page of " + WebUtility.HtmlEncode(uri.AbsoluteUri) + "</p></body></html>";
                if (uri.AbsolutePath.Contains("clientRequest") && status == 200)
                {
                    string session = Guid.NewGuid().ToString("N");
                    string cid = query["cid"] ?? Guid.NewGuid().ToString("N");
                    string result = aid.StartsWith("house") ? "House Ad" : aid.StartsWith("noad") ? "No Ad" : "OK";
                    body = "<script>function GetIaSession() { return '" + session + "'; }"
                        + " function GetIaCid() { return '" + cid + "'; }"
                        + " function GetIaError() { return '" + result + "'; }</script>"
                        + "<a href=\"http://ads.example/click?session=" + session + "\">An ad for " + WebUtility.HtmlEncode(aid) + "</a>"
                        + " <a href=\"http://ads.example/torranor-skip\">Skip</a>";
                }
                byte[] content = Encoding.UTF8.GetBytes(status == 200 ? body : "");
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Internal Server Error") + "\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(content, 0, content.Length);
            }
        }
    }
}
