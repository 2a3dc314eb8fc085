/*
 * Maps a named input mode to XML, with one inputEvent child element per event config.
 */
using System.Xml.Serialization;

namespace LORREDOR.CustomInput
{
    public class InputModeConfig
    {
        [XmlAttribute]
        public string name;

        [XmlElement("inputEvent")]
        public InputEventConfig[] inputEventConfigs = new InputEventConfig[0];
    }
}
