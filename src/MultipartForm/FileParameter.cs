namespace MultipartForm
{
    /// <summary>
    /// A file part: raw bytes, with the name sent as the filename attribute.
    /// </summary>
    public class FileParameter
    {
        public byte[] File { get; }
        public string FileName { get; }

        public FileParameter(byte[] file, string fileName)
        {
            File = file;
            FileName = fileName;
        }
    }
}
