/*
 * Maps rows of the ASSEMBLY_ELEMENT table, through Dapper.Contrib attributes, to the elements of
 * an assembly, and rolls an assembly tree up into a list of parts. TAssemblyElement carries the
 * stored columns. APartReference and ASubAssemblyReference fix TYPE at 0 and 1 and translate
 * IDELEMENT to and from a linked TPart or TAssembly. GetDetail adds part quantities into a
 * caller's dictionary, descending through sub-assemblies and multiplying by each level's QUANTITY.
 */
using System;
using System.Collections.Generic;
using Dapper.Contrib.Extensions;

namespace CAMData.Data
{
    #region ASSEMBLY :

    [Table("ASSEMBLY_ELEMENT")]
    public class APartReference : TAssemblyElement
    {

        /// <summary>
        /// Computed keeps the linked part out of the columns Dapper.Contrib writes; only its id is
        /// stored, through IDELEMENT.
        /// </summary>
        [Computed]
        public TPart Part
        {
            get;
            set;
        }

        public override Int16? TYPE
        {
            get
            {
                return 0; // AElement_PART
            }
            // Values loaded from the TYPE column are discarded, so a part reference always reports
            // 0.
            set
            { // doing nothing
            }
        }
        public override Int32? IDELEMENT
        {
            get
            {
                if (Part != null)
                    return Part.IDPart;
                else
                    return null;
            }
            set
            {
                // A null id leaves Part as it was; otherwise Part becomes a stub TPart holding
                // only IDPart.
                if (value != null) Part = new TPart { IDPart = (Int32)value };
            }
        }

        public override void GetDetail(ref Dictionary<TPart, int> Detail)
        {
            if (Detail != null)
            {
                if (Detail.ContainsKey(Part))
                {
                    // A missing QUANTITY counts as 0, so the part still gets a key but adds
                    // nothing.
                    Detail[Part] += QUANTITY.GetValueOrDefault();
                }
                else
                {
                    Detail.Add(Part, QUANTITY.GetValueOrDefault());
                }
            }
        }
    }

    [Table("ASSEMBLY_ELEMENT")]
    public class ASubAssemblyReference : TAssemblyElement
    {
        [Computed]
        public TAssembly Assembly
        {
            get;
            set;
        }

        public override Int16? TYPE
        {
            get
            {
                return 1; // AElement_SUB_ASSEMBLY;
            }
            set
            { // doing nothing
            }
        }
        public override Int32? IDELEMENT
        {
            get
            {
                if (Assembly != null)
                    return Assembly.IDASSEMBLY;
                else
                    return null;
            }
            set
            {
                if (value != null) Assembly = new TAssembly { IDASSEMBLY = (Int32)value };
            }
        }
        public override void GetDetail(ref Dictionary<TPart, int> Detail)
        {
            if (Detail != null && Assembly != null)
            {
                foreach (TAssemblyElement AElement in Assembly.AElements)
                {
                    // Each child is collected into its own dictionary so its totals can be scaled
                    // by this reference's QUANTITY before merging; e.g. quantity 3 over a child
                    // holding part P twice adds 6 to P.
                    Dictionary<TPart, Int32> dict = new Dictionary<TPart, Int32>();
                    AElement.GetDetail(ref dict);
                    foreach (KeyValuePair<TPart, Int32> j in dict)
                    {
                        if (Detail.ContainsKey(j.Key))
                        {
                            Detail[j.Key] += QUANTITY.GetValueOrDefault() * j.Value;
                        }
                        else
                        {
                            Detail.Add(j.Key, QUANTITY.GetValueOrDefault() * j.Value);
                        }
                    }
                }
            }
        }
    }

    [Table("ASSEMBLY_ELEMENT")]
    public class TAssemblyElement
    {

        /// <summary>
        /// Elements that are neither part nor sub-assembly references add nothing to the detail.
        /// </summary>
        public virtual void GetDetail(ref Dictionary<TPart, Int32> Detail)
        {
        }


        public virtual Int32? IDASSEMBLY
        {
            get;
            set;
        }

        [Key]
        public virtual Int32 IDASSEMBLYELEMENT
        {
            get;
            set;
        }

        public virtual Int16? TYPE
        {
            get;
            set;
        }

        public virtual Int32? IDELEMENT
        {
            get;
            set;
        }

        public virtual Int32? QUANTITY
        {
            get;
            set;
        }

    }

    #endregion ASSEMBLY
}
