/*
 * Holds one input event's settings as attributes of a single XML element for XmlSerializer. The
 * options enableOverUI, requireRWAccess and activeInCompositeMode are raw strings, so nothing
 * checks their values when deserializing.
 */
using System.Xml.Serialization;

namespace LORREDOR.CustomInput
{
    public class InputEventConfig
    {
        [XmlAttribute]
        public string name;

        [XmlAttribute]
        public InputEventType eventType;

        [XmlAttribute]
        public MouseButton mouseButton;

        [XmlAttribute]
        public string enableOverUI;

        [XmlAttribute]
        public string requireRWAccess;

        [XmlAttribute]
        public string activeInCompositeMode;

        /// <summary>
        /// Three separate chain strings are stored side by side, and the choice between them is
        /// made outside this class.
        /// </summary>
        [XmlAttribute]
        public string keyComboChain;

        [XmlAttribute]
        public string keyComboChainInEditor;

        [XmlAttribute]
        public string keyComboChainOnMac;

        [XmlAttribute]
        public string keyString;
    }
}
