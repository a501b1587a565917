/*
 * Quartz job that deletes old or tiny files from the application's log, logs and webservice\zip
 * folders and from the IIS log folder on the system drive, each folder with its own day limit.
 * Folders are handled one after another, and an IOException in one is logged without stopping the
 * rest. DisallowConcurrentExecution keeps Quartz from running two instances of this job at once.
 */
using Quartz;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    /// <summary>
    /// 清理job
    /// </summary>
    [DisallowConcurrentExecution]
    public class CleanerJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            //获取网站根目录
            string startPath = AppDomain.CurrentDomain.BaseDirectory;
            if (!string.IsNullOrEmpty(startPath))
            {
                List<KeyValuePair<string, int?>> list = new List<KeyValuePair<string, int?>>();
                //添加需要清理的文件夹及其创建日期设置条件，只清理在日期之前的文件，设置为null为不清理
                list.Add(new KeyValuePair<string, int?>(startPath + "log\\", 60));
                list.Add(new KeyValuePair<string, int?>(startPath + "logs\\", 60));
                list.Add(new KeyValuePair<string, int?>(startPath + "webservice\\zip\\", 5));
                // The IIS folder is passed deleteSubFolder false, so its direct subfolders are
                // kept even when empty; deeper levels are still cleaned with true.
                list.Add(new KeyValuePair<string, int?>(Environment.ExpandEnvironmentVariables("%SystemDrive%" + "\\inetpub\\logs\\LogFiles\\"), 5));
                foreach (KeyValuePair<string, int?> item in list)
                {
                    try
                    {
                        if (Directory.Exists(item.Key))
                        {
                            EmptyFolder(new DirectoryInfo(item.Key), item.Value, !item.Key.Contains("inetpub"));
                        }
                    }
                    catch (IOException ex)
                    {
                        Logger.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// 清空文件夹文件
        /// </summary>
        /// <param name="directoryInfo">目标路径</param>
        /// <param name="daysOfFileCreated">创建日期大于0和null不进行删除操作，创建日期设置条件，只清理在日期之前的文件</param>
        private void EmptyFolder(DirectoryInfo directoryInfo, int? daysOfFileCreated, bool? deleteSubFolder = true)
        {
            // A null day limit falls back to 60.
            int logScopeDays = 60;
            if (daysOfFileCreated != null)
            {
                logScopeDays = (int)daysOfFileCreated;
            }
            foreach (FileInfo file in directoryInfo.GetFiles())
            {
                // A file is kept only if it was created and last written within the limit and is
                // at least 2 bytes long. TimeSpan.Days counts whole days, so with a limit of 5 a
                // file 5 days 23 hours old is kept. A file created 6 days ago, or a 1-byte file of
                // any age, is deleted.
                TimeSpan difference = DateTime.Now - file.CreationTime;
                if (difference.Days <= logScopeDays)
                {
                    TimeSpan lastWriteTimeDifference = DateTime.Now - file.LastWriteTime;
                    if (lastWriteTimeDifference.Days <= logScopeDays && file.Length >= 2L)
                    {
                        continue;
                    }
                }
                file.Delete();
            }
            foreach (DirectoryInfo subFolder in directoryInfo.GetDirectories())
            {
                // Only a subfolder that holds neither files nor folders is deleted; any other is
                // descended into.
                if (deleteSubFolder == true && !subFolder.EnumerateFileSystemInfos().Any())
                {
                    subFolder.Delete();
                }
                else
                {
                    // A subfolder emptied during this recursion is not removed in the same run;
                    // the next run finds it empty and deletes it.
                    EmptyFolder(subFolder, logScopeDays, true);
                }
            }
        }
    }
}
