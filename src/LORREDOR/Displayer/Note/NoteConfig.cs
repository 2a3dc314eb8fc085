using System;
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Note
{
    /// <summary>
    /// Configuration of the notes, read from Resources "Config/NoteConfig".
    /// </summary>
    [Serializable]
    [XmlRoot("NoteConfig")]
    public class NoteConfig
    {
    }
}
