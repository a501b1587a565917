using Newtonsoft.Json;
using System;
using System.Configuration;
using System.IO;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Downloads the product's upgrades from the licence server, for the licensed lock only.
    /// </summary>
    public static class UpgradeCheck
    {
        /// <summary>
        /// Downloads the upgrade SQL of an outside program (appId "LablePro", else the electronic
        /// scale) for the trade versions into UpgradeSql/LablePro.sql or ElectronicScale.sql under the
        /// application folder. Without a granted soft lock (gvar null or without LockKey) nothing
        /// is asked and the answer is false; otherwise true when the server sent the SQL.
        /// </summary>
        public static bool DownloadSql(string tradeVersions, GlobalVar gvar, string appId)
        {
            if (gvar == null || string.IsNullOrEmpty(gvar.LockKey))
            {
                Logger.Error("未取得软锁授权，不能下载升级SQL");
                return false;
            }
            string request = JsonConvert.SerializeObject(new { lock_no = gvar.LockKey, serial_no = gvar.LockSerialNo, trade_versions = tradeVersions, appid = appId });
            string answer = LockOper.Send(ConfigurationManager.AppSettings["LicenseServerUrl"] + "DownloadSql", request);
            var result = JsonConvert.DeserializeObject<LockOper.LockOperResult<string>>(answer);
            if (result == null || !result.Success || result.Data == null)
            {
                Logger.Error("下载升级SQL失败:" + (result == null ? answer : result.Message));
                return false;
            }
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpgradeSql");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, (appId == "LablePro" ? "LablePro" : "ElectronicScale") + ".sql"), result.Data, Encoding.UTF8);
            return true;
        }
    }
}
