/*
 * Checks three rules of the module through pwsh: the setup.ini flag, UnzipFiles on good, corrupt
 * and missing archives, and how a -Log path becomes a log file name. Each test works in its own
 * temporary folder, which is created with the instance and deleted in Dispose. All commands of a
 * test run in one pwsh process, and the test then reads back the printed text or the files
 * written.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace UnattendedInstallation.Tests
{
    /// <summary>
    /// The rules the cmdlets rest on: the setup.ini flag, unzipping a package, the -Log file name.
    /// </summary>
    public class RuleTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("unattended").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The package's setup.ini sits beside the check file; its flag's last two digits choose
        /// the product (1 the first, 2 GaldaLor, 4 IBM) and the role (0 agent, 1 manager).
        /// </summary>
        [Fact]
        public void SetupIniFlagChoosesProductAndRole()
        {
            // Each row is a flag, a role, a product and a text the output must contain. A flag
            // that suits the role and product gets past the flag check and stops at the next
            // check. For example, "20" with Agent and GaldaLor fails only on the answer file, and
            // "41" with Manager and IBM fails on the missing AnswerFile.txt.
            string[][] cases =
            {
                new[] { "10", "Agent", "GaldaLor", "is for another product." },
                new[] { "11", "Agent", "GaldaLor", "is not an agent package." },
                new[] { "11", "Manager", "GaldaLor", "is for another product." },
                new[] { "20", "Agent", "GaldaLor", "answer file" },
                new[] { "21", "Manager", "GaldaLor", "answer file" },
                new[] { "21", "Agent", "GaldaLor", "is not an agent package." },
                new[] { "40", "Agent", "IBM", "The AnswerFile.txt file can not be found." },
                new[] { "40", "Manager", "IBM", "can not install manager" },
                new[] { "41", "Manager", "IBM", "The AnswerFile.txt file can not be found." },
                new[] { "99", "Agent", "GaldaLor", "is for another product." }
            };
            string commands = string.Empty;
            for (int i = 0; i < cases.Length; i++)
            {
                string package = Path.Combine(folder, "package" + i);
                Directory.CreateDirectory(package);
                File.WriteAllText(Path.Combine(package, "check.dat"), string.Empty);
                // The cmdlets join Windows paths: the package's setup.ini is "<package>\setup.ini".
                File.WriteAllText(package + "\\setup.ini", "[Setup]\nname=package\nflag=" + cases[i][0] + "\n");
                // Each case prints the marker #CASE before its check, so the single output can be
                // cut back into one part per case. The answer file path names missing.xml, which
                // is never written.
                commands += "'#CASE'\nCheck-" + cases[i][1] + "Environment 127.0.0.2 d\\u p " + Pwsh.Quote(Path.Combine(package, "check.dat"))
                    + " " + Pwsh.Quote(Path.Combine(folder, "missing.xml")) + " 'C:\\Temp' -ProductType " + cases[i][2] + "\n";
            }
            // Skip(1) drops whatever came before the first marker, and the count check catches a
            // case that printed no marker.
            string[] outputs = Pwsh.Run(commands).Split("#CASE").Skip(1).ToArray();
            Assert.Equal(cases.Length, outputs.Length);
            for (int i = 0; i < cases.Length; i++)
            {
                Assert.True(outputs[i].Contains(cases[i][3]), string.Join(" ", cases[i]) + " gave: " + outputs[i]);
            }
        }

        [Fact]
        public void UnzipFilesExtractsAZipAndPassesOverAMissingOneAndACorruptEntry()
        {
            string archive = Path.Combine(folder, "package.dat");
            using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                // Stored uncompressed so the text flag=20 lies verbatim in the archive bytes,
                // where the corrupt copy can find it and change it.
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry("setup.ini", CompressionLevel.NoCompression).Open()))
                {
                    writer.Write("flag=20");
                }
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry("Tools/tool.txt").Open()))
                {
                    writer.Write("tool");
                }
            }
            // A copy whose stored setup.ini no longer matches its checksum: it never extracts.
            string corrupt = Path.Combine(folder, "corrupt.dat");
            byte[] bytes = File.ReadAllBytes(archive);
            // "flag=" is five bytes long, so the byte at the match plus 5 is the 2, and the stored
            // text becomes flag=90.
            bytes[bytes.AsSpan().IndexOf("flag=20"u8) + 5] = (byte)'9';
            File.WriteAllBytes(corrupt, bytes);
            string target = Path.Combine(folder, "unzipped");
            string corruptTarget = Path.Combine(folder, "corrupt");
            string missingTarget = Path.Combine(folder, "none");
            string output = Pwsh.Run("$unzip = New-Object CalbeVio.UnzippingD6AgentDataCab\n"
                + "$unzip.UnzipFiles(" + Pwsh.Quote(archive) + ", " + Pwsh.Quote(target) + ")\n"
                + "$unzip.UnzipFiles(" + Pwsh.Quote(corrupt) + ", " + Pwsh.Quote(corruptTarget) + ")\n"
                + "$unzip.UnzipFiles(" + Pwsh.Quote(Path.Combine(folder, "missing.dat")) + ", " + Pwsh.Quote(missingTarget) + ")");
            Assert.DoesNotContain("ERROR", output);
            Assert.Equal("flag=20", File.ReadAllText(Path.Combine(target, "setup.ini")));
            Assert.Equal("tool", File.ReadAllText(Path.Combine(target, "Tools", "tool.txt")));
            // The other entry of the corrupt archive still comes out, so a bad entry does not stop
            // the rest from extracting.
            Assert.Equal("tool", File.ReadAllText(Path.Combine(corruptTarget, "Tools", "tool.txt")));
            // Taken together with the earlier check for ERROR, a missing archive is passed over
            // without an error and without its target folder being created.
            Assert.False(Directory.Exists(missingTarget));
        }

        /// <summary>
        /// A new file is used as given, an existing one is kept and the log goes to a name with
        /// the target added, a folder gets a name made of the command and the time, and a bare
        /// file name is a file in the current folder.
        /// </summary>
        [Fact]
        public void LogFileIsNamedAfterWhatThePathHolds()
        {
            // The logs folder does not exist yet, so the first run has to create it for the file
            // to be read later.
            string log = Path.Combine(folder, "logs", "run.log");
            // The user name admin has no domain part, so every run fails with the same error, and
            // that error is what gets logged.
            string refusal = "Get-DAAgentConfigInfo -TargetName 127.0.0.2 -Username admin -Password p -ProductType GaldaLor -Log ";
            // Four runs: a new file, the same file again, a folder given with a trailing slash,
            // and a bare name. The bare name runs after the .NET current directory, not the
            // PowerShell location, is set to the test folder.
            string output = Pwsh.Run(refusal + Pwsh.Quote(log) + "\n" + refusal + Pwsh.Quote(log) + "\n" + refusal + Pwsh.Quote(folder + "/")
                + "\n[Environment]::CurrentDirectory = " + Pwsh.Quote(folder) + "\n" + refusal + "bare.log");
            // The second run finds run.log already there and inserts an underscore and the target
            // before the extension.
            string renamed = Path.Combine(folder, "logs", "run_127.0.0.2.log");
            Assert.Contains("The log file is : " + log, output);
            Assert.Contains("The log file is : " + renamed, output);
            string message = "ERROR: 127.0.0.2: The user name must be given as domain\\user.";
            // Exactly one matching line shows that the second run did not append to the first
            // file.
            Assert.Single(File.ReadAllLines(log), line => line.EndsWith("[Get-DAAgentConfigInfo] - " + message));
            Assert.Single(File.ReadAllLines(renamed), line => line.EndsWith(message));
            string generated = Assert.Single(Directory.GetFiles(folder, "Get-DAAgentConfigInfo_*.log"));
            // The generated name is the command, eight digits and six digits, joined by
            // underscores.
            Assert.Matches(@"Get-DAAgentConfigInfo_\d{8}_\d{6}\.log$", generated);
            Assert.Contains("The log file is : " + generated, output);
            Assert.Single(File.ReadAllLines(Path.Combine(folder, "bare.log")), line => line.EndsWith(message));
        }
    }
}
