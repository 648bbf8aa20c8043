namespace Raylib.Multidrop.model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.teldadex.de/asciitalk")]
    public partial class commandDependency {
        
        private CommandName cmd_idField;
        
        private object itemField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public CommandName cmd_id {
            get {
                return this.cmd_idField;
            }
            set {
                this.cmd_idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("float", typeof(float))]
        [System.Xml.Serialization.XmlElementAttribute("integer", typeof(int))]
        [System.Xml.Serialization.XmlElementAttribute("string", typeof(string))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
}
