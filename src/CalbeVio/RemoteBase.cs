#define CODE_ANALYSIS

using System;
using System.IO;
using System.Collections;
using System.Management.Automation;
using System.Management;
using System.Diagnostics;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;

using Microsoft.Win32;

using Ionic.Zip;
using RalmeNo.Deployment.Common.Business.AgentInstall;
using RalmeNo.Deployment.Common.Model.EnumType;

using CalbeVio.Log;
using CalbeVio.Operation;

namespace CalbeVio
{
    /// <summary>
    /// Derives from TcpConnection, and the members used here without being declared here (ShowInfo,
    /// ShowError, ShowWarning, WaitConnection, SeizePort, product, isServerCore) come through that
    /// base. The SuppressMessage attributes in this class are kept in the compiled output only
    /// because CODE_ANALYSIS is defined at the top, since SuppressMessageAttribute is conditional
    /// on that symbol.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("FxCopCustomRules", "C100007:SpellCheckStringValues", Justification = "时间格式，暂无权限向GCommon中提交代码")]
    public class RemoteBase : TcpConnection
    {

        [DllImport("advapi32.dll", EntryPoint = "LogonUser", SetLastError = true)]
        static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);


        /// <summary>
        /// Address family that every lookup in this class filters on: GetLocalIPs and
        /// GetIPFromHostNameOrIP keep only addresses of this family, and ChangeIPv6IPAddress
        /// rewrites the target only when it is InterNetworkV6. Backed by _ipMode, which starts as
        /// InterNetwork, so IPv4 applies unless a caller sets it.
        /// </summary>
        public AddressFamily ipMode { get { return _ipMode; } set { _ipMode = value; } }

        

