/*
 * Attribute that binds a property to a named machine parameter and carries the flags PGSubsetBase
 * and the technology classes read to resolve it. The one-argument constructor is for general
 * machine parameters. The four-argument form adds the material, thickness and rule links for
 * technology parameters, and the six-argument form also takes a separator and field index. The
 * other options are set as named arguments.
 */
using System;

namespace CAMData.Data.Model
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class MachineParameterAttribute : Attribute
    {
        /// <summary>
        /// Primary lookup name; it can only be set through a constructor and has no setter.
        /// </summary>
        private string _ParameterName;
        private string _AlternateName;

        private bool _MaterialLinked;
        private bool _ThicknessLinked;


        private bool _RuleLinked;

        /// <summary>
        /// Separator and zero-based index that mark a property as one field of a multi-valued
        /// parameter, as the $PARTSORT properties use them.
        /// </summary>
        private string _SplitBy;
        private short _ValueIndex;
        private bool _UseCaption;

        /// <summary>
        /// Constructeur pour paramètre machine
        /// </summary>
        public MachineParameterAttribute (string Parameter)
        {
            this._ParameterName = Parameter;
        }

        /// <summary>
        /// Constructeur pour paramètre technologique
        /// </summary>
        public MachineParameterAttribute(string Parameter, bool LinkToMaterial, bool LinkToThickness, bool LinkToRule)
        {
            this._ParameterName = Parameter;
            // MaterialLinked is assigned before ThicknessLinked on purpose: if the order were
            // reversed, passing LinkToMaterial false would clear the material link that a true
            // LinkToThickness had just forced on.
            this.MaterialLinked = LinkToMaterial;
            this.ThicknessLinked = LinkToThickness;
            this.RuleLinked = LinkToRule;
        }

        /// <summary>
        /// Same as the technology constructor, plus a separator and field index for parameters that
        /// hold several values in one string.
        /// </summary>
        public MachineParameterAttribute(string Parameter, bool LinkToMaterial, bool LinkToThickness, bool LinkToRule, string Splitter, short Index)
        {
            this._ParameterName = Parameter;
            this.MaterialLinked = LinkToMaterial;
            this.ThicknessLinked = LinkToThickness;
            this.RuleLinked = LinkToRule;
            this.SplitBy = Splitter;
            this.ValueIndex = Index;
        }

        public string ParameterName
        {
            get { return this._ParameterName; }
        }

        /// <summary>
        /// Second name that PGSubsetBase tries when the primary name gives no result, both for
        /// searches and for writes.
        /// </summary>
        public string AlternateName
        {
            get { return this._AlternateName; }
            set { this._AlternateName = value; }
        }


        public bool MaterialLinked
        {
            get { return this._MaterialLinked; }
            set { this._MaterialLinked = value; }
        }

        public bool ThicknessLinked
        {
            get { return this._ThicknessLinked; }
            set 
            {
                // A thickness-linked value always implies a material link; setting ThicknessLinked
                // to false leaves MaterialLinked as it is.
                if (value && !this.MaterialLinked) this.MaterialLinked = true;
                this._ThicknessLinked = value; 
            }
        }
        public bool RuleLinked
        {
            get { return this._RuleLinked; }
            set { this._RuleLinked = value; }
        }
        
        public string SplitBy
        {
            get { return this._SplitBy; }
            set { this._SplitBy = value; }
        }
        
        public short ValueIndex
        {
            get { return this._ValueIndex; }
            set { this._ValueIndex = value; }
        }

        /// <summary>
        /// When true, PGSubsetBase reads and writes the parameter's localized caption instead of
        /// its value.
        /// </summary>
        public bool UseCaption
        {
            get { return this._UseCaption; }
            set { this._UseCaption = value; }
        }
    }
}
