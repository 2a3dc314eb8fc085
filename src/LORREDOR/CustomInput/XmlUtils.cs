using System.IO;
using System.Xml.Serialization;

namespace LORREDOR.CustomInput
{
    public static class XmlUtils
    {
        /// <summary>
        /// Write an object as xml to the given file, creating its folder.
        /// </summary>
        public static void Serialize(object data, string path)
        {
            // A bare file name has no folder part, so a folder is created only when one is given.
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            XmlSerializer serializer = new XmlSerializer(data.GetType());
            // StreamWriter replaces any existing file at the path.
            using (StreamWriter writer = new StreamWriter(path))
            {
                serializer.Serialize(writer, data);
            }
        }
    }
}
