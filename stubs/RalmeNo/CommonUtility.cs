// Stand-in for the maker's library RalmeNo.Deployment.CommonUtility: only the members the module
// calls.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using RalmeNo.GCommon.Utility.Cryptography;

namespace RalmeNo.Deployment.CommonUtility
{
    public class EncryptPassword
    {
        private const string BuiltInKey = "RalmeNo.Deployment built-in database key";

        /// <summary>
        /// Encrypts the text with the built-in key and gives it as Base64: AES in FIPS mode,
        /// Triple DES otherwise.
        /// </summary>
        public string EncryptBuiltInDBPassword(string text)
        {
            using (SymmetricAlgorithm cipher = CryptographyManagement.CryptoMode == CryptoMode.Fips ? Aes.Create() : TripleDES.Create())
            {
                byte[] keyHash = SHA256.HashData(Encoding.UTF8.GetBytes(BuiltInKey));
                cipher.Key = keyHash.AsSpan(0, cipher.KeySize / 8).ToArray();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(cipher.EncryptCbc(plain, keyHash.AsSpan(keyHash.Length - cipher.BlockSize / 8)));
            }
        }
    }

    public class StringVerification
    {
        /// <summary>
        /// A Windows account given as domain\user, with both parts present.
        /// </summary>
        public bool ValidateWAUsernameFormat(string username)
        {
            string[] parts = username.Split('\\');
            return parts.Length == 2 && parts[0].Trim().Length > 0 && parts[1].Trim().Length > 0;
        }

        /// <summary>
        /// A whole number from 1 to 65535.
        /// </summary>
        public bool ValidatePort(string port)
        {
            int value;
            return int.TryParse(port, out value) && value >= 1 && value <= 65535;
        }

        /// <summary>
        /// The folder of the file path is a valid folder that exists.
        /// </summary>
        public bool VerifyDirectory(string filePath)
        {
            try
            {
                string directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
                return !string.IsNullOrEmpty(directory) && Directory.Exists(directory);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class RegistryWrapper
    {
        private static readonly RegistryWrapper instance = new RegistryWrapper();

        public static RegistryWrapper GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The value under a full key path such as HKEY_LOCAL_MACHINE\SOFTWARE\..., or null where
        /// there is none.
        /// </summary>
        public string GetValue(string fullKeyPath, string valueName)
        {
            object value = Registry.GetValue(fullKeyPath, valueName, null);
            return value == null ? null : value.ToString();
        }
    }
}
