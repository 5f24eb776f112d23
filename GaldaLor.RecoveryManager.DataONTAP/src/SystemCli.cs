using System.Xml.Serialization;

namespace GaldaLor.RecoveryManager.DataONTAP {
    /// <summary>
    /// Utility class for deserializing output from system-cli API calls.
    /// </summary>
    [XmlRoot("system-cli")]
    public class SystemCli {
        /// <summary>
        /// Binds the priv element of the system-cli response.
        /// </summary>
        [XmlElement("priv")]
        public string Priv { get; set; }
        /// <summary>
        /// Binds the arg items nested inside the args element.
        /// </summary>
        [XmlArrayItem("arg")]
        [XmlArray("args")]
        public string[] Args { get; set; }
    }
}
