namespace Raylib.Multidrop.model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.teldadex.de/asciitalk")]
    public partial class CommandDeclarationAscii_cmd {
        
        private type_list return_typeField;
        
        private bool return_typeFieldSpecified;
        
        private type_physical return_type_physicalField;
        
        private type_mod return_type_modField;
        
        private bool return_type_modFieldSpecified;
        
        private int fixed_lengthField;
        
        private bool fixed_lengthFieldSpecified;
        
        private bool no_responseField;
        
        private bool set_requires_confirmationField;
        
        private string valueField;
        
        public CommandDeclarationAscii_cmd() {
            this.return_type_physicalField = type_physical.not_specified;
            this.no_responseField = false;
            this.set_requires_confirmationField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public type_list return_type {
            get {
                return this.return_typeField;
            }
            set {
                this.return_typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool return_typeSpecified {
            get {
                return this.return_typeFieldSpecified;
            }
            set {
                this.return_typeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(type_physical.not_specified)]
        public type_physical return_type_physical {
            get {
                return this.return_type_physicalField;
            }
            set {
                this.return_type_physicalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public type_mod return_type_mod {
            get {
                return this.return_type_modField;
            }
            set {
                this.return_type_modField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool return_type_modSpecified {
            get {
                return this.return_type_modFieldSpecified;
            }
            set {
                this.return_type_modFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int fixed_length {
            get {
                return this.fixed_lengthField;
            }
            set {
                this.fixed_lengthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fixed_lengthSpecified {
            get {
                return this.fixed_lengthFieldSpecified;
            }
            set {
                this.fixed_lengthFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool no_response {
            get {
                return this.no_responseField;
            }
            set {
                this.no_responseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool set_requires_confirmation {
            get {
                return this.set_requires_confirmationField;
            }
            set {
                this.set_requires_confirmationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
