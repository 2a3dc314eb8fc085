using System.Xml.Serialization;

namespace LORREDOR.CustomInput
{
    /// <summary>
    /// Input modes of an input controller, read from Resources/Config/InputConfig.
    /// </summary>
    [XmlRoot("InputConfig")]
    public class InputConfig
    {
        /// <summary>
        /// One entry per inputMode element found inside the inputModes element.
        /// </summary>
        [XmlArray("inputModes")]
        [XmlArrayItem("inputMode")]
        public InputModeConfig[] inputModeConfigs;
    }
}
