// Stand-in for AppPoolRegistrationHelper of the web server's UWS.Configuration library, which no
// registry serves. The server's program folder is the folder this assembly is loaded from, which
// holds the stand-in interactive hosts, and its machine-wide settings are name=value lines of the
// file GlobalSettings.txt there.
using System;
using System.Collections.Generic;
using System.IO;
using UWS.Framework;

namespace UWS.Configuration
{
    public static class AppPoolRegistrationHelper
    {
        private static readonly string programFolder =
            Path.GetDirectoryName(typeof(AppPoolRegistrationHelper).Assembly.Location);
        private static readonly string settingsPath =
            Path.Combine(programFolder, "GlobalSettings.txt");

        public static string GetInteractiveHostExePath(RuntimeVersion runtime, bool is32bit)
        {
            string clr = runtime == RuntimeVersion.NetFrameWork_V2 ? "Clr2" : "Clr4";
            string bitness = is32bit ? "x86" : "x64";
            return Path.Combine(programFolder,
                String.Format("InteractiveHost.{0}.{1}.exe", clr, bitness));
        }

        public static string GetGlobalSettingValue(string name, string defaultValue)
        {
            string value;
            return ReadSettings().TryGetValue(name, out value) ? value : defaultValue;
        }

        public static void SetGlobalSettingValue(string name, string value)
        {
            var settings = ReadSettings();
            settings[name] = value;
            var lines = new List<string>();
            foreach (KeyValuePair<string, string> setting in settings)
            {
                lines.Add(setting.Key + "=" + setting.Value);
            }
            File.WriteAllLines(settingsPath, lines);
        }

        private static Dictionary<string, string> ReadSettings()
        {
            var settings = new Dictionary<string, string>();
            if (File.Exists(settingsPath))
            {
                foreach (string line in File.ReadAllLines(settingsPath))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                    {
                        settings[line.Substring(0, equals)] = line.Substring(equals + 1);
                    }
                }
            }
            return settings;
        }
    }
}
