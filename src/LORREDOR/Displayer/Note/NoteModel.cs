/*
 * Holds the data of a note, written as XML attributes and elements. The parent node is kept as an
 * id and resolved through SceneManager on the first read of ParentNode.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace LORREDOR.Displayer.Note
{
    /// <summary>
    /// Data of a 3D note, saved with the document.
    /// </summary>
    [Serializable]
    public class NoteModel
    {
        private Node m_parentNode;
        /// <summary>
        /// -1 means no parent.
        /// </summary>
        private int m_parentNodeId = -1;

        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlAttribute("label")]
        public string Label { get; set; }

        [XmlAttribute("parentId")]
        public int ParentNodeId
        {
            // A resolved node's id takes precedence over the stored id.
            get { return m_parentNode != null ? m_parentNode.m_id : m_parentNodeId; }
            set
            {
                // Setting the id drops the cached node, so the next read resolves it again.
                m_parentNodeId = value;
                m_parentNode = null;
            }
        }

        [XmlIgnore]
        public Node ParentNode
        {
            get
            {
                // The lookup runs only for a non-negative id and when a scene manager exists; a
                // null result is looked up again on the next read.
                if (m_parentNode == null && m_parentNodeId >= 0 && SceneManager.GetInstance() != null)
                {
                    m_parentNode = SceneManager.GetInstance().GetNode(m_parentNodeId);
                }
                return m_parentNode;
            }
            set
            {
                m_parentNode = value;
                // A null node stores -1.
                m_parentNodeId = value != null ? value.m_id : -1;
            }
        }

        [XmlAttribute("showItemName")]
        public bool ShowItemName { get; set; }

        [XmlAttribute("author")]
        public string Author { get; set; }

        [XmlAttribute("lastModificationDate")]
        public long LastModificationDate { get; set; }

        [XmlElement("worldPosition")]
        public Vector3 WorldPosition { get; set; }

        [XmlAttribute("showComment")]
        public bool ShowComment { get; set; }

        [XmlElement("comment")]
        public string Comment { get; set; }

        [XmlElement("screenPositionOffset")]
        public Vector2 ScreenPositionOffset { get; set; }

        [XmlAttribute("isMinimized")]
        public bool IsMinimized { get; set; }

        public void CopyFrom(NoteModel model)
        {
            Id = model.Id;
            Label = model.Label;
            // The cached node and raw id are copied directly, so copying triggers no lookup and
            // both notes refer to the same Node.
            m_parentNode = model.m_parentNode;
            m_parentNodeId = model.m_parentNodeId;
            ShowItemName = model.ShowItemName;
            Author = model.Author;
            LastModificationDate = model.LastModificationDate;
            WorldPosition = model.WorldPosition;
            ShowComment = model.ShowComment;
            Comment = model.Comment;
            ScreenPositionOffset = model.ScreenPositionOffset;
            IsMinimized = model.IsMinimized;
        }
    }
}
