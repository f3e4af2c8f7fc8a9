/*
 * Builds a PowerShell script around the given commands, runs it through dotnet pwsh from the
 * repository root and returns everything it printed as one string. The module path and repository
 * root are worked out once, when the class is first used, from the test assembly's folder. The
 * root is the nearest folder above that folder which holds dotnet-tools.json.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace UnattendedInstallation.Tests
{
    /// <summary>
    /// Runs commands in pwsh with the built module imported, and gives what it printed: errors as
    /// "ERROR: message", warnings as "WARNING: message", objects as lists.
    /// </summary>
    internal static class Pwsh
    {
        public static readonly string RepoRoot = FindRepoRoot();

        /// <summary>
        /// The folder above the tests' own output folder names the build folder to load from: tests
        /// run from bin/Release/net10.0 load src/bin/Release/net10.0/UnattendedInstallation.dll.
        /// </summary>
        private static readonly string ModulePath = Path.Combine(RepoRoot, "src", "bin",
            new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0", "UnattendedInstallation.dll");

        public static string Run(string commands, string targets = null)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet");
            info.WorkingDirectory = RepoRoot;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            // Always set, to empty when no targets are given, so a value inherited from the test
            // process never reaches pwsh.
            info.Environment["WINDOWS_TARGETS"] = targets ?? string.Empty;
            // Error and warning streams are merged into output so each record can be labelled.
            // Plain rendering and a 1000-column list keep colour codes and line wraps out of the
            // text the tests match.
            string script = "$PSStyle.OutputRendering = 'PlainText'\n"
                + "Import-Module " + Quote(ModulePath) + " -DisableNameChecking\n"
                + "& {\n" + commands + "\n} 2>&1 3>&1 | ForEach-Object { if ($_ -is [System.Management.Automation.ErrorRecord]) { 'ERROR: ' + $_.Exception.Message } "
                + "elseif ($_ -is [System.Management.Automation.WarningRecord]) { 'WARNING: ' + $_.Message } else { $_ | Format-List | Out-String -Width 1000 } }";
            foreach (string argument in new[] { "pwsh", "-NoProfile", "-NonInteractive", "-Command", script })
            {
                info.ArgumentList.Add(argument);
            }
            using (Process process = Process.Start(info))
            {
                // Both pipes are drained while waiting, so a child that fills one pipe cannot
                // stall before it exits.
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> error = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(60000))
                {
                    process.Kill(true);
                    throw new TimeoutException("pwsh did not exit within a minute");
                }
                // Standard error comes after all of standard output, not interleaved with it.
                return output.Result + error.Result;
            }
        }

        /// <summary>
        /// A single-quoted PowerShell string.
        /// </summary>
        public static string Quote(string text)
        {
            return "'" + text.Replace("'", "''") + "'";
        }

        private static string FindRepoRoot()
        {
            DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "dotnet-tools.json")))
            {
                directory = directory.Parent;
            }
            return directory.FullName;
        }
    }
}
