using System;
using System.IO;
using Xunit;

namespace UnattendedInstallation.Tests
{
    /// <summary>
    /// Each cmdlet refuses a harmless mistake with its own message before it reaches a target.
    /// </summary>
    public class CmdletRefusalTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("unattended").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void InstallAgentRefusesAPackageFolderWithoutItsFiles()
        {
            // The package folder exists but holds nothing, so Data.cab is missing, and the message
            // names the folder path just as it was passed.
            string output = Pwsh.Run("Install-DAAgent 127.0.0.2 d\\u p " + Pwsh.Quote(folder) + " a.xml 'C:\\Temp' -ProductType GaldaLor");
            Assert.Contains("ERROR: 127.0.0.2: Data.cab can not be found in " + folder + ".", output);
        }

        [Fact]
        public void InstallManagerRefusesAUserNameWithoutDomain()
        {
            string output = Pwsh.Run("Install-DAManager 127.0.0.2 admin p " + Pwsh.Quote(folder) + " a.xml 'C:\\Temp' -ProductType GaldaLor");
            Assert.Contains("ERROR: 127.0.0.2: The user name must be given as domain\\user.", output);
        }

        [Fact]
        public void InstallManagerReadsTheSetupIniOfAQuotedPackageFolder()
        {
            // The cmdlets join Windows paths: the package's files are "<package>\<name>".
            string package = Path.Combine(folder, "package");
            foreach (string name in new[] { "Data.cab", "DocAve.dat" })
            {
                File.WriteAllText(package + "\\" + name, string.Empty);
            }
            File.WriteAllText(package + "\\setup.ini", "flag=21\n");
            // missing.xml is never written, so the answer file is the check expected to fail once
            // the package has been accepted with its quotes in place.
            string answerFile = Path.Combine(folder, "missing.xml");
            // The package path is wrapped in double quotes inside the quoted argument, so the
            // cmdlet has to strip those quotes before it can find the package's files.
            string output = Pwsh.Run("Install-DAManager 127.0.0.2 d\\u p " + Pwsh.Quote("\"" + package + "\"") + " " + Pwsh.Quote(answerFile) + " 'C:\\Temp' -ProductType GaldaLor");
            Assert.Contains("ERROR: 127.0.0.2: The answer file " + answerFile + " can not be found.", output);
        }

        [Fact]
        public void CheckAgentEnvironmentRefusesAMissingCheckFile()
        {
            string checkFile = Path.Combine(folder, "check.dat");
            // check.dat is never written, so the fresh folder has no such file.
            string output = Pwsh.Run("Check-AgentEnvironment 127.0.0.2 d\\u p " + Pwsh.Quote(checkFile) + " a.xml 'C:\\Temp' -ProductType GaldaLor");
            Assert.Contains("ERROR: 127.0.0.2: The check environment file " + checkFile + " can not be found.", output);
        }

        [Fact]
        public void CheckManagerEnvironmentRefusesAnUnknownProduct()
        {
            // Other is not a product type the cmdlets take; the other tests pass GaldaLor or IBM.
            string output = Pwsh.Run("Check-ManagerEnvironment 127.0.0.2 d\\u p check.dat a.xml 'C:\\Temp' -ProductType Other");
            Assert.Contains("ERROR: 127.0.0.2: The product type is not correct.", output);
        }

        [Fact]
        public void GetAgentConfigRefusesAnAnswerFileThatIsNotXml()
        {
            // agent.txt ends in .txt rather than .xml. The file is never created, so the exists
            // check of the next test cannot be what this message reports.
            string output = Pwsh.Run("Get-DAAgentConfigInfo 127.0.0.2 d\\u p -ProductType GaldaLor -AnswerFilePath " + Pwsh.Quote(Path.Combine(folder, "agent.txt")));
            Assert.Contains("ERROR: 127.0.0.2: The answer file path is not correct.", output);
        }

        [Fact]
        public void GetManagerConfigRefusesAnAnswerFileThatExists()
        {
            string answerFile = Path.Combine(folder, "manager.xml");
            File.WriteAllText(answerFile, "<kept/>");
            string output = Pwsh.Run("Get-DAManagerConfigInfo 127.0.0.2 d\\u p -ProductType GaldaLor -AnswerFilePath " + Pwsh.Quote(answerFile));
            Assert.Contains("ERROR: 127.0.0.2: The answer file already exists.", output);
            // The cmdlet must leave an answer file that already exists untouched, so its contents
            // read back unchanged.
            Assert.Equal("<kept/>", File.ReadAllText(answerFile));
        }

        [Fact]
        public void ConfigAgentRefusesAPortOutOfRange()
        {
            // 65536 is one above the highest port the message allows.
            string output = Pwsh.Run("Config-DAAgentConfigInfo 127.0.0.2 d\\u p secret -ProductType GaldaLor -AgentPort 65536");
            Assert.Contains("ERROR: 127.0.0.2: A port must be a number from 1 to 65535.", output);
        }

        [Fact]
        public void ConfigManagerRefusesWindowsAuthenticationWithoutAUser()
        {
            // Windows authentication is switched on, but no control database user name is passed.
            // The expected text has no closing period and is matched just as the cmdlet words it.
            string output = Pwsh.Run("Config-DAManagerConfigInfo 127.0.0.2 d\\u p -ProductType GaldaLor -UseWindowsAuthenticationForControlServiceDatabase true");
            Assert.Contains("ERROR: 127.0.0.2: Control DB Username can not Empty", output);
        }

        [Fact]
        public void VerifyAgentNamesAHostThatDoesNotResolve()
        {
            // A name under .invalid cannot resolve, so the connection fails and the message names
            // the host as it was given.
            string output = Pwsh.Run("Verify-DAAgentConfigInfo nosuch.invalid d\\u p secret -ProductType GaldaLor");
            Assert.Contains("ERROR: nosuch.invalid: Can not connect to the target host nosuch.invalid.", output);
        }

        [Fact]
        public void VerifyManagerNamesAHostThatDoesNotResolveInIbmText()
        {
            // With IBM as the product type, the same connection failure is worded differently and
            // puts the host in square brackets.
            string output = Pwsh.Run("Verify-DAManagerConfigInfo nosuch.invalid d\\u p -ProductType IBM");
            Assert.Contains("ERROR: nosuch.invalid: Can not connect to the [nosuch.invalid].", output);
        }
    }
}
