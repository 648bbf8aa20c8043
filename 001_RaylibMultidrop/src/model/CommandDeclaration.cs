using System;
using System.Xml.Serialization;

namespace Raylib.Multidrop.model
{
    [XmlType(Namespace = "http://www.teldadex.de/asciitalk")]
    [Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    public class CommandDeclaration
    {

        private CommandDeclarationAscii_cmd ascii_cmdField;

        private string return_regexField;

        private default_value_choice[] defaultField;

        private commandDependency[] dependenciesField;

        private CommandName cmd_idField;

        private bool pollField;

        private bool pollFieldSpecified;

        private bool setField;

        private bool setFieldSpecified;

        private bool burstField;

        private bool burstFieldSpecified;

        private bool notificationField;

        private bool notificationFieldSpecified;

        private bool dev_modeField;

        private int sortIdField;

        private bool sortIdFieldSpecified;

        public static implicit operator bool(CommandDeclaration d) {
             return !(d is null); 
        }

        public CommandDeclaration()
        {
            this.dev_modeField = false;
            this.sortIdField = 0;
        }

        public CommandDeclarationAscii_cmd ascii_cmd
        {
            get
            {
                return this.ascii_cmdField;
            }
            set
            {
                this.ascii_cmdField = value;
            }
        }

        public string return_regex
        {
            get
            {
                return this.return_regexField;
            }
            set
            {
                this.return_regexField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("default")]
        public default_value_choice[] @default
        {
            get
            {
                return this.defaultField;
            }
            set
            {
                this.defaultField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("dependency", IsNullable = false)]
        public commandDependency[] dependencies
        {
            get
            {
                return this.dependenciesField;
            }
            set
            {
                this.dependenciesField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public CommandName cmd_id
        {
            get
            {
                return this.cmd_idField;
            }
            set
            {
                this.cmd_idField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool poll
        {
            get
            {
                return this.pollField;
            }
            set
            {
                this.pollField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool pollSpecified
        {
            get
            {
                return this.pollFieldSpecified;
            }
            set
            {
                this.pollFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool set
        {
            get
            {
                return this.setField;
            }
            set
            {
                this.setField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool setSpecified
        {
            get
            {
                return this.setFieldSpecified;
            }
            set
            {
                this.setFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool burst
        {
            get
            {
                return this.burstField;
            }
            set
            {
                this.burstField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool burstSpecified
        {
            get
            {
                return this.burstFieldSpecified;
            }
            set
            {
                this.burstFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool notification
        {
            get
            {
                return this.notificationField;
            }
            set
            {
                this.notificationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool notificationSpecified
        {
            get
            {
                return this.notificationFieldSpecified;
            }
            set
            {
                this.notificationFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool dev_mode
        {
            get
            {
                return this.dev_modeField;
            }
            set
            {
                this.dev_modeField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(0)]
        [System.Xml.Serialization.XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public int sortId
        {
            get
            {
                return this.sortIdField;
            }
            set
            {
                this.sortIdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sortIdSpecified
        {
            get
            {
                return this.sortIdFieldSpecified;
            }
            set
            {
                this.sortIdFieldSpecified = value;
            }
        }
    }
}
