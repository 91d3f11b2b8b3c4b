// Stand-in for the vendor's licence key generator, not the licence server: it always refuses and
// never issues a key. It answers GET /api/products/{product}/customers/{customer}/computers/{computer}
// with the flat JSON object that LicenseKeyEngine.DownloadLicenseKey parses, and 404 otherwise.
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace LicenseKeyGenerator {
    public static class Program {
        public static void Main(string[] args) {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8321/");
            listener.Start();
            Console.WriteLine("Listening on " + string.Join(" ", listener.Prefixes));

            while (true) {
                HttpListenerContext context = listener.GetContext();
                Match match = Regex.Match(context.Request.Url.AbsolutePath, "^/api/products/([^/]+)/customers/([^/]+)/computers/[^/]+$");

                if (context.Request.HttpMethod != "GET" || !match.Success) {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }

                string body = "{\"shortstatus\": \"REFUSED\", \"longstatus\": \"No licence key is issued for product " +
                    Uri.UnescapeDataString(match.Groups[1].Value) + " and customer " +
                    Uri.UnescapeDataString(match.Groups[2].Value) + ".\", \"licensekey\": \"\"}";
                context.Response.ContentType = "application/json";
                context.Response.Close(Encoding.UTF8.GetBytes(body), false);
            }
        }
    }
}
