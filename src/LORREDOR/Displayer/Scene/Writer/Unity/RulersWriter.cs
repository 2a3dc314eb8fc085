/*
 * Writes the rulers section from the static ruler registry. It records the show flag, the highest
 * ruler id, and each non-deleted ruler in id order with its two end points. Each point keeps its
 * parent node's id (-1 when there is none) and its world position. Points of measure-drawing
 * rulers also carry the approximate normal, the local offset and a copy of the surface normals. A
 * serialization exception is logged and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class RulersWriter : ISceneWriterComponent
    {
        public bool Write(XmlWriter writer, DataSerializer dataSerializer = null)
        {
            DocumentRulers documentRulers = new DocumentRulers();
            documentRulers.showRulers = HUDRuler.ShowRulers;
            documentRulers.maxInternalId = HUDRuler.MaxRulerInternalId.ToString();

            // Sorting by id gives a fixed order in the file; rulers with ids 7, 2, 5 are written
            // as 2, 5, 7.
            foreach (HUDRuler ruler in HUDRuler.GetAll().Where(r => !r.IsDeleted).OrderBy(r => r.Id))
            {
                DocumentRulers.Ruler doc = new DocumentRulers.Ruler();
                doc.internalId = ruler.Id;
                doc.start = ToPoint(ruler.StartPoint, ruler.IsMeasureDrawing);
                doc.end = ToPoint(ruler.EndPoint, ruler.IsMeasureDrawing);
                documentRulers.list.Add(doc);
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentRulers));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                serializer.Serialize(writer, documentRulers, ns);
            }
            catch (Exception e)
            {
                Logger.LogError("Error in " + nameof(RulersWriter) + " :\n" + e);
                return false;
            }
            return true;
        }

        private static DocumentRulers.Point ToPoint(HUDRuler.RulerPoint rulerPoint, bool isMeasureDrawing)
        {
            DocumentRulers.Point point = new DocumentRulers.Point();
            Node parentNode = rulerPoint.ParentNode;
            // -1 marks a point that is not attached to any node.
            point.parentId = parentNode != null ? parentNode.m_id : -1;
            point.wPosition = rulerPoint.Position;
            if (isMeasureDrawing)
            {
                point.measureDrawingInfo = new DocumentRulers.MeasureDrawingInfo();
                point.measureDrawingInfo.approxNormal = rulerPoint.approxSurfaceNormal;
                point.measureDrawingInfo.offset = rulerPoint.measureDrawingLocalOffset;
                // The normals are copied into a new list so the saved data does not share the
                // ruler's own list; null stays null.
                point.measureDrawingInfo.surfaceNormals = rulerPoint.surfaceNormals != null ? new List<UnityEngine.Vector3>(rulerPoint.surfaceNormals) : null;
            }
            return point;
        }
    }
}
