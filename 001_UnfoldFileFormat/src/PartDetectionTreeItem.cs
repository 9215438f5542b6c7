/*
 * Holds one detected part for the part-selection tree and chooses its product template, profile
 * type, material and unfold flag, exposing each choice as a bindable property. The setters chain
 * into one another: choosing a model refreshes the thickness-based types and the unfold flag, and
 * choosing a type writes the sheet thickness back to the part's statistics and recomputes the
 * profile length. Geometry comes from AIManager statistics looked up by the base name, with the
 * Eyeshot entity's box as fallback for the length. PartDetectionTreeItemSub runs the first
 * detection in a fixed order: geometry, then name keywords, then material. DetectedProductEntry is
 * a separate bindable record of one product, its designation and its template id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using UnfoldSettings;
using DraleRix;
using UnfoldFileFormat.AI;

using ZalnoBex;


namespace UnfoldFileFormat
{
    #region ComboBox item storage and informations

    /// <summary>
    /// Class for partDetection treeItem. Displayed in part selection window. Tha sub component of treeView.
    /// </summary>
    public class PartDetectionTreeItem : INotifyPropertyChanged
    {
        /// <summary>
        /// The base name is derived from the part name and is the key for every AIManager
        /// statistics lookup, so it must follow any change of _sPartName.
        /// </summary>
        string _sPartName = null;
        string _sBaseName = null;
        string _sAliasName = null;

        /// <summary>
        /// Nom de la pièce.
        /// </summary>
        public string PartName
        {
            get
            {
                return _sPartName;
            }
            set
            {
                if (value != _sPartName)
                {
                    _sPartName = value;
                    // The base name is refreshed in the setter, but no PropertyChanged is raised
                    // for PartName, so a bound view does not see the rename.
                    _sBaseName = StringProcess.GetBase(_sPartName);
                }
            }
        }
        /// <summary>
        /// Nom de l'alias de la pièce.
        /// </summary>
        public string AliasName
        {
            get
            {
                return _sAliasName;
            }
            set
            {
                if (value != _sAliasName)
                {
                    _sAliasName = value;
                    NotifyPropertyChanged("AliasName");
                }
            }
        }
        /// <summary>
        /// The name-only constructor leaves this at 0, and the full constructor sets it to 1.
        /// </summary>
        int _iQuantity = 0;
        /// <summary>
        /// QTE de la pièce.
        /// </summary>
        public int Quantity
        {
            get
            {
                return _iQuantity;
            }
            set
            {
                if (value != _iQuantity)
                {
                    _iQuantity = value;
                    NotifyPropertyChanged("Quantity");
                }
            }        
        }
        /// <summary>
        /// The setter raises no notification. The value is filled from the statistics by
        /// DetectModelTypeFromGeometry, and for template 1 UpdateSelectedTypeForSheet matches it
        /// against the thickness list.
        /// </summary>
        double _dSheetThickness = 0.0;
        /// <summary>
        /// Epaisseur de la pièce.
        /// </summary>
        public double SheetThickness
        {
            get
            {
                return _dSheetThickness;
            }
            set
            {
                if (value != _dSheetThickness)
                {
                    _dSheetThickness = value;
                }
            }
        }
        double _dProductLength = 0.0;
        /// <summary>
        /// Longueur du profilé de la pièce.
        /// </summary>
        public double ProductLength
        {
            get
            {
                return _dProductLength;
            }
            set
            {
                // The setter runs even when the value is unchanged, so assigning the same length
                // still recomputes HasConsistentProductLength and raises the notification.
                _dProductLength = value;
                HasConsistentProductLength = HasConsistentPL();
                NotifyPropertyChanged("ProductLength");
            }
        }
        Entity _entity = null;
        /// <summary>
        /// Entité de la pièce selon Eyeshot.
        /// </summary>
        public Entity Entity
        {
            get
            {
                return _entity;
            }
            set
            {
                _entity = value;
            }
        }
        /// <summary>
        /// The parent is a reference, and the copy constructor shares it with the source item
        /// rather than duplicating it.
        /// </summary>
        TreeItem _parentItem = null;
        /// <summary>
        /// Référence de l'assemblage parent (null si la pièce ne fait pas partie d'un assemblage).
        /// </summary>
        public TreeItem ParentItem
        {
            get
            {
                return _parentItem;
            }
            set
            {
                _parentItem = value;
            }
        }
        /// <summary>
        /// Etat de sélection dans l'arbre de la pièce (check action).
        /// </summary>
        public bool IsSelected { get; set; }
        /// <summary>
        /// -1 is set by the name-only constructor. Each change of ProcessState notifies the binding
        /// and also raises the static ObjectSelectionTreeChanged with ObjectSelection.Root, so the
        /// whole selection window is told, not only this row.
        /// </summary>
        int _iProcessState = 0;
        /// <summary>
        /// Etat d'avancement de l'analyse de la pièce (waiting, success, failed, warning).
        /// </summary>
        public int ProcessState { get { return _iProcessState; } set { if (_iProcessState != value) { _iProcessState = value; NotifyPropertyChanged("ProcessState"); OnObjectSelectionTreeChanged(ObjectSelection.Root); } } }


        /// <summary>
        /// Starts as true and stays true for models that need no profile length. See
        /// HasConsistentPL.
        /// </summary>
        bool _bHasConsistentProductLength = true;
        /// <summary>
        /// Le produit a une longuer de profilé cohérente avec la taille de la pièce.
        /// </summary>
        public bool HasConsistentProductLength
        {
            get
            {
                return _bHasConsistentProductLength;
            }
            set
            {
                if (value != _bHasConsistentProductLength)
                {
                    _bHasConsistentProductLength = value;
                    NotifyPropertyChanged("HasConsistentProductLength");
                }
            }
        }
        #region Information analyse géométrique
        // Pour faciliter les traitements et l'affichage.

        string _sTypeInformations = "";
        /// <summary>
        /// Informations sur la géométrie.
        /// </summary>
        public string TypeInformations
        {
            get
            {
                return _sTypeInformations;
            }
            set
            {
                if (value != _sTypeInformations)
                {
                    _sTypeInformations = value;
                    NotifyPropertyChanged("TypeInformations");
                }
            }
        }
        /// <summary>
        /// Holds the thickness message built by UpdateSelectedTypeForSheet. It is empty whenever
        /// that method finds a matching thickness or does not apply.
        /// </summary>
        string _sSheetInformations = "";
        /// <summary>
        /// Informations sur la géométrie.
        /// </summary>
        public string SheetInformations
        {
            get
            {
                return _sSheetInformations;
            }
            set
            {
                if (value != _sSheetInformations)
                {
                    _sSheetInformations = value;
                    NotifyPropertyChanged("SheetInformations");
                }
            }
        }
        /// <summary>
        /// This holds per-item ProductTemplateEntry objects built from
        /// PartDetection._lModelEntries, so editing a model's profile list here edits this item's
        /// entries.
        /// </summary>
        List<ProductTemplateEntry> _lModelEntries = null;
        /// <summary>
        /// Modèles de tous les produits possibles.
        /// </summary>
        public List<ProductTemplateEntry> ModelEntries
        {
            get
            {
                return _lModelEntries;
            }
            set
            {
                if (value != _lModelEntries)
                {
                    _lModelEntries = value;
                    NotifyPropertyChanged("ModelEntries");
                }
            }
        }
        /// <summary>
        /// The setter's side effects only run when the reference changes. The
        /// ConfigureSelectedModelType overloads clear the field first so that re-selecting the same
        /// model still runs them.
        /// </summary>
        ProductTemplateEntry _SelectedModel = null;
        /// <summary>
        /// Modèle selon le nom du fichier.
        /// </summary>
        public ProductTemplateEntry SelectedModel
        {
            get
            {
                return _SelectedModel;
            }
            set
            {
                if (value != _SelectedModel)
                {
                    _SelectedModel = value;
                    NotifyPropertyChanged("SelectedModel");
                    if (_SelectedModel != null)
                    {
                        // This fills and matches the thickness list for template 1 before the
                        // first profile entry is chosen, so for template 1 the thickness match is
                        // kept and no entry is forced.
                        UpdateSelectedTypeForSheet();
                        // Every model except template 1 gets its first profile entry as a default
                        // type.
                        if (_SelectedModel.IdProductTemplate != 1 && _SelectedModel.ProductProfileEntries != null && _SelectedModel.ProductProfileEntries.Count>0)
                        {
                            SelectedType = _SelectedModel.ProductProfileEntries[0];
                        }

                        // Runs last, so the unfold flag sees the model as finally chosen.
                        UpdateComputeUnfold();
                    }
                }
            }
        }
        /// <summary>
        /// Met à jour la liste des types uniquement.
        /// </summary>
        /// <param name="lPPE"></param>
        public void SetProductProfileEntries(List<ProductProfileEntry> lPPE)
        {
            // Assumes _SelectedModel is non-null. Its only shown caller,
            // UpdateSelectedTypeForSheet, checks that first.
            if (lPPE != null)
            {
                _SelectedModel.ProductProfileEntries = lPPE;
                NotifyPropertyChanged("SelectedModel");
            }
        }
        /// <summary>
        /// The setter updates the thickness stored in the statistics and then the profile length,
        /// and notifies only after both.
        /// </summary>
        ProductProfileEntry _SelectedType = null;
        /// <summary>
        /// Type Sélection selon le nom du fichier.
        /// </summary>
        public ProductProfileEntry SelectedType
        {
            get
            {
                return _SelectedType;
            }
            set
            {
                if (value != _SelectedType)
                {
                    _SelectedType = value;
                    UpdateProductSheetThickness();
                    UpdatePoductLength();
                    NotifyPropertyChanged("SelectedType");
                }
            }
        }

        MaterialEntry _SelectedMaterialType = null;
        /// <summary>
        /// Type croissance ferritique ou austénitique.
        /// </summary>
        public MaterialEntry SelectedMaterialType
        {
            get
            {
                return _SelectedMaterialType;
            }
            set
            {
                if (value != _SelectedMaterialType)
                {
                    _SelectedMaterialType = value;
                    // Changing the material rebuilds the thickness list of a template-1 model from
                    // the new material, then resets the tone to the first entry.
                    UpdateSelectedTypeForSheet();
                    NotifyPropertyChanged("SelectedMaterialType");
                    SelectedMaterialToneIndex = 0;
                }
            }
        }
        /// <summary>
        /// This is an index into the tones of SelectedMaterialType, so it is reset to 0 whenever
        /// the material changes.
        /// </summary>
        int _iSelectedMaterialToneIndex = 0;
        /// <summary>
        /// Index du matériau selon la tolérance.
        /// </summary>
        public int SelectedMaterialToneIndex
        {
            get
            {
                return _iSelectedMaterialToneIndex;
            }
            set
            {
                if (value != _iSelectedMaterialToneIndex)
                {
                    _iSelectedMaterialToneIndex = value;
                    NotifyPropertyChanged("SelectedMaterialToneIndex");
                }
            }
        }
        List<MaterialEntry> _lMaterialEntries = null;
        /// <summary>
        /// Entrées de types.
        /// </summary>
        public List<MaterialEntry> MaterialEntries
        {
            get
            {
                return _lMaterialEntries;
            }
            set
            {
                if (value != _lMaterialEntries)
                {
                    _lMaterialEntries = value;
                    NotifyPropertyChanged("MaterialEntries");
                }
            }
        }

        /// <summary>
        /// Set only through UpdateComputeUnfold, which recomputes it from the selected model and
        /// the part size.
        /// </summary>
        bool _bComputeUnfold = false;
        /// <summary>
        /// Déplier la pièce.
        /// </summary>
        public bool ComputeUnfold
        {
            get
            {
                return _bComputeUnfold;
            }
            set
            {
                if (value != _bComputeUnfold)
                {
                    _bComputeUnfold = value;
                    NotifyPropertyChanged("ComputeUnfold");
                }
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Constructeur avec le nom de la pièce uniquement.
        /// </summary>
        /// <param name="sPartName">nom de la pièce.</param>
        public PartDetectionTreeItem(string sPartName)
        {
            // Fields are written directly, so no notification, auto-save or tree event fires.
            // ModelEntries and MaterialEntries stay null because PartDetectionTreeItemSub is not
            // called.
            _sPartName = sPartName;
            _sAliasName = sPartName;
            _sBaseName = StringProcess.GetBase(_sPartName);
            _entity = null;
            _parentItem = null;
            IsSelected = false;
            _bComputeUnfold = false;
            _iProcessState = -1;
            _iQuantity = 0;
            _dSheetThickness = 0;
            _dProductLength = 0;
            _bHasConsistentProductLength = true;
            _sTypeInformations = "";
            _sSheetInformations = "";
        }
        /// <summary>
        /// Constructeur par copie
        /// </summary>
        /// <param name="item"> PartDetectionTreeItem à copier </param>
        public PartDetectionTreeItem(PartDetectionTreeItem item)
        {
            // The copy goes through the setters so the base name is derived again. PropertyChanged
            // has no subscribers yet, so no binding or auto-save fires.
            PartName = item.PartName;
            AliasName = item.AliasName;
            // The entity and parent are shared with the source item, not copied.
            _entity = item.Entity;
            _parentItem = item.ParentItem;
            IsSelected = item.IsSelected;
            // If the copied state differs from the initial 0, the setter also raises the static
            // ObjectSelectionTreeChanged during construction.
            ProcessState = item.ProcessState;
            Quantity = item.Quantity;
            // Thickness and length are not copied. They are re-derived by PartDetectionTreeItemSub
            // and the setters it triggers.
            _dSheetThickness = 0.0;
            _dProductLength = 0.0;
            _bHasConsistentProductLength = true;
            TypeInformations = "";
            SheetInformations = "";
            PartDetectionTreeItemSub();
        }
        /// <summary>
        /// Constructeur complet.
        /// </summary>
        /// <param name="sPartName">Référence de la pièce.</param>
        /// <param name="entity">Entité Eyeshot.</param>
        /// <param name="parentItem">Assemblage de la pièce (si elle en fait partie).</param>
        /// <param name="bSelected">Etat de sélection dans la liste.</param>
        /// <param name="iProcessState">Etat d'avancement de l'analyse de la pièce.</param>
        public PartDetectionTreeItem(string sPartName, Entity entity, TreeItem parentItem, bool bSelected, int iProcessState)
        {
            PartName = sPartName;
            AliasName = sPartName;
            _entity = entity;
            _parentItem = parentItem;
            IsSelected = bSelected;
            ProcessState = iProcessState;
            // A fully described part starts with a quantity of 1.
            Quantity = 1;
            _dSheetThickness = 0;
            _dProductLength = 0;
            _bHasConsistentProductLength = true;
            _sTypeInformations = "";
            _sSheetInformations = "";
            PartDetectionTreeItemSub();
        }
        /// <summary>
        /// Constructeur pour treeItem éléments unique.
        /// </summary>
        void PartDetectionTreeItemSub()
        {
            // Without a name there is nothing to look up, so the model and material lists stay
            // null.
            if (_sPartName == null)
            {
                return;
            }

            _lModelEntries = new List<ProductTemplateEntry>();
            foreach (ProductTemplateEntry item in PartDetection._lModelEntries)
            {
                _lModelEntries.Add(new ProductTemplateEntry(item));
            }

            // Geometry detection comes first. Keyword detection from the name only runs when it
            // leaves SelectedModel null.
            if ((SettingsManager.AskForArtificialIntelligenceDetection) && _sPartName != null)
            {
                // The part is registered under its full name, while the statistics lookups in this
                // class use _sBaseName.
                if (!AIManager.Contains(_sPartName))
                {
                    AIManager.Add(_sPartName);
                }

                // Return codes: 0 means a model was chosen by DetectModelTypeFromGeometry itself,
                // -1 means the template-1 fallback, and -2 or -3 mean the first model entry.
                int iAutoDetectionModelTypeResult = DetectModelTypeFromGeometry(_lModelEntries);
                if (iAutoDetectionModelTypeResult == -1)
				{
                    foreach (ProductTemplateEntry item in _lModelEntries)
                    {
                        if (item.IdProductTemplate == 1)
                        {
                            // The SelectedModel setter has already computed the profile length,
                            // and it is then forced back to 0 for this fallback.
                            SelectedModel = item;
                            ProductLength = 0.0;
                            break;
                        }
                    }
				}
                else if (iAutoDetectionModelTypeResult == -2)
                {
                    // This reads the first model entry, so PartDetection._lModelEntries must not
                    // be empty when the code reaches here.
                    SelectedModel = _lModelEntries[0];
                    ProductLength = 0.0;
                }
                else if (iAutoDetectionModelTypeResult == -3)
                {
                    SelectedModel = _lModelEntries[0];
                    ProductLength = 0.0;
                }
            }

            // This is reached when AI detection is off, when detection returned 0 after clearing
            // its model (for example for template -1), or when it found no matching template.
            if (SelectedModel == null)
            {
                string sModelDetected = null;
                string sTypeDetected = null;
                if (SettingsManager.AskForKeyWordsDetection)
                {
                    PartDetectionUtilities.DetectModelTypeFromPartName(_sPartName,_lModelEntries, out sModelDetected, out sTypeDetected);
                }

                // This also runs when keyword detection is off or finds nothing. With a null model
                // name it falls back to template 1.
                ConfigureSelectedModelType(sModelDetected, sTypeDetected);
            }

            // The item gets its own MaterialEntry objects, built from the shared settings list.
            List<MaterialEntry> materialEntriesSettings = SettingsManager.GetMaterialSettings();
            _lMaterialEntries = new List<MaterialEntry>();
            foreach (MaterialEntry item in materialEntriesSettings)
            {
                _lMaterialEntries.Add(new MaterialEntry(item));
            }

            bool bLockMaterialInfo; int iSelectedMaterialType; string sSelectedMaterialType; string sSelectedMaterialTone; double dSelectedMaterialThickness;
            SettingsManager.GetMaterialInfo(out bLockMaterialInfo, out iSelectedMaterialType, out sSelectedMaterialType, out sSelectedMaterialTone, out dSelectedMaterialThickness, false);

            // The material is looked up by name in this item's own list, so the selected entry is
            // one of _lMaterialEntries.
            SelectedMaterialType = SettingsManager.GetMaterialEntry(sSelectedMaterialType, true, _lMaterialEntries);
            if (_SelectedMaterialType != null)
            {
                // The tone index only means something once a material is chosen, so it is set only
                // in that case.
                SelectedMaterialToneIndex = SettingsManager.GetMaterialToneEntryIndex(sSelectedMaterialTone, _SelectedMaterialType, true);
            }

            // This final pass also covers the case where the material was unchanged (for example
            // still null), so its setter did not run.
            UpdateSelectedTypeForSheet();
        }
        #endregion
        #region Behaviors
        /// <summary>
        /// Prérempli le type pour un résultat de détection sous forme d'épaisseur.
        /// </summary>
        /// <param name="sPPType"></param>
        public void UpdateSelectedTypeForSheet(string sPPType = null)
        {
            string sSheetInformations = "";
            // Only template 1 with a material uses the thickness list. Every other case just
            // clears SheetInformations.
            if (_SelectedModel != null && _SelectedModel.IdProductTemplate == 1 && _SelectedMaterialType != null)
            {
                // The model's profile entries are replaced by the material's thicknesses as
                // strings, so any earlier type list of a template-1 model is discarded here.
                SetProductProfileEntries(ConvertThicknessList(_SelectedMaterialType._lMaterialThicknesses));
                // The target is the given type text parsed as a number, else the detected sheet
                // thickness. Zero or a negative value skips matching.
                double dSelectedThickness = sPPType == null ? _dSheetThickness : StringProcess.GetDouble(sPPType);
                if (dSelectedThickness > 0.0)
                {
                    double dTolerance = CustomLib3D._dTolerance;
                    bool bSucceeded = false;
                    double dMaterialThickness;
                    foreach (ProductProfileEntry item in _SelectedModel.ProductProfileEntries)
                    {
                        dMaterialThickness = StringProcess.GetDouble(item.Type);
                        // Example: with a target of 1.5 and entries "1", "1.5" and "2", "1.5" is
                        // selected, which in turn updates the statistics thickness and the profile
                        // length.
                        if (Math.Abs(dMaterialThickness - dSelectedThickness) < dTolerance)
                        {
                            SelectedType = item;
                            bSucceeded = true;
                            break;
                        }
                    }
                    if (!bSucceeded)
                    {
                        // If nothing matches, the message shows the detected thickness rounded to
                        // two decimals, e.g. 1.634 becomes "…: 1.63".
                        sSheetInformations = LocalizationResources.FileInfo_Thickness + ": " + Math.Round(_dSheetThickness, 2);
                    }
                }
            }
            SheetInformations = sSheetInformations;
        }
        /// <summary>
        /// Converti une liste de matériau en liste de produits.
        /// </summary>
        /// <param name="lMaterialThicknesses">Liste de matériaux</param>
        /// <returns>Liste de produits</returns>
        List<ProductProfileEntry> ConvertThicknessList(List<MaterialThicknessEntry> lMaterialThicknesses)
        {
            List<ProductProfileEntry> lPPE = new List<ProductProfileEntry>();
            if (lMaterialThicknesses != null)
            {
                foreach (MaterialThicknessEntry item in lMaterialThicknesses)
                {
                    // Each thickness becomes a profile entry whose Type is its text, which the
                    // thickness matching later parses back to a number.
                    lPPE.Add(new ProductProfileEntry(StringProcess.GetString(item._dMaterialThickness)));
                }
            }
            return lPPE;
        }
        /// <summary>
        /// Met a jour l'épaisseur de la pièce selon le type sélectionné et l'epaisseur pré-analyser.
        /// </summary>
        public void UpdateProductSheetThickness()
        {
            // Only template 1 stores a thickness in its type, so other models never touch the
            // statistics here.
            if (_SelectedModel != null && _SelectedModel.IdProductTemplate == 1 &&
                 _SelectedType != null)
            {
                double dThickness = StringProcess.GetDouble(_SelectedType.Type);
                if (dThickness > 0.0 && AIManager.Contains(_sBaseName))
                {
                    // The thickness is written into the object returned by GetStats(true), and
                    // later lookups of the same base name may read this value.
                    PartStatistics ps = AIManager.Entries[_sBaseName].GetStats(true);
                    // Differences within UserMode._dTolerance count as equal, so only a real
                    // change is written.
                    if (Math.Abs(ps._dSheetThickness - dThickness) > UserMode._dTolerance)
                    {
                        // A thickness that was never detected (0) is filled silently.
                        if (ps._dSheetThickness == 0.0)
                        {
                            ps._dSheetThickness = dThickness;
                        }
                        else
                        {
                            // A part with folds gets a warning first, but the new thickness is
                            // still written after the box is closed.
                            if (ps.ContainsFold())
                            {
                                System.Windows.Forms.MessageBox.Show(LocalizationResources.WarningTryToModifySheetThicknessInPartWithFold, LocalizationResources.Warning, System.Windows.Forms.MessageBoxButtons.OK);
                            }
                            ps._dSheetThickness = dThickness;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Met a jour la longueur de proffilé pour chaque PartDetection. (En fonction du type)
        /// </summary>
        public int UpdatePoductLength()
        {
            // Only models with PT_Type 1 carry a profile length. All others have it forced to 0.
            if(NeedProfileLength())
			{
                // A length of 0 means none was set yet, so it is filled from the part size. A
                // length already set by the user is kept and only checked.
                if(_dProductLength == 0.0)
				{
                    ProductLength = Math.Round(getProfileLength(),2);
                }
				else
				{
                    HasConsistentProductLength = HasConsistentPL();
				}
			}
			else
			{
                // On met la longueur de profile à 0.0 pour les Panels.
                ProductLength = 0.0;
            }
            // The result is 0 on every path.
            return 0;
        }
        /// <summary>
        /// Identifie si la dimension du profilé est identifié en fonction de la taille de la pièce.
        /// </summary>
        public bool HasConsistentPL()
        {
            // Anything that cannot be checked (no profile needed, no type, no statistics) counts
            // as consistent.
            if (NeedProfileLength() && SelectedType != null)
            {
                if (AIManager.Contains(_sBaseName))
                {
                    bool bSectionIsAPurcentageOfPL = false;
                    // The type text is lowered and split on 'x', e.g. "40X20x2" gives "40", "20"
                    // and "2".
                    string s = SelectedType.Type.ToLower();
                    List<string> ls = StringProcess.Parse(s, 'x');

                    PartStatistics ps = AIManager.Entries[_sBaseName].GetStats(false);

                    // When statistics exist but have no main box, the result is false.
                    if (ps.MainBB != null)
                    {
                        double dBBpX = ps.MainBB._dBoxSizeX, dBBpY = ps.MainBB._dBoxSizeY, dBBpZ = ps.MainBB._dBoxSizeZ;

                        if (ls != null && ls.Count > 0)
                        {
                            double dSectionParam;
                            // The 0.1 tolerance here is fixed and does not depend on the user
                            // settings.
                            const double TOLERANCE = 0.1;
                            int häufig = 0;
                            foreach (string item in ls)
                            {
                                dSectionParam = StringProcess.GetDouble(item);
                                // Each section value is compared with all three box sides.
                                // Example: type "40x20x2" against a 2000 by 40 by 20 box matches
                                // 40 and 20, so the count is 2.
                                if (Math.Abs(dSectionParam - dBBpX) < TOLERANCE || Math.Abs(dSectionParam - dBBpY) < TOLERANCE || Math.Abs(dSectionParam - dBBpZ) < TOLERANCE)
                                {
                                    ++häufig;
                                }
                            }
                            // A single matching dimension is enough to call the length consistent.
                            bSectionIsAPurcentageOfPL = häufig > 0;
                        }
                    }
                    return bSectionIsAPurcentageOfPL;
                }
            }
            return true;
        }

        /// <summary>
        /// Détecte le modèle de pièce à partir de ses assemblages géométriques.
        /// </summary>
        /// <param name="lModelEntries">Liste des produits.</param>
        /// <returns></returns>
        public int DetectModelTypeFromGeometry(List<ProductTemplateEntry> lModelEntries)
        {
            // Stays false when there are no statistics, which sends the final result to -2.
            bool bBottomSideIsIsPlanar = false;

            if (AIManager.Contains(_sBaseName))
            {
                PartStatistics ps = AIManager.GetStats(_sBaseName, false);

                // Without statistics or a main box, no template can be chosen and the model is
                // cleared.
                if (ps == null || ps.MainBB == null)
				{
                    // The tapping-surface flag is what separates -3 from -2. Both lead the caller
                    // to the first model entry.
                    if (ps != null && ps._bTappingSurface)
                    {
                        SelectedModel = null;
                        return -3; // c'est une pièce Ruler
					}
					else
					{
                        SelectedModel = null;
                        return -2;
                    }
				}
				else
				{
                    double TOLERANCE = CustomLib3D._dTolerance;
                    // The detected thickness is stored before any profile matching, because every
                    // match below compares against it.
                    _dSheetThickness = ps._dSheetThickness;

                    // A negative bottom-surface index means there is no main bottom surface, which
                    // counts as not planar.
                    bBottomSideIsIsPlanar = ps._iMainBottomSurface > -1 ? ps.Entities[ps._iMainBottomSurface].IsPlanar : false;

                    // Template -1 means the statistics name no template, so the choice rests only
                    // on the part's size relative to its thickness.
                    if (ps._iIDProductTemplate == -1)
                    {
                        SelectedModel = null;
                        // Example: t = 2 with a planar bottom and a box max of 500 exceeds 3t = 6,
                        // giving -1. t = 12 with a box max of 20 fails 3t = 36 but passes t >= 10
                        // and 1.25t = 15, giving -1. A non-planar part needs more than 6t.
                        if ((bBottomSideIsIsPlanar && (ps.MainBB._dBoxMax > _dSheetThickness * 3.0 ||
                            ((_dSheetThickness >= 10) && ps.MainBB._dBoxMax > _dSheetThickness * 1.25))) ||
                            (!bBottomSideIsIsPlanar && ps.MainBB._dBoxMax > _dSheetThickness * 6.0))
                        {
                            return -1;
                        }
                        else
						{
                            return -2;
						}
                    }
                    foreach (ProductTemplateEntry item in lModelEntries)
                    {
                        if (item.IdProductTemplate == ps._iIDProductTemplate)
                        {
                            // The setter runs its side effects first (thickness list, first type,
                            // unfold flag). The matching below may then replace the type it chose.
                            SelectedModel = item;
                            string s;
                            List<string> ls;
                            double dSection;

                            foreach (ProductProfileEntry ppE in item.ProductProfileEntries)
                            {
                                s = ppE.Type.ToLower();
                                ls = StringProcess.Parse(s, 'x');
                                if (ls != null)
                                {
                                    bool b1, b2, b3;
                                    // Three parts compare section 1, section 2 and thickness, and
                                    // two parts compare section 1 and thickness, all within
                                    // CustomLib3D._dTolerance. The first entry where every part
                                    // matches wins.
                                    if (ls.Count == 3)
                                    {
                                        dSection = StringProcess.GetDouble(ls[0]);
                                        b1 = Math.Abs(dSection - ps._dSection1) < TOLERANCE;

                                        dSection = StringProcess.GetDouble(ls[1]);
                                        b2 = Math.Abs(dSection - ps._dSection2) < TOLERANCE;

                                        dSection = StringProcess.GetDouble(ls[2]);
                                        b3 = Math.Abs(dSection - _dSheetThickness) < TOLERANCE;
                                        if (!b1 || !b2 || !b3)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            SelectedType = ppE;
                                            return 0;
                                        }
                                    }
                                    else if (ls.Count == 2)
                                    {
                                        dSection = StringProcess.GetDouble(ls[0]);
                                        b1 = Math.Abs(dSection - ps._dSection1) < TOLERANCE;

                                        dSection = StringProcess.GetDouble(ls[1]);
                                        b3 = Math.Abs(dSection - _dSheetThickness) < TOLERANCE;
                                        if (!b1 || !b3)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            SelectedType = ppE;
                                            return 0;
                                        }
                                    }
                                    else if (ls.Count == 1)
                                    {
                                        dSection = StringProcess.GetDouble(ls[0]);
                                        // A single number only checks section 1, and uses the
                                        // display tolerance instead.
                                        b1 = Math.Abs(dSection - ps._dSection1) < UserMode._dDisplayTolerance;
                                        if (b1)
                                        {
                                            SelectedType = ppE;
                                            return 0;
                                        }
                                    }
                                }
                            }
                            // No entry matched, so the type is cleared. For the templates below a
                            // text description is built instead, and the model stays selected.
                            SelectedType = null;

                            if (ps._iIDProductTemplate == GetInfos.GetIDProductTemplate(PRODUCT_NAME.Channel) || ps._iIDProductTemplate == GetInfos.GetIDProductTemplate(PRODUCT_NAME.YShape))
                            {
                                double dRoundThickness;
                                string sRT;
                                {
                                    dRoundThickness = Math.Round(_dSheetThickness, 0);
                                    // The thickness is written as a whole number when it is within
                                    // tolerance of one, else rounded to two decimals. Example:
                                    // 2.0001 gives "2", 1.5 gives "1.5", so a section of 40 gives
                                    // "40x2".
                                    sRT = StringProcess.GetString(Math.Abs(_dSheetThickness - dRoundThickness) < TOLERANCE ? dRoundThickness : Math.Round(_dSheetThickness, 2));
                                    _sTypeInformations = Math.Round(ps._dSection1, 2) + "x" + sRT;
                                }
                                return 0;
                            }
                            else if(ps._iIDProductTemplate == GetInfos.GetIDProductTemplate(PRODUCT_NAME.Folded) || ps._iIDProductTemplate == GetInfos.GetIDProductTemplate(PRODUCT_NAME.CORNIERE_AILES_EGALES) || ps._iIDProductTemplate == GetInfos.GetIDProductTemplate(PRODUCT_NAME.CORNIERE_AILES_INEGALES))
                            {
                                double dRoundThickness;
                                string sRT;
                                {
                                    dRoundThickness = Math.Round(_dSheetThickness, 0);
                                    sRT = StringProcess.GetString(Math.Abs(_dSheetThickness - dRoundThickness) < TOLERANCE ? dRoundThickness : Math.Round(_dSheetThickness, 2));
                                    // The field is written directly, so no TypeInformations
                                    // notification is raised here.
                                    _sTypeInformations = Math.Round(ps._dSection1, 2) + "x" + Math.Round(ps._dSection2, 0) + "x" + sRT;
                                }
                                return 0;
                            }
                            else if (ps._iIDProductTemplate == GetInfos.GetIDProductTemplate(PRODUCT_NAME.FER_TE_AILES_EGALES))
                            {
                                // These templates report only section 1 and return 0 without a
                                // type.
                                _sTypeInformations = StringProcess.GetString(Math.Round(ps._dSection1, 2));
                                return 0;
                            }
                            else if (ps._iIDProductTemplate == GetInfos.GetIDProductTemplate(PRODUCT_NAME.ZShape))
                            {
                                _sTypeInformations = StringProcess.GetString(Math.Round(ps._dSection1, 2));
                                return 0;
                            }
                            // Any other template whose profiles did not match loses the model, and
                            // the loop goes on in case a later entry has the same id.
                            SelectedModel = null;
                        }
                    }
                    // When no entry gives a result, the planar test alone picks the caller's
                    // fallback: template 1 for -1, the first entry for -2.
                    return bBottomSideIsIsPlanar ? -1 : -2;
                }
            }
            return bBottomSideIsIsPlanar ? -1 : -2;
        }

        /// <summary>
        /// Met à jour le type de produit sélectionné en fonction du modèle et du profilé. (File name analyze)
        /// </summary>
        /// <param name="sModelDetected"></param>
        /// <param name="sTypeDetected"></param>
        public int ConfigureSelectedModelType(string sModelDetected, string sTypeDetected)
        {
            // The field is cleared without notification so that the SelectedModel setter sees a
            // change even when the same model is found again.
            _SelectedModel = null;
            if (_lModelEntries != null && sModelDetected != null)
            {
                foreach (ProductTemplateEntry item in _lModelEntries)
                {
                    // Models are matched by their exact designation text.
                    if (item.Designation == sModelDetected)
                    {
                        SelectedModel = item;
                        // Setting SelectedModel may already have picked the first profile entry. A
                        // detected type text replaces that choice.
                        if (_SelectedModel.ProductProfileEntries != null && sTypeDetected != null)
                        {
                            {
                                bool bSetNewOne = true;
                                foreach (ProductProfileEntry iItem in _SelectedModel.ProductProfileEntries)
                                {
                                    if (iItem.Type == sTypeDetected)
                                    {
                                        SelectedType = iItem;
                                        bSetNewOne = false;
                                        break;
                                    }
                                }
                                // An unknown type is added as a new entry to this item's copy of
                                // the model, so it shows in the list and stays selectable.
                                if (bSetNewOne)
                                {
                                    SelectedType = new ProductProfileEntry(sTypeDetected);
                                    _SelectedModel.ProductProfileEntries.Add(SelectedType);
                                }
                            }
                        }
                        break;
                    }
                }
            }
            else if (_lModelEntries != null && sModelDetected == null)
            {
                // With no model name detected, template 1 is chosen, and if there is none the
                // model stays null.
                foreach (ProductTemplateEntry item in _lModelEntries)
                {
                    if (item.IdProductTemplate == 1)
                    {
                        SelectedModel = item;
                        break;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Met à jour le type de produit sélectionné en fonction du modèle et du profilé. (File name analyze)
        /// </summary>
        /// <param name="iIdProductTemplate"></param>
        /// <param name="iIdProductProfile"></param>
        public int ConfigureSelectedModelType(int iIdProductTemplate, int iIdProductProfile, string sPPType)
        {
            // Reset for the same reason as in the string overload: it forces the SelectedModel
            // setter to run.
            _SelectedModel = null;
            if (_lModelEntries != null)
            {
                foreach (ProductTemplateEntry item in _lModelEntries)
                {
                    if (item.IdProductTemplate == iIdProductTemplate)
                    {
                        SelectedModel = item;
                        if (_SelectedModel.ProductProfileEntries != null && _SelectedModel.ProductProfileEntries.Count>0)
                        {
                            ProductProfileEntry ppeOut = null;
                            foreach (ProductProfileEntry iItem in _SelectedModel.ProductProfileEntries)
                            {
                                // Profiles are matched by id here, not by type text.
                                if (iItem.IdProductProfile == iIdProductProfile)
                                {
                                    ppeOut = iItem;
                                    break;
                                }
                            }

                            // When no profile has the id, the given type text is kept for display.
                            if(ppeOut==null && !string.IsNullOrEmpty(sPPType))
							{
                                TypeInformations = sPPType;
							}
                            // This can clear a type the SelectedModel setter had just defaulted to
                            // the first entry.
                            SelectedType = ppeOut;
                        }
                        // For template 1 the type text is parsed as a thickness and matched again
                        // against the material's list.
                        UpdateSelectedTypeForSheet(sPPType);
                        break;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Met à jour l'état du déplissage.
        /// </summary>
        public void UpdateComputeUnfold()
        {
            bool bCompute = false;
            // Vérification du produit

            if (_SelectedModel != null && _SelectedModel.CanBeUnfolded())
            {
                // BatchMinSize is the smallest largest side a part can have and still be unfolded.
                double dMinSize = SettingsManager.BatchMinSize;
                if (AIManager.Contains(_sBaseName))
                {
                    PartStatistics ps = AIManager.Entries[_sBaseName].GetStats(false);

                    // A template-1 part thicker than the allowed maximum is moved to the first
                    // model entry and is not unfolded.
                    if (ps._dSheetThickness > UserMode.MaxSheetThickness && _SelectedModel.IdProductTemplate == 1)
					{
                        // The field is set directly, so none of the SelectedModel setter's side
                        // effects or notifications run.
                        _SelectedModel = _lModelEntries[0];
                    }
                    else if (ps.MainBB != null)
                    {
                        // One side reaching the minimum is enough. Example: with a minimum of 50,
                        // a 60 by 10 by 2 box is unfolded.
                        if (ps.MainBB._dBoxSizeX >= dMinSize || ps.MainBB._dBoxSizeY >= dMinSize || ps.MainBB._dBoxSizeZ >= dMinSize)
                        {
                            bCompute = true;
                        }
                        else
                        {
                            // A template-1 part below the size limit is also moved to the first
                            // model entry.
                            if (_SelectedModel.IdProductTemplate == 1)
                            {
                                _SelectedModel = _lModelEntries[0];
                            }
                        }
                    }
                    else
                    {
                        // Without a main box or without statistics, size cannot be checked and the
                        // part is unfolded.
                        bCompute = true;
                    }
                }
                else
                {
                    bCompute = true;
                }
            }
            ComputeUnfold = bCompute;
        }
        #endregion
        #region Events

        #region PropertyChange notifier
        /// <summary>
        /// Informe qu'une propriété (pour le binding) a changé.
        /// </summary> 
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Déclenche l'évènement pour les binding graphiques.
        /// </summary>
        /// <param name="propertyName"></param>
        void NotifyPropertyChanged(String propertyName)
        {
            // Nothing is raised, and no auto-save is started, while nobody is subscribed, which is
            // the case during construction.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                // ProcessState changes are left out of the auto-save check, while every other
                // property change starts it.
                if(AutoQLUSaveManger.IsReady && propertyName != "ProcessState" )
                {
                    AutoQLUSaveManger.AutoSave(); // Lancement de la vérification de sauvegarde auto.
                }
            }
        }
        #endregion

        #region Informer du changement de sélection de l'item en notifiant la fenêtre de sélection.

        /// <summary>
        /// Permet d'inscrire un retour pour informer d'une modification de la grille. (Notify Grid)
        /// </summary>
        public static event ObjectSelectionTreeEventHandler ObjectSelectionTreeChanged;

        /// <summary>
        /// Déclenche l'évènement ObjectSelectionTreeChanged.
        /// </summary>
        /// <param name="args"></param>
        public static void OnObjectSelectionTreeChanged(TreeItem args)
        {
            // The event is static, so every item raises the same handlers.
            if (ObjectSelectionTreeChanged != null)
            {
                ObjectSelectionTreeChanged(args);
            }
        }
        #endregion

        #endregion
        #region Common calculation
        /// <summary>
        /// Récupère la longueur du profile à créer pour la pièce.
        /// </summary>
        /// <returns>longueur du profilé.  (Pas nécessairement celle de la pièce)</returns>
        public double getProfileLength()
        {
            // Stays 0 when neither statistics with a main box nor an entity box are available.
            double dLength = 0.0;
            if (AIManager.Contains(_sBaseName))
            {
                // The largest side of the main bounding box is taken as the profile length.
                PartStatistics ps = AIManager.Entries[_sBaseName].GetStats(false);
                if (ps.MainBB != null)
                {
                    dLength = AIManager.Entries[_sBaseName].GetStats(false).MainBB._dBoxMax;
                }
            }
            else if (Entity != null)
            {
                // Without statistics, the Eyeshot entity's box size is used, if the entity has
                // one.
                if(Entity.BoxSize != (Point3D)null)
				{
                    dLength = Entity.BoxSize.Max;
				}
            }
            return dLength;
        }

        /// <summary>
        /// Retourne true si le type de produit nécessite une indication de la longueur de profilé. Retourne false dans le cas contraire. (panel, plate)
        /// </summary>
        /// <returns></returns>
        public bool NeedProfileLength()
        {
            if (SelectedModel != null)
            {
                // PT_Type 1 marks the products that have a profile length. Any other value, or no
                // model, means none.
                return SelectedModel.PT_Type == 1;
            }
            return false;

        }

        #endregion
    }
    #endregion

    /// <summary>
    /// Bindable description of one product: its PRODUCT_NAME value, display name, designation and
    /// template id kept as text.
    /// </summary>
    public class DetectedProductEntry : INotifyPropertyChanged
    {
        public DetectedProductEntry(PRODUCT_NAME eProduct, string sProductName, string sPT_Designation, string sIDProduct_Template)
        {
            _eProduct = eProduct;
            _sProductName = sProductName;
            _sPT_Designation = sPT_Designation;
            _sIDProduct_Template = sIDProduct_Template;
        }
        #region Property
        PRODUCT_NAME _eProduct;
        public PRODUCT_NAME EProduct
        {
            get
            {
                return _eProduct;
            }
            set
            {
                // Unlike the other properties, changing EProduct raises no notification.
                if (value != _eProduct)
                {
                    _eProduct = value;
                }
            }
        }

        string _sProductName;
        public string ProductName
        {
            get
            {
                return _sProductName;
            }
            set
            {
                if (value != _sProductName)
                {
                    _sProductName = value;
                    NotifyPropertyChanged("ProductName");
                }
            }
        }

        string _sPT_Designation;
        public string PT_Designation
        {
            get
            {
                return _sPT_Designation;
            }
            set
            {
                if (value != _sPT_Designation)
                {
                    _sPT_Designation = value;
                    NotifyPropertyChanged("PT_Designation");
                }
            }
        }

        string _sIDProduct_Template;
        public string IDProduct_Template
        {
            get
            {
                return _sIDProduct_Template;
            }
            set
            {
                if (value != _sIDProduct_Template)
                {
                    _sIDProduct_Template = value;
                    NotifyPropertyChanged("IDProduct_Template");
                }
            }
        }
        #endregion
        #region PropertyChange notifier
        /// <summary>
        /// Informe qu'une propriété (pour le binding) a changé.
        /// </summary> 
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Déclenche l'évènement pour les binding graphiques.
        /// </summary>
        /// <param name="propertyName"></param>
        void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


    }
}
