/*
 * Pairs a source file name with a destination file name for one copy; both start as string.Empty,
 * and the two-argument constructor sets them through the properties.
 */
namespace CalbeVio
{
    public class CopiedFile
    {
        public string sourceFileName
        {
            get { return _sourceFileName; }
            set { _sourceFileName = value; }
        }

        public string destFileName
        {
            get { return _destFileName; }
            set { _destFileName = value; }
        }

        private string _sourceFileName = string.Empty;
        private string _destFileName = string.Empty;

        public CopiedFile()
        {
        }

        public CopiedFile(string sourceFileName, string destFileName)
        {
            this.sourceFileName = sourceFileName;
            this.destFileName = destFileName;
        }
    }
}
