/*
 * Holds the entry point and all file and process work for swapping the Visual Studio WebDev server
 * executables for copies of the UWS interactive host. Every immediate subfolder of the DevServer
 * folder is handled alike and gets a UWS_Backup subfolder. Whether that backup exists and holds
 * files is the only on-disk record of whether a folder is replaced, so the Can checks, the replace
 * and the restore all decide from it. Both changing operations first stop running WebDev
 * processes, retry file steps that may hit locks, and can record the outcome in two global UWS
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using ObnoRel.Framework.Windows;
using UWS.Configuration;
using UWS.Framework;

namespace WebDevReplacer
{
    public static class WebDevMgr
    {
        /// <summary>
        /// Each immediate subfolder of this path is treated as one WebDev install.
        /// </summary>
        public static readonly string webDevFolderPath =
            Path.Combine(SystemUtilites.CommonProgramFilesPath,
            @"microsoft shared\DevServer");
        public static readonly DirectoryInfo webDevFolderDir =
            new DirectoryInfo(webDevFolderPath);

        /// <summary>
        /// Process names without extension, used both to find running servers and, with .exe added,
        /// as the file names the hosts are copied to.
        /// </summary>
        private static string[] webDevExeNames =
            new[] { "WebDev.WebServer", "WebDev.WebServer20", "WebDev.WebServer40" };

        private const string needReplaceWebDevSettingName =
            "UseUWSinsteadOfWebDev";
        private const string useX86whenReplacingSettingName =
            "UseX86whenReplacingWebDev";


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool createdNew;
            // Named mutex taken at start; a second launch sees createdNew false, shows a message
            // naming this assembly and exits without opening the form.
            var mutex = new Mutex(true, "UWS WebDev Replacer", out createdNew);
            if (!createdNew)
            {
                string msg = String.Format(Properties.Resources.AnotherInstanceRunningMsg,
                    typeof(WebDevMgr).Assembly.GetName().Name);
                MessageBox.Show(msg,
                    Properties.Resources.MessageBoxHeader,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());

            // Keeps the mutex reachable until Run returns, so it cannot be collected and released
            // while the form is open.
            GC.KeepAlive(mutex);
        }

        public static DirectoryInfo[] GetWebDevFolders()
        {
            // Null rather than an empty array marks a missing DevServer folder; DoesWebDevExist
            // and GetBackupDirs both accept it, the latter returning an empty list.
            if (!webDevFolderDir.Exists)
            {
                return null;
            }
            return webDevFolderDir.GetDirectories();
        }

        public static List<DirectoryInfo> GetBackupDirs()
        {
            return GetBackupDirs(GetWebDevFolders());
        }

        /// <summary>
        /// Only builds paths, one per WebDev folder in the same order; nothing is created or
        /// checked, so callers test Exists themselves.
        /// </summary>
        public static List<DirectoryInfo> GetBackupDirs(DirectoryInfo[] webDevDirs)
        {
            var backupDirs = new List<DirectoryInfo>();
            if (webDevDirs != null)
            {
                foreach (DirectoryInfo webDevDir in webDevDirs)
                {
                    string backupPath = Path.Combine(webDevDir.FullName,
                        "UWS_Backup");
                    var backupDir = new DirectoryInfo(backupPath);
                    backupDirs.Add(backupDir);
                }
            }
            return backupDirs;
        }

        public static bool DoesWebDevExist(DirectoryInfo[] webDevDirs)
        {
            return (webDevDirs != null && webDevDirs.Length > 0);
        }

        /// <summary>
        /// True as soon as any folder lacks a filled backup, meaning at least one folder still
        /// holds its original files; an empty list gives false.
        /// </summary>
        public static bool CanReplace(List<DirectoryInfo> backupDirs)
        {
            foreach (DirectoryInfo backupDir in backupDirs)
            {
                if (!backupDir.Exists || (backupDir.GetFiles().Length == 0))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as any backup holds files.
        /// </summary>
        public static bool CanRestore(List<DirectoryInfo> backupDirs)
        {
            foreach (DirectoryInfo backupDir in backupDirs)
            {
                if (backupDir.Exists && (backupDir.GetFiles().Length != 0))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool ReplaceMsWebDevWithUWS(
            bool is32bit,
            bool updateSettings)
        {
            // Returns false only when no WebDev folder exists; otherwise it goes ahead with no
            // prior check of folder state.
            var backupDirs = GetBackupDirs();
            if (backupDirs.Count == 0)
            {
                return false;
            }

            ExitRunningWebDevs();

            // Row i lists the names written from interactiveHostExes[i]: the V2 host becomes
            // WebDev.WebServer.exe and WebDev.WebServer20.exe, the V4 host WebDev.WebServer40.exe,
            // in every WebDev folder.
            string[][] destFileNamesPerRtVers = 
                new[] {
                    new[] {webDevExeNames[0] + ".exe", webDevExeNames[1] + ".exe"},
                    new[] {webDevExeNames[2] + ".exe"}
                };
            var interactiveHostExes =
                new[]
                {
                    AppPoolRegistrationHelper.GetInteractiveHostExePath(
                        RuntimeVersion.NetFrameWork_V2, is32bit),
                    AppPoolRegistrationHelper.GetInteractiveHostExePath(
                        RuntimeVersion.NetFrameWork_V4, is32bit),
                };
            foreach (DirectoryInfo backupDir in backupDirs)
            {
                if (!backupDir.Exists)
                {
                    backupDir.Create();
                }
                var webDevDir = backupDir.Parent;
                // GetFiles lists files only, so the backup subfolder is never moved into itself.
                // Each move is retried, since a just-stopped process may still hold the file.
                // A folder whose backup already holds files was replaced earlier: its files are
                // copied hosts, so nothing is moved and the hosts are overwritten below.
                if (backupDir.GetFiles().Length == 0)
                {
                    foreach (FileInfo msWebDevFile in webDevDir.GetFiles())
                    {
                        string destPath =
                            Path.Combine(backupDir.FullName, msWebDevFile.Name);
                        AttemptAfew(() =>
                            {
                            msWebDevFile.MoveTo(destPath);
                            });
                    }
                }

                for (int i = 0; i < interactiveHostExes.Length; i++)
                {
                    foreach (string exeFileName in destFileNamesPerRtVers[i])
                    {
                        string destPath =
                            Path.Combine(webDevDir.FullName, exeFileName);
                        // Overwrite is allowed, so switching between 32-bit and 64-bit later only
                        // redoes these copies.
                        File.Copy(interactiveHostExes[i], destPath, true);
                    }
                }
            }

            if (updateSettings)
            {
                // is32bit.ToString() writes True or False, which the readers below parse back with
                // Boolean.Parse.
                AppPoolRegistrationHelper.SetGlobalSettingValue(
                    needReplaceWebDevSettingName, "True");
                AppPoolRegistrationHelper.SetGlobalSettingValue(
                    useX86whenReplacingSettingName, is32bit.ToString());
            }
            return true;
        }

        public static bool NeedReplaceWebDevAfterInstallation()
        {
            // An absent setting reads as False; a stored value that is not a Boolean string makes
            // Boolean.Parse throw.
            string value =
                AppPoolRegistrationHelper.GetGlobalSettingValue(
                    needReplaceWebDevSettingName, "False");
            return Boolean.Parse(value);
        }

        public static bool UseX86WhenReplacingWebDev()
        {
            // Defaults to True, so with no recorded choice the 32-bit host is assumed.
            string value =
                AppPoolRegistrationHelper.GetGlobalSettingValue(
                    useX86whenReplacingSettingName, "True");
            return Boolean.Parse(value);
        }

        public static bool Restore(bool updateSettings)
        {
            var backupDirs = GetBackupDirs();
            if (backupDirs.Count == 0)
            {
                return false;
            }

            // Servers are stopped once, and only when at least one folder actually has files to
            // restore.
            bool ranWebDevExiter = false;
            foreach (DirectoryInfo backupDir in backupDirs)
            {
                if (!backupDir.Exists)
                {
                    continue;
                }

                var webDevDir = backupDir.Parent;
                var msWebDevFiles = backupDir.GetFiles();
                if (msWebDevFiles.Length == 0)
                {
                    continue;
                }

                if (!ranWebDevExiter)
                {
                    ExitRunningWebDevs();
                    ranWebDevExiter = true;
                }
                 
                // Every top-level file in the WebDev folder is deleted, not only the copied hosts,
                // to make room for the originals; each delete is retried.
                var uwsInteractiveFiles = webDevDir.GetFiles();
                foreach (FileInfo uwsInteractiveFile in uwsInteractiveFiles)
                {
                    AttemptAfew(() => uwsInteractiveFile.Delete());
                }

                foreach (FileInfo msWebDevFile in msWebDevFiles)
                {
                    string destPath =
                        Path.Combine(webDevDir.FullName,
                        msWebDevFile.Name);
                    // Not retried; File.Move throws if a file of that name still exists, which the
                    // deletes above prevent.
                    File.Move(msWebDevFile.FullName, destPath);
                }

                // Non-recursive delete that needs the folder emptied by the moves above; with no
                // backup left, this folder counts as original again.
                backupDir.Delete();
            }

            if (updateSettings)
            {
                AppPoolRegistrationHelper.SetGlobalSettingValue(
                    needReplaceWebDevSettingName, "False");
            }

            return true;
        }

        public delegate void AttemptMeatCode();

        /// <summary>
        /// Calls doer once plus up to attempts retries, doubling the wait each time: the defaults 3
        /// and 500 give up to four tries with pauses of 500, 1000 and 2000 ms, then rethrow the
        /// last error.
        /// </summary>
        internal static void AttemptAfew(int attempts,
            int sleepTime, AttemptMeatCode doer)
        {
            bool success = false;
            do
            {
                try
                {
                    doer();
                    success = true;
                }
                catch (Exception doErr)
                {
                    if (attempts > 0)
                    {
                        attempts--;
                    }
                    else
                    {
                        throw doErr;
                    }
                    Thread.Sleep(sleepTime);
                    sleepTime += sleepTime;
                }
            }
            while (!success);
        }

        internal static void AttemptAfew(AttemptMeatCode doer)
        {
            AttemptAfew(3, 500, doer);
        }

        /// <summary>
        /// A name whose lookup fails is traced and skipped so the others are still collected; the
        /// caller disposes the returned processes.
        /// </summary>
        internal static List<Process> GetRunningWebDevs()
        {
            var processes = new List<Process>();
            foreach (string webDevExeName in webDevExeNames)
            {
                try
                {
                    processes.AddRange(
                        Process.GetProcessesByName(webDevExeName));
                }
                catch (Exception err)
                {
                    Trace.TraceWarning(
                        "Failed to get process info for {0} due to {1}",
                        webDevExeName, err);
                }
            }
            return processes;
        }

        internal static void ExitRunningWebDevs()
        {
            var webDevs = GetRunningWebDevs();
            var savedProcesses = new List<Process>();
            foreach (Process webDev in webDevs)
            {
                try
                {
                    // Polite close first: only processes that accepted the close request are
                    // waited on below.
                    if (webDev.CloseMainWindow())
                    {
                        savedProcesses.Add(webDev);
                       Thread.Sleep(250);
                    }
                }
                catch (Exception err)
                {
                    // Reading ProcessName can itself throw once the process is gone, so the trace
                    // is guarded and that failure ignored.
                    try
                    {
                        Trace.TraceWarning(
                          "Failed to exit process {0} due to {1}.",
                          webDev.ProcessName,
                          err);
                    }
                    catch
                    {
                    }
                }
            }

            foreach (Process savedProcess in savedProcesses)
            {
                if (!savedProcess.HasExited)
                {
                    // Waits up to 10 s per process; a timeout is not an error, as the second pass
                    // kills what is left.
                    savedProcess.WaitForExit(10000);
                }
            }
            webDevs.ForEach(webDev => webDev.Dispose());

            // Fresh query after disposing the old objects, so any server still running is found
            // here.
            webDevs = GetRunningWebDevs();

            foreach (Process webDev in webDevs)
            {
                try
                {
                    // The process may end between the query and the kill; any error is only
                    // traced.
                    if (!webDev.HasExited)
                    {
                        webDev.Kill();
                    }
                }
                catch (Exception err)
                {
                    try
                    {
                        Trace.TraceWarning(
                          "Failed to exit process {0} due to {1}.",
                          webDev.ProcessName,
                          err);
                    }
                    catch
                    {
                    }
                }
            }
            webDevs.ForEach(webDev => webDev.Dispose());
        }
    } // end of class WebDevMgr
} // end of namespace WebDevReplacer
