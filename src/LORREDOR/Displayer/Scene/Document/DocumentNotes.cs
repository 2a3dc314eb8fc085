/*
 * XML <notes> element holding a show flag, the highest note id as text, and the notes under
 * <list><note>.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using LORREDOR.Displayer.Note;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("notes")]
    public class DocumentNotes
    {
        [XmlAttribute]
        public bool showNotes = true;

        [XmlAttribute]
        public string maxInternalId;

        [XmlArray("list")]
        [XmlArrayItem("note")]
        public List<NoteModel> list = new List<NoteModel>();

        /// <summary>
        /// Gives 0 when maxInternalId is missing or not an integer.
        /// </summary>
        [XmlIgnore]
        public int MaxInternalId { get { int.TryParse(maxInternalId, out int id); return id; } }
    }
}
