/*
 * Deserializes the imported-documents section and registers each 2D guideline entry with the scene
 * manager under its external id and index. Entries of any other format, or with no document, are
 * logged as warnings and skipped rather than failing the read. Any exception is logged and makes
 * Read return false.
 */
using System;
using System.Xml.Serialization;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    public class ImportedDocumentsReader : ISceneReaderComponent
    {
        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                var importedDocuments = new XmlSerializer(typeof(ImportedDocuments)).Deserialize(sceneDocument.Reader) as ImportedDocuments;
                // A section that does not deserialize to this type, or has no list, means there is
                // nothing to import and counts as success.
                if (importedDocuments?.list == null)
                {
                    return true;
                }

                foreach (ImportedDocument importedDocument in importedDocuments.list)
                {
                    if (importedDocument.format != ImportedDocument.DocumentFormat.Guideline2D || importedDocument.document == null)
                    {
                        Logger.LogWarning("Imported document " + importedDocument.externalId + " is not a 2D guideline, it is ignored\n");
                        continue;
                    }
                    SceneManager.GetInstance().AddGuideline2dDocument(importedDocument.externalId, importedDocument.index, importedDocument.document);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in ImportedDocumentsReader :\n" + e);
                return false;
            }

            return true;
        }
    }
}
