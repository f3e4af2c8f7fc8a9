// Stand-in for the maker's library RalmeNo.GCommon.Utility.Cryptography: only the members the
// module calls.
using System;
using Microsoft.Win32;

namespace RalmeNo.GCommon.Utility.Cryptography
{
    public enum CryptoMode
    {
        Default,
        Fips
    }

    /// <summary>
    /// The mode the module's encryption follows, set once per command from the machine's policy.
    /// </summary>
    public static class CryptographyManagement
    {
        public static CryptoMode CryptoMode { get; set; }
    }

    public static class FipsModeUtil
    {
        private const string FipsPolicyKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy";

        /// <summary>
        /// Fips where the machine's FIPS policy is enabled; the default mode otherwise, also where
        /// the machine has no registry.
        /// </summary>
        public static CryptoMode GetCryptoModeFromRegistry()
        {
            try
            {
                object enabled = Registry.GetValue(FipsPolicyKey, "Enabled", null);
                return enabled != null && Convert.ToInt32(enabled) != 0 ? CryptoMode.Fips : CryptoMode.Default;
            }
            catch (PlatformNotSupportedException)
            {
                return CryptoMode.Default;
            }
        }
    }
}
