using Newtonsoft.Json;
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// The soft lock (the product's licence): asks the licence server named by the appSetting
    /// LicenseServerUrl.
    /// </summary>
    public static class LockOper
    {
        /// <summary>
        /// The answer of the licence server: { success, message, data }.
        /// </summary>
        public class LockOperResult<T> where T : class
        {
            public bool Success { get; set; }

            public string Message { get; set; }

            /// <summary>
            /// What the server granted; null when it refused.
            /// </summary>
            public T Data { get; set; }
        }

        /// <summary>
        /// A granted soft licence: the lock and the licensee.
        /// </summary>
        public class LockGrantResultData
        {
            public string LockNo { get; set; }

            public string SerialNo { get; set; }

            public string Customer { get; set; }

            public string Agent { get; set; }

            public string Area { get; set; }

            public string PurchaseDate { get; set; }

            public string RegisterDate { get; set; }

            public string ClientNumber { get; set; }

            public string BranchNumber { get; set; }
        }

        /// <summary>
        /// Asks the licence server for the soft licence of the operator's branch and trade
        /// versions (POST LicenseServerUrl + "GrantInfoSoftV2", JSON { oper_id, branch_no,
        /// trade_versions }). True when the server granted it; result.Data then holds the grant.
        /// A refusal, or a server that can't be reached, gives false with result.Data null and
        /// the reason in result.Message. requestInfo is the request that was sent.
        /// </summary>
        public static bool GrantInfoSoftV2(string operId, string branchNo, string tradeVersions, out LockOperResult<LockGrantResultData> result, out string requestInfo)
        {
            requestInfo = JsonConvert.SerializeObject(new { oper_id = operId, branch_no = branchNo, trade_versions = tradeVersions });
            try
            {
                string answer = Send(ConfigurationManager.AppSettings["LicenseServerUrl"] + "GrantInfoSoftV2", requestInfo);
                result = JsonConvert.DeserializeObject<LockOperResult<LockGrantResultData>>(answer) ?? new LockOperResult<LockGrantResultData>();
            }
            catch (Exception ex)
            {
                if (!(ex is WebException || ex is JsonException || ex is UriFormatException))
                {
                    throw;
                }
                result = new LockOperResult<LockGrantResultData> { Message = ex.Message };
            }
            if (!result.Success || result.Data == null)
            {
                result.Success = false;
                result.Data = null;
                Logger.Error("软锁授权被拒绝:" + result.Message + " 请求:" + requestInfo);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Posts JSON to the licence server and returns its answer, whatever the status code.
        /// </summary>
        internal static string Send(string url, string json)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            request.Timeout = 10000;
            byte[] body = Encoding.UTF8.GetBytes(json);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                {
                    throw;
                }
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
