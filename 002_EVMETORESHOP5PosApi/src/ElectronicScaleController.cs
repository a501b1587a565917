/*
 * Serves two electronic-scale endpoints: one returns license details plus an SQL version string,
 * and the other starts an SQL download through UpgradeCheck. Both take a body whose "data" field
 * holds AES ciphertext. They decrypt it with Decode, which tries two key pairs in turn, and parse
 * the plaintext as JSON. The license fields come from a GlobalVar that GetGvar builds once per
 * controller instance, by running an admin login for "1001", a MAC check and a soft lock grant,
 * then handing the result to LoginController.CreateGvar. Every failure is logged and answered with
 * success set to false instead of an HTTP error.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Adm;
using JalviNo.eShop.FrameWorkLib.Components;
using System;
using System.Globalization;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using static EVMETOR.ESHOP5.Common.LockOper;

namespace EVMETOR.ESHOP5.PosApi
{
    /// <summary>
    /// 电子秤下载授权码和SQL
    /// </summary>
    public class ElectronicScaleController : POSControllerBase
    {
        protected ISysSettingService _sysSetSrv;
        /// <summary>
        /// Set in the constructor by GetGvar, and stays null when GetGvar fails; the first Gvar
        /// access in GetLicenseInfo then throws, and the catch answers 错误:500.
        /// </summary>
        private GlobalVar Gvar;
        LogInAppService _logInAppSRV = new LogInAppService();

        public ElectronicScaleController()
        {
            _sysSetSrv = ObjectContainer.Resolve<ISysSettingService>();
            if (Gvar == null)
            {
                Gvar = GetGvar();
            }
        }

        /// <summary>
        /// 1.1 /ElectronicScale/GetLicenseInfo  获取授权码 电子秤用
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<LicenseInfo> GetLicenseInfo([FromBody]JObject data)
        {
            try
            {
                if (data == null || data["data"] == null)
                {
                    Logger.Error("/ElectronicScale/GetLicenseInfo:缺少参数");
                    return new QueryOneResponseDTO<LicenseInfo>
                    {
                        success = false,
                        message = "缺少参数"
                    };
                }
                // The string form of the "data" token is the ciphertext; if Decode fails it
                // throws, and the catch below handles it.
                var json = data["data"].ToString();
                string source = Decode(json);
                var result = JObject.Parse(source);
                // dt is required: when it is absent, result["dt"] is null, this call throws and
                // the catch reports 错误:500. appid is optional and becomes an empty string.
                var dt = result["dt"].ToObject<string>().Trim();
                var appid = result["appid"] == null ? "" : result["appid"].ToObject<string>().Trim();
                //判断是否重放请求
                CultureInfo ci = CultureInfo.GetCultureInfo("zh-CN");
                DateTime dtTime = DateTime.MinValue;
                // dt must match yyyy-MM-dd HH:mm:ss exactly and is read as local time.
                if (!DateTime.TryParseExact(dt, "yyyy-MM-dd HH:mm:ss", ci, DateTimeStyles.AssumeLocal, out dtTime))
                {
                    return new QueryOneResponseDTO<LicenseInfo>
                    {
                        success = false,
                        message = "参数dt非法异常"
                    };
                }
                // The difference is taken as an absolute value, so dt may be up to one hour before
                // or after the server clock: 30 minutes off gives 0.5 and passes, 90 minutes off
                // gives 1.5 and is rejected.
                double hour = Math.Abs(DateTime.Now.Subtract(dtTime).TotalHours);
                if (hour > 1)
                {
                    return new QueryOneResponseDTO<LicenseInfo>
                    {
                        success = false,
                        message = "参数dt越界"
                    };
                }
                string LockKey = Gvar.LockKey;
                string SerialNo = Gvar.LockSerialNo;
                string TradeVersion = Gvar.TradeVersion;
                string count = Gvar.ArrLockUser[6].ToString();
                // An appid of LablePro reads the LableProSqlVersion setting instead; any other
                // appid, including empty, keeps ElectronicScaleSqlVersion, and both default to an
                // empty string.
                string pdtSQLVer = bll.GetSystemValue("ElectronicScaleSqlVersion", "");
                if (appid == "LablePro")
                {
                    pdtSQLVer = bll.GetSystemValue("LableProSqlVersion", "");
                }

                // ProductId and ProductName are fixed, and ProductVerNo and ProductDateVer both
                // carry the same TradeVersion.
                LicenseInfo license = new LicenseInfo()
                {
                    ElectronicScaleSqlVersion = pdtSQLVer,
                    KeyId = LockKey,
                    ProductId = 80,
                    ProductName = "eShop服装5",
                    UserNum = count,
                    SerialNo = SerialNo,
                    ProductVerNo = TradeVersion,
                    ProductDateVer = TradeVersion
                };

                return new QueryOneResponseDTO<LicenseInfo>()
                {
                    data = license
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new QueryOneResponseDTO<LicenseInfo>
                {
                    success = false,
                    message = "错误:500"
                };
            }
        }

        /// <summary>
        /// Builds the GlobalVar for a fixed operator "1001": it authenticates, checks the current
        /// machine MAC, fetches trade versions for the soft lock grant, then fills in lock number,
        /// serial number and a tab-separated lock user message. Any exception, including a null
        /// lock result, is logged and yields null.
        /// </summary>
        private GlobalVar GetGvar()
        {
            try
            {
                LocalMacOper oper = new LocalMacOper();
                Domain.Admin.Implement.LoginService service = new Domain.Admin.Implement.LoginService();
                AuthResult result = service.AuthenticationForAdmLogin("1001");
                AuthResult result2 = _logInAppSRV.CheckMac(result, oper.GetCurrentMac());
                string data = _logInAppSRV.GetTradeVersions();
                // The TradeVersion set during login is overwritten with the database version from
                // the settings service.
                result2.LoginUser.TradeVersion = _sysSetSrv.DataBaseVersion();
                EVMETOR.ESHOP5.WebApi.Adm.LoginController _controller = new EVMETOR.ESHOP5.WebApi.Adm.LoginController();
                string requestInfo = null;
                LockOperResult<LockGrantResultData> lockSoftResult = null;
                LockOper.GrantInfoSoftV2("1001", "0000", data, out lockSoftResult, out requestInfo);
                result2.LoginUser.LockKey = lockSoftResult.Data.LockNo;
                result2.LoginUser.LockSerialNo = lockSoftResult.Data.SerialNo;
                // Eight tab-separated fields; the sixth is always empty, so ClientNumber sits at
                // index 6 counting from zero.
                result2.LoginUser.LockUserMessage = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}", lockSoftResult.Data.Customer, lockSoftResult.Data.Agent, lockSoftResult.Data.Area, lockSoftResult.Data.PurchaseDate, lockSoftResult.Data.RegisterDate, "", lockSoftResult.Data.ClientNumber, lockSoftResult.Data.BranchNumber);
                return _controller.CreateGvar(result2.LoginUser);
            }
            catch (Exception ex)
            {
                Logger.Error("ElectronicScaleController.GetGvar异常" + ex.ToString());
                return null;
            }

        }


        /// <summary>
        /// Tries the first key and IV, then the second, and returns the first successful DecodeAES
        /// result. Each failure is only logged. When both fail, it throws
        /// InvalidOperationException, or returns an empty string if throwIfFailure is false.
        /// </summary>
        public static string Decode(string cipherText, bool throwIfFailure = true)
        {
            string key = "AES_KEY_PLACEHOLDER_1";
            string iv = "AES_IV_PLACEHOLDER_1";

            try
            {
                string source = SIEntrypt.DecodeAES(cipherText, key, iv);
                return source;
            }
            catch (Exception ex)
            {
                Logger.Error("外部接口验证失败", ex);
            }

            string key2 = "AES_KEY_PLACEHOLDER_2";
            string iv2 = "AES_IV_PLACEHOLDER_2";
            try
            {
                string source = SIEntrypt.DecodeAES(cipherText, key2, iv2);
                return source;
            }
            catch (Exception ex)
            {
                Logger.Error("外部接口二次验证失败", ex);
            }
            if (throwIfFailure)
                throw new InvalidOperationException("外部接口验证失败");
            else
                return string.Empty;
        }
        /// <summary>
        /// 1.3 /ElectronicScale/UpdateElectronicScaleSql  电子秤下载升级sql
        /// </summary>

        [HttpPost, HttpGet]
        public QueryOneResponseDTO<string> UpdateElectronicScaleSql([FromBody]JObject data)
        {
            var result = new QueryOneResponseDTO<string>();
            try
            {
                if (data == null || data["data"] == null)
                {
                    Logger.Error("/ElectronicScale/UpdateElectronicScaleSql:缺少参数");
                    return new QueryOneResponseDTO<string>
                    {
                        success = false,
                        message = "缺少参数"
                    };
                }
                var json = data["data"].ToString();
                string source = Decode(json);
                var strData = JObject.Parse(source);
                var appid = strData["appid"] == null ? "" : strData["appid"].ToObject<string>().Trim();
                // TradeVersions defaults to "1" when the setting is absent, and success takes the
                // boolean that DownloadSql returns.
                var tradeVersions = bll.GetSystemValue("TradeVersions", "1");
                result.success = UpgradeCheck.DownloadSql(tradeVersions, Gvar, appid);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                result.success = false;
                // Unlike GetLicenseInfo, this returns the exception message itself to the caller.
                result.message = ex.Message;
            }
            return result;
        }
    }
}
