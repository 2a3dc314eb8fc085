/*
 * Writes its part through a shared XmlWriter; the DataSerializer argument may be omitted and then
 * is null.
 */
using System.Xml;
using UnityEngine;

namespace LORREDOR.Displayer.Scene.Writer
{
    public interface ISceneWriterComponent
    {
        bool Write(XmlWriter writer, DataSerializer dataSerializer = null);
    }
}
