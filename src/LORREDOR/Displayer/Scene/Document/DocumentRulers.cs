/*
 * XML <rulers> element holding a show flag, the highest ruler id as text, and rulers whose two end
 * points carry a parent id, a world position and drawing data.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("rulers")]
    public class DocumentRulers
    {
        [XmlAttribute]
        public bool showRulers = true;

        [XmlAttribute]
        public string maxInternalId;

        [XmlArray("list")]
        [XmlArrayItem("ruler")]
        public List<Ruler> list = new List<Ruler>();

        /// <summary>
        /// Gives 0 when maxInternalId is missing or not an integer.
        /// </summary>
        [XmlIgnore]
        public int MaxInternalId { get { int.TryParse(maxInternalId, out int id); return id; } }

        public class Ruler
        {
            [XmlAttribute]
            public int internalId;
            public Point start;
            public Point end;
        }

        public class Point
        {
            /// <summary>
            /// Stays -1 when the attribute is absent.
            /// </summary>
            [XmlAttribute]
            public int parentId = -1;
            public Vector3 wPosition;
            public MeasureDrawingInfo measureDrawingInfo;
        }

        public class MeasureDrawingInfo
        {
            public Vector3 approxNormal;
            public Vector3 offset;
            public List<Vector3> surfaceNormals;
        }
    }
}
