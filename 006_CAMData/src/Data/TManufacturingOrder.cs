/*
 * Keeps one manufacturing order row for Dapper.Contrib together with two in-memory collections:
 * the ordered elements (part and assembly references, each wrapped as a change-trackable proxy)
 * and per-part detail rows. The detail rows total those elements, with assemblies expanded into
 * their parts. Adding or removing an element pushes its quantities into the details. Editing a
 * quantity on a tracked element raises PropertyChanged, and the handler adds only the difference
 * from the tracked previous value. The NoRefreshDetail flag switches this bookkeeping off while
 * copying, merging current state or exploding assemblies, and a finally block resets it. After
 * such changes, RefreshPartsToNest raises each part's TONEST up to what is still to deliver.
 */
using ChangeTracking;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CAMData.Data
{

    /// <summary>
    /// Represents the classes which its responsability is storing
    /// the manufacturing orders and its relationed information.
    /// </summary>
    [Dapper.Contrib.Extensions.Table("MANUFACTURING_ORDER")]
    public class TManufacturingOrder  
    {

        /// <summary>
        /// When true, the property-changed handler and every RefreshDetail overload return at once,
        /// so bulk edits do not feed the details. It is set in the copy constructor,
        /// MergeCurrentState and ExplodeAssemblies, and cleared again in a finally block each time.
        /// </summary>
        private bool NoRefreshDetail = false;
        /// <summary>
        /// Element list; entries added by the methods here are trackable proxies subscribed to
        /// TManufacturingOrderElement_PropertyChanged. Callers of MOElements only get a read-only
        /// wrapper, so additions and removals go through AddElement, Remove or SetElements.
        /// </summary>
        private List<TManufacturingOrderElement> _MOElements = new List<TManufacturingOrderElement>();
        /// <summary>
        /// One detail row per part, matched on IDPART, holding the totals of the elements'
        /// quantities with assemblies expanded; RefreshDetail and MergeCurrentState create and
        /// adjust these rows.
        /// </summary>
        private List<TManufacturingOrderDetail> _MODetails = new List<TManufacturingOrderDetail>();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TManufacturingOrder () : base() { }

        /// <summary>
        /// Creates a deep copy of ManufacturingOrder.
        /// </summary>
        /// <param name="other"></param>
        public TManufacturingOrder(TManufacturingOrder other) : this()
        {
            // Scalar row fields are copied first; the two collections below are rebuilt rather
            // than shared with the source.
            this.FORCEDMATERIAL = other.FORCEDMATERIAL;
            this.IDMACHINE = other.IDMACHINE;
            this.IDMANUFACTURINGORDER = other.IDMANUFACTURINGORDER;
            this.IDMATERIAL = other.IDMATERIAL;
            this.IDMATERIALTYPE = other.IDMATERIALTYPE;
            this.IDRULE = other.IDRULE;
            this.IDTHICKNESS = other.IDTHICKNESS;
            this.LASTCHANGEDATE = other.LASTCHANGEDATE;
            // Suppresses detail bookkeeping while the cloned elements are subscribed and accepted,
            // so the detail rows copied below are not added to a second time.
            NoRefreshDetail = true;
            try
            {
                // Each element is cloned through its type's copy constructor, wrapped as
                // trackable, subscribed, then accepted, so the clone starts with no pending
                // changes and its current values are the baseline for later deltas. Elements of
                // any other type are skipped.
                foreach (var item in other.MOElements)
                {
                    if (item is MOPartReference)
                    {
                        var NewMOElement = new MOPartReference(item as MOPartReference).AsTrackable();
                        ((System.ComponentModel.INotifyPropertyChanged)NewMOElement).PropertyChanged += TManufacturingOrderElement_PropertyChanged;
                        ((System.ComponentModel.IChangeTracking)NewMOElement.CastToIChangeTrackable()).AcceptChanges();
                        this._MOElements.Add(NewMOElement);
                    }
                    else if (item is MOAssemblyReference)
                    {
                        var NewMOElement = new MOAssemblyReference(item as MOAssemblyReference).AsTrackable();
                        ((System.ComponentModel.INotifyPropertyChanged)NewMOElement).PropertyChanged += TManufacturingOrderElement_PropertyChanged;
                        ((System.ComponentModel.IChangeTracking)NewMOElement.CastToIChangeTrackable()).AcceptChanges();
                        this._MOElements.Add(NewMOElement);
                    }
                }



                // Detail rows are cloned one by one instead of being recomputed from the elements,
                // so the copy keeps the source's totals as they stand.
                foreach (var item in other._MODetails)
                {
                    this._MODetails.Add(new TManufacturingOrderDetail(item));
                }



                // The related material, machine and rule are assigned directly, not through a copy
                // constructor.
                this.MOMachine = other.MOMachine;
                this.MOMaterial = other.MOMaterial;
                this.MORule = other.MORule;
                this.NAME = other.NAME;
                this.ORDERCODE = other.ORDERCODE;
                this.PUSER = other.PUSER;
            }
            finally
            {
                // Cleared in finally so an exception during copying does not leave the new order
                // with bookkeeping switched off.
                NoRefreshDetail = false;
            }
            
        }


        /// <summary>
        /// Computed keeps these navigation properties out of Dapper.Contrib inserts and updates.
        /// </summary>
        [Dapper.Contrib.Extensions.Computed]
        public Model.Material MOMaterial { get; set; }

        [Dapper.Contrib.Extensions.Computed]
        public Model.Machine MOMachine { get; set; }

        [Dapper.Contrib.Extensions.Computed]
        public TCutRule MORule { get; set; }

        /// <summary>
        /// The getter hands out a read-only wrapper over the live list. The setter stores a new
        /// list built from value (ToList throws on null) and neither wraps nor subscribes the
        /// elements it receives.
        /// </summary>
        [Dapper.Contrib.Extensions.Computed]
        public System.Collections.Generic.IList<TManufacturingOrderElement> MOElements { get { return _MOElements.AsReadOnly(); } set { _MOElements = value.ToList(); } }

        /// <summary>
        /// Same read-only view and replace-by-copy as MOElements; replacing the details does not
        /// recompute them from the elements.
        /// </summary>
        [Dapper.Contrib.Extensions.Computed]
        public System.Collections.Generic.IList<TManufacturingOrderDetail> MODetails { get { return _MODetails.AsReadOnly(); } set { _MODetails = value.ToList(); } }


        /// <summary>
        /// Adds a reference to PartToAdd unless one with the same IDPart exists; in that case
        /// nothing is added and false is returned. int.MinValue means the argument was not given:
        /// the quantity then defaults to the part's TONEST (at least 1), and the filling quantity
        /// defaults to the quantity.
        /// </summary>
        public bool AddElement(TPart PartToAdd, int ElementQuantity = int.MinValue,
            int ElementFillingQuantity = int.MinValue)
        {
            var R = false;
            // Example: TONEST null or 0 gives Q = 1, and TONEST 5 gives Q = 5, unless
            // ElementQuantity is passed.
            int Q = Math.Max(PartToAdd.TONEST.GetValueOrDefault(), 1);
            if (ElementQuantity > int.MinValue)
            {
                Q = ElementQuantity;
            }
            int F = Q;
            if (ElementFillingQuantity > int.MinValue)
            {
                F = ElementFillingQuantity;
            }

            // The duplicate check compares IDELEMENT with the part's IDPart, so a second call for
            // the same part adds nothing even when its quantities differ.
            var partRef = _MOElements.Where(x => (x is MOPartReference && x.IDELEMENT == PartToAdd.IDPart)).FirstOrDefault() as MOPartReference;

            if (partRef == null)
            {
                partRef = new MOPartReference()
                {
                    IDMANUFACTURINGORDER = IDMANUFACTURINGORDER,
                    Part = PartToAdd,
                    QUANTITY = Q,
                    DELIVEREDQUANTITY = 0,
                    TODELIVER = Q,
                    FILLINGQUANTITY = F,
                    FILLINGQUANTITYINI = F
                };

                // The proxy is what is stored and subscribed; the plain partRef is what
                // RefreshDetail receives below.
                var TrackablePartRef = partRef.AsTrackable(ChangeStatus.Unchanged, false, false);

                ((System.ComponentModel.INotifyPropertyChanged)TrackablePartRef).PropertyChanged += TManufacturingOrderElement_PropertyChanged;
                _MOElements.Add(TrackablePartRef);

                // Adds the new element's quantities to the part's detail row, or creates the row.
                RefreshDetail(partRef);
                R = true;
            }

            // Runs whether or not a new element was added.
            RefreshPartsToNest();
            return R;
        }


        /// <summary>
        /// Assembly counterpart of AddElement(TPart): it matches on IDASSEMBLY and defaults the
        /// quantity to 1 and the filling quantity to the quantity. It returns false without change
        /// when the assembly is already referenced. Unlike the part overload, it does not call
        /// RefreshPartsToNest.
        /// </summary>
        public bool AddElement(TAssembly AssemblyToAdd, int ElementQuantity = 1,
            int ElementFillingQuantity = int.MinValue)
        {
            var R = false;
            var assemblyRef = _MOElements.Where(x => (x is MOAssemblyReference && x.IDELEMENT == AssemblyToAdd.IDASSEMBLY)).FirstOrDefault() as MOAssemblyReference;

            int ElemFillQuantity = ElementQuantity;
            if(ElementFillingQuantity > int.MinValue )
            {
                ElemFillQuantity = ElementFillingQuantity;
            }

            if (assemblyRef == null)
            {
                assemblyRef = new MOAssemblyReference()
                {
                    IDMANUFACTURINGORDER = IDMANUFACTURINGORDER,
                    Assembly = AssemblyToAdd,
                    QUANTITY = ElementQuantity,
                    DELIVEREDQUANTITY = 0,
                    TODELIVER = ElementQuantity,
                    FILLINGQUANTITY = ElemFillQuantity,
                    FILLINGQUANTITYINI = ElemFillQuantity
                };

                var TrackableAssemblyRef = assemblyRef.AsTrackable(ChangeStatus.Unchanged, false, false);

                ((System.ComponentModel.INotifyPropertyChanged)TrackableAssemblyRef).PropertyChanged += TManufacturingOrderElement_PropertyChanged;
                _MOElements.Add(TrackableAssemblyRef);

                // Expands the assembly into its parts and adds each part's multiplied quantities
                // to the detail rows.
                RefreshDetail(assemblyRef);
                R = true;
            }

            return R;
        }


        /// <summary>
        /// Adds each part with default quantities; the result is true only if every part was new,
        /// and an empty input returns true. Parts already referenced are appended to Errors when a
        /// list is given.
        /// </summary>
        public bool AddElements(IList<TPart> ElementsToAdd, List<object> Errors = null)
        {
            bool R = true;
            foreach (var item in ElementsToAdd)
            {
                if (!AddElement(item))
                {
                    R = false;
                    if(Errors != null)
                    {
                        Errors.Add(item);
                    }
                }
            }
            return R;
        }

        /// <summary>
        /// Same as the part overload, for assemblies, each added with quantity 1.
        /// </summary>
        public bool AddElements(IList<TAssembly> ElementsToAdd, List<object> Errors = null)
        {
            bool R = true;
            foreach (var item in ElementsToAdd)
            {
                if (!AddElement(item))
                {
                    R = false;
                    if (Errors != null)
                    {
                        Errors.Add(item);
                    }
                }
            }
            return R;
        }


        /// <summary>
        /// Replaces the element list, wrapping and subscribing each part or assembly reference; any
        /// other element type is dropped. The detail rows are left as they are, and SetDetails sets
        /// them independently.
        /// </summary>
        [Obsolete("Not intented for use in user application")]
        public void SetElements(List<TManufacturingOrderElement> ElementsToAdd)
        {
            _MOElements.Clear();
            foreach (var item in ElementsToAdd)
            {
                if (item is MOPartReference)
                {
                    var part = (item as MOPartReference).AsTrackable();
                    ((System.ComponentModel.INotifyPropertyChanged)part).PropertyChanged += TManufacturingOrderElement_PropertyChanged;
                    _MOElements.Add(part);
                }
                else if (item is MOAssemblyReference)
                {
                    var assembly = (item as MOAssemblyReference).AsTrackable();
                    ((System.ComponentModel.INotifyPropertyChanged)assembly).PropertyChanged += TManufacturingOrderElement_PropertyChanged;
                    _MOElements.Add(assembly);
                }


            }
        }

        /// <summary>
        /// Replaces the detail rows with the given objects as they are, without copying them or
        /// checking them against the elements.
        /// </summary>
        [Obsolete("Not intented for use in user application")]
        public void SetDetails(List<TManufacturingOrderDetail> ElementsToAdd)
        {
            _MODetails.Clear();
            _MODetails.AddRange(ElementsToAdd);
        }


        /// <summary>
        /// Turns a change to one of the five quantity properties into a detail delta. The delta is
        /// the current value minus the tracked previous value. It is written into a zeroed
        /// temporary reference on the same part or assembly, so RefreshDetail adds only the change.
        /// Example: QUANTITY goes from 5 to 8, the temporary reference carries QUANTITY 3, and the
        /// detail's QUANTITY rises by 3.
        /// </summary>
        private void TManufacturingOrderElement_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (NoRefreshDetail)
            {
                return;
            }

            // Changes to any other property, such as Part or IDMANUFACTURINGORDER, are ignored.
            if (e.PropertyName == "DELIVEREDQUANTITY" ||
                e.PropertyName == "QUANTITY" ||
                e.PropertyName == "TODELIVER" ||
                e.PropertyName == "FILLINGQUANTITY" ||
                e.PropertyName == "FILLINGQUANTITYINI")
            {
                if (sender is TManufacturingOrderElement)
                {
                    if (sender is MOAssemblyReference)
                    {
                        // The sender is the trackable proxy, which is why it can be viewed through
                        // IChangeTrackable to read its previous values.
                        var TrackableSender = sender as global::ChangeTracking.IChangeTrackable<MOAssemblyReference>;

                        // Skipped when the tracker reports no change, for example when a value is
                        // set back to what it was.
                        if (TrackableSender.IsChanged)
                        {
                            var TempRef = new MOAssemblyReference()
                            {
                                IDMANUFACTURINGORDER = IDMANUFACTURINGORDER,
                                Assembly = (sender as MOAssemblyReference).Assembly,
                                DELIVEREDQUANTITY = 0,
                                TODELIVER = 0, 
                                QUANTITY = 0,
                                FILLINGQUANTITY = 0,
                                FILLINGQUANTITYINI = 0
                            };

                            // Reflection picks the same-named property on the temporary reference,
                            // so only the changed quantity is non-zero.
                            System.Reflection.PropertyInfo prop = TempRef.GetType().GetProperty(e.PropertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                            if (null != prop && prop.CanWrite)
                            {
                                prop.SetValue(TempRef, (int)prop.GetValue(sender) - (int)TrackableSender.GetOriginalValue(e.PropertyName), null);
                            }

                            // Accepting makes the new value the baseline, so the next change to
                            // the same property yields only its own delta and earlier changes are
                            // not counted twice.
                            TrackableSender.AcceptChanges();

                            // For an assembly, the delta is multiplied out into each of its parts.
                            RefreshDetail(TempRef);
                        }
                    }
                    else if (sender is MOPartReference)
                    {
                        var TrackableSender = sender as global::ChangeTracking.IChangeTrackable<MOPartReference>;

                        if (TrackableSender.IsChanged)
                        {
                            var TempRef = new MOPartReference()
                            {
                                IDMANUFACTURINGORDER = IDMANUFACTURINGORDER,
                                Part = (sender as MOPartReference).Part,
                                DELIVEREDQUANTITY = 0,
                                TODELIVER = 0,
                                QUANTITY = 0,
                                FILLINGQUANTITY = 0,
                                FILLINGQUANTITYINI = 0
                            };

                            System.Reflection.PropertyInfo prop = TempRef.GetType().GetProperty(e.PropertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                            if (null != prop && prop.CanWrite)
                            {
                                // Example: TODELIVER going from 4 to 1 gives a delta of -3 on the
                                // detail's TODELIVER.
                                prop.SetValue(TempRef, (int)prop.GetValue(sender) - (int)TrackableSender.GetOriginalValue(e.PropertyName), null);
                            }

                            TrackableSender.AcceptChanges();

                            RefreshDetail(TempRef);

                            // Only a TODELIVER change can raise TONEST, so the nesting check runs
                            // just then.
                            if (e.PropertyName == "TODELIVER")
                            {
                                RefreshPartsToNest();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a part reference's quantities, counting null as 0, onto the detail row with the
        /// same IDPART, or creates that row if none exists. Removals reach here with negated
        /// quantities, so the same addition subtracts. Either way the part's LASTUSEDATE is stamped
        /// with the current time.
        /// </summary>
        private void RefreshDetail(MOPartReference partRef)
        {
            if (NoRefreshDetail == true)
            {
                return;
            }

            var detail = _MODetails.Where(x => (x.IDPART == partRef.IDELEMENT)).FirstOrDefault();

            if (detail != null)
            {
                detail.QUANTITY += partRef.QUANTITY ?? 0;
                detail.TODELIVER += partRef.TODELIVER ?? 0;
                detail.DELIVEREDQUANTITY += partRef.DELIVEREDQUANTITY ?? 0;
                detail.FILLINGQUANTITY += partRef.FILLINGQUANTITY ?? 0;
                detail.FILLINGQUANTITYINI += partRef.FILLINGQUANTITYINI ?? 0;
                detail.PartModel.LASTUSEDATE = DateTime.Now;

                // Points the passed reference at the detail row's part object.
                partRef.Part = detail.PartModel;
                // A row whose QUANTITY, TODELIVER and DELIVEREDQUANTITY have all reached zero is
                // dropped; FILLINGQUANTITY and FILLINGQUANTITYINI are not checked. Example: a row
                // at 4/4/0 that receives -4/-4/0 from a removal is removed.
                if (detail.TODELIVER == 0 && detail.DELIVEREDQUANTITY == 0 && detail.QUANTITY == 0)
                {
                    _MODetails.Remove(detail);
                }
            }
            else
            {
                // A new row takes the reference's values as they are, with PRIORITY 0.
                detail = new TManufacturingOrderDetail()
                {
                    IDMANUFACTURINGORDER = IDMANUFACTURINGORDER,
                    PartModel = partRef.Part,
                    IDPART = partRef.Part.IDPart,
                    QUANTITY = partRef.QUANTITY ?? 0,
                    TODELIVER = partRef.TODELIVER ?? 0,
                    DELIVEREDQUANTITY = partRef.DELIVEREDQUANTITY ?? 0,
                    FILLINGQUANTITY = partRef.FILLINGQUANTITY ?? 0,
                    FILLINGQUANTITYINI = partRef.FILLINGQUANTITYINI ?? 0,
                    PRIORITY = 0
                };

                _MODetails.Add(detail);
                detail.PartModel.LASTUSEDATE = DateTime.Now;
            }



        }


        /// <summary>
        /// Expands an assembly through GetDetail, which fills a part-to-count map. Each part goes
        /// through the part overload with the assembly's quantities multiplied by that count, and
        /// null assembly quantities count as 0. Example: an assembly with QUANTITY 2 that contains
        /// a part 3 times adds 6 to that part's detail QUANTITY.
        /// </summary>
        private void RefreshDetail(MOAssemblyReference assemblyRef)
        {
            if (NoRefreshDetail == true)
            {
                return;
            }

            Dictionary<TPart, int> parts = new Dictionary<TPart, int>();
            assemblyRef.Assembly.GetDetail(ref parts);
            foreach (var item in parts)
            {
                var tempPartRef = new MOPartReference()
                {
                    Part = item.Key,
                    IDMANUFACTURINGORDER = IDMANUFACTURINGORDER,
                    QUANTITY = assemblyRef.QUANTITY.GetValueOrDefault() * item.Value,
                    TODELIVER = assemblyRef.TODELIVER.GetValueOrDefault() * item.Value,
                    DELIVEREDQUANTITY = assemblyRef.DELIVEREDQUANTITY.GetValueOrDefault() * item.Value,
                    FILLINGQUANTITY = assemblyRef.FILLINGQUANTITY.GetValueOrDefault() * item.Value,
                    FILLINGQUANTITYINI = assemblyRef.FILLINGQUANTITYINI.GetValueOrDefault() * item.Value
                };

                RefreshDetail(tempPartRef);
            }
        }


        /// <summary>
        /// Dispatches on the element's runtime type; an element that is neither a part nor an
        /// assembly reference changes nothing.
        /// </summary>
        private void RefreshDetail(TManufacturingOrderElement Element)
        {
            if (NoRefreshDetail == true)
            {
                return;
            }

            var TryPartRef = Element as MOPartReference;
            if (TryPartRef != null)
            {
                RefreshDetail(TryPartRef);
                return;
            }

            var TryAssemblyRef = Element as MOAssemblyReference;
            if (TryAssemblyRef != null)
            {
                RefreshDetail(TryAssemblyRef);
            }
        }


        /// <summary>
        /// Removes the element at index t and subtracts its quantities from the details. An index
        /// at or past Count leaves everything unchanged and returns false.
        /// </summary>
        public bool RemoveAt(int t)
        {
            bool isRemoved = false;

            TManufacturingOrderElement item = null;
            if (t < _MOElements.Count)
            {
                item = _MOElements[t];
                // The handler is detached before the quantities are negated below. Otherwise each
                // negation would push a delta of minus twice the value through the handler, and
                // RefreshDetail would then subtract it once more.
                if (item is System.ComponentModel.INotifyPropertyChanged)
                {
                    // Sender is INotifyPropertyChanged
                    ((System.ComponentModel.INotifyPropertyChanged)item).PropertyChanged -= TManufacturingOrderElement_PropertyChanged;
                }

                isRemoved = _MOElements.Remove(item);


                // Negating the quantities turns the following RefreshDetail into a subtraction,
                // and null quantities stay null. Example: QUANTITY 5 becomes -5, and the detail's
                // QUANTITY drops by 5.
                item.QUANTITY = -item.QUANTITY;
                item.DELIVEREDQUANTITY = -item.DELIVEREDQUANTITY;
                item.TODELIVER = -item.TODELIVER;
                item.FILLINGQUANTITY = -item.FILLINGQUANTITY;
                item.FILLINGQUANTITYINI = -item.FILLINGQUANTITYINI;

                RefreshDetail(item);
            }
            return isRemoved;

        }


        /// <summary>
        /// Removes the reference whose IDELEMENT equals the part's IDPart, with the same detach,
        /// negate and subtract steps as RemoveAt. A null part, or one that is not referenced,
        /// returns false.
        /// </summary>
        public bool Remove(TPart Part)
        {
            bool isRemoved = false;

            if (Part != null)
            {
                var PartRefs = _MOElements.Where(x => (x is MOPartReference && x.IDELEMENT == Part.IDPart)).FirstOrDefault() as MOPartReference;

                if (PartRefs != null)
                {
                    if (PartRefs is System.ComponentModel.INotifyPropertyChanged)
                    {
                        // Sender is INotifyPropertyChanged
                        ((System.ComponentModel.INotifyPropertyChanged)PartRefs).PropertyChanged -= TManufacturingOrderElement_PropertyChanged;
                    }

                    isRemoved = _MOElements.Remove(PartRefs);


                    PartRefs.QUANTITY = -PartRefs.QUANTITY;
                    PartRefs.DELIVEREDQUANTITY = -PartRefs.DELIVEREDQUANTITY;
                    PartRefs.TODELIVER = -PartRefs.TODELIVER;
                    PartRefs.FILLINGQUANTITY = -PartRefs.FILLINGQUANTITY;
                    PartRefs.FILLINGQUANTITYINI = -PartRefs.FILLINGQUANTITYINI;


                    RefreshDetail(PartRefs);

                }
            }

            return isRemoved;
        }


        /// <summary>
        /// Assembly version of Remove; subtracting the negated assembly spreads the removal over
        /// every part it contains.
        /// </summary>
        public bool Remove(TAssembly Assembly)
        {
            bool isRemoved = false;

            if (Assembly != null)
            {
                var AssemblyRef = _MOElements.Where(x => (x is MOAssemblyReference && x.IDELEMENT == Assembly.IDASSEMBLY)).FirstOrDefault() as MOAssemblyReference;

                if (AssemblyRef != null)
                {
                    if (AssemblyRef is System.ComponentModel.INotifyPropertyChanged)
                    {
                        // Sender is INotifyPropertyChanged
                        ((System.ComponentModel.INotifyPropertyChanged)AssemblyRef).PropertyChanged -= TManufacturingOrderElement_PropertyChanged;
                    }

                    isRemoved = _MOElements.Remove(AssemblyRef);

                    AssemblyRef.QUANTITY = -AssemblyRef.QUANTITY;
                    AssemblyRef.DELIVEREDQUANTITY = -AssemblyRef.DELIVEREDQUANTITY;
                    AssemblyRef.TODELIVER = -AssemblyRef.TODELIVER;
                    AssemblyRef.FILLINGQUANTITY = -AssemblyRef.FILLINGQUANTITY;
                    AssemblyRef.FILLINGQUANTITYINI = -AssemblyRef.FILLINGQUANTITYINI;

                    RefreshDetail(AssemblyRef);

                }
            }

            return isRemoved;
        }


        /// <summary>
        /// Routes by the element's Part or Assembly, so it removes whichever stored reference has
        /// the same ID, not necessarily this object. Any other element type returns false.
        /// </summary>
        public bool Remove(TManufacturingOrderElement Element)
        {
            if (Element is MOPartReference)
            {
                return Remove((Element as MOPartReference).Part);
            }
            else if (Element is MOAssemblyReference)
            {
                return Remove((Element as MOAssemblyReference).Assembly);
            }

            return false;
        }


        [Dapper.Contrib.Extensions.Computed]
        public List<NNesting> Nestings { get; set; }





        /// <summary>
        /// Adds the other order's elements into this one and returns true on success; a null other
        /// returns false. With UseInitialState the other's full quantities are added; otherwise
        /// only what remains undelivered is added. The order is locked for the whole merge.
        /// </summary>
        public bool MergeWith(ref TManufacturingOrder other, bool UseInitialState = false )
        {
            bool success = false;
            if (other == null)
            {
                return success;
            }

            lock (this)
            {
                if(UseInitialState)
                {
                    success = MergeInitialState(ref other);
                }
                else
                {
                    success = MergeCurrentState(ref other);
                }

                
            }

            return success;
        }


        /// <summary>
        /// Adds each element of other to the element with the same IDELEMENT, matching TYPE 0 in
        /// the part branch and TYPE 1 in the assembly branch, or else adds a new element.
        /// Bookkeeping stays on, so each += on a subscribed element raises the handler and the
        /// details follow by delta.
        /// </summary>
        private bool MergeInitialState(ref TManufacturingOrder other)
        {
            bool success = true;
            try
            {
                

                foreach (var item in other.MOElements) // MOPartReference // MOAssemblyReference
                {
                    // The full QUANTITY is merged and also added to TODELIVER; delivered counts
                    // are not carried over.
                    int theQ = item.QUANTITY ?? 0;
                    int theFillQini = item.FILLINGQUANTITYINI ?? 0;

                    // A negative initial filling quantity is clamped to 0 for FILLINGQUANTITYINI
                    // and for new elements, while an existing element's FILLINGQUANTITY takes the
                    // raw value. Example: theFillQini -2 adds -2 to FILLINGQUANTITY and 0 to
                    // FILLINGQUANTITYINI.
                    int theFillQini_ForAdd = Math.Max(0, theFillQini);


                    if (item is MOPartReference )
                    {
                        var partRef = item as MOPartReference;
                        var tempPartRef = _MOElements.Where(x => (x.TYPE == 0 && x.IDELEMENT == partRef.IDELEMENT)).FirstOrDefault();

                        if (tempPartRef != null)
                        {
                            tempPartRef.FILLINGQUANTITY += theFillQini;
                            tempPartRef.FILLINGQUANTITYINI += theFillQini_ForAdd;
                            tempPartRef.QUANTITY += theQ;
                            tempPartRef.TODELIVER += theQ;
                        }
                        else
                        {
                            // The new element gets theQ as its quantity and to-deliver count, plus
                            // the clamped filling quantity; AddElement creates its details.
                            AddElement(partRef.Part, theQ, theFillQini_ForAdd);
                        }
                    }
                    else if(item is MOAssemblyReference)
                    {
                        var assemblyRef = item as MOAssemblyReference;
                        var tempAssemblylyRef = _MOElements.Where(x => (x.TYPE == 1 && x.IDELEMENT == assemblyRef.IDELEMENT)).FirstOrDefault();

                        if (tempAssemblylyRef != null)
                        {
                            tempAssemblylyRef.FILLINGQUANTITY += theFillQini;
                            tempAssemblylyRef.FILLINGQUANTITYINI += theFillQini_ForAdd;
                            tempAssemblylyRef.QUANTITY += theQ;
                            tempAssemblylyRef.TODELIVER += theQ;
                        }
                        else
                        {
                            AddElement(assemblyRef.Assembly, theQ, theFillQini_ForAdd);
                        }
                    }


                }
            }
            catch
            {
                // Any exception ends the merge with false, and elements merged before it stay
                // merged.
                success = false;
            }

            return success;
        }


        /// <summary>
        /// Merges only what other still has to deliver, with bookkeeping switched off, so elements
        /// and detail rows are each merged directly from other's lists. New entries start with
        /// DELIVEREDQUANTITY 0. Exceptions are not caught here and reach the caller after the
        /// finally block.
        /// </summary>
        private bool MergeCurrentState(ref TManufacturingOrder other)
        {
            bool success = false;
            NoRefreshDetail = true;
            try
            {

                foreach (var item in other.MOElements) // MOPartReference // MOAssemblyReference
                {
                    // Example: QUANTITY 10, DELIVEREDQUANTITY 4 and FILLINGQUANTITYINI 10 give
                    // theQ 6, theFillQ_ForAdd 6 and theFillQini_ForAdd 6. With FILLINGQUANTITYINI
                    // 3 instead, FILLINGQUANTITY gets -1 and FILLINGQUANTITYINI gets 0.
                    int theQ = (item.QUANTITY ?? 0) - (item.DELIVEREDQUANTITY ?? 0);
                    int theFillQini = (item.FILLINGQUANTITYINI ?? 0);
                    int theFillQini2 = (item.DELIVEREDQUANTITY ?? 0);
                    int theFillQ_ForAdd = theFillQini - theFillQini2;
                    int theFillQini_ForAdd = Math.Max(0, theFillQ_ForAdd);

                    // Matches on both TYPE and IDELEMENT, so a part and an assembly with the same
                    // ID are kept apart.
                    var tempRef = _MOElements.Where(x => (x.TYPE == item.TYPE && x.IDELEMENT == item.IDELEMENT)).FirstOrDefault();
                    if (tempRef != null)
                    {
                        tempRef.FILLINGQUANTITY += theFillQ_ForAdd;
                        tempRef.FILLINGQUANTITYINI += theFillQini_ForAdd;
                        tempRef.TODELIVER += theQ;
                        tempRef.QUANTITY += theQ;
                        // Accepting makes the merged values the tracked baseline. Without this, a
                        // later edit would report the merged amounts as part of its delta and add
                        // them to the details, which are merged separately below.
                        if (tempRef is MOPartReference)
                        {
                            (tempRef as MOPartReference).CastToIChangeTrackable().AcceptChanges();
                        }
                        else if (tempRef is MOAssemblyReference)
                        {
                            (tempRef as MOAssemblyReference).CastToIChangeTrackable().AcceptChanges();
                        }

                    }
                    else
                    {
                        if (item is MOPartReference)
                        {
                            // A copy of other's element, re-pointed at this order and loaded with
                            // the remaining quantities, accepted before it is subscribed.
                            var partRef = new MOPartReference(item as MOPartReference).AsTrackable();
                            partRef.IDMANUFACTURINGORDER = IDMANUFACTURINGORDER;
                            partRef.FILLINGQUANTITY = theFillQ_ForAdd;
                            partRef.FILLINGQUANTITYINI = theFillQini_ForAdd;
                            partRef.DELIVEREDQUANTITY = 0;
                            partRef.QUANTITY = theQ;
                            partRef.TODELIVER = theQ;
                            partRef.CastToIChangeTrackable().AcceptChanges();
                            ((System.ComponentModel.INotifyPropertyChanged)partRef).PropertyChanged += TManufacturingOrderElement_PropertyChanged;
                            _MOElements.Add(partRef);
                        }
                        else if (item is MOAssemblyReference)
                        {
                            var assemblyRef = new MOAssemblyReference(item as MOAssemblyReference).AsTrackable();
                            assemblyRef.IDMANUFACTURINGORDER = IDMANUFACTURINGORDER;
                            assemblyRef.FILLINGQUANTITY = theFillQ_ForAdd;
                            assemblyRef.FILLINGQUANTITYINI = theFillQini_ForAdd;
                            assemblyRef.DELIVEREDQUANTITY = 0;
                            assemblyRef.QUANTITY = theQ;
                            assemblyRef.TODELIVER = theQ;
                            assemblyRef.CastToIChangeTrackable().AcceptChanges();
                            ((System.ComponentModel.INotifyPropertyChanged)assemblyRef).PropertyChanged += TManufacturingOrderElement_PropertyChanged;
                            _MOElements.Add(assemblyRef);
                        }

                    }

                }


                // Detail rows are merged by IDPART with the same arithmetic, since RefreshDetail
                // is disabled and would not rebuild them.
                foreach (var item in other.MODetails)
                {
                    int theQ = (item.QUANTITY ?? 0) - (item.DELIVEREDQUANTITY ?? 0);
                    int theFillQini = (item.FILLINGQUANTITYINI ?? 0);
                    int theFillQini2 = (item.DELIVEREDQUANTITY ?? 0);
                    int theFillQ_ForAdd = theFillQini - theFillQini2;
                    int theFillQini_ForAdd = Math.Max(0, theFillQ_ForAdd);

                    var tempDetl = _MODetails.Where(x => (x.IDPART == item.IDPART)).FirstOrDefault();
                    if (tempDetl != null)
                    {
                        tempDetl.FILLINGQUANTITY += theFillQ_ForAdd;
                        tempDetl.FILLINGQUANTITYINI += theFillQini_ForAdd;
                        tempDetl.TODELIVER += theQ;
                        tempDetl.QUANTITY += theQ;
                    }
                    else
                    {
                        // The new row is copied from other's row and rewritten with this order's
                        // ID and the remaining quantities.
                        var detlToAdd = new TManufacturingOrderDetail(item);
                        detlToAdd.IDMANUFACTURINGORDER = this.IDMANUFACTURINGORDER;
                        detlToAdd.FILLINGQUANTITY = theFillQ_ForAdd;
                        detlToAdd.FILLINGQUANTITYINI = theFillQini_ForAdd;
                        detlToAdd.TODELIVER = theQ;
                        detlToAdd.QUANTITY = theQ;
                        detlToAdd.DELIVEREDQUANTITY = 0;
                        _MODetails.Add(detlToAdd);
                    }

                }

                success = true;

            }
            finally
            {
                // The flag is cleared before RefreshPartsToNest, which does not check it.
                NoRefreshDetail = false;
                RefreshPartsToNest();
            }

            return success;
        }


        
        /// <summary>
        /// Raises each referenced part's TONEST to the element's TODELIVER when it is lower,
        /// treating null as 0. When the matching detail row's part object holds a different value,
        /// the new value is copied onto it as well. TONEST is never lowered here.
        /// </summary>
        public void RefreshPartsToNest()
        {
            foreach (MOPartReference partRef in _MOElements.Where(x => (x is MOPartReference)).Select(x => (x as MOPartReference)))
            {
                if (partRef.Part.TONEST.GetValueOrDefault() < partRef.TODELIVER.GetValueOrDefault())
                {
                    // Adding the difference sets TONEST equal to TODELIVER. Example: TONEST 3 and
                    // TODELIVER 7 give 3 + (7 - 3) = 7.
                    partRef.Part.TONEST = partRef.Part.TONEST.GetValueOrDefault() + (partRef.TODELIVER.GetValueOrDefault() - partRef.Part.TONEST.GetValueOrDefault());

                    var ptRefTODEL2 = _MODetails.Where(x => x.IDPART == partRef.Part.IDPart).Select(x => x.PartModel).FirstOrDefault();
                    if(ptRefTODEL2 != null )
                    {
                        if(ptRefTODEL2.TONEST != partRef.Part.TONEST)
                        {
                            ptRefTODEL2.TONEST = partRef.Part.TONEST;
                        }
                    }

                    
                }
            }
        }


        /// <summary>
        /// Replaces each assembly reference with part references for its contents. Each of the
        /// assembly's quantities is multiplied by the part's count from GetDetail and added onto an
        /// existing reference to that part or onto a new one. Bookkeeping is off because the detail
        /// rows already hold these parts from when the assemblies were added. Afterwards each
        /// element's delivery and filling counts are copied from its detail row.
        /// </summary>
        public void ExplodeAssemblies()
        {
            lock (this)
            {
                // Taken as a list so the assemblies can be removed from _MOElements after the
                // loop.
                var Assemblies = MOElements.Where(x => (x is MOAssemblyReference)).Select(x => (x as MOAssemblyReference))
                                                .ToList();

                try
                {
                    NoRefreshDetail = true;
                    foreach (var item in Assemblies)
                    {
                        Dictionary<TPart, int> parts = new Dictionary<TPart, int>();
                        item.Assembly.GetDetail(ref parts);

                        foreach (var element in parts.ToList())
                        {
                            MOPartReference TempRef = new MOPartReference()
                            {
                                IDMANUFACTURINGORDER = IDMANUFACTURINGORDER,
                                Part = element.Key
                            };

                            // These are int? products, so a null assembly quantity gives null.
                            // Example: an assembly with QUANTITY 2 and a part count of 3 gives 6.
                            TempRef.QUANTITY = item.QUANTITY * element.Value;
                            TempRef.TODELIVER = item.TODELIVER * element.Value;
                            TempRef.FILLINGQUANTITY = item.FILLINGQUANTITY * element.Value;
                            TempRef.FILLINGQUANTITYINI = item.FILLINGQUANTITYINI * element.Value;
                            TempRef.DELIVEREDQUANTITY = item.DELIVEREDQUANTITY * element.Value;

                            var AlreadyExist = _MOElements.Where(x => (x is MOPartReference && x.IDELEMENT == element.Key.IDPart)).FirstOrDefault() as MOPartReference;
                            if (AlreadyExist != null)
                            {
                                AlreadyExist.QUANTITY += TempRef.QUANTITY;
                                AlreadyExist.TODELIVER += TempRef.TODELIVER;
                                AlreadyExist.FILLINGQUANTITY += TempRef.FILLINGQUANTITY;
                                AlreadyExist.FILLINGQUANTITYINI += TempRef.FILLINGQUANTITYINI;
                                AlreadyExist.DELIVEREDQUANTITY += TempRef.DELIVEREDQUANTITY;

                                // The summed values become the tracked baseline, so they do not
                                // later show up as a delta.
                                AlreadyExist.CastToIChangeTrackable().AcceptChanges();
                            }
                            else
                            {
                                // New part references are wrapped and subscribed the same way as
                                // in AddElement.
                                var TrackableAssemblyRef = TempRef.AsTrackable();
                                ((System.ComponentModel.INotifyPropertyChanged)TrackableAssemblyRef).PropertyChanged += TManufacturingOrderElement_PropertyChanged;
                                _MOElements.Add(TrackableAssemblyRef);
                            }

                        }
                    }


                    // Assemblies are dropped without negation or RefreshDetail, so the detail rows
                    // keep their totals, which the part references now carry.
                    foreach (var item in Assemblies)
                    {
                        _MOElements.Remove(item);
                    }

                    // Aligns the remaining elements with their detail rows, since x += d - x sets
                    // x to d; QUANTITY and FILLINGQUANTITYINI keep the sums from above. Example:
                    // element TODELIVER 6 and detail TODELIVER 9 give 6 + 3 = 9.
                    foreach (var item in MOElements.Select(x => x as MOPartReference))
                    {
                        var DetailRec = MODetails.Where(x => x.IDPART == item.IDELEMENT).FirstOrDefault();
                        if (DetailRec != null)
                        {
                            item.TODELIVER += DetailRec.TODELIVER - item.TODELIVER;
                            item.DELIVEREDQUANTITY += DetailRec.DELIVEREDQUANTITY - item.DELIVEREDQUANTITY;
                            item.FILLINGQUANTITY += DetailRec.FILLINGQUANTITY - item.FILLINGQUANTITY;
                        }
                    }
                }
                finally
                {
                    // Bookkeeping is restored and TONEST raised for the new part references even
                    // when the explosion stops part-way through.
                    NoRefreshDetail = false;
                    RefreshPartsToNest();
                }
                


            }

        }


#region DAPPER_FIELDS

        /// <summary>
        /// IDMANUFACTURINGORDER
        /// </summary>
        [Dapper.Contrib.Extensions.Key]
        public virtual int IDMANUFACTURINGORDER { get; set; }

        /// <summary>
        /// ORDERCODE
        /// </summary>
        public virtual string ORDERCODE { get; set; }

        /// <summary>
        /// NAME
        /// </summary>
        public virtual string NAME { get; set; }

        /// <summary>
        /// PUSER
        /// </summary>
        public virtual string PUSER { get; set; }

        /// <summary>
        /// LASTCHANGEDATE
        /// </summary>
        public virtual DateTime? LASTCHANGEDATE { get; set; }

        /// <summary>
        /// IDMATERIAL
        /// </summary>
        public virtual int? IDMATERIAL { get; set; }

        /// <summary>
        /// IDMATERIALTYPE
        /// </summary>
        public virtual int? IDMATERIALTYPE { get; set; }

        /// <summary>
        /// IDTHICKNESS
        /// </summary>
        public virtual int? IDTHICKNESS { get; set; }

        /// <summary>
        /// FORCEDMATERIAL
        /// </summary>
        public virtual bool? FORCEDMATERIAL { get; set; }

        /// <summary>
        /// IDMACHINE
        /// </summary>
        public virtual int? IDMACHINE { get; set; }

        /// <summary>
        /// IDRULE
        /// </summary>
        public virtual int? IDRULE { get; set; }
        #endregion


    }

}
