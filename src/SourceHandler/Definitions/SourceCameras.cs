/*
 * Root cameras element that holds the camera entries inside a list element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("cameras")]
public class SourceCameras
{
    [XmlArray("list")]
    public List<SourceCamera> List = new();
}
