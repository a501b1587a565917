// Stand-in for the soft-lock licence server that LockOper.GrantInfoSoftV2 asks (the appSetting
// LicenseServerUrl of the PosApi). The real server is the vendor's and can't be had here. This one
// always refuses: every request, whatever its path or content, is answered
// {"success":false,"message":"...","data":null}, the answer shape GrantInfoSoftV2 reads. No key,
// setting or date makes it grant.
//
// Usage: LicenseServerStandIn [--port 8090]   (listens on http://127.0.0.1:PORT/)
using System.Net;
using System.Text;

namespace LicenseServerStandIn
{
    public static class Program
    {
        private const string Refusal = "{\"success\":false,\"message\":\"未授权:授权服务器拒绝了请求\",\"data\":null}";

        public static void Main(string[] args)
        {
            int port = 8090;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("licence server stand-in (always refuses) on http://127.0.0.1:" + port + "/");
            byte[] body = Encoding.UTF8.GetBytes(Refusal);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + reader.ReadToEnd());
                }
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
