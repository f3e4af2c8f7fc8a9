// Stand-in for a Windows target host reached through WMI. WINDOWS_TARGETS names a folder; each
// subfolder named after an IP address is one target: registry.txt holds its registry, a folder
// per drive letter its drives (C:\a\b is C/a/b), shares.txt its network shares.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace WindowsTarget
{
    internal class TargetHost
    {
        private const uint HKEY_LOCAL_MACHINE = 2147483650;
        private static readonly Regex WqlPattern = new Regex(@"^\s*select\s+\*\s+from\s+(\w+)(?:\s+where\s+Name\s*=\s*'((?:\\.|[^'\\])*)')?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex CmdPattern = new Regex(@"^/C\s*(Rd|Md)\b[^""]*""([^""]*)""", RegexOptions.IgnoreCase);

        /// <summary>
        /// The programs started on each target that still run, by target folder.
        /// </summary>
        private static readonly Dictionary<string, List<string>> running = new Dictionary<string, List<string>>();

        private readonly string folder;

        private TargetHost(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// The target of the scope; one without a folder answers as an unreachable host does.
        /// </summary>
        public static TargetHost Of(ManagementScope scope)
        {
            string targets = Environment.GetEnvironmentVariable("WINDOWS_TARGETS");
            if (string.IsNullOrEmpty(targets) || !Directory.Exists(Path.Combine(targets, scope.Host)))
            {
                throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
            }
            return new TargetHost(Path.Combine(targets, scope.Host));
        }

        public ManagementBaseObject Invoke(string className, string methodName, ManagementObject instance, ManagementBaseObject inParameters)
        {
            uint returnValue;
            string value;
            ManagementBaseObject outParameters = new ManagementBaseObject();
            switch (className + "." + methodName)
            {
                case "StdRegProv.GetStringValue":
                    value = ReadRegistry(Convert.ToUInt32(inParameters["hDefKey"]), (string)inParameters["sSubKeyName"], (string)inParameters["sValueName"]);
                    // A missing value returns 1 in this stub, whereas StdRegProv returns the Win32
                    // error code, which is 2 for a value that is not found.
                    returnValue = value == null ? 1u : 0u;
                    outParameters["sValue"] = value;
                    break;
                case "StdRegProv.GetDWORDValue":
                    value = ReadRegistry(Convert.ToUInt32(inParameters["hDefKey"]), (string)inParameters["sSubKeyName"], (string)inParameters["sValueName"]);
                    uint number;
                    returnValue = uint.TryParse(value, out number) ? 0u : 1u;
                    outParameters["uValue"] = number;
                    break;
                case "Win32_Process.Create":
                    // Only ReturnValue is set here, whereas WMI's Win32_Process.Create also gives
                    // the new process's ProcessId.
                    returnValue = CreateProcess((string)inParameters["CommandLine"]);
                    break;
                case "Win32_Share.Create":
                    returnValue = CreateShare((string)inParameters["Name"], (string)inParameters["Path"]);
                    break;
                case "Win32_Share.Delete":
                    File.WriteAllLines(SharesFile, ReadShares().Where(share => !share.Key.Equals((string)instance["Name"], StringComparison.OrdinalIgnoreCase)).Select(share => share.Key + "=" + share.Value));
                    returnValue = 0;
                    break;
                default:
                    throw new NotSupportedException(className + "." + methodName);
            }
            outParameters["ReturnValue"] = returnValue;
            return outParameters;
        }

        public List<ManagementObject> Query(ManagementScope scope, string wql)
        {
            Match match = WqlPattern.Match(wql);
            if (!match.Success)
            {
                // A query other than select * with an optional Name condition throws
                // ArgumentException in this stub, whereas WMI reports an invalid query with a
                // ManagementException.
                throw new ArgumentException("Invalid query: " + wql);
            }
            string className = match.Groups[1].Value;
            string name = match.Groups[2].Success ? Regex.Replace(match.Groups[2].Value, @"\\(.)", "$1") : null;
            List<string> names;
            if (className.Equals("Win32_Process", StringComparison.OrdinalIgnoreCase))
            {
                // Win32_Process lists only the configuration tools started through this stub that
                // are still running, unlike WMI, which lists every process on the host.
                lock (running)
                {
                    names = running.TryGetValue(folder, out names) ? new List<string>(names) : new List<string>();
                }
            }
            else if (className.Equals("Win32_Share", StringComparison.OrdinalIgnoreCase))
            {
                names = ReadShares().Select(share => share.Key).ToList();
            }
            else if (className.Equals("Win32_Directory", StringComparison.OrdinalIgnoreCase))
            {
                // Win32_Directory with no Name condition gives no objects here, while WMI lists
                // every directory.
                names = name != null && Directory.Exists(MapPath(name)) ? new List<string> { name } : new List<string>();
            }
            else
            {
                // An unknown class throws ArgumentException here, where WMI throws a
                // ManagementException for an invalid class.
                throw new ArgumentException("Invalid class: " + className);
            }
            List<ManagementObject> objects = new List<ManagementObject>();
            foreach (string each in names.Where(each => name == null || each.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                ManagementObject found = new ManagementObject();
                found.Scope = scope;
                found.Path = new ManagementPath(className);
                found["Name"] = each;
                objects.Add(found);
            }
            return objects;
        }

        /// <summary>
        /// The file or folder on the target for a Windows path such as C:\a\b; null for a path
        /// without a drive.
        /// </summary>
        public string MapPath(string windowsPath)
        {
            if (windowsPath.Length < 2 || windowsPath[1] != ':' || !char.IsLetter(windowsPath[0]))
            {
                return null;
            }
            string[] parts = windowsPath.Substring(2).Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            return Path.Combine(new string[] { folder, windowsPath.Substring(0, 1).ToUpperInvariant() }.Concat(parts).ToArray());
        }

        private string ReadRegistry(uint defKey, string subKey, string valueName)
        {
            string registry = Path.Combine(folder, "registry.txt");
            // Only HKEY_LOCAL_MACHINE is read; any other hive reads as missing, unlike StdRegProv,
            // which reads every hive.
            if (defKey != HKEY_LOCAL_MACHINE || !File.Exists(registry))
            {
                return null;
            }
            string section = "[HKEY_LOCAL_MACHINE\\" + subKey + "]";
            bool inSection = false;
            foreach (string line in File.ReadAllLines(registry).Select(line => line.Trim()))
            {
                if (line.StartsWith("["))
                {
                    inSection = line.Equals(section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && line.Contains('=') && line.Substring(0, line.IndexOf('=')).Equals(valueName, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(line.IndexOf('=') + 1);
                }
            }
            return null;
        }

        /// <summary>
        /// Splits the program from its arguments as Windows does: a quoted program, or one up to
        /// ".exe", or up to the first space. Returns Win32_Process.Create's code: 0, or 9 (Path
        /// Not Found) where the program is missing, or 8 (Unknown Failure) for a program that is
        /// not stood in.
        /// </summary>
        private uint CreateProcess(string commandLine)
        {
            commandLine = commandLine.Trim();
            int exe = commandLine.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            int end = commandLine.IndexOf(' ') < 0 ? commandLine.Length : commandLine.IndexOf(' ');
            if (commandLine.StartsWith("\"") && commandLine.IndexOf('"', 1) > 0)
            {
                end = commandLine.IndexOf('"', 1) + 1;
            }
            else if (exe > 0)
            {
                end = exe + 4;
            }
            string program = commandLine.Substring(0, end).Trim('"');
            string arguments = commandLine.Substring(end).Trim();
            if (program.Equals("cmd", StringComparison.OrdinalIgnoreCase) || program.Equals("cmd.exe", StringComparison.OrdinalIgnoreCase))
            {
                Match cmd = CmdPattern.Match(arguments);
                string directory = cmd.Success ? MapPath(cmd.Groups[2].Value) : null;
                if (directory != null && cmd.Groups[1].Value.Equals("Md", StringComparison.OrdinalIgnoreCase))
                {
                    Directory.CreateDirectory(directory);
                }
                else if (directory != null && Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
                // A cmd command other than Md or Rd of a quoted drive path is not carried out,
                // though real cmd would run it. 0 is returned either way, as Create reports only
                // that cmd started.
                return 0;
            }
            string file = MapPath(program);
            if (file == null || !File.Exists(file))
            {
                return 9;
            }
            ConfigurationTool tool = ConfigurationTool.For(this, program, arguments);
            if (tool == null)
            {
                return 8;
            }
            string name = Path.GetFileName(file);
            lock (running)
            {
                if (!running.ContainsKey(folder))
                {
                    running[folder] = new List<string>();
                }
                running[folder].Add(name);
            }
            Thread thread = new Thread(delegate()
            {
                try
                {
                    tool.Run();
                }
                catch (Exception)
                {
                    // A tool that fails ends as a process does; the cmdlet sees only its connection.
                }
                finally
                {
                    lock (running)
                    {
                        running[folder].Remove(name);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return 0;
        }

        private string SharesFile
        {
            get { return Path.Combine(folder, "shares.txt"); }
        }

        private List<KeyValuePair<string, string>> ReadShares()
        {
            if (!File.Exists(SharesFile))
            {
                return new List<KeyValuePair<string, string>>();
            }
            return File.ReadAllLines(SharesFile).Where(line => line.Contains('='))
                .Select(line => new KeyValuePair<string, string>(line.Substring(0, line.IndexOf('=')), line.Substring(line.IndexOf('=') + 1))).ToList();
        }

        /// <summary>
        /// Win32_Share.Create's code: 0, 22 (Duplicate Share) or 24 (Unknown Device or Directory).
        /// </summary>
        private uint CreateShare(string name, string path)
        {
            if (ReadShares().Any(share => share.Key.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                return 22;
            }
            string directory = MapPath(path);
            if (directory == null || !Directory.Exists(directory))
            {
                return 24;
            }
            File.AppendAllLines(SharesFile, new string[] { name + "=" + path });
            return 0;
        }
    }
}
