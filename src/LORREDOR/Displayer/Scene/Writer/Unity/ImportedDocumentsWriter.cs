/*
 * Writes an ImportedDocuments element listing each Guideline2D document that is marked for saving
 * and still used by a non-deleted G2dItem in the scene. Documents and items are matched by their
 * external id and index pair. With no documents, no G2dItems or no match, nothing is written and
 * the call still returns true. Any exception is logged and yields false.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Resources;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class ImportedDocumentsWriter : ISceneWriterComponent
    {
        public bool Write(XmlWriter writer, DataSerializer dataSerializer = null)
        {
            try
            {
                var idsDocuments = SceneManager.GetInstance().GetAllGuideline2dDocuments();
                if (idsDocuments.Count > 0)
                {
                    var g2DItems = UnityEngine.Object.FindObjectsOfType(typeof(G2dItem));
                    if (g2DItems != null && g2DItems.Length > 0)
                    {
                        // Holds the distinct (externalId, index) pairs of non-deleted items. The
                        // Contains check relies on G2dExternalIdInfo equality, so two items with
                        // the same pair add one entry.
                        List<SceneManager.G2dExternalIdInfo> idsOfG2dItemsInScene = new List<SceneManager.G2dExternalIdInfo>();
                        for (int i = 0; i < g2DItems.Length; i++)
                        {
                            var g2DItem = g2DItems[i] as G2dItem;
                            if (g2DItem != null && !g2DItem.IsDeleted)
                            {
                                var externalId = (g2DItem.Model as G2dItemModel).ExternalId;
                                var index = (g2DItem.Model as G2dItemModel).Index;
                                var itemInfo = new SceneManager.G2dExternalIdInfo(externalId, index);
                                if (!idsOfG2dItemsInScene.Contains(itemInfo))
                                {
                                    idsOfG2dItemsInScene.Add(itemInfo);
                                }
                            }
                        }

                        var importedDocuments = new ImportedDocuments();
                        var idEnumerator = idsDocuments.GetEnumerator();
                        while (idEnumerator.MoveNext())
                        {
                            var importedDoc = idEnumerator.Current;
                            var documentIdInfo = importedDoc.Key;
                            var documentResource = importedDoc.Value;
                            // Example: a document keyed (A, 0) is kept only if an item with
                            // external id A and index 0 exists and its resource has
                            // saveInSceneDocument set. An item with (A, 1) alone does not match
                            // it.
                            if (documentResource.saveInSceneDocument && idsOfG2dItemsInScene.Contains(documentIdInfo))
                            {
                                // The resource's document node is stored as it is, tagged with the
                                // Guideline2D format and the pair's index.
                                importedDocuments.list.Add(new ImportedDocument(documentIdInfo.externalId, ImportedDocument.DocumentFormat.Guideline2D, documentResource.documentNode, documentIdInfo.index));
                            }
                        }

                        if (importedDocuments.list != null && importedDocuments.list.Count > 0)
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(ImportedDocuments));
                            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                            ns.Add("", "");
                            serializer.Serialize(writer, importedDocuments, ns);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in " + nameof(ImportedDocumentsWriter) + " :\n" + e);
                return false;
            }
            return true;
        }
    }
}
