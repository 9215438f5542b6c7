/*
 * Models one row of the ASSEMBLY table together with an in-memory list of child elements, which
 * are part references or sub-assembly references. The AddElement overloads merge a repeated child
 * into its existing reference by raising its quantity. The assembly overload refuses any child
 * whose own tree already contains this assembly, so GetAllAssemblyReferences can recurse without
 * looping. Outside code sees the list only through the read-only AElements view, so it changes
 * only through this class's add and remove methods. GetDetail passes one dictionary down through
 * every element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper.Contrib.Extensions;

namespace CAMData.Data
{
    [Table("ASSEMBLY")]
    public class TAssembly
    {
        [Key]
        public virtual int IDASSEMBLY { get; set; }
        public virtual string NAME { get; set; }
        public virtual string FIELD1 { get; set; }
        public virtual string FIELD2 { get; set; }
        public virtual string FIELD3 { get; set; }
        public virtual string FIELD4 { get; set; }
        public virtual string FIELD5 { get; set; }
        public virtual string FIELD6 { get; set; }
        public virtual DateTime? LASTUSEDATE { get; set; }

        /// <summary>
        /// These are static, so each value is shared by every TAssembly instance rather than held
        /// per row; Computed keeps Dapper.Contrib from writing them.
        /// </summary>
        [Computed]
        public static string FieldName1 { get; set; }

        [Computed]
        public static string FieldName2 { get; set; }

        [Computed]
        public static string FieldName3 { get; set; }

        [Computed]
        public static string FieldName4 { get; set; }

        [Computed]
        public static string FieldName5 { get; set; }

        [Computed]
        public static string FieldName6 { get; set; }


        /// <summary>
        /// Backing list that the add and remove methods edit directly, since AElements only hands
        /// out a read-only wrapper around it.
        /// </summary>
        private List<TAssemblyElement> _AElements = new List<TAssemblyElement>();
        [Computed]
        public System.Collections.Generic.IList<TAssemblyElement> AElements
        {
            get
            {
                return _AElements.AsReadOnly();
            }
            private set
            {
                _AElements = value.ToList();
            }
        }

        /// <summary>
        /// Builds a depth-first list that starts with this assembly, then appends each
        /// sub-assembly's own list in element order; for A holding B, which holds C, the result is
        /// A, B, C. An assembly reached through two branches appears twice.
        /// </summary>
        public List<TAssembly> GetAllAssemblyReferences()
        {
            var n = new List<TAssembly>();

            n.Add(this);
            if (AElements != null)
            {
                foreach (var component in AElements)
                {
                    if (component is ASubAssemblyReference)
                    {
                        n.AddRange((component as ASubAssemblyReference).Assembly.GetAllAssemblyReferences());
                    }
                }
            }
            return n;
        }

        /// <summary>
        /// Adds a part to the current assembly (quantity to be taken into account). If element exist, it update the quantity.
        /// </summary>
        public bool AddElement(TPart PartToAdd, int ElementQuantity = int.MinValue)
        {
            var oOk = false;

            // The default quantity is TONEST raised to at least 1, so null or 0 gives 1 and 5
            // gives 5. int.MinValue marks an omitted argument, so any passed quantity, such as 3,
            // replaces it, including zero or a negative.
            var i = Math.Max(PartToAdd.TONEST ?? 1, 1);
            if (ElementQuantity > int.MinValue)
            {
                i = ElementQuantity;
            }

            APartReference rc = null;
            // A part already referenced is matched by IDPart and its quantity is increased instead
            // of adding a second reference; both branches succeed, so this overload always returns
            // true.
            rc = AElements.Where(x => x is APartReference && x.IDELEMENT == PartToAdd.IDPart).FirstOrDefault() as APartReference;
            if (rc != null)
            {
                rc.QUANTITY = rc.QUANTITY + i;
                oOk = true;
            }
            else
            {
                rc = new APartReference { IDASSEMBLY = IDASSEMBLY, Part = PartToAdd, QUANTITY = i };
                _AElements.Add(rc);
                oOk = true;
            }
            return oOk;
        }

        public bool AddElement(TAssembly AssemblyToAdd, int ElementQuantity = 1)
        {
            var oOk = false;
            ASubAssemblyReference rc = null;

            // An existing sub-assembly reference is matched by IDASSEMBLY and only its quantity
            // grows.
            rc = AElements.Where(x => x is ASubAssemblyReference && x.IDELEMENT == AssemblyToAdd.IDASSEMBLY).FirstOrDefault() as ASubAssemblyReference;
            if (rc != null)
            {
                rc.QUANTITY = rc.QUANTITY + ElementQuantity;
                oOk = true;
            }
            else if (AssemblyToAdd.GetAllAssemblyReferences().Where(x => x.IDASSEMBLY == IDASSEMBLY).FirstOrDefault() == null)
            {
                // Reached only when AssemblyToAdd's tree, itself included, holds no assembly with
                // this IDASSEMBLY, so adding an assembly to itself or to one of its descendants
                // returns false and changes nothing.
                rc = new ASubAssemblyReference { IDASSEMBLY = IDASSEMBLY, Assembly = AssemblyToAdd, QUANTITY = ElementQuantity };
                _AElements.Add(rc);
                oOk = true;
            }
            return oOk;
        }

        /// <summary>
        /// Keeps going after a failure, returns false if any part failed and appends each rejected
        /// part to Errors when a list is given; AddElement(TPart) always succeeds, so this returns
        /// true.
        /// </summary>
        public bool AddElements(IList<TPart> ElementsToAdd, List<Object> Errors = null)
        {
            bool rc = true;
            foreach (TPart e in ElementsToAdd)
            {
                if (!AddElement(e))
                {
                    rc = false;
                    if (Errors != null)
                    {
                        Errors.Add(e);
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// Same loop for sub-assemblies: each one refused for a cycle goes into Errors and the
        /// others are still added.
        /// </summary>
        public bool AddElements(IList<TAssembly> ElementsToAdd, List<Object> Errors = null)
        {
            bool rc = true;
            foreach (TAssembly e in ElementsToAdd)
            {
                if (!AddElement(e))
                {
                    rc = false;
                    if (Errors != null)
                    {
                        Errors.Add(e);
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// Appends the elements as given, with no quantity merging and no cycle check.
        /// </summary>
        [Obsolete("Not intented for use in user application")]
        public void AddElements(List<TAssemblyElement> ElementsToAdd)
        {
            _AElements.AddRange(ElementsToAdd);
        }

        public void RemoveAt(int i)
        {
            _AElements.RemoveAt(i);
        }

        /// <summary>
        /// Removes the whole reference whatever its quantity; returns false for a null part or one
        /// not referenced here.
        /// </summary>
        public bool Remove(TPart Part)
        {
            bool rc = false;
            if (Part != null)
            {
                APartReference t = _AElements.Where(x => x is APartReference && x.IDELEMENT == Part.IDPart).FirstOrDefault() as APartReference;
                if (t != null)
                {
                    rc = _AElements.Remove(t);
                }
            }
            return rc;
        }

        public bool Remove(TAssembly Assembly)
        {
            bool rc = false;
            if (Assembly != null)
            {
                ASubAssemblyReference t = _AElements.Where(x => x is ASubAssemblyReference && x.IDELEMENT == Assembly.IDASSEMBLY).FirstOrDefault() as ASubAssemblyReference;
                if (t != null)
                {
                    rc = _AElements.Remove(t);
                }
            }
            return rc;
        }

        public bool Remove(TAssemblyElement Element)
        {
            return _AElements.Remove(Element);
        }

        /// <summary>
        /// Each element adds its own share to the shared dictionary; a null dictionary makes this
        /// do nothing.
        /// </summary>
        public void GetDetail(ref Dictionary<TPart, int> Detail)
        {
            if (Detail != null)
            {
                foreach (var e in AElements)
                {
                    e.GetDetail(ref Detail);
                }
            }
        }
    }
}
