namespace Raylib.Multidrop.model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.teldadex.de/asciitalk")]
    public partial class default_value_choice {
        
        private presetsPreset[] presetsField;
        
        private presets_fPreset[] presets_fField;
        
        private presets_iPreset[] presets_iField;
        
        private default_value_choiceMin_f[] min_fField;
        
        private default_value_choiceMax_f[] max_fField;
        
        private default_value_choiceMin_i[] min_iField;
        
        private default_value_choiceMax_i[] max_iField;
        
        private object[] complex_min_bindField;
        
        private object[] complex_max_bindField;
        
        private float floatField;
        
        private bool floatFieldSpecified;
        
        private int integerField;
        
        private bool integerFieldSpecified;
        
        private string stringField;
        
        private CommandName min_bindField;
        
        private bool min_bindFieldSpecified;
        
        private CommandName max_bindField;
        
        private bool max_bindFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("preset", IsNullable=false)]
        public presetsPreset[] presets {
            get {
                return this.presetsField;
            }
            set {
                this.presetsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("preset", IsNullable=false)]
        public presets_fPreset[] presets_f {
            get {
                return this.presets_fField;
            }
            set {
                this.presets_fField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("preset", IsNullable=false)]
        public presets_iPreset[] presets_i {
            get {
                return this.presets_iField;
            }
            set {
                this.presets_iField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("min_f")]
        public default_value_choiceMin_f[] min_f {
            get {
                return this.min_fField;
            }
            set {
                this.min_fField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("max_f")]
        public default_value_choiceMax_f[] max_f {
            get {
                return this.max_fField;
            }
            set {
                this.max_fField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("min_i")]
        public default_value_choiceMin_i[] min_i {
            get {
                return this.min_iField;
            }
            set {
                this.min_iField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("max_i")]
        public default_value_choiceMax_i[] max_i {
            get {
                return this.max_iField;
            }
            set {
                this.max_iField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("command", typeof(complex_bindCommand), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("constant", typeof(complex_bindConstant), IsNullable=false)]
        public object[] complex_min_bind {
            get {
                return this.complex_min_bindField;
            }
            set {
                this.complex_min_bindField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("command", typeof(complex_bindCommand), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("constant", typeof(complex_bindConstant), IsNullable=false)]
        public object[] complex_max_bind {
            get {
                return this.complex_max_bindField;
            }
            set {
                this.complex_max_bindField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("float")]
        public float @float {
            get {
                return this.floatField;
            }
            set {
                this.floatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool floatSpecified {
            get {
                return this.floatFieldSpecified;
            }
            set {
                this.floatFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("integer")]
        public int integer {
            get {
                return this.integerField;
            }
            set {
                this.integerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool integerSpecified {
            get {
                return this.integerFieldSpecified;
            }
            set {
                this.integerFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("string")]
        public string @string {
            get {
                return this.stringField;
            }
            set {
                this.stringField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public CommandName min_bind {
            get {
                return this.min_bindField;
            }
            set {
                this.min_bindField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool min_bindSpecified {
            get {
                return this.min_bindFieldSpecified;
            }
            set {
                this.min_bindFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public CommandName max_bind {
            get {
                return this.max_bindField;
            }
            set {
                this.max_bindField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool max_bindSpecified {
            get {
                return this.max_bindFieldSpecified;
            }
            set {
                this.max_bindFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.teldadex.de/asciitalk")]
    public partial class default_value_choiceMin_f {
        
        private type_physical type_physicalField;
        
        private float valueField;
        
        public default_value_choiceMin_f() {
            this.type_physicalField = type_physical.not_specified;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(type_physical.not_specified)]
        public type_physical type_physical {
            get {
                return this.type_physicalField;
            }
            set {
                this.type_physicalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public float Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.teldadex.de/asciitalk")]
    public partial class default_value_choiceMax_f {
        
        private type_physical type_physicalField;
        
        private float valueField;
        
        public default_value_choiceMax_f() {
            this.type_physicalField = type_physical.not_specified;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(type_physical.not_specified)]
        public type_physical type_physical {
            get {
                return this.type_physicalField;
            }
            set {
                this.type_physicalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public float Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.teldadex.de/asciitalk")]
    public partial class default_value_choiceMin_i {
        
        private type_physical type_physicalField;
        
        private int valueField;
        
        public default_value_choiceMin_i() {
            this.type_physicalField = type_physical.not_specified;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(type_physical.not_specified)]
        public type_physical type_physical {
            get {
                return this.type_physicalField;
            }
            set {
                this.type_physicalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.teldadex.de/asciitalk")]
    public partial class default_value_choiceMax_i {
        
        private type_physical type_physicalField;
        
        private int valueField;
        
        public default_value_choiceMax_i() {
            this.type_physicalField = type_physical.not_specified;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(type_physical.not_specified)]
        public type_physical type_physical {
            get {
                return this.type_physicalField;
            }
            set {
                this.type_physicalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
