namespace Raylib.Multidrop.model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.teldadex.de/asciitalk")]
    public partial class CommunicationModel {
        
        private CommandDeclaration[] cmdField;
        
        private ProtocolType typeField;
        
        private bool typeFieldSpecified;
        
        private string min_fw_versionField;
        
        public CommunicationModel() {
            this.min_fw_versionField = "0";
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("cmd")]
        public CommandDeclaration[] cmd {
            get {
                return this.cmdField;
            }
            set {
                this.cmdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ProtocolType type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool typeSpecified {
            get {
                return this.typeFieldSpecified;
            }
            set {
                this.typeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("0")]
        public string min_fw_version {
            get {
                return this.min_fw_versionField;
            }
            set {
                this.min_fw_versionField = value;
            }
        }
    }
}
