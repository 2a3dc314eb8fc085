/*
 * Reference-counted holder of a G2d document's XML node, plus a flag for saving it in the scene
 * document that defaults to true.
 */
using System.Xml;
using UnityEngine;

namespace LORREDOR.Displayer.Resources
{
    public class G2dDocumentResource : ReferencedResource
    {
        public XmlNode documentNode;
        public bool saveInSceneDocument;

        public G2dDocumentResource(XmlNode documentNode)
        {
            this.documentNode = documentNode;
            this.saveInSceneDocument = true;
        }

        public G2dDocumentResource(XmlNode documentNode, bool saveInSceneDocument)
        {
            this.documentNode = documentNode;
            this.saveInSceneDocument = saveInSceneDocument;
        }

        protected override void Destroy()
        {
            // Reached when the last reference is removed; dropping the node is the only cleanup.
            Logger.Log("Destroy G2d document node\n");
            documentNode = null;
        }
    }
}
