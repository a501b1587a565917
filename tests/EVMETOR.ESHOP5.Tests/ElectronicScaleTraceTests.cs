using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests
{
    /// <summary>
    /// The electronic-scale API and the trace filter of the PosApi (002) over HTTP, against the
    /// host scripts/test.sh starts on 127.0.0.1:8081 (with the licence stand-in, which refuses).
    /// A valid request can't be made: its data is AES under keys these tests do not have, so the
    /// calls are driven up to the decoding, and the licence check that every
    /// electronic-scale request passes through first is seen in the host's log.
    /// </summary>
    public class ElectronicScaleTraceTests
    {
        private static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8081/") };

        /// <summary>
        /// Posts JSON and returns the answer; logged gets the lines the host logged meanwhile
        /// (002_EVMETORESHOP5PosApi/log/yyyy-MM-dd.log, today's).
        /// </summary>
        private static string Post(string url, string json, out string logged)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "002_EVMETORESHOP5PosApi")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            }
            string log = Path.Combine(dir, "002_EVMETORESHOP5PosApi", "log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            long start = File.Exists(log) ? new FileInfo(log).Length : 0;
            var rsp = Http.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            string answer = rsp.Content.ReadAsStringAsync().Result;
            using (var stream = new FileStream(log, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                stream.Position = Math.Min(start, stream.Length);
                logged = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
            }
            return answer;
        }

        [Theory]
        [InlineData("GetLicenseInfo", "{}", "缺少参数")]
        [InlineData("UpdateElectronicScaleSql", "{}", "缺少参数")]
        [InlineData("GetLicenseInfo", "{\"data\":\"bm90IGEgY2lwaGVy\"}", "错误:500")]
        [InlineData("UpdateElectronicScaleSql", "{\"data\":\"bm90IGEgY2lwaGVy\"}", "外部接口验证失败")]
        public void ElectronicScaleCallIsRefusedWithoutDataItCanDecode(string action, string body, string message)
        {
            string logged;
            var answer = JObject.Parse(Post("ElectronicScale/" + action, body, out logged));

            Assert.False((bool)answer["success"]);
            Assert.Equal(message, (string)answer["message"]);
            Assert.Null((string)answer["data"]);
            // The licence server refused the soft licence before the action ran.
            Assert.Contains("软锁授权被拒绝", logged);
            if (body != "{}")
            {
                // Both keys were tried.
                Assert.Contains("外部接口二次验证失败", logged);
            }
        }

        [Theory]
        [InlineData("Tools/GetVipInfoByCardID?cardId=", true)]
        [InlineData("Tools/ExistItemNo?itemNo=", false)]
        public void TracedCallIsLoggedWhenItsLevelIsOn(string call, bool traced)
        {
            // Web.config traces KeyPoint, VIP and PAY: GetVipInfoByCardID is VIP, ExistItemNo ITEM.
            string marker = "ESTRC" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string logged;
            Post(call + marker, "", out logged);

            Assert.Equal(traced, logged.Contains(marker));
        }
    }
}
