// Stand-in for the configuration tools installed on a Windows target (AgentToolConfiguration.exe,
// ManagerToolConfiguration.exe, CommonDeploymentWindowsServerCore.exe). The product's settings
// are key=value lines in config.txt in its installed location; the tool connects back to the
// cmdlet's listener and sends what it did, then "Close connection.". A tool whose config.txt is
// missing fails, and its connection closes without that message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace WindowsTarget
{
    internal class ConfigurationTool
    {
        private const string EmptyValue = "!!!%%%";
        private const string Space = "###<<<";
        private static readonly Regex ModePattern = new Regex(@"(Get|Config|Verify)(Agent|Manager)(Config)?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// The settings Get reports, as the cmdlet's listener reads them after '#'.
        /// </summary>
        private static readonly string[] AgentSettings = { "agentAddress", "agentPort", "managerAddress", "managerPort", "agentInstallPath", "Certificate" };
        private static readonly string[] ManagerSettings =
        {
            "InstallControlService", "OptionalType", "managerInstallPath", "AppPoolName", "AppPoolUserName", "WebSiteName",
            "ControlServiceHost", "ControlServicePort", "ControlServiceDatabaseServer", "ConfigDatabaseUsername",
            "ControlServiceDatabaseName", "ControlFailOverDBName", "InstallMediaService", "MediaServiceHost", "MediaServicePort",
            "MediaServiceDataPort", "MediaControlServiceHost", "MediaControlServicePort", "InstallReportService",
            "ReportServiceHost", "ReportServicePort", "ReportControlServiceHost", "ReportControlServicePort",
            "ReportServiceDatabaseServer", "ReportDatabaseUsername", "ReportServiceDatabaseName", "ReportFailOverDBName",
            "AuditorDatabaseServer", "AuditDbUser", "AuditorDatabaseName", "AuditorFailOverDBName"
        };

        /// <summary>
        /// The setting that a Config or Verify key stands for, where Get reports it under another
        /// name; any other key is kept under its own name.
        /// </summary>
        private static readonly Dictionary<string, string> AgentKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ControlServiceAddress", "managerAddress" }, { "ControlServicePort", "managerPort" },
            { "AgentAddress", "agentAddress" }, { "AgentPort", "agentPort" }
        };
        private static readonly Dictionary<string, string> ManagerKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ControlServiceAddress", "ControlServiceHost" }, { "WebSitePort", "ControlServicePort" },
            { "ControlServiceFailDB", "ControlFailOverDBName" }, { "ControlDBUsername", "ConfigDatabaseUsername" },
            { "MediaServiceAddress", "MediaServiceHost" }, { "MediaControlServiceAddress", "MediaControlServiceHost" },
            { "ReportServiceAddress", "ReportServiceHost" }, { "ReportControlServiceAddress", "ReportControlServiceHost" },
            { "ReportFailOverDB", "ReportFailOverDBName" }, { "ReportDBUsername", "ReportDatabaseUsername" },
            { "AuditorFailOverDB", "AuditorFailOverDBName" }, { "AuditorDBUsername", "AuditDbUser" }
        };

        private readonly string mode;
        private readonly bool manager;
        private readonly string settingsFile;
        private readonly List<string> arguments;

        private ConfigurationTool(string mode, bool manager, string settingsFile, List<string> arguments)
        {
            this.mode = mode;
            this.manager = manager;
            this.settingsFile = settingsFile;
            this.arguments = arguments;
        }

        /// <summary>
        /// The tool for a mode flag such as -RemoteGetAgentConfig or -...ConfigManager, followed by
        /// the listener's IP and port; null for any other command line.
        /// </summary>
        public static ConfigurationTool For(TargetHost target, string program, string commandArguments)
        {
            List<string> arguments = Regex.Matches(commandArguments, @"""([^""]*)""|(\S+)").Select(match => match.Groups[1].Success ? match.Groups[1].Value : match.Value).ToList();
            Match mode = arguments.Count < 3 ? Match.Empty : ModePattern.Match(arguments[0]);
            if (!mode.Success)
            {
                return null;
            }
            string installedLocation = program.Substring(0, program.LastIndexOf('\\'));
            installedLocation = installedLocation.Substring(0, installedLocation.LastIndexOf('\\'));
            return new ConfigurationTool(mode.Groups[1].Value.ToLowerInvariant(), mode.Groups[2].Value.Equals("Manager", StringComparison.OrdinalIgnoreCase),
                target.MapPath(installedLocation + "\\config.txt"), arguments);
        }

        public void Run()
        {
            using (TcpClient client = new TcpClient(arguments[1], int.Parse(arguments[2])))
            using (StreamWriter writer = new StreamWriter(client.GetStream()))
            {
                foreach (string message in Messages())
                {
                    writer.WriteLine(message);
                }
                writer.WriteLine("Close connection.");
            }
        }

        private List<string> Messages()
        {
            Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(settingsFile).Where(line => line.Contains('=')))
            {
                settings[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
            List<string> messages = new List<string>();
            if (mode == "get")
            {
                messages.Add(string.Join(" ", (manager ? ManagerSettings : AgentSettings).Select(key => "#" + key + " " + Encode(Setting(settings, key)))));
            }
            for (int i = 3; mode != "get" && i < arguments.Count - 1; i++)
            {
                if (!arguments[i].StartsWith("-"))
                {
                    continue;
                }
                string key = arguments[i].Substring(1);
                string value = arguments[++i].Replace(Space, " ");
                string setting;
                if (!(manager ? ManagerKeys : AgentKeys).TryGetValue(key, out setting))
                {
                    setting = key;
                }
                string held = Setting(settings, setting);
                if (mode == "config")
                {
                    settings[setting] = value;
                    messages.Add("INFO: The setting " + setting + " has been changed.");
                }
                else if (held == value)
                {
                    messages.Add("INFO: " + setting + " is " + Show(setting, value) + ".");
                }
                else
                {
                    messages.Add("WARNING: " + setting + " is " + Show(setting, held) + ", not " + Show(setting, value) + ".");
                }
            }
            if (mode == "config")
            {
                File.WriteAllLines(settingsFile, settings.Select(setting => setting.Key + "=" + setting.Value));
            }
            return messages;
        }

        private static string Setting(Dictionary<string, string> settings, string key)
        {
            string value;
            return settings.TryGetValue(key, out value) ? value : string.Empty;
        }

        /// <summary>
        /// A value as the listener reads it: an empty value as !!!%%%, spaces as ###&lt;&lt;&lt;.
        /// </summary>
        private static string Encode(string value)
        {
            return value.Length == 0 ? EmptyValue : value.Replace(" ", Space);
        }

        /// <summary>
        /// Passwords and passphrases are not shown.
        /// </summary>
        private static string Show(string setting, string value)
        {
            return setting.IndexOf("Pass", StringComparison.OrdinalIgnoreCase) >= 0 ? "******" : value;
        }
    }
}
