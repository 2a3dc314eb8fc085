/*
 * Walks a scene document with a forward-only XmlReader that must start on the Document root.
 * Sections are handed to components looked up by element name. The depth-1 children element and
 * each depth-2 element reached inside globals are passed to their component as a subtree. Anything
 * else is skipped whole. A component returning false or throwing marks the read as failed, but
 * reading goes on with the next section.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    /// <summary>
    /// Reads a scene document: hands each section of /Document/globals and the /Document/children item tree to its reader.
    /// </summary>
    public class SceneReader : ISceneReader
    {
        public const string ChildrenSection = "children";

        private readonly Dictionary<string, ISceneReaderComponent> m_components;

        /// <summary>
        /// One dictionary, keyed by element name, serves both the globals sections and the children
        /// item tree.
        /// </summary>
        public SceneReader(Dictionary<string, ISceneReaderComponent> components)
        {
            m_components = components;
        }

        public bool Read(DocumentHandler sceneDocument)
        {
            XmlReader reader = sceneDocument.Reader;
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "Document")
            {
                Logger.LogError("Scene document has no Document element\n");
                return false;
            }

            bool success = true;
            // Steps past the Document start tag so the loop begins on its first child.
            reader.Read();
            while (!reader.EOF)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }

                // Globals is entered rather than skipped, so that its child sections come up at
                // depth 2 and can be dispatched.
                if (reader.Depth == 1 && reader.Name == "globals")
                {
                    reader.Read();
                    continue;
                }

                ISceneReaderComponent component;
                // Depth-1 elements other than globals and children are skipped with their content,
                // so the only depth-2 elements that reach here are the sections inside globals.
                bool isSection = (reader.Depth == 1 && reader.Name == ChildrenSection) || reader.Depth == 2;
                if (isSection && m_components.TryGetValue(reader.Name, out component))
                {
                    using (XmlReader subTree = reader.ReadSubtree())
                    {
                        try
                        {
                            success &= component.Read(new DocumentHandler(subTree));
                        }
                        catch (Exception e)
                        {
                            Logger.LogError("Error while reading scene section " + subTree.Name + " :\n" + e);
                            success = false;
                        }
                    }
                    // Once the subtree reader is disposed, the outer reader sits on the section's
                    // end tag, so one Read moves past it.
                    reader.Read();
                }
                else
                {
                    // Skip jumps over the whole element, so unknown sections and their children
                    // are never dispatched.
                    reader.Skip();
                }
            }
            return success;
        }
    }
}
