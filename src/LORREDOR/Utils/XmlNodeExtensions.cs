/*
 * Null-tolerant lookups on XML nodes: the first direct child element of a name, and an attribute
 * value with a found flag.
 */
using System.Xml;

namespace LORREDOR.Utils
{
    public static class XmlNodeExtensions
    {
        /// <summary>
        /// First child element of the given name, or null.
        /// </summary>
        public static XmlNode GetXmlNode(this XmlNode node, string name)
        {
            if (node == null)
            {
                return null;
            }
            // Only direct children are searched, not deeper descendants.
            foreach (XmlNode child in node.ChildNodes)
            {
                // Name is the qualified name, so a prefix must match too, and the comparison is
                // case-sensitive.
                if (child.NodeType == XmlNodeType.Element && child.Name == name)
                {
                    return child;
                }
            }
            return null;
        }

        public static bool HasAttribute(this XmlNode node, string name, out string value)
        {
            value = null;
            // A null node, or a node with no attribute collection such as a text node, gives false
            // with a null value.
            XmlAttribute attribute = node?.Attributes?[name];
            if (attribute == null)
            {
                return false;
            }
            value = attribute.Value;
            return true;
        }
    }
}