        #region Check Host Operate
        /// <summary>
        /// Runs an environment-check program on a remote host. It refuses when a process with the
        /// same file name is already running there and requires .NET 3.5 SP1. It then creates a
        /// temporary folder and share, copies the check package and answer file over the admin UNC
        /// path, unzips them and confirms that exePath exists on the target. Finally it starts
        /// exePath plus args through WMI, waits for the process to end and removes the folder and
        /// share. Every failure, RPC errors included, is reported through ShowError; nothing is
        /// thrown to the caller.
        /// </summary>
        protected void CheckRemoteHostOperate(Argument argument, ManagementScope scope, string exePath, string args)
        {
            try
            {
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Prepare_Check_Environment"));
                // Win32_Process names include the extension, so the full file name from exePath is
                // compared here, unlike the local variant, which uses the name without extension.
                if (CheckIfInstallationProcessIsExistRemote(scope, Path.GetFileName(exePath)))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Process_has_been_Exist"));
                    return;
                }

                // Returns "3.6", "3.5" or "none"; only "3.6" lets the operation go on, and nothing
                // has been created on the target yet when it stops here.
                string checkFrameworkResult= CheckRemoteFrameworkVersion(argument);
                if (!CheckNetFrameworkVersionAndShowMessage(checkFrameworkResult))
                {
                    return;
                }
                
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Getting_and_Creating_temp_folder"));
                // Strips exactly one trailing backslash so the fixed subfolder name can be
                // appended with a single separator; for example C:\Temp\ becomes C:\Temp before
                // the subfolder is added.
                if (argument.remoteTempPath.EndsWith("\\",StringComparison.OrdinalIgnoreCase))
                {
                    argument.remoteTempPath=argument.remoteTempPath.Substring(0,argument.remoteTempPath.Length-1);
                }
                string temppath = argument.remoteTempPath + "\\DocAve6TempFolder";
                // GetNetShareName returns a random five-character name not yet in use, and
                // CreateNetShare deletes and recreates temppath on the target before sharing it; a
                // failure in either throws to the outer catch.
                string netShareName = GetNetShareName(scope);
                CreateNetShare(scope, netShareName, temppath);
                string answerFileName = Path.GetFileName(argument.answerFilePath);
                // From here argument.remoteTempPath holds the full temporary folder, and the UNC
                // path below is built from it; the caller's Argument keeps this changed value.
                argument.remoteTempPath = temppath;
                // For IPv6 targets this gives an ipv6-literal.net host name, because a raw IPv6
                // address with colons cannot stand in a UNC path.
                string remoteIP = ChangeIPv6IPAddress(argument);
                // Turns the target-local folder into an administrative-share path by replacing the
                // drive colon with $, for example C:\Temp\X on host H becomes \\H\C$\Temp\X.
                string remotePath = @"\\" + remoteIP + @"\" + argument.remoteTempPath.Replace(':', '$');
                // The check package is always saved under the fixed .dat name, because
                // UnzipDocAveDat looks only for that name.
                argument.copyedFiles.Add(new CopiedFile(argument.checkEnvironmentFile, remotePath + "\\DocAve.dat"));
                argument.copyedFiles.Add(new CopiedFile(argument.answerFilePath, remotePath + "\\" + answerFileName));
                // args is appended with no separator, so it has to start with its own space; the
                // strings built by AssembleCommandParameters do.
                argument.commandLine = exePath + args;
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Start_Copy_File"));
                // CopyFiles has already shown its own error when it returns false; the folder and
                // share created above are removed before returning so the target is left as it
                // was.
                if (!CopyFiles(argument, netShareName))
                {
                    // cmd /C runs rd /s /q, which deletes the folder tree without prompting;
                    // StartProcessRemote only starts the command and does not wait for it to
                    // finish.
                    StartProcessRemote(scope, string.Format("cmd /CRd/s/q \"{0}\"", temppath));
                    RemoveNetShare(scope, netShareName);
                    return;
                }
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Start_Unzip_File"));
                // Source and destination are the same UNC folder, so the archive is unpacked in
                // place on the target.
                UnzipDocAveDat(remotePath, remotePath);
                ShowInfo(RemoteCmdletBase.LogResource.GetString("End_Unzip_File"));
                string remoteExePath = @"\\" + remoteIP + @"\" + exePath.Replace(':', '$');
                // exePath is a path on the target, checked here in its admin-share form; it exists
                // only when the unpacked package contains it, so a package built for another
                // command stops the operation here.
                if (!File.Exists(remoteExePath))
                {
                    ShowError("This dat File can not use for this command.");
                    return;
                }
                
                // The result of WaitConnection is not used here; the end of the check program is
                // detected by polling the remote process list, which gives up after about 60
                // seconds.
                StartProcessRemote(scope, argument.commandLine);

                WaitConnection(argument.remoteHost);

                WaitingForProcessEndedRemote(scope, Path.GetFileName(exePath));

                ShowInfo(RemoteCmdletBase.LogResource.GetString("Remove_Check_Files"));
                StartProcessRemote(scope, string.Format("cmd /CRd/s/q \"{0}\"", temppath));
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Removing_NetShare"));
                RemoveNetShare(scope, netShareName);
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Check_Environment_Finish"));
                
            }
            catch (Exception ec)
            {
                // RPC unavailability is recognized by matching the exception text for HRESULT
                // 0x800706BA and reported as a firewall hint; any other exception is shown in
                // full.
                if (ec.ToString().Contains("System.Runtime.InteropServices.COMException (0x800706BA): The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)"))
                {
                    ShowError("Cannot connect to the target host. Please make sure the Windows Firewall has been turned off.");
                }
                else
                {
                    ShowError(ec.ToString());
                }
            }
        }

        /// <summary>
        /// Local counterpart of CheckRemoteHostOperate. It runs the same checks on the same set of
        /// files, but copies them straight into the local temporary folder with File.Copy. It
        /// starts the program under the supplied account through StartProcessByLogonUser and then
        /// polls the local process list until the program has ended.
        /// </summary>
        protected void CheckLocalHostOperate(Argument argument, string exePath, string args)
        {
            try
            {
               
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Prepare_Check_Environment"));
                // Process.ProcessName carries no extension, so the name without extension is
                // compared here.
                if (CheckIfInstallationProcessIsExistLocal(Path.GetFileNameWithoutExtension(exePath)))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Process_has_been_Exist"));
                    return;
                }

                string checkFrameworkResult= CheckLocalFrameworkVersion();
                if (!CheckNetFrameworkVersionAndShowMessage(checkFrameworkResult))
                {
                    return;
                }
                
                    ShowInfo(RemoteCmdletBase.LogResource.GetString("Getting_and_Creating_temp_folder"));
                    if (argument.remoteTempPath.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
                    {
                        argument.remoteTempPath = argument.remoteTempPath.Substring(0, argument.remoteTempPath.Length - 1);
                    }
                    string temppath = argument.remoteTempPath + "\\DocAve6TempFolder";
                    string checkEnvironmentFileName = Path.GetFileName(argument.checkEnvironmentFile);
                    string answerFileName = Path.GetFileName(argument.answerFilePath);
                    // Destinations are plain local paths; CopyFile creates the folder again,
                    // because the block just below deletes it if it already exists.
                    argument.copyedFiles.Add(new CopiedFile(argument.checkEnvironmentFile, temppath + "\\DocAve.dat"));
                    argument.copyedFiles.Add(new CopiedFile(argument.answerFilePath, temppath + "\\" + answerFileName));

                    // Removing a leftover folder before copying means the unzip and the existence
                    // check see only the files of this run.
                    if (Directory.Exists(temppath))
                    {
                        Directory.Delete(temppath, true);
                    }

                    ShowInfo(RemoteCmdletBase.LogResource.GetString("Start_Copy_File"));
                    // A missing source makes File.Copy throw twice inside CopyFile, and the
                    // exception then reaches the outer catch, which reports it.
                    foreach (var copyedFile in argument.copyedFiles)
                    {
                        CopyFile(copyedFile.sourceFileName, copyedFile.destFileName);
                    }
                    ShowInfo(RemoteCmdletBase.LogResource.GetString("Start_Unzip_File"));
                    UnzipDocAveDat(temppath, temppath);
                    ShowInfo(RemoteCmdletBase.LogResource.GetString("End_Unzip_File"));
                    
                    // exePath is checked only after extraction, so it may point to a file that the
                    // package itself provides.
                    if (!File.Exists(exePath))
                    {
                        ShowError("This dat file can not be used for this command.");
                        return;
                    }
                    // This inner catch reports a failed start or wait but lets the method
                    // continue, so the process wait and the folder removal below still run.
                    try
                    {
                        StartProcessByLogonUser(argument.userName, argument.password, exePath, args);
                        WaitConnection(argument.remoteHost);
                    }
                    catch (Exception ec)
                    {
                        ShowError(ec.ToString());
                    }
                    string exeName = Path.GetFileNameWithoutExtension(exePath);
                    // Polls the local process list every 5 seconds for at most about 60 seconds;
                    // it returns at once if the program has already ended.
                    WaitingForInstallationEnded(exeName);
                    ShowInfo(RemoteCmdletBase.LogResource.GetString("Remove_Check_Files"));
                    if (Directory.Exists(temppath))
                    {
                        Directory.Delete(temppath, true);
                    }
                    ShowInfo(RemoteCmdletBase.LogResource.GetString("Check_Environment_Finish"));
                
            }
            catch (Exception ec)
            {
                if (ec.ToString().Contains("System.Runtime.InteropServices.COMException (0x800706BA): The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)"))
                {
                    ShowError("Cannot connect to the target host. Please make sure the Windows Firewall has been turned off.");
                }
                else
                {
                    ShowError(ec.ToString());
                }
            }
        }
        #endregion

        #region Manager Host Operate
        /// <summary>
        /// Installs the manager on a remote host. The order is fixed: the running-installer check,
        /// the already-installed registry check and the framework check all return before anything
        /// is created on the target. Only then are the temporary folder and share created and the
        /// package copied and unzipped. The installer is started, possibly once for each local
        /// address, and the folder and share are removed once its process ends or about 60 seconds
        /// have passed.
        /// </summary>
        protected void ManagerRemoteHostOperate(Argument argument, ManagementScope scope)
        {
            try
            {
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Preparations_Before_Installation"));
                if (CheckIfInstallationProcessIsExistRemote(scope, "ManagerInstallation.exe"))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Process_has_been_Exist"));
                    return;
                }

                string registryPath = string.Empty;
                // Two of the accepted product names use the alternative SMSP uninstall key and
                // every other value uses ManagerRegistryPath; the comparison ignores case.
                if (product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase) || product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
                {
                    registryPath = SMSPManagerRegistryPath;
                }
                else
                {
                    registryPath = ManagerRegistryPath;
                }

                // The remote GetStringValue call returns ReturnValue 0 when the InstalledLocation
                // value exists, and that alone counts as an existing installation.
                if (CheckIfHasAgentorManagerRemote(argument.remoteIP, argument.userName, argument.password, 2147483650, registryPath, AgentAndManagerRegistryKeyName))
                {
                    ShowError(string.Format(RemoteCmdletBase.LogResource.GetString("Manager_Has_Installed"), argument.remoteHost));
                    return;
                }

                string checkFrameworkResult= CheckRemoteFrameworkVersion(argument);
                if (!CheckNetFrameworkVersionAndShowMessage(checkFrameworkResult))
                {
                    return;
                }
                
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Getting_and_Creating_temp_folder"));
                if (argument.remoteTempPath.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
                {
                    argument.remoteTempPath = argument.remoteTempPath.Substring(0, argument.remoteTempPath.Length - 1);
                }
                string tempPath = argument.remoteTempPath + "\\DocAve6ManagerSetup";
                string netShareName = GetNetShareName(scope);
                CreateNetShare(scope, netShareName, tempPath);
                string answerFileName = Path.GetFileName(argument.answerFilePath);
                argument.remoteTempPath = tempPath;
                // GetLocalIPs throws when no local address of the ipMode family exists, so
                // localIps[0] below is always present.
                var localIps = GetLocalIPs();
                if (localIps.Count > 1)
                {
                    // ManagerListenedWithSeveralIPs reads this field to decide whether a failed
                    // wait should be retried on another address.
                    hasMoreThanOneIP = true;
                }
                // The first local address is tried first, and SeizePort supplies the port that
                // goes next to it on the installer command line.
                argument.messageIP = localIps[0];
                argument.messagePort = SeizePort(argument.messageIP);
                string remoteIP = ChangeIPv6IPAddress(argument);
                string remotePath = @"\\" + remoteIP + @"\" + argument.remoteTempPath.Replace(':', '$');
                // Four files go to the target: the data cabinet, the .dat archive, the answer file
                // under its own name and setup.ini. All of them except the answer file come from
                // packagePath.
                argument.copyedFiles.Add(new CopiedFile(argument.packagePath + @"\Data.cab", remotePath + @"\Data.cab"));
                argument.copyedFiles.Add(new CopiedFile(argument.packagePath + @"\DocAve.dat", remotePath + @"\DocAve.dat"));
                argument.copyedFiles.Add(new CopiedFile(argument.answerFilePath, remotePath + @"\" + answerFileName));
                argument.copyedFiles.Add(new CopiedFile(argument.packagePath + @"\setup.ini", remotePath + @"\setup.ini"));


                string username = string.Empty;
                string password = string.Empty;
                // The user name and password go through EncryptBuiltInDBPassword before they are
                // placed on the command line; the plain values are still used for the WMI and net
                // use connections.
                RalmeNo.Deployment.CommonUtility.EncryptPassword encrypt = new RalmeNo.Deployment.CommonUtility.EncryptPassword();
                username = encrypt.EncryptBuiltInDBPassword(argument.userName);
                password = encrypt.EncryptBuiltInDBPassword(argument.password);
                string exeName = "ManagerInstallation.exe";
                // On Server Core the single ServerCoreExeName takes the place of the usual
                // installer name, and the process wait below uses the same name.
                if (isServerCore)
                {
                    exeName = ServerCoreExeName;
                }
                // Command-line order: executable, switch, listening IP, port, data cabinet path,
                // answer file path, user, password, and then the product code added next, each
                // value quoted. The paths are target-local (tempPath), not the UNC remotePath.
                argument.commandLine = "\"" + tempPath + "\\" + exeName + "\" -DocAve6ManagerInstallation \"" + argument.messageIP + "\" \"" + argument.messagePort + "\" \"" + tempPath + "\\Data.cab\" \"" + tempPath + "\\" + answerFileName + "\" \"" + username + "\" \"" + password + "\"";
                // Stored in the sendProduct field rather than a local, so
                // ManagerListenedWithSeveralIPs can append the same code when it rebuilds the
                // command line.
                sendProduct = CheckInstallationProductTypeManager(product);
                argument.commandLine += " \"" + sendProduct + "\"";
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Start_Copy_File"));
                if (!CopyFiles(argument, netShareName))
                {
                    StartProcessRemote(scope, string.Format("cmd /CRd/s/q \"{0}\"", tempPath));
                    RemoveNetShare(scope, netShareName);
                    return;
                }
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Unzip_Files"));
                UnzipDocAveDat(remotePath, remotePath);

                // Starts the installer. When several local addresses exist and no connection
                // arrives, it restarts the installer with the next address and a new port.
                ManagerListenedWithSeveralIPs(scope,argument,localIps, tempPath, answerFileName);
                // Takes the name with extension, matching the Name format of Win32_Process.
                WaitingForProcessEndedRemote(scope, exeName);
                
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Remove_Installation_Files"));
                StartProcessRemote(scope, string.Format("cmd /CRd/s/q \"{0}\"", tempPath));
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Removing_NetShare"));
                RemoveNetShare(scope, netShareName);
                ShowInfo(RemoteCmdletBase.LogResource.GetString("End_Manager_Installation"));
            }
            catch (Exception ec)
            {
                if (ec.ToString().Contains("System.Runtime.InteropServices.COMException (0x800706BA): The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)"))
                {
                    ShowError("Cannot connect to the target host. Please make sure the Windows Firewall has been turned off.");
                }
                else
                {
                    ShowError(ec.ToString());
                }
            }
        }

        /// <summary>
        /// Starts the remote installer and waits with WaitConnection. It stops after a success,
        /// after the first try when only one local address exists, or once every entry of IPs has
        /// been tried. For IPs [A, B] with no success: A is tried, IPsIndex becomes 1 and B is
        /// tried, then IPsIndex becomes 2, which equals Count, so the loop ends. It expects
        /// argument.messageIP and commandLine to already hold IPs[0] on entry.
        /// </summary>
        private void ManagerListenedWithSeveralIPs(ManagementScope scope, Argument argument,List<string>IPs, string temppath, string answerFileName)
        {
            int IPsIndex = 0;
            if (hasMoreThanOneIP)
            {
                ShowWarning(RemoteCmdletBase.LogResource.GetString("Warning_More_Than_One_IP"));
            }
            
            while (true)
            {
                if (hasMoreThanOneIP)
                {
                    ShowWarning(string.Format(RemoteCmdletBase.LogResource.GetString("Warning_Try_To_Listen"), argument.messageIP));
                }
                
                StartProcessRemote(scope, argument.commandLine);
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Start_Manager_Installation"));
                bool result = WaitConnection(argument.remoteHost);
                // With only one address there is nothing to fall back to, so a failed wait also
                // ends the loop.
                if (result || !hasMoreThanOneIP)
                {
                    break;
                }
                else
                {

                    // Index 0 was used by the first attempt, so incrementing first picks the next
                    // unused address.
                    IPsIndex++;
                    if (IPsIndex >= IPs.Count)
                    {
                        break;
                    }
                    string username = string.Empty;
                    string password = string.Empty;
                    RalmeNo.Deployment.CommonUtility.EncryptPassword encrypt = new RalmeNo.Deployment.CommonUtility.EncryptPassword();
                    username = encrypt.EncryptBuiltInDBPassword(argument.userName);
                    password = encrypt.EncryptBuiltInDBPassword(argument.password);
                    argument.messageIP = IPs[IPsIndex];
                    argument.messagePort = SeizePort(argument.messageIP);
                    // Rebuilds the command in the same layout as ManagerRemoteHostOperate, with a
                    // freshly seized port for the new address; a change to that layout has to be
                    // made in both places.
                    string exeName = "ManagerInstallation.exe";
                    if (isServerCore)
                    {
                        exeName = ServerCoreExeName;
                    }
                    argument.commandLine = "\"" + temppath + "\\" + exeName + "\" -DocAve6ManagerInstallation \"" + argument.messageIP + "\" \"" + argument.messagePort + "\" \"" + temppath + "\\Data.cab\" \"" + temppath + "\\" + answerFileName + "\" \"" + username + "\" \"" + password + "\"";
                    argument.commandLine += " \"" + sendProduct + "\"";
                    
                }
            }
           
        }
        
        /// <summary>
        /// Installs the manager on the local machine with the same preconditions as the remote
        /// variant. The package is copied into the local temporary folder and unzipped, and the
        /// installer is started under the supplied account. It listens on one address only, the
        /// first local one, and does not retry on other addresses.
        /// </summary>
        protected void ManagerLocalHostOperate(Argument argument)
        {
            try
            {
                
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Preparations_Before_Installation"));
                // Name without extension, matching Process.ProcessName; an exception from
                // Process.GetProcesses goes to the outer catch.
                if (CheckIfInstallationProcessIsExistLocal("ManagerInstallation"))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Process_has_been_Exist"));
                    return;
                }
                string registryPath = string.Empty;
                if (product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase) || product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
                {
                    registryPath = SMSPManagerRegistryPath;
                }
                else
                {
                    registryPath = ManagerRegistryPath;
                }
                // Reads InstalledLocation through Registry.LocalMachine; any value present, even
                // an empty string, counts as installed.
                if (CheckIfHasAgentorManagerLocal(registryPath, AgentAndManagerRegistryKeyName))
                {
                    ShowError(string.Format(RemoteCmdletBase.LogResource.GetString("Manager_Has_Installed"), argument.remoteHost));
                    return;
                }

                string checkFrameworkResult= CheckLocalFrameworkVersion();
                if (!CheckNetFrameworkVersionAndShowMessage(checkFrameworkResult))
                {
                    return;
                }
                
                    ShowInfo(RemoteCmdletBase.LogResource.GetString("Getting_and_Creating_temp_folder"));
                    if (argument.remoteTempPath.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
                    {
                        argument.remoteTempPath = argument.remoteTempPath.Substring(0, argument.remoteTempPath.Length - 1);
                    }
                    string tempPath = argument.remoteTempPath + "\\DocAve6ManagerSetup";
                    string answerFileName = Path.GetFileName(argument.answerFilePath);
                    argument.copyedFiles.Add(new CopiedFile(argument.packagePath +@"\Data.cab", tempPath + @"\Data.cab"));
                    argument.copyedFiles.Add(new CopiedFile(argument.packagePath + @"\DocAve.dat", tempPath + @"\DocAve.dat"));
                    argument.copyedFiles.Add(new CopiedFile(argument.answerFilePath, tempPath + @"\" + answerFileName));
                    argument.copyedFiles.Add(new CopiedFile(argument.packagePath + @"\setup.ini", tempPath + @"\setup.ini"));

                    // A leftover folder from an earlier run is removed so that only this run's
                    // files are unpacked and started.
                    if (Directory.Exists(tempPath))
                    {
                        Directory.Delete(tempPath, true);
                    }
                    ShowInfo(RemoteCmdletBase.LogResource.GetString("Start_Copy_File"));
                    foreach (var copyedFile in argument.copyedFiles)
                    {
                        CopyFile(copyedFile.sourceFileName, copyedFile.destFileName);
                    }
                    ShowInfo(RemoteCmdletBase.LogResource.GetString("Unzip_Files"));
                    UnzipDocAveDat(tempPath, tempPath);
                    // GetLocalIP takes the first entry from GetLocalIPs, so this line throws when
                    // no address of the ipMode family exists.
                    argument.messageIP = GetLocalIP();
                    argument.messagePort = SeizePort(argument.messageIP);
                    string username = string.Empty;
                    string password = string.Empty;
                    RalmeNo.Deployment.CommonUtility.EncryptPassword encrypt = new RalmeNo.Deployment.CommonUtility.EncryptPassword();
                    username = encrypt.EncryptBuiltInDBPassword(argument.userName);
                    password = encrypt.EncryptBuiltInDBPassword(argument.password);
                    // This local variable hides the sendProduct field, so a local install leaves
                    // the field unchanged.
                    string sendProduct = CheckInstallationProductTypeManager(product);
                    string exeNameTemp = "ManagerInstallation.exe";
                    if (isServerCore)
                    {
                        exeNameTemp = ServerCoreExeName;
                    }
                    try
                    {
                        StartProcessByLogonUser(argument.userName, argument.password, tempPath + "\\" + exeNameTemp, "-DocAve6ManagerInstallation \"" + argument.messageIP + "\" \"" + argument.messagePort + "\" \"" + tempPath + "\\Data.cab\" \"" + tempPath + "\\" + answerFileName + "\" \"" + username + "\" \"" + password + "\" \"" + sendProduct + "\"");

                        ShowInfo(RemoteCmdletBase.LogResource.GetString("Start_Manager_Installation"));
                        WaitConnection(argument.remoteHost);
                    }
                    catch (Exception ec)
                    {
                        ShowError(ec.ToString());
                    }

                    ShowInfo(RemoteCmdletBase.LogResource.GetString("Remove_Installation_Files"));
                    // CheckIfManagerInstallationProcessIsExistLocal treats an error while listing
                    // processes as no process, which ends this wait at once.
                    WaitingForManagerInstallationEnded(exeNameTemp);
                    if (Directory.Exists(tempPath))
                    {
                        Directory.Delete(tempPath, true);
                    }
                    ShowInfo(RemoteCmdletBase.LogResource.GetString("End_Manager_Installation"));
                
            }
            catch (Exception ec)
            {
                if (ec.ToString().Contains("System.Runtime.InteropServices.COMException (0x800706BA): The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)"))
                {
                    ShowError("Cannot connect to the target host. Please make sure the Windows Firewall has been turned off.");
                }
                else
                {
                    ShowError(ec.ToString());
                }
            }
        }
        /// <summary>
        /// Polls every 5 seconds while a local process with the given name runs. iWaitingTime
        /// starts at 60000 and loses 5000 per round, so after the 12th sleep it is 0 and 0 / 5000
        /// &lt; 1 breaks the loop. The wait is therefore capped at about 60 seconds, and it returns
        /// at once if no such process exists on entry.
        /// </summary>
        private void WaitingForManagerInstallationEnded(string exeName)
        {
            string exeNameWithoutExe = Path.GetFileNameWithoutExtension(exeName);
            int iWaitingTime = 60000; //millisecond
            while (CheckIfManagerInstallationProcessIsExistLocal(exeNameWithoutExe))
            {
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Info_WaitExit"));
                System.Threading.Thread.Sleep(5000);

                iWaitingTime -= 5000;
                if (iWaitingTime / 5000 < 1)//if wait 60 seconds,means this installation progress may be killed by file lock.
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Same name test as CheckIfInstallationProcessIsExistLocal(string), except that an
        /// exception while listing processes is logged and read as not running.
        /// </summary>
        protected bool CheckIfManagerInstallationProcessIsExistLocal(string exeNameWithoutExe)
        {
            try
            {
                Process[] allProcess = Process.GetProcesses();
                foreach (Process process in allProcess)
                {
                    if (process.ProcessName.Equals(exeNameWithoutExe, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                mLogger.Error(ex.ToString());
                return false;
            }
        }


        #endregion
        #region Utility Methods
        /// <summary>
        /// Returns a host part usable in UNC paths. For IPv6 the colons become dashes and the
        /// ipv6-literal.net suffix is added, so a:b::c becomes a-b--c.ipv6-literal.net; for other
        /// families remoteIP is returned unchanged.
        /// </summary>
        private string ChangeIPv6IPAddress(Argument argument)
        {
            string remoteIP = string.Empty;
            if (ipMode == AddressFamily.InterNetworkV6)
            {
                remoteIP = argument.remoteIP.Replace(':', '-') + ".ipv6-literal.net";
            }
            else
            {
                remoteIP = argument.remoteIP;
            }
            return remoteIP;
        }
       
        /// <summary>
        /// Looks for a local process with the fixed agent installer name; a failure is logged and
        /// returns false. The no-argument WaitingForInstallationEnded polls with this method.
        /// </summary>
        private bool CheckIfInstallationProcessIsExistLocal()
        {
            try
            {
                Process[] allProcess = Process.GetProcesses();
                foreach (Process process in allProcess)
                {
                    if (process.ProcessName.Equals("AgentInstallation", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                mLogger.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Case-insensitive match against Process.ProcessName, which has no extension, so callers
        /// pass names without .exe; exceptions are not caught here and go to the caller.
        /// </summary>
        private bool CheckIfInstallationProcessIsExistLocal(string exeName)
        {
            Process[] allProcess = Process.GetProcesses();
            foreach (Process process in allProcess)
            {
                if (process.ProcessName.Equals(exeName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Lists every Win32_Process on the remote scope and compares its Name, extension included,
        /// ignoring case. Connection or query errors propagate to the caller's catch, which reports
        /// an RPC failure as a firewall hint.
        /// </summary>
        private bool CheckIfInstallationProcessIsExistRemote(ManagementScope scope, string exeName)
        {
            ObjectQuery Query = new ObjectQuery(string.Format("SELECT * FROM Win32_Process"));
            ManagementObjectSearcher MOS = new ManagementObjectSearcher(scope, Query);
            ManagementObjectCollection MOC = MOS.Get(); 
            foreach (ManagementObject m in MOC)
            {
                if(m["Name"].ToString().Equals(exeName,StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the key opens and the named value exists; the content of the value is not
        /// examined.
        /// </summary>
        private bool CheckIfHasAgentorManagerLocal(string path, string keyname)
        {
            RegistryKey regRoot = Registry.LocalMachine;
            RegistryKey subregRoot = regRoot.OpenSubKey(path);
            if (subregRoot == null)
            {
                return false;
            }
            object obj = subregRoot.GetValue(keyname);
            if (obj == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// Reads a string registry value on the host through WMI StdRegProv in root\default,
        /// connecting with the given credentials, impersonation and enabled privileges. It returns
        /// true when GetStringValue reports ReturnValue 0, meaning the value was found. A null
        /// result or any non-zero code gives false, while connection errors throw.
        /// </summary>
        private bool CheckIfHasAgentorManagerRemote(string host,string user,string password, uint defKey, string subKey, string valueName)
        {
            ConnectionOptions connOptions = new ConnectionOptions();
            connOptions.Impersonation = ImpersonationLevel.Impersonate;
            connOptions.EnablePrivileges = true;
            connOptions.Username = user;
            connOptions.Password = password;
            ManagementScope mngScope = new ManagementScope(@"\\" + host + @"\root\default", connOptions);
            ManagementPath managerPath = new ManagementPath("StdRegProv");
            ManagementClass managerClass = new ManagementClass(mngScope, managerPath, null);
            ManagementBaseObject inParameters = managerClass.GetMethodParameters("GetStringValue");
            inParameters["hDefKey"] = defKey;
            inParameters["sSubKeyName"] = subKey;
            inParameters["sValueName"] = valueName;
            ManagementBaseObject outParameters = managerClass.InvokeMethod("GetStringValue", inParameters, null);
           
            if (outParameters != null && Convert.ToUInt32(outParameters["ReturnValue"]) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }     


        /// <summary>
        /// Same StdRegProv call as CheckIfHasAgentorManagerRemote, but it returns sValue when
        /// ReturnValue is 0 and null otherwise. The config operations treat null or empty as not
        /// installed, and CheckRemoteOSTypeRemote treats it as not Server Core.
        /// </summary>
        private string GetRemoteReg(string host, string user, string password, uint defKey, string subKey, string valueName)
        {
            ConnectionOptions connOptions = new ConnectionOptions();
            connOptions.Impersonation = ImpersonationLevel.Impersonate;
            connOptions.EnablePrivileges = true;
            connOptions.Password = password;
            connOptions.Username = user;
            ManagementScope mngScope = new ManagementScope(@"\\" + host + @"\root\default", connOptions);
            ManagementPath managerPath = new ManagementPath("StdRegProv");
            ManagementClass managerClass = new ManagementClass(mngScope, managerPath, null);
            ManagementBaseObject inParameters = managerClass.GetMethodParameters("GetStringValue");
            inParameters["hDefKey"] = defKey;
            inParameters["sSubKeyName"] = subKey;
            inParameters["sValueName"] = valueName;
            ManagementBaseObject outParameters = managerClass.InvokeMethod("GetStringValue", inParameters, null);
            if (Convert.ToUInt32(outParameters["ReturnValue"]) == 0)
            {
                return outParameters["sValue"].ToString();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// DWORD variant: when the value is found it returns the number as a string, for example
        /// "1"; when the call reports a non-zero code it returns string.Empty. Callers compare
        /// these strings directly.
        /// </summary>
        private string GetRemoteDWORDReg(string host, string user, string password, uint defKey, string subKey, string valueName)
        {
            ConnectionOptions connOptions = new ConnectionOptions();
            connOptions.Impersonation = ImpersonationLevel.Impersonate;
            connOptions.EnablePrivileges = true;
            connOptions.Password = password;
            connOptions.Username = user;
            ManagementScope mngScope = new ManagementScope(@"\\" + host + @"\root\default", connOptions);
            ManagementPath managerPath = new ManagementPath("StdRegProv");
            ManagementClass managerClass = new ManagementClass(mngScope, managerPath, null);
            ManagementBaseObject inParameters = managerClass.GetMethodParameters("GetDWORDValue");
            inParameters["hDefKey"] = defKey;
            inParameters["sSubKeyName"] = subKey;
            inParameters["sValueName"] = valueName;
            ManagementBaseObject outParameters = managerClass.InvokeMethod("GetDWORDValue", inParameters, null);
            if (Convert.ToUInt32(outParameters["ReturnValue"]) == 0)
            {
                return outParameters["uValue"].ToString();
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Reads a value under Registry.LocalMachine and returns it as a string, or null when the
        /// key or the value is absent.
        /// </summary>
        private string GetLocalReg_Local(string path, string keyname)
        {
            RegistryKey regRoot = Registry.LocalMachine;
            RegistryKey subregRoot = regRoot.OpenSubKey(path);
            if (subregRoot == null)
            {
                return null;
            }
            object obj = subregRoot.GetValue(keyname);
            if (obj == null)
            {
                return null;
            }
            else
            {
                return obj.ToString();
            }
        }

        /// <summary>
        /// Deletes every share named netShareName on the target. A non-zero Delete result or any
        /// WMI error is shown with the share name and message but not rethrown, so the caller's
        /// remaining cleanup still runs.
        /// </summary>
        private void RemoveNetShare(ManagementScope scope, string netShareName)
        {
            try
            {
                ObjectQuery selectQuery = new ObjectQuery("Select * from Win32_Share Where Name = \'" + netShareName + "\'");
                ManagementObjectSearcher MOS = new ManagementObjectSearcher(scope, selectQuery);
                ManagementObjectCollection MOC = MOS.Get();
                foreach (ManagementObject mo in MOC)
                {
                    ManagementBaseObject returnresult = mo.InvokeMethod("Delete", null, null);
                    if (returnresult != null)
                    {
                        if (returnresult.Properties["ReturnValue"].Value.ToString() != "0")
                        {
                            throw (new Exception("Return value is incorrect."));
                        }
                    }
                }
            }
            catch (Exception ec)
            {
               ShowError(string.Format(RemoteCmdletBase.LogResource.GetString("Removing_NetShare_Error"),netShareName,ec.Message));
            }
        }

        /// <summary>
        /// Prepares path on the target and shares it under netShareName. The folder is first
        /// removed and recreated through two remote cmd commands, with a 2 second pause so the
        /// delete can finish before the create starts. Because both commands run asynchronously,
        /// the folder's existence is then polled once per second for up to 30 tries. Any failure in
        /// this phase is rethrown with the original text; a failing share creation is logged and
        /// rethrown as a generic message.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("FxCopCustomRules", "C100007:SpellCheckStringValues", Justification = "password")]
        private void CreateNetShare(ManagementScope scope, string netShareName, string path)
        {
            
            try
            {
                // Removing any earlier folder first makes the new folder start empty.
                StartProcessRemote(scope, string.Format("cmd /CRd/s/q \"{0}\"", path));
                System.Threading.Thread.Sleep(2000);
                StartProcessRemote(scope, string.Format("cmd /CMd \"{0}\"", path));
                // count runs from 0 to 29 and the check follows each sleep, so the exception on
                // count 29 comes after about 30 seconds without the folder appearing.
                for (int count = 0; count < 30; count++)
                {
                    System.Threading.Thread.Sleep(1000);
                    if (IsDirectoryExist(scope, path))
                    {
                        break;
                    }
                    else
                    {
                        if (count + 1 == 30)
                        {
                            throw (new Exception("The format of the RemoteTempPath is not correct"));
                        }
                    }
                }
            }
            catch (Exception ec)
            {
                throw (new Exception(ec.ToString()));
            }
            try
            {
                // Calls Win32_Share.Create with Type 0 and one allowed connection for the folder
                // just created. The return codes listed in the switch are turned into exceptions,
                // while 0 and any unlisted code let the method return normally.
                ManagementClass managementClass = new ManagementClass();
                managementClass.Scope = scope;
                managementClass.Path = new ManagementPath("Win32_Share");
                ManagementBaseObject inParams = managementClass.GetMethodParameters("Create");
                inParams["Description"] = "It is a temporary 'NetShare' folder for 'Remote Install'.";
                inParams["MaximumAllowed"] = 1;
                inParams["Password"] = "aaa";
                inParams["Name"] = netShareName;
                inParams["Path"] = path;
                inParams["Type"] = 0x0;
                ManagementBaseObject returnresult = managementClass.InvokeMethod("Create", inParams, null);
                if (returnresult != null)
                {
                    switch (returnresult.Properties["ReturnValue"].Value.ToString())
                    {
                        case "2":
                            throw (new Exception("Access Denied"));
                        case "8":
                            throw (new Exception("Unknown Failure"));
                        case "9":
                            throw (new Exception("Invalid Name"));
                        case "10":
                            throw (new Exception("Invalid Level"));
                        case "21":
                            throw (new Exception("Invalid Parameter"));
                        case "22":
                            throw (new Exception("Duplicate Share"));
                        case "23":
                            throw (new Exception("Redirected Path"));
                        case "24":
                            throw (new Exception("Unknown Device or Directory"));
                        case "25":
                            throw (new Exception("Net Name Not Found"));
                    }
                }
            }
            catch (Exception ec)
            {
                // The inner exception, including those thrown by the switch, is only logged; the
                // caller sees just the generic message.
                mLogger.Error(ec.ToString());
                throw (new Exception("Create NetShare Failed."));
            }
        }

        /// <summary>
        /// Takes the first 5 characters of a new GUID, which are hex digits, and draws again while
        /// a share with that name exists. IsNetShareExist returns false on a query error, so an
        /// error ends the loop with the current candidate.
        /// </summary>
        private string GetNetShareName(ManagementScope scope)
        {
            string netShareName;
            do
            {
                netShareName = Guid.NewGuid().ToString().Substring(0, 5);
            }
            while (IsNetShareExist(scope, netShareName));
            return netShareName;
        }
    
        /// <summary>
        /// Counts Win32_Share entries with exactly this name; a query failure is logged as a
        /// warning and reported as not existing.
        /// </summary>
        private bool IsNetShareExist(ManagementScope scope, string netShareName)
        {
            try
            {
                ObjectQuery selectQuery = new ObjectQuery("Select * from Win32_Share Where Name = \'" + netShareName + "\'");
                ManagementObjectSearcher MOS = new ManagementObjectSearcher(scope, selectQuery);
                ManagementObjectCollection MOC = MOS.Get();
                return MOC.Count > 0;
            }
            catch (Exception ec)
            {
                mLogger.Warn(RemoteCmdletBase.LogResource.GetString("Warning_Check_Exist_NetShare"), netShareName, ec);
                return false;
            }
        }
    

        /// <summary>
        /// Copies with overwrite, creating the destination folder when needed. If that fails, an
        /// existing destination is renamed by appending a yyyyMMddHHmmss timestamp and .bak, so
        /// Data.cab becomes Data.cab followed by 14 digits and .bak. The copy is then tried once
        /// more, and a second failure throws to the caller.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("FxCopCustomRules", "C100007:SpellCheckStringValues", Justification = "data format")]
        private void CopyFile(string sourceFileName, string destFileName)
        {
            try
            {
                FileCopy(sourceFileName, destFileName);
            }
            catch (Exception ec)
            {
                ShowWarning(string.Format(RemoteCmdletBase.LogResource.GetString("Warning_Copy_Installation_Files_Try_Rename"), ec));
                if (File.Exists(destFileName))
                {
                    File.Move(destFileName, destFileName + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak");
                }
                File.Copy(sourceFileName, destFileName, true);
            }
        }

        /// <summary>
        /// FileInfo.DirectoryName is null only for a root path, so for any ordinary destination the
        /// folder exists before File.Copy overwrites the target.
        /// </summary>
        private void FileCopy(string sourceFileName, string destFileName)
        {
            string dir=new FileInfo(destFileName).DirectoryName;
            if (dir != null && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            File.Copy(sourceFileName, destFileName, true);
        }

        /// <summary>
        /// Extracts the fixed-name .dat archive in filefolder into unzipfolder. When the archive is
        /// absent nothing happens and no error is shown, so a later existence check has to catch
        /// missing files.
        /// </summary>
        private void UnzipDocAveDat(string filefolder, string unzipfolder)
        {
            if (File.Exists(filefolder + @"\DocAve.dat"))
            {
                new UnzippingD6AgentDataCab().UnzipFiles(filefolder + @"\DocAve.dat", unzipfolder);
            }
        }

        /// <summary>
        /// Opens a net use connection to the target share with the plain credentials and waits for
        /// that command to end. It then copies each entry of copyedFiles to its destination, which
        /// is the admin-share path built by the caller. A missing source file stops the copy with
        /// an error and false, and any exception is shown and also gives false. After a full copy
        /// the connection is removed with net use /delete, which is started without waiting.
        /// </summary>
        private bool CopyFiles(Argument argument, string netShareName)
        {
            try
            {
                using (Process process=new Process())
                {
                    process.StartInfo.FileName = "net.exe";
                    // The resulting command is net use \\ip\share "password" /user:"user", with
                    // both values quoted so names containing spaces stay single arguments.
                    process.StartInfo.Arguments = "use \\\\" + argument.remoteIP + "\\" + netShareName + " \"" + argument.password + "\" /user:\"" + argument.userName + "\" ";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                
                    process.Start();
                    // Waiting here lets net use finish before the first copy starts.
                    process.WaitForExit();
                    foreach (CopiedFile file in argument.copyedFiles)
                    {
                        // Sources are checked one by one, so files copied before a missing one
                        // stay on the target until the caller removes the folder.
                        if (File.Exists(file.sourceFileName))
                        {
                            CopyFile(file.sourceFileName, file.destFileName);
                        }
                        else
                        {
                            ShowError(string.Format(RemoteCmdletBase.LogResource.GetString("File_Not_Found"), file.sourceFileName));
                            return false;
                        }
                    }
                    // Reuses the same Process object with new arguments; Close releases the handle
                    // without waiting for the delete to finish.
                    process.StartInfo.Arguments = "use \\\\" + argument.remoteIP + "\\" + netShareName + " /delete";
                    process.Start();
                    process.Close();
                    
                }
                return true;
            }
            catch (Exception ec)
            {
                ShowError(string.Format(RemoteCmdletBase.LogResource.GetString("Copy_Installation_Files_Error"),ec));
                return false;
            }
        }

        /// <summary>
        /// WQL needs backslashes doubled and single quotes escaped inside a string literal, so
        /// C:\Temp\X is queried as Name='C:\\Temp\\X'. A query error is logged as a warning and
        /// read as missing, which makes CreateNetShare keep polling.
        /// </summary>
        private bool IsDirectoryExist(ManagementScope scope,string path)
        {
            try
            {
                ObjectQuery selectQuery = new ObjectQuery(string.Format("Select * from Win32_directory Where Name='{0}'",path.Replace("\\","\\\\").Replace("'", "\\'")));
                ManagementObjectSearcher MOS = new ManagementObjectSearcher(scope, selectQuery);
                ManagementObjectCollection MOC = MOS.Get();
                return MOC.Count > 0;
            }
            catch (Exception ec)
            {
                mLogger.Warn(RemoteCmdletBase.LogResource.GetString("Warning_Check_Exist_Dir"),path, ec);
                return false;
            }
        }

        private void StartProcessByLogonUser(string username, string password, string path, string args)
        {
            string domain = username.Split('\\')[0];
            string user = username.Split('\\')[1];
            StartProcess process = new StartProcess(domain, user, password, "", "");
            Process myProcess = process.Start(path, args);
            if (myProcess != null)
            {
                myProcess.Close();
            }
        }
        /// <summary>
        /// First address of the ipMode family from GetLocalIPs, which throws when there is none.
        /// </summary>
        private string GetLocalIP()
        {
            return GetLocalIPs()[0];
        }

        /// <summary>
        /// Runs the manager configuration tool on a remote host. It refuses when the tool is
        /// already running, reads the install folder from the InstalledLocation value and requires
        /// .NET 3.5 SP1. It then starts the tool under the Uninstall subfolder with args through
        /// WMI and calls the WaitConnection overload that takes the Argument and a component label.
        /// Nothing is copied and no share is created.
        /// </summary>
        private void ConfigManagerRemoteHostOperate(Argument argument, ManagementScope scope, string args)
        {
            try
            {
                string exeName = "ManagerToolConfiguration.exe";
                if (isServerCore)
                {
                    exeName = ServerCoreExeName;
                }
                // The remote process name includes the extension, so the tool name is passed with
                // .exe here.
                if (CheckIfInstallationProcessIsExistRemote(scope, exeName))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Process_has_been_Exist"));
                    return;
                }

                string registryPath = string.Empty;
                if (product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase) || product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
                {
                    registryPath = SMSPManagerRegistryPath;
                }
                else
                {
                    registryPath = ManagerRegistryPath;
                }
                // A missing value gives null and an empty value gives an empty string; both stop
                // the operation as not installed.
                string path = GetRemoteReg(argument.remoteIP, argument.userName, argument.password, 2147483650, registryPath, AgentAndManagerRegistryKeyName);

                if (string.IsNullOrEmpty(path))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Manager_Not_Exist"));
                    return;
                }

                string checkFrameworkResult= CheckRemoteFrameworkVersion(argument);
                if (!CheckNetFrameworkVersionAndShowMessage(checkFrameworkResult))
                {
                    return;
                }
                
                // For example, an install folder D:\App with the default tool name gives
                // D:\App\Uninstall\ManagerToolConfiguration.exe; args follows with no separator,
                // so it carries its own leading space.
                string exePath = path + "\\Uninstall\\" + exeName;
                argument.commandLine = exePath + args;

                StartProcessRemote(scope, argument.commandLine);
                WaitConnection(argument, "Manager");

                ShowInfo(RemoteCmdletBase.LogResource.GetString("Finished"));
                
            }
            catch (Exception ec)
            {
                if (ec.ToString().Contains("System.Runtime.InteropServices.COMException (0x800706BA): The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)"))
                {
                    ShowError("Cannot connect to the target host. Please make sure the Windows Firewall has been turned off.");
                }
                else
                {
                    ShowError(ec.ToString());
                }
            }
        }

        /// <summary>
        /// Local variant: the install folder comes from the local registry and the tool is started
        /// under the supplied account. When the value is missing, an error is shown and the method
        /// ends without starting anything.
        /// </summary>
        private void ConfigManagerLocalHostOperate(Argument argument, string args)
        {
            try
            {
                string exeName = "ManagerToolConfiguration.exe";
                if (isServerCore)
                {
                    exeName = ServerCoreExeName;
                }
                if (CheckIfInstallationProcessIsExistLocal(Path.GetFileNameWithoutExtension(exeName)))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Process_has_been_Exist"));
                    return;
                }

                string registryPath = string.Empty;
                if (product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase) || product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
                {
                    registryPath = SMSPManagerRegistryPath;
                }
                else
                {
                    registryPath = ManagerRegistryPath;
                }
                string path = GetLocalReg_Local(registryPath, AgentAndManagerRegistryKeyName);
                if (string.IsNullOrEmpty(path))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Manager_Not_Exist"));
                }
                else
                {

                    string checkFrameworkResult= CheckLocalFrameworkVersion();
                    if (!CheckNetFrameworkVersionAndShowMessage(checkFrameworkResult))
                    {
                        return;
                    }
                    
                    // Unlike the remote variant, the executable path and args are passed
                    // separately here, so args needs no leading space.
                    StartProcessByLogonUser(argument.userName, argument.password, path + "\\Uninstall\\" + exeName, args);
                    WaitConnection(argument, "Manager");
                }


            }
            catch (Exception ec)
            {
                if (ec.ToString().Contains("System.Runtime.InteropServices.COMException (0x800706BA): The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)"))
                {
                    ShowError("Cannot connect to the target host. Please make sure the Windows Firewall has been turned off.");
                }
                else
                {
                    ShowError(ec.ToString());
                }
            }
        }
        #endregion

        #region Agent Host Operate
        /// <summary>
        /// Same flow as ConfigManagerRemoteHostOperate, using the agent registry keys, the agent
        /// configuration tool and the Agent label for WaitConnection.
        /// </summary>
        private void ConfigAgentRemoteHostOperate(Argument argument, ManagementScope scope, string args)
        {
            try
            {
                string exeName = "AgentToolConfiguration.exe";
                if (isServerCore)
                {
                    exeName = ServerCoreExeName;
                }
                if (CheckIfInstallationProcessIsExistRemote(scope, exeName))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Process_has_been_Exist"));
                    return;
                }

                string registryPath = string.Empty;
                if (product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase) || product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
                {
                    registryPath = SMSPAgentRegistryPath;
                }
                else
                {
                    registryPath = AgentRegistryPath;
                }

                string path = GetRemoteReg(argument.remoteIP, argument.userName, argument.password, 2147483650, registryPath, AgentAndManagerRegistryKeyName);

                if (string.IsNullOrEmpty(path))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Agent_Not_Exist"));
                    return;
                }

                string checkFrameworkResult= CheckRemoteFrameworkVersion(argument);
                if (!CheckNetFrameworkVersionAndShowMessage(checkFrameworkResult))
                {
                    return;
                }
              
                string exePath = path + "\\Uninstall\\" + exeName;
                argument.commandLine = exePath + args;

                StartProcessRemote(scope, argument.commandLine);
                WaitConnection(argument, "Agent");
                
            }
            catch (Exception ec)
            {
                if (ec.ToString().Contains("System.Runtime.InteropServices.COMException (0x800706BA): The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)"))
                {
                    ShowError("Cannot connect to the target host. Please make sure the Windows Firewall has been turned off.");
                }
                else
                {
                    ShowError(ec.ToString());
                }
            }
        }



        /// <summary>
        /// Same flow as ConfigManagerLocalHostOperate, using the agent registry keys and tool; a
        /// missing install folder shows the agent-specific error and starts nothing.
        /// </summary>
        private void ConfigAgentLocalHostOperate(Argument argument, string args)
        {
            try
            {
                string exeName = "AgentToolConfiguration.exe";
                if (isServerCore)
                {
                    exeName = ServerCoreExeName;
                }
                if (CheckIfInstallationProcessIsExistLocal(Path.GetFileNameWithoutExtension(exeName)))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Process_has_been_Exist"));
                    return;
                }

                string registryPath = string.Empty;
                if (product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase) || product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
                {
                    registryPath = SMSPAgentRegistryPath;
                }
                else
                {
                    registryPath = AgentRegistryPath;
                }
                string path = GetLocalReg_Local(registryPath, AgentAndManagerRegistryKeyName);
                if (string.IsNullOrEmpty(path))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Agent_Not_Exist"));
                }
                else
                {
                    string checkFrameworkResult= CheckLocalFrameworkVersion();
                    if (!CheckNetFrameworkVersionAndShowMessage(checkFrameworkResult))
                    {
                        return;
                    }
                    
                    StartProcessByLogonUser(argument.userName, argument.password, path + "\\Uninstall\\" + exeName, args);
                    WaitConnection(argument, "Agent");
                }

            }
            catch (Exception ec)
            {
                if (ec.ToString().Contains("System.Runtime.InteropServices.COMException (0x800706BA): The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)"))
                {
                    ShowError("Cannot connect to the target host. Please make sure the Windows Firewall has been turned off.");
                }
                else
                {
                    ShowError(ec.ToString());
                }
            }
        }
        #endregion
        
        #region .Net Framework Check
        /// <summary>
        /// Reports the .NET 3.5 state of the target from the v3.5 setup key. It returns "none"
        /// unless Install reads "1", then "3.5" when SP reads "0" and "3.6" otherwise. "3.6" is
        /// this class's marker for 3.5 with a service pack and the only value
        /// CheckNetFrameworkVersionAndShowMessage accepts. For example, Install=1 and SP=1 give
        /// "3.6", while a missing Install value gives "none".
        /// </summary>
        private string CheckRemoteFrameworkVersion(Argument argument)
        {
            string install = GetRemoteDWORDReg(argument.remoteIP, argument.userName, argument.password, 2147483650, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5", "Install");
            if (install == "1")
            {
                string sp = GetRemoteDWORDReg(argument.remoteIP, argument.userName, argument.password, 2147483650, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5", "SP");
                if (sp != @"0")
                {
                    return "3.6";
                }
                return "3.5";
            }
            return "none";
        }

        /// <summary>
        /// Local counterpart using RegistryWrapper with a full HKEY_LOCAL_MACHINE path. Only the SP
        /// read is guarded: if it fails, the error is logged and sp keeps its initial value for the
        /// comparison with "0".
        /// </summary>
        private string CheckLocalFrameworkVersion()
        {
            RalmeNo.Deployment.CommonUtility.RegistryWrapper registry = RalmeNo.Deployment.CommonUtility.RegistryWrapper.GetInstance();
            string install = string.Empty;
            
            install = registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5", "Install");

            if (install == "1")
            {
                string sp = string.Empty;
                try
                {
                    sp = registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5", "SP");
                }
                catch (Exception ec)
                {
                    mLogger.Error(ec.ToString());
                }
                if (sp != @"0")
                {
                    return "3.6";
                }
                return "3.5";
            }
            return "none";
        }
        #endregion

        #region Start Process
        /// <summary>
        /// Starts commandLine on the target through Win32_Process.Create and returns without
        /// waiting for the process. Return codes 2, 3, 8, 9 and 21 become exceptions with matching
        /// messages; 0, any other code and a null result return normally.
        /// </summary>
        private void StartProcessRemote(ManagementScope scope, string commandLine)
        {
            ManagementClass managementClass = new ManagementClass();
            managementClass.Scope = scope;
            managementClass.Path = new ManagementPath("Win32_Process");
            ManagementBaseObject inParams = managementClass.GetMethodParameters("Create");
            inParams["CommandLine"] = commandLine;
            ManagementBaseObject outParams = managementClass.InvokeMethod("Create", inParams, null);
            if (outParams != null)
            {
                switch (outParams.Properties["ReturnValue"].Value.ToString())
                {
                    case "2":
                        throw (new Exception("Access Denied"));
                    case "3":
                        throw (new Exception("Insufficient Privilege"));
                    case "8":
                        throw (new Exception("Unknown Failure"));
                    case "9":
                        throw (new Exception("Path Not Found"));
                    case "21":
                        throw (new Exception("Invalid Parameter"));
                    default:
                        return;
                }
            }
        }
        #endregion        
        
        #region Agent Operate
        /// <summary>
        /// Installs the agent on the local machine. It follows ManagerLocalHostOperate step for
        /// step, with the agent folder, registry keys, installer name and agent product code.
        /// </summary>
        private void LocalHostOperate(Argument argument)
        {
            try
            {
                
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Preparations_Before_Installation"));
                if (CheckIfInstallationProcessIsExistLocal("AgentInstallation"))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Process_has_been_Exist"));
                    return;
                }
                string registryPath = string.Empty;
                if (product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase) || product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
                {
                    registryPath = SMSPAgentRegistryPath;
                }
                else
                {
                    registryPath = AgentRegistryPath;
                }
                if (CheckIfHasAgentorManagerLocal(registryPath, AgentAndManagerRegistryKeyName))
                {
                    ShowError(string.Format(RemoteCmdletBase.LogResource.GetString("Agent_Has_Installed"), argument.remoteHost));
                    return;
                }

                string checkFrameworkResult= CheckLocalFrameworkVersion();
                if (!CheckNetFrameworkVersionAndShowMessage(checkFrameworkResult))
                {
                    return;
                }
                
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Getting_and_Creating_temp_folder"));
                if (argument.remoteTempPath.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
                {
                    argument.remoteTempPath = argument.remoteTempPath.Substring(0, argument.remoteTempPath.Length - 1);
                }
                string tempPath = argument.remoteTempPath + "\\DocAve6AgentSetup";
                string answerFileName = Path.GetFileName(argument.answerFilePath);
                argument.copyedFiles.Add(new CopiedFile(argument.packagePath +@"\Data.cab", tempPath + @"\Data.cab"));
                argument.copyedFiles.Add(new CopiedFile(argument.packagePath + @"\DocAve.dat", tempPath + @"\DocAve.dat"));
                argument.copyedFiles.Add(new CopiedFile(argument.answerFilePath, tempPath + @"\" + answerFileName));
                argument.copyedFiles.Add(new CopiedFile(argument.packagePath + @"\setup.ini", tempPath + @"\setup.ini"));

                if (Directory.Exists(tempPath))
                {
                    Directory.Delete(tempPath, true);
                }
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Start_Copy_File"));
                foreach (var copyedFile in argument.copyedFiles)
                {
                    CopyFile(copyedFile.sourceFileName, copyedFile.destFileName);
                }
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Unzip_Files"));
                UnzipDocAveDat(tempPath, tempPath);
                argument.messageIP = GetLocalIP();
                argument.messagePort = SeizePort(argument.messageIP);
                string username = string.Empty;
                string password = string.Empty;
                RalmeNo.Deployment.CommonUtility.EncryptPassword encrypt = new RalmeNo.Deployment.CommonUtility.EncryptPassword();
                username = encrypt.EncryptBuiltInDBPassword(argument.userName);
                password = encrypt.EncryptBuiltInDBPassword(argument.password);
                // A local variable hiding the field; CheckInstallationProductTypeAgent gives the
                // agent-side code, and unrecognized product names fall back to its default.
                string sendProduct = CheckInstallationProductTypeAgent(product);
                string exeName = "AgentInstallation.exe";
                if (isServerCore)
                {
                    exeName = ServerCoreExeName;
                }
                try
                {
                    StartProcessByLogonUser(argument.userName, argument.password, tempPath + "\\" + exeName, "-DocAve6AgentInstallation \"" + argument.messageIP + "\" \"" + argument.messagePort + "\" \"" + tempPath + "\\Data.cab\" \"" + tempPath + "\\" + answerFileName + "\" \"" + username + "\" \"" + password + "\" \"" + sendProduct + "\"");

                    ShowInfo(RemoteCmdletBase.LogResource.GetString("Start_Installation"));
                    WaitConnection(argument.remoteHost);
                }
                catch (Exception ec)
                {
                    ShowError(ec.ToString());
                }
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Remove_Installation_Files"));
                // WaitingForInstallationEnded removes the extension itself, so the name with .exe
                // can be passed here.
                WaitingForInstallationEnded(exeName);
                if (Directory.Exists(tempPath))
                {
                    Directory.Delete(tempPath, true);
                }
                ShowInfo(RemoteCmdletBase.LogResource.GetString("End_Installation"));
                
            }
            catch (Exception ec)
            {
                if (ec.ToString().Contains("System.Runtime.InteropServices.COMException (0x800706BA): The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)"))
                {
                    ShowError("Cannot connect to the target host. Please make sure the Windows Firewall has been turned off.");
                }
                else
                {
                    ShowError(ec.ToString());
                }
            }
        }
        
        /// <summary>
        /// Installs the agent on a remote host. It mirrors ManagerRemoteHostOperate with the agent
        /// folder, registry keys, installer name and product code, and uses ListenedWithSeveralIPs
        /// for the retry over local addresses.
        /// </summary>
        private void RemoteHostOperate(Argument argument, ManagementScope scope)
        {
            try
            {
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Preparations_Before_Installation"));
                if (CheckIfInstallationProcessIsExistRemote(scope, "AgentInstallation.exe"))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Process_has_been_Exist"));
                    return;
                }

                string registryPath = string.Empty;
                if (product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase) || product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
                {
                    registryPath = SMSPAgentRegistryPath;
                }
                else
                {
                    registryPath = AgentRegistryPath;
                }

                if (CheckIfHasAgentorManagerRemote(argument.remoteIP, argument.userName, argument.password, 2147483650, registryPath, AgentAndManagerRegistryKeyName))
                {
                    ShowError(string.Format(RemoteCmdletBase.LogResource.GetString("Agent_Has_Installed"), argument.remoteHost));
                    return;
                }

                string checkFrameworkResult = CheckRemoteFrameworkVersion(argument);
                if (!CheckNetFrameworkVersionAndShowMessage(checkFrameworkResult))
                {
                    return;
                }
                
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Getting_and_Creating_temp_folder"));
                if (argument.remoteTempPath.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
                {
                    argument.remoteTempPath = argument.remoteTempPath.Substring(0, argument.remoteTempPath.Length - 1);
                }
                string temppath = argument.remoteTempPath + "\\DocAve6AgentSetup";
                string netShareName = GetNetShareName(scope);
                CreateNetShare(scope, netShareName, temppath);
                string answerFileName = Path.GetFileName(argument.answerFilePath);
                argument.remoteTempPath = temppath;
                // The same local address list is passed to ListenedWithSeveralIPs, so its entry 0
                // matches the messageIP set just below.
                var localIps = GetLocalIPs();
                if (localIps.Count > 1)
                {
                    hasMoreThanOneIP = true;
                }
                argument.messageIP = localIps[0];
                argument.messagePort = SeizePort(argument.messageIP);
                string remoteIP = ChangeIPv6IPAddress(argument);
                string remotePath = @"\\" + remoteIP + @"\" + argument.remoteTempPath.Replace(':', '$');
                argument.copyedFiles.Add(new CopiedFile(argument.packagePath + @"\Data.cab", remotePath + @"\Data.cab"));
                argument.copyedFiles.Add(new CopiedFile(argument.packagePath + @"\DocAve.dat", remotePath + @"\DocAve.dat"));
                argument.copyedFiles.Add(new CopiedFile(argument.answerFilePath, remotePath + @"\" + answerFileName));
                argument.copyedFiles.Add(new CopiedFile(argument.packagePath + @"\setup.ini", remotePath + @"\setup.ini"));


                string username = string.Empty;
                string password = string.Empty;
                RalmeNo.Deployment.CommonUtility.EncryptPassword encrypt = new RalmeNo.Deployment.CommonUtility.EncryptPassword();
                username = encrypt.EncryptBuiltInDBPassword(argument.userName);
                password = encrypt.EncryptBuiltInDBPassword(argument.password);
                string exeName = "AgentInstallation.exe";
                if (isServerCore)
                {
                    exeName = ServerCoreExeName;
                }
                argument.commandLine = "\"" + temppath + "\\" + exeName + "\" -DocAve6AgentInstallation \"" + argument.messageIP + "\" \"" + argument.messagePort + "\" \"" + temppath + "\\Data.cab\" \"" + temppath + "\\" + answerFileName + "\" \"" + username + "\" \"" + password + "\"";
                // Kept in the sendProduct field because ListenedWithSeveralIPs reads it when
                // rebuilding the command line for another address.
                sendProduct = CheckInstallationProductTypeAgent(product);
                argument.commandLine += " \"" + sendProduct + "\"";
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Start_Copy_File"));
                // On a failed copy the freshly created folder and share are removed before
                // returning, the same cleanup as the final steps below.
                if (!CopyFiles(argument, netShareName))
                {
                    StartProcessRemote(scope, string.Format("cmd /CRd/s/q \"{0}\"", temppath));
                    RemoveNetShare(scope, netShareName);
                    return;
                }
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Unzip_Files"));
                UnzipDocAveDat(remotePath, remotePath);

                ListenedWithSeveralIPs(scope,argument, localIps, temppath, answerFileName);
                WaitingForProcessEndedRemote(scope, exeName);
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Remove_Installation_Files"));
                StartProcessRemote(scope, string.Format("cmd /CRd/s/q \"{0}\"", temppath));
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Removing_NetShare"));
                RemoveNetShare(scope, netShareName);
                ShowInfo(RemoteCmdletBase.LogResource.GetString("End_Installation"));
            }
            catch (Exception ec)
            {
                if (ec.ToString().Contains("System.Runtime.InteropServices.COMException (0x800706BA): The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)"))
                {
                    ShowError("Cannot connect to the target host. Please make sure the Windows Firewall has been turned off.");
                }
                else
                {
                    ShowError(ec.ToString());
                }
            }
        }
        #endregion
        
        #region Confirm Password
        private bool ConfirmLocalPassword(Argument argument)
        {
            string[] userInfo = argument.userName.Split('\\');
            string username = userInfo[1];
            string domain = userInfo[0];
            IntPtr pTokenHandle;
            return LogonUser(username, domain, argument.password, (int)LogOnType.LOGON32_LOGON_NETWORK, (int)LogOnProvider.LOGON32_PROVIDER_DEFAULT, out pTokenHandle);
        }
        #endregion
        
        #region Other Private Process
        /// <summary>
        /// Waits while a local process with the fixed agent installer name exists, polling every 5
        /// seconds for at most 12 rounds, about 60 seconds.
        /// </summary>
        private void WaitingForInstallationEnded()
        {
            int iWaitingTime = 60000; //millisecond
            while (CheckIfInstallationProcessIsExistLocal())
            {
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Info_WaitExit"));
                System.Threading.Thread.Sleep(5000);

                iWaitingTime -= 5000;
                if (iWaitingTime / 5000 < 1)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Same 60 second bounded wait as WaitingForManagerInstallationEnded, but it goes through
        /// CheckIfInstallationProcessIsExistLocal(string), so an error while listing processes
        /// propagates to the caller.
        /// </summary>
        private void WaitingForInstallationEnded(string exeName)
        {
            string exeNameWithoutExe=Path.GetFileNameWithoutExtension(exeName);
            int iWaitingTime = 60000; //millisecond
            while (CheckIfInstallationProcessIsExistLocal(exeNameWithoutExe))
            {
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Info_WaitExit"));
                System.Threading.Thread.Sleep(5000);

                iWaitingTime -= 5000;
                if (iWaitingTime / 5000 < 1)//if wait 60 seconds,means this installation progress may be killed by file lock.
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Remote bounded wait that queries Win32_Process again every 5 seconds, up to 12 times.
        /// exeName must include the extension because remote process names do.
        /// </summary>
        private void WaitingForProcessEndedRemote(ManagementScope scope, string exeName)
        {
            int iWaitingTime = 60000; //millisecond
            while (CheckIfInstallationProcessIsExistRemote(scope, exeName))
            {
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Info_WaitExit"));
                System.Threading.Thread.Sleep(5000);

                iWaitingTime -= 5000;
                if (iWaitingTime / 5000 < 1)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Agent counterpart of ManagerListenedWithSeveralIPs with the same retry rule: it stops on
        /// success, when only one local address exists, or after the last entry of IPs. The command
        /// line it rebuilds must keep the layout RemoteHostOperate builds first.
        /// </summary>
        private void ListenedWithSeveralIPs(ManagementScope scope, Argument argument, List<string> IPs, string temppath, string answerFileName)
        {
            int IPsIndex = 0;
            if (hasMoreThanOneIP)
            {
                ShowWarning(RemoteCmdletBase.LogResource.GetString("Warning_More_Than_One_IP"));
            }
            
            while (true)
            {
                if (hasMoreThanOneIP)
                {
                    ShowWarning(string.Format(RemoteCmdletBase.LogResource.GetString("Warning_Try_To_Listen"),argument.messageIP));
                }

                StartProcessRemote(scope, argument.commandLine);
                ShowInfo(RemoteCmdletBase.LogResource.GetString("Start_Installation"));
                bool result= WaitConnection(argument.remoteHost);
                if (result || !hasMoreThanOneIP)
                {
                    break;
                }
                else
                {
                    string exeName = "AgentInstallation.exe";
                    if (isServerCore)
                    {
                        exeName = ServerCoreExeName;
                    }
                   

                    IPsIndex++;
                    if (IPsIndex >= IPs.Count)
                    {
                        break;
                    }
                    string username = string.Empty;
                    string password = string.Empty;
                    RalmeNo.Deployment.CommonUtility.EncryptPassword encrypt = new RalmeNo.Deployment.CommonUtility.EncryptPassword();
                    username = encrypt.EncryptBuiltInDBPassword(argument.userName);
                    password = encrypt.EncryptBuiltInDBPassword(argument.password);
                    argument.messageIP = IPs[IPsIndex];
                    argument.messagePort = SeizePort(argument.messageIP);
                    argument.commandLine = "\""+temppath+"\\"+exeName+"\" -DocAve6AgentInstallation \"" + argument.messageIP + "\" \"" + argument.messagePort + "\" \"" + temppath + "\\Data.cab\" \"" + temppath + "\\" + answerFileName + "\" \"" + username + "\" \"" + password + "\"";
                    argument.commandLine += " \"" + sendProduct + "\"";
                    
                }
            }

        }
        #endregion

        #region CheckFramework
        /// <summary>
        /// Only the "3.6" marker passes. "3.5" means installed without a service pack and gets its
        /// own message, while any other value, such as "none", gets the general requirement
        /// message. Both failing cases return false so callers stop before changing anything.
        /// </summary>
        private bool CheckNetFrameworkVersionAndShowMessage(string version)
        {
            if (!"3.6".Equals(version, StringComparison.OrdinalIgnoreCase))
            {
                if ("3.5".Equals(version, StringComparison.OrdinalIgnoreCase))
                {
                    ShowError(".NET Framework Version is 3.5,But Not SP1");
                }
                else
                {
                    ShowError("Please Install .NET Framework 3.5 SP1 or above (excluding .NET Framework 4.0)");
                }
                return false;
            }
            return true;
        }
        #endregion

        #region Check Server Core

        /// <summary>
        /// Reads InstallationType on the target and returns "SC" for Server Core and "NSC" for
        /// anything else, a missing value included. After any exception it returns "EX", having
        /// shown and logged the error; access denial is recognized by its exception text.
        /// </summary>
        public string CheckRemoteOSTypeRemote(Argument argument)
        {
           
            try
            {
                string installationType = GetRemoteReg(argument.remoteIP,argument.userName,argument.password, 2147483650, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", @"InstallationType");
                if (@"Server Core".Equals(installationType, StringComparison.OrdinalIgnoreCase))
                {
                    return "SC";
                }
                else
                {
                    return "NSC";
                }
            }
            catch (Exception ex)
            {
                if (ex.ToString().Contains("System.UnauthorizedAccessException: Access is denied. (Exception from HRESULT: 0x80070005 (E_ACCESSDENIED))"))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("ACCESS_DENIED"));
                }
                else
                {
                    ShowError(ex.ToString());
                }
                mLogger.Error(ex.ToString());
                return "EX";
            }
        }

        /// <summary>
        /// Local check through RegistryWrapper: true only on a case-insensitive "Server Core"
        /// match; an exception is logged and treated as not Server Core.
        /// </summary>
        public bool CheckRemoteOSTypeLocal()
        {
            try{
                RalmeNo.Deployment.CommonUtility.RegistryWrapper registry= RalmeNo.Deployment.CommonUtility.RegistryWrapper.GetInstance();
                string installationType= registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", @"InstallationType");
                if (@"Server Core".Equals(installationType, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ec)
            {
                mLogger.Error(ec.ToString());
                return false;
            }
        }

        /// <summary>
        /// Passes only when the target OS type matches the isServerCore setting: a Server Core
        /// target needs isServerCore true, and any other target needs it false. For "EX" an error
        /// was already shown, so it simply returns false.
        /// </summary>
        public bool CheckIsServerCoreRemote(Argument argument)
        {
            string remoteServerCore = CheckRemoteOSTypeRemote(argument);
            if (remoteServerCore.Equals("EX"))
            {
                return false;
            }
            if (isServerCore)
            {
                if (remoteServerCore.Equals("NSC"))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("This_OS_Not_ServerCore"));
                    return false;
                }
            }
            else
            {
                if (remoteServerCore.Equals("SC"))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("This_OS_Is_ServerCore"));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Local counterpart; a registry read failure counts as not Server Core, so with
        /// isServerCore set it fails with the not-Server-Core message.
        /// </summary>
        public bool CheckIsServerCoreLocal()
        {
            bool isLocalServerCore= CheckRemoteOSTypeLocal();
            if (isServerCore)
            {
                if (!isLocalServerCore)
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("This_OS_Not_ServerCore"));
                    return false;
                }
            }
            else
            {
                if (isLocalServerCore)
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("This_OS_Is_ServerCore"));
                    return false;
                }
            }
            return true;
        }

        #endregion
        
        #region IPv6
        /// <summary>
        /// Resolves a host name or address literal with Dns.GetHostAddresses and returns the first
        /// result of the ipMode family in text form. When none matches, it throws with an IPv4- or
        /// IPv6-specific message; resolution errors from Dns propagate.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("FxCopCustomRules", "C100007:SpellCheckStringValues", Justification = "IPV4、IPV6")]
        public string GetIPFromHostNameOrIP(string hostNameOrAddress)
        {
            foreach (IPAddress hostAddress in Dns.GetHostAddresses(hostNameOrAddress))
            {
                if (hostAddress.AddressFamily == ipMode)
                {
                    return hostAddress.ToString();
                }
            }
            if (ipMode != AddressFamily.InterNetworkV6)
            {
                throw new Exception(string.Format(RemoteCmdletBase.LogResource.GetString("Error_IPv4_Host"), hostNameOrAddress));
            }
            else
            {
                throw new Exception(string.Format(RemoteCmdletBase.LogResource.GetString("Error_IPv6_Host"), hostNameOrAddress));
            }
        }

        #endregion

        #region Assemble Command Parameters
        /// <summary>
        /// Builds " -key value" for each entry, so a non-empty table gives a string that starts
        /// with a space and can be appended directly after an executable path. Spaces in values are
        /// replaced by a marker so each value stays one token; for example Path = "C:\Program
        /// Files" becomes " -Path C:\Program###&lt;&lt;&lt;Files". Hashtable order is not defined,
        /// so the order of entries can differ between runs, and an empty table gives an empty
        /// string.
        /// </summary>
        public string AssembleCommandParameters(Hashtable tblParas)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (object key in tblParas.Keys)
            {
                sb.Append(" -").Append(key.ToString()).Append(" ").Append(ChangeKeyValue(tblParas[key].ToString()));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Replaces every space with the literal marker ###&lt;&lt;&lt;; all other characters,
        /// quotes included, are kept as they are.
        /// </summary>
        private string ChangeKeyValue(string value)
        {
            if (value.Contains(" "))
            {
                value = value.Replace(" ", "###<<<");
            }
            return value;
        }
        #endregion
        
        #region Check Argument
        public bool CheckManagerArgument(string host, string username, string password, string websiteport,
                                        string controlServiceDBConfigUseWindows, string controlDBUsername, string controlDBPassword,
                                        string mediaServicePort, string mediaServiceDataPort, string mediaControlServicePort,
                                        string reportServicePort, string reportControlServicePort,
                                        string reportServiceDBConfigUseWindows, string reportDBUsername, string reportDBPassword,
                                        string auditorDBConfigUseWindows, string auditorDBUsername, string auditorDBPassword,
                                        string useAuditorFailOverDB, string auditorFailOverDB, string useControlServiceFailDB,
                                        string controlServiceFailDB, string useReportFailOverDB, string reportFailOverDB)
        {
            RalmeNo.Deployment.CommonUtility.StringVerification sv = new RalmeNo.Deployment.CommonUtility.StringVerification();
            if (!product.Equals("DocAve", StringComparison.OrdinalIgnoreCase) && !product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase) && !product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
            {
                ShowError(RemoteCmdletBase.LogResource.GetString("ProductType_Wrong"));
                return false;
            }
            // The backslash is required because ConfirmLocalPassword and StartProcessByLogonUser
            // split the name into domain and user at it.
            if (!username.Contains(@"\"))
            {
                ShowError(RemoteCmdletBase.LogResource.GetString("Username_Format_Error"));
                return false;
            }
            if (!TestConnection(host))
            {
                ShowError(string.Format(RemoteCmdletBase.LogResource.GetString("Can_Not_Connect"), host));
                return false;
            }
            if (!string.IsNullOrEmpty(websiteport))
            {
                if (!sv.ValidatePort(websiteport))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Port_Format_Error"));
                    return false;
                }
            }
            // Any non-empty flag value makes both the DB user name and the password required.
            if (!string.IsNullOrEmpty(controlServiceDBConfigUseWindows))
            {
                if (string.IsNullOrEmpty(controlDBUsername))
                {
                    ShowError("Control DB Username can not Empty");
                    return false;
                }
                if (string.IsNullOrEmpty(controlDBPassword))
                {
                    ShowError("Control DB Password can not Empty");
                    return false;
                }
            }
            
            if (!string.IsNullOrEmpty(mediaServicePort))
            {
                if (!sv.ValidatePort(mediaServicePort))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Port_Format_Error"));
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(mediaServiceDataPort))
            {
                if (!sv.ValidatePort(mediaServiceDataPort))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Port_Format_Error"));
                    return false;
                }
            }
            
            if (!string.IsNullOrEmpty(mediaControlServicePort))
            {
                if (!sv.ValidatePort(mediaControlServicePort))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Port_Format_Error"));
                    return false;
                }
            }
            
            if (!string.IsNullOrEmpty(reportServicePort))
            {
                if (!sv.ValidatePort(reportServicePort))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Port_Format_Error"));
                    return false;
                }
            }
            
            if (!string.IsNullOrEmpty(reportControlServicePort))
            {
                if (!sv.ValidatePort(reportControlServicePort))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Port_Format_Error"));
                    return false;
                }
            }
            
            if (!string.IsNullOrEmpty(reportServiceDBConfigUseWindows))
            {
                if (string.IsNullOrEmpty(reportDBUsername))
                {
                    ShowError("Report DB Username can not Empty");
                    return false;
                }
                if (string.IsNullOrEmpty(reportDBPassword))
                {
                    ShowError("Report DB Password can not Empty");
                    return false;
                }
            }
            
            if (!string.IsNullOrEmpty(auditorDBConfigUseWindows))
            {
                if (string.IsNullOrEmpty(auditorDBUsername))
                {
                    ShowError("Auditor DB Username can not Empty");
                    return false;
                }
                if (string.IsNullOrEmpty(auditorDBPassword))
                {
                    ShowError("Auditor DB Password can not Empty");
                    return false;
                }
            }
            // A failover DB name is required only when its flag equals "true", ignoring case.
            if (!string.IsNullOrEmpty(useAuditorFailOverDB) && useAuditorFailOverDB.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(auditorFailOverDB))
                {
                    ShowError("Auditor FailOver DB can not Empty");
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(useControlServiceFailDB) && useControlServiceFailDB.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(controlServiceFailDB))
                {
                    ShowError("Control Service FailOver DB can not Empty");
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(useReportFailOverDB) && useReportFailOverDB.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(reportFailOverDB))
                {
                    ShowError("Report FailOver DB can not Empty");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves this machine's own host name and keeps the addresses of the ipMode family in
        /// the order DNS returns them; the first entry is the one the install operations try first.
        /// It throws when none match, so callers can index [0] without checking the count.
        /// </summary>
        public List<string> GetLocalIPs()
        {
            List<string> ips = new List<string>();
            foreach (IPAddress hostAddress in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (hostAddress.AddressFamily == ipMode)
                {
                    ips.Add(hostAddress.ToString());
                }
            }
            if (ips.Count < 1)
            {
                throw new Exception("Get Local IP failed.");
            }
            return ips;
        }

        /// <summary>
        /// Agent-side validation that starts with the same product and user name checks as
        /// CheckManagerArgument. A Passphrase is required whenever ControlServiceAddress is given,
        /// and ports are checked only when supplied. The ping test runs last, so the quick checks
        /// fail first.
        /// </summary>
        public bool CheckArgument(string Host, string UserName, string PassWord, string ControlServiceAddress, string ControlServicePort, string AgentPort, string Passphrase)
        {
            RalmeNo.Deployment.CommonUtility.StringVerification sv = new RalmeNo.Deployment.CommonUtility.StringVerification();
            if (!product.Equals("DocAve", StringComparison.OrdinalIgnoreCase) && !product.Equals("GaldaLor", StringComparison.OrdinalIgnoreCase) && !product.Equals("IBM", StringComparison.OrdinalIgnoreCase))
            {
                ShowError(RemoteCmdletBase.LogResource.GetString("ProductType_Wrong"));
                return false;
            }
            if (!UserName.Contains(@"\"))
            {
                ShowError(RemoteCmdletBase.LogResource.GetString("Username_Format_Error"));
                return false;
            }
            if (!string.IsNullOrEmpty(ControlServiceAddress))
            {
                if (string.IsNullOrEmpty(Passphrase))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Passphrase_Is_Empty"));
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(ControlServicePort))
            {
                if (!sv.ValidatePort(ControlServicePort))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Port_Format_Error"));
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(AgentPort))
            {
                if (!sv.ValidatePort(AgentPort))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Port_Format_Error"));
                    return false;
                }
            }
            if (!TestConnection(Host))
            {
                ShowError(string.Format(RemoteCmdletBase.LogResource.GetString("Can_Not_Connect"), Host));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends one ICMP echo with a 10 second timeout. Any status other than success returns
        /// false, and an exception, for example for an unresolvable name, is logged and also
        /// returns false.
        /// </summary>
        public bool TestConnection(string host)
        {
            try
            {
                System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingReply pk = ping.Send(host, 10000);
                if (pk.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    return true;
                }
            }
            catch (Exception ec)
            {
                mLogger.Error(string.Format(RemoteCmdletBase.LogResource.GetString("Can_Not_Connect"), ec));
            }
            return false;
        }
        #endregion
        
        #region Common Start Process
        /// <summary>
        /// The shorter overloads pass empty strings for exePath and args.
        /// </summary>
        protected void CommonStartProcess(Argument argument)
        {
            CommonStartProcess(argument, "", "");
        }
        protected void CommonStartProcess(Argument argument, string args)
        {
            CommonStartProcess(argument, "", args);
        }
        /// <summary>
        /// Entry point for every operation. It refreshes LocalIPs, builds a root\CIMV2 WMI scope
        /// with the supplied credentials and treats the target as local when remoteIP exactly
        /// matches one of the local address strings. Local targets get the Server Core and password
        /// checks and then the Local* operations; remote targets get only the Server Core check and
        /// the Remote* operations with the scope. startType values not listed in the switches do
        /// nothing.
        /// </summary>
        protected void CommonStartProcess(Argument argument, string exePath, string args)
        {
            LocalIPs = GetLocalIPs();
            ConnectionOptions conn = new ConnectionOptions();
            conn.Username = argument.userName;
            conn.Password = argument.password;
            ManagementScope mngScope =
                new ManagementScope(@"\\" + argument.remoteIP + @"\root\CIMV2", conn);

            // Plain string comparison: remoteIP must be in the same family and text form that
            // GetLocalIPs returns to count as local.
            if (LocalIPs.Contains(argument.remoteIP))//local host
            {
                if (!CheckIsServerCoreLocal())
                {
                    return;
                }
                // Only the local branch tests the password up front; remote targets are checked
                // implicitly when the first WMI call connects.
                if (!ConfirmLocalPassword(argument))
                {
                    ShowError(RemoteCmdletBase.LogResource.GetString("Check_Password"));
                    return;
                }
                switch (argument.startType)
                {
                    case CommandType.InstallAgent:
                        {
                            LocalHostOperate(argument);
                            break;
                        }
                    case CommandType.InstallManager:
                        {
                            ManagerLocalHostOperate(argument);
                            break;
                        }
                    case CommandType.CheckAgentEnvironment:
                    case CommandType.CheckManagerEnvironment:
                        {
                            CheckLocalHostOperate(argument, exePath, args);
                            break;
                        }
                    case CommandType.GetAgentConfig:
                    case CommandType.ConfigAgentConfig:
                    case CommandType.VerifyAgentConfig:
                        {
                            ConfigAgentLocalHostOperate(argument, args);
                            break;
                        }
                    case CommandType.GetManagerConfig:
                    case CommandType.ConfigManagerConfig:
                    case CommandType.VerifyManagerConfig:
                        {
                            ConfigManagerLocalHostOperate(argument, args);
                            break;
                        }
                }
            }
            else
            {
                if (!CheckIsServerCoreRemote(argument))
                {
                    return;
                }
                switch (argument.startType)
                {
                    case CommandType.InstallAgent:
                        {
                            RemoteHostOperate(argument, mngScope);
                            break;
                        }
                    case CommandType.InstallManager:
                        {
                            ManagerRemoteHostOperate(argument, mngScope);
                            break;
                        }
                    case CommandType.CheckAgentEnvironment:
                    case CommandType.CheckManagerEnvironment:
                        {
                            CheckRemoteHostOperate(argument, mngScope, exePath, args);
                            break;
                        }
                    case CommandType.GetAgentConfig:
                    case CommandType.ConfigAgentConfig:
                    case CommandType.VerifyAgentConfig:
                        {
                            ConfigAgentRemoteHostOperate(argument, mngScope, args);
                            break;
                        }
                    case CommandType.GetManagerConfig:
                    case CommandType.ConfigManagerConfig:
                    case CommandType.VerifyManagerConfig:
                        {
                            ConfigManagerRemoteHostOperate(argument, mngScope, args);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Maps the product name, upper-cased so that case does not matter, to the code appended as
        /// the last quoted installer argument; a name matching neither case keeps the default "11".
        /// </summary>
        public string CheckInstallationProductTypeManager(string product)
        {
            string send = "11";
            switch (product.ToUpper())
            {
                case "GALDALOR":
                    send = "21";
                    break;
                case "IBM":
                    send = "41";
                    break;
            }
            return send;
        }

        /// <summary>
        /// Agent-side mapping with the same rules as CheckInstallationProductTypeManager; a name
        /// matching neither case keeps the default "10".
        /// </summary>
        public string CheckInstallationProductTypeAgent(string product)
        {
            string send = "10";
            switch (product.ToUpper())
            {
                case "GALDALOR":
                    send = "20";
                    break;
                case "IBM":
                    send = "40";
                    break;
            }
            return send;
        }
        #endregion
        
        #region Private Parameters
        /// <summary>
        /// Set to true by the remote install operations when several local addresses exist; nothing
        /// in this class clears it, so it stays true for later operations on the same instance.
        /// </summary>
        private bool hasMoreThanOneIP;
        private Logger mLogger = Logger.GetInstance(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Product code shared between the remote install operations and their retry loops; empty
        /// until one of them sets it.
        /// </summary>
        private string sendProduct=string.Empty;
        /// <summary>
        /// Uninstall keys read through Registry.LocalMachine locally and StdRegProv remotely; the
        /// SMSP variants apply to two of the product names and the plain ones to every other.
        /// </summary>
        private readonly string AgentRegistryPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\DocAve6Agent";
        private readonly string SMSPAgentRegistryPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\SMSP7Agent";
        /// <summary>
        /// Name of the registry value that holds the install folder; its presence alone marks an
        /// installation, and its content is the base of the Uninstall tool path.
        /// </summary>
        private readonly string AgentAndManagerRegistryKeyName = "InstalledLocation";
        private readonly string ManagerRegistryPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\DocAve6Manager";
        private readonly string SMSPManagerRegistryPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\SMSP7Manager";

        /// <summary>
        /// Single executable used in place of every installer and tool name when isServerCore is
        /// set.
        /// </summary>
        private readonly string ServerCoreExeName = "CommonDeploymentWindowsServerCore.exe";
        private AddressFamily _ipMode = AddressFamily.InterNetwork;
        /// <summary>
        /// Filled by CommonStartProcess with the current local addresses to decide between local
        /// and remote operation.
        /// </summary>
        private List<string> LocalIPs = new List<string>();
        #endregion
    }
}
