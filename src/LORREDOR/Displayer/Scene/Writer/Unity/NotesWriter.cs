/*
 * Writes the notes section: the show flag, the highest note internal id, and a copy of each kept
 * note's model with its current world position. When a data serializer is given, it receives the
 * same list before the XML is written. With no note manager, nothing is written and the call
 * returns true.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using LORREDOR.Displayer.Note;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class NotesWriter : ISceneWriterComponent
    {
        public bool Write(XmlWriter writer, DataSerializer dataSerializer = null)
        {
            HUDNoteV2Manager noteManager = HUDNoteV2Manager.Instance;
            if (noteManager == null)
            {
                return true;
            }

            DocumentNotes documentNotes = new DocumentNotes();
            documentNotes.showNotes = noteManager.ShowNotes;
            documentNotes.maxInternalId = noteManager.MaxNoteInternalId.ToString();

            foreach (HUDNoteV2 note in noteManager.GetAllNotes())
            {
                Node parentNode = note.Model.ParentNode;
                // Notes that are deleted, or whose parent node is missing or deleted, are left
                // out, so only notes attached to a live node are saved.
                if (note.IsDeleted || parentNode == null || parentNode.IsDeleted)
                {
                    continue;
                }
                NoteModel model = new NoteModel();
                // Copying into a new model means the position set below goes on the copy, not on
                // the note's own model.
                model.CopyFrom(note.Model);
                model.WorldPosition = note.WorldPosition;
                documentNotes.list.Add(model);
            }

            if (dataSerializer != null)
            {
                // In SaveGuideline mode, SceneWriter.WriteData later replaces this list with its
                // own selection of notes.
                dataSerializer.Notes = documentNotes.list;
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentNotes));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                serializer.Serialize(writer, documentNotes, ns);
            }
            catch (Exception e)
            {
                Logger.LogError("Error in " + nameof(NotesWriter) + " :\n" + e);
                return false;
            }
            return true;
        }
    }
}
