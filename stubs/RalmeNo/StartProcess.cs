// Stand-in for the maker's library RalmeNo.Deployment.Common: only the members the module calls.
using System;
using System.Diagnostics;

namespace RalmeNo.Deployment.Common.Business.AgentInstall
{
    /// <summary>
    /// Runs a program as the given Windows user.
    /// </summary>
    public class StartProcess
    {
        private readonly string domain;
        private readonly string user;
        private readonly string password;
        private readonly string workingDirectory;
        private readonly string loadUserProfile;

        public StartProcess(string domain, string user, string password, string workingDirectory, string loadUserProfile)
        {
            this.domain = domain;
            this.user = user;
            this.password = password;
            this.workingDirectory = workingDirectory;
            this.loadUserProfile = loadUserProfile;
        }

        public Process Start(string path, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(path, arguments);
            info.UseShellExecute = false;
            info.Domain = domain;
            info.UserName = user;
            info.PasswordInClearText = password;
            info.WorkingDirectory = workingDirectory;
            info.LoadUserProfile = "true".Equals(loadUserProfile, StringComparison.OrdinalIgnoreCase);
            return Process.Start(info);
        }
    }
}

namespace RalmeNo.Deployment.Common.Model.EnumType
{
    public enum LogOnType
    {
        LOGON32_LOGON_NETWORK = 3
    }

    public enum LogOnProvider
    {
        LOGON32_PROVIDER_DEFAULT = 0
    }
}
