namespace Raylib.Multidrop.model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.teldadex.de/asciitalk")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.teldadex.de/asciitalk", IsNullable=false)]
    public partial class presets_f {
        
        private presets_fPreset[] presetField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("preset")]
        public presets_fPreset[] preset {
            get {
                return this.presetField;
            }
            set {
                this.presetField = value;
            }
        }
    }
}
