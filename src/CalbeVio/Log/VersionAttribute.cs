/*
 * Attribute that holds a revision number cut out of a keyword string such as $Revision: 15184 $;
 * Logger.GetPrefix reads it through ToString when it builds its prefix.
 */
using System.ComponentModel;

using System.Diagnostics.CodeAnalysis;
using FM = System.Diagnostics.FileVersionInfo;
using NAssembly = System.Reflection.Assembly;

namespace CalbeVio.Log
{
    public class VersionAttribute : DescriptionAttribute
    {
        private readonly string mVersion;

        /// <summary>
        /// eg.: $Revision: 15184 $，会自动截取出15184
        /// </summary>
        /// <param name="ver">eg.: $Revision: 15184 $</param>
        [SuppressMessage("FxCopCustomRules", "C100013:DoNotMissExceptionHandlingInCatchBlocks", Justification = "all exceptions in this method will be caught.")]
        public VersionAttribute(string ver)
        {
            // eg.: $Revision: 15184 $
            try
            {
                // Drops the 11 characters of "$Revision: " and the trailing " $": for "$Revision:
                // 15184 $" (18 characters) it takes 5 characters from index 11, giving 15184. A
                // null string or one shorter than 13 characters throws here and falls back to 0.0.
                mVersion = ver.Substring(11, ver.Length - 13);
            }
            catch
            {
                mVersion = "0.0";
            }
        }

        /// <summary>
        /// 覆盖Object.ToString()
        /// </summary>
        public override string ToString()
        {
            return mVersion;
        }
    }

}
