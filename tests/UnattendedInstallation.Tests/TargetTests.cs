using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace UnattendedInstallation.Tests
{
    /// <summary>
    /// The Get, Config and Verify cmdlets end to end, against target folders under
    /// WINDOWS_TARGETS (127.0.0.2 and up, which are not this machine's own address).
    /// </summary>
    public class TargetTests : IDisposable
    {
        /// <summary>
        /// Registry text for .NET Framework 3.5 with Install=1 and SP=1. The framework test changes
        /// SP to 0 or leaves the key out.
        /// </summary>
        private const string Framework = "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v3.5]\nInstall=1\nSP=1\n";
        /// <summary>
        /// The start of an uninstall key; callers add the product key name and the closing bracket.
        /// </summary>
        private const string Uninstall = "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";
        private readonly string targets = Directory.CreateTempSubdirectory("targets").FullName;

        public TargetTests()
        {
            // InstallationType=Server is what makes the Server Core check refuse this target.
            string target = Target("127.0.0.2", Framework
                + Uninstall + "SMSP7Agent]\nInstalledLocation=C:\\Program Files\\Agent\n"
                + Uninstall + "SMSP7Manager]\nInstalledLocation=C:\\Program Files\\Manager\n"
                + "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion]\nInstallationType=Server\n");
            // Setting names here differ from the names shown and written. managerAddress and
            // managerPort appear as managerHost and managerPort in Get output, and as
            // ControlAddress and ControlPort in the answer file. -AgentHost changes agentAddress.
            Install(target, "Agent", "AgentToolConfiguration.exe", "agentAddress=agent01\nagentPort=14004\nmanagerAddress=manager01\nmanagerPort=14000\n"
                + "agentInstallPath=C:\\Program Files\\Agent\n");
            // No report service settings are given, so Get shows no ReportServiceHost and the
            // answer file holds ReportService false.
            Install(target, "Manager", "ManagerToolConfiguration.exe", "InstallControlService=true\nInstallMediaService=true\n"
                + "managerInstallPath=C:\\Program Files\\Manager\nControlServiceHost=manager01\nControlServicePort=14000\n"
                + "WebSiteName=Control Site\nMediaServiceHost=manager01\nMediaServicePort=14001\n");
        }

        public void Dispose()
        {
            Directory.Delete(targets, true);
        }

        [Fact]
        public void GetAgentConfigShowsTheSettingsAndWritesThemToAnAnswerFile()
        {
            string answerFile = Path.Combine(targets, "agent.xml");
            // The first call only shows the settings. The second, given -AnswerFilePath, also
            // writes the file inside the targets folder, so Dispose removes it.
            string output = Pwsh.Run("Get-DAAgentConfigInfo 127.0.0.2 d\\u p -ProductType GaldaLor\n"
                + "Get-DAAgentConfigInfo 127.0.0.2 d\\u p -ProductType GaldaLor -AnswerFilePath " + Pwsh.Quote(answerFile), targets);
            Assert.Matches(@"managerHost\s+: manager01", output);
            Assert.Matches(@"agentPort\s+: 14004", output);
            // SSLCertification is not in config.txt and is shown with an empty value.
            Assert.Matches(@"SSLCertification\s+: *\n", output);
            Assert.Contains("INFO: 127.0.0.2: The answer file has been created.", output);
            XDocument answers = XDocument.Load(answerFile);
            Assert.Equal("manager01", Value(answers, "ControlAddress"));
            Assert.Equal("14000", Value(answers, "ControlPort"));
            Assert.Equal("C:\\Program Files\\Agent", Value(answers, "InstallFolder"));
        }

        [Fact]
        public void GetManagerConfigShowsTheInstalledServicesAndWritesThemToAnAnswerFile()
        {
            string answerFile = Path.Combine(targets, "manager.xml");
            string output = Pwsh.Run("Get-DAManagerConfigInfo 127.0.0.2 d\\u p -ProductType IBM\n"
                + "Get-DAManagerConfigInfo 127.0.0.2 d\\u p -ProductType IBM -AnswerFilePath " + Pwsh.Quote(answerFile), targets);
            Assert.Matches(@"WebSiteName\s+: Control Site", output);
            Assert.Matches(@"MediaServicePort\s+: 14001", output);
            Assert.DoesNotContain("ReportServiceHost", output);
            // The IBM product reports the answer file with its own wording.
            Assert.Contains("INFO: 127.0.0.2: Create AnswerFile.txt successfully.", output);
            XDocument answers = XDocument.Load(answerFile);
            Assert.Equal("Control Site", Value(answers, "WebSiteName"));
            Assert.Equal("true", Value(answers, "MediaService"));
            Assert.Equal("false", Value(answers, "ReportService"));
        }

        [Fact]
        public void ConfigAgentChangesWhatGetShows()
        {
            // The Get in the same run shows the new values, so Config has written them back to the
            // target's settings.
            string output = Pwsh.Run("Config-DAAgentConfigInfo 127.0.0.2 d\\u p secret -ProductType GaldaLor -ControlServicePort 14001 -AgentHost 'agent 02'\n"
                + "Get-DAAgentConfigInfo 127.0.0.2 d\\u p -ProductType GaldaLor", targets);
            Assert.Contains("The setting managerPort has been changed.", output);
            Assert.Contains("The setting agentAddress has been changed.", output);
            Assert.Matches(@"managerPort\s+: 14001", output);
            Assert.Matches(@"agentHost\s+: agent 02", output);
        }

        [Fact]
        public void ConfigManagerChangesWhatGetShows()
        {
            string output = Pwsh.Run("Config-DAManagerConfigInfo 127.0.0.2 d\\u p -ProductType IBM -WebsitePort 8080 -MediaServiceHost 'media 1'\n"
                + "Get-DAManagerConfigInfo 127.0.0.2 d\\u p -ProductType IBM", targets);
            // -WebsitePort changes the ControlServicePort setting, which Get shows as WebSitePort.
            Assert.Contains("The setting ControlServicePort has been changed.", output);
            Assert.Matches(@"WebSitePort\s+: 8080", output);
            Assert.Matches(@"MediaServiceHost\s+: media 1", output);
        }

        [Fact]
        public void VerifyAgentReportsWhichValuesTheTargetHolds()
        {
            string output = Pwsh.Run("Verify-DAAgentConfigInfo 127.0.0.2 d\\u p secret -ProductType GaldaLor -ControlServicePort 14000 -AgentPort 15000", targets);
            // Verify reports under the local address and a port rather than the target's address.
            // The port varies, so any digits match. A matching value gives INFO, and a different
            // one gives a WARNING naming the value the target holds.
            Assert.Matches(@"INFO: 127\.0\.0\.1:\d+: managerPort is 14000\.", output);
            Assert.Matches(@"WARNING: 127\.0\.0\.1:\d+: agentPort is 14004, not 15000\.", output);
        }

        [Fact]
        public void VerifyManagerReportsWhichValuesTheTargetHolds()
        {
            // -WebsitePort is checked against ControlServicePort, which holds 14000.
            string output = Pwsh.Run("Verify-DAManagerConfigInfo 127.0.0.2 d\\u p -ProductType IBM -WebsitePort 14000 -MediaServiceHost other", targets);
            Assert.Matches(@"INFO: 127\.0\.0\.1:\d+: ControlServicePort is 14000\.", output);
            Assert.Matches(@"WARNING: 127\.0\.0\.1:\d+: MediaServiceHost is manager01, not other\.", output);
        }

        [Fact]
        public void TargetWithoutAFolderIsUnreachable()
        {
            string output = Pwsh.Run("Get-DAAgentConfigInfo 127.0.0.3 d\\u p -ProductType GaldaLor", targets);
            Assert.Contains("ERROR: 127.0.0.3: System.Runtime.InteropServices.COMException (0x800706BA): The RPC server is unavailable.", output);
        }

        [Fact]
        public void TargetWithoutTheProductSaysItIsNotInstalled()
        {
            // The framework key is present but there is no uninstall key, so neither role is
            // found.
            Target("127.0.0.4", Framework);
            string output = Pwsh.Run("Get-DAAgentConfigInfo 127.0.0.4 d\\u p -ProductType GaldaLor\nGet-DAManagerConfigInfo 127.0.0.4 d\\u p -ProductType GaldaLor", targets);
            Assert.Contains("ERROR: 127.0.0.4: No agent is installed on the target host.", output);
            Assert.Contains("ERROR: 127.0.0.4: No manager is installed on the target host.", output);
        }

        [Fact]
        public void ToolThatClosesItsConnectionWithoutAWordIsReportedAtOnce()
        {
            // The agent's tool is there without its settings, so it fails once it has connected.
            string target = Target("127.0.0.7", Framework + Uninstall + "SMSP7Agent]\nInstalledLocation=C:\\Program Files\\Agent\n");
            Install(target, "Agent", "AgentToolConfiguration.exe", string.Empty);
            File.Delete(Path.Combine(target, "C", "Program Files", "Agent", "config.txt"));
            string output = Pwsh.Run("Get-DAAgentConfigInfo 127.0.0.7 d\\u p -ProductType GaldaLor", targets);
            // The EndOfStreamException shows that the tool's connection ended while its messages
            // were being read.
            Assert.Matches(@"ERROR: 127\.0\.0\.7: Listening for the messages of 127\.0\.0\.1:\d+ failed: System\.IO\.EndOfStreamException", output);
        }

        [Fact]
        public void ServerCoreIsRefusedOnATargetThatDoesNotRunIt()
        {
            // -ServerCore true asks for Server Core, while this target's InstallationType is
            // Server.
            string output = Pwsh.Run("Get-DAAgentConfigInfo 127.0.0.2 d\\u p -ProductType GaldaLor -ServerCore true", targets);
            Assert.Contains("ERROR: 127.0.0.2: The target host does not run Server Core.", output);
        }

        [Fact]
        public void TargetWithoutFramework35Sp1IsRefused()
        {
            Target("127.0.0.5", Framework.Replace("SP=1", "SP=0") + Uninstall + "SMSP7Agent]\nInstalledLocation=C:\\Agent\n");
            Target("127.0.0.6", Uninstall + "SMSP7Agent]\nInstalledLocation=C:\\Agent\n");
            string output = Pwsh.Run("Get-DAAgentConfigInfo 127.0.0.5 d\\u p -ProductType GaldaLor\nGet-DAAgentConfigInfo 127.0.0.6 d\\u p -ProductType GaldaLor", targets);
            Assert.Contains("ERROR: 127.0.0.5: .NET Framework Version is 3.5,But Not SP1", output);
            Assert.Contains("ERROR: 127.0.0.6: Please Install .NET Framework 3.5 SP1 or above", output);
        }

        private string Target(string ip, string registry)
        {
            // The folder name is the address the cmdlets are given, and registry.txt holds that
            // target's registry keys and values.
            string target = Path.Combine(targets, ip);
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(target, "registry.txt"), registry);
            return target;
        }

        private static void Install(string target, string product, string tool, string settings)
        {
            // C:\Program Files\<product> on the target maps to C/Program Files/<product> inside
            // its folder. The tool file is empty, and config.txt holds the settings as name=value
            // lines.
            string location = Path.Combine(target, "C", "Program Files", product);
            Directory.CreateDirectory(Path.Combine(location, "Uninstall"));
            File.WriteAllText(Path.Combine(location, "Uninstall", tool), string.Empty);
            File.WriteAllText(Path.Combine(location, "config.txt"), settings);
        }

        private static string Value(XDocument document, string element)
        {
            // Single throws unless the element occurs exactly once, and that element must carry a
            // Value attribute.
            return document.Descendants(element).Single().Attribute("Value").Value;
        }
    }
}
