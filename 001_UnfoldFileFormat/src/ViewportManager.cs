/*
 * Holds shared viewport state as static members: display flags stored through RegistryMgr, the
 * unit system, the cached layer names and the file-name holders. It also acts on Eyeshot Model
 * instances: starting work, toggling a busy state, clearing blocks, building the layer table, and
 * placing welding geometry in named blocks. Layer names are read once from a language-specific
 * text file, chosen by whether the caller is PROFIRST, and InitLayers uses them. RenderFeatures
 * walks AIManager.Welding, resolves each pair's faces and block references, and processes and
 * renders the pair. AddToViewport puts welding breps into a per-pair block, and RemoveInViewport
 * drops that block once it is empty.
 */
using Common.RegistryManager;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using ZalnoBex;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using UnfoldFileFormat.AI;

namespace UnfoldFileFormat
{
    public static class ViewportManager
    {

        /// <summary>
        /// Stored under the key "DisplaySelectedEntityOnly". The getter reads the stored value
        /// again on every access, so the private field only mirrors the last read or write. A
        /// stored "1" means true. Any other value, including one that does not parse (TryParse then
        /// leaves 0), reads as false.
        /// </summary>
        public static bool DisplaySelectedEntityOnly
        {
            get
            {
                int iDisplaySelectedEntityOnly = 0;
                int.TryParse(RegistryMgr.GetParameter("DisplaySelectedEntityOnly", "0"), out iDisplaySelectedEntityOnly);
                _bDisplaySelectedEntityOnly = iDisplaySelectedEntityOnly == 1;
                return _bDisplaySelectedEntityOnly;
            }
            set
            {
                _bDisplaySelectedEntityOnly = value;
                // Writes "1" or "0", the two values the getter's parse tells apart.
                RegistryMgr.SaveParameter("DisplaySelectedEntityOnly", value ? "1" : "0");
            }
        }

        
        /// <summary>
        /// Uses the same scheme as DisplaySelectedEntityOnly, under the key
        /// "DisplaySelectedProductOnly".
        /// </summary>
        public static bool DisplaySelectedProductOnly
        {
            get
            {
                int iDisplaySelectedProductOnly = 0;
                int.TryParse(RegistryMgr.GetParameter("DisplaySelectedProductOnly", "0"), out iDisplaySelectedProductOnly);
                _bDisplaySelectedProductOnly = iDisplaySelectedProductOnly == 1;
                return _bDisplaySelectedProductOnly;
            }
            set 
            {
                _bDisplaySelectedProductOnly = value;
                RegistryMgr.SaveParameter("DisplaySelectedProductOnly", value ? "1" : "0");
            }
        }

        public static CustomBoundingBox _BoundingBox;
        static bool _bDisplaySelectedEntityOnly;
        static bool _bDisplaySelectedProductOnly;
        static bool bSceneChanges;

        public static bool BSceneChanges { get => bSceneChanges; set => bSceneChanges = value; }
        /// <summary>
        /// Backed by _iQuantityFromDesignViewport, which starts at 1.
        /// </summary>
        public static int QuantityFromDesignViewport { get => _iQuantityFromDesignViewport; set => _iQuantityFromDesignViewport = value; }

        /// <summary>
        /// ClearBlocks applies this to the model's current block. It defaults to millimeters.
        /// </summary>
        public static linearUnitsType Units { get => _units; set => _units = value; }

        static linearUnitsType _units = linearUnitsType.Millimeters;

        public static ViewportFileName _viewportUnfold_FileName = new ViewportFileName();

        /// <summary>
        /// InitLayers always adds this layer first, before any name read from file.
        /// </summary>
        public static string _sMainLayerName = "0";
        /// <summary>
        /// InitLayers sets this to the first name from GetLayerNames, or to null when there are
        /// none.
        /// </summary>
        public static string _sExtContourName = null;
        /// <summary>
        /// Filled on the first GetLayerNames call and not reset in this class, so later calls
        /// return the same list.
        /// </summary>
        static List<string> _layerNames = null;

        public static ViewportFileName _viewportImport3D_FileName = new ViewportFileName();

        /// <summary>
        /// The layer that welding block references and welding entities are placed on.
        /// </summary>
        public static string _sWeldingLayerName = "weldingmode_layer";


        public static ViewportFileName _viewportDesign_FileName = new ViewportFileName();
        static int _iQuantityFromDesignViewport = 1;

        /// <summary>
        /// True only when GetPartInformations reports true for its boolean, 4-views mode is on, and
        /// more than one processed surface object exists.
        /// </summary>
        public static bool Process4viewsModeOnCurrentPart()
        {
            int iPartID;
            bool bValue;
            ObjectSelection.GetPartInformations(out iPartID, out bValue);

            return (bValue && UnfoldSettings.SettingsManager.Is4ViewsMode() && (ProcSurfaceObjectList.ProcSurfObj.Count > 1));
        }

        /// <summary>
        /// Does nothing for a null model. A request made while the model is busy is dropped, not
        /// queued.
        /// </summary>
        public static void StartWork(Model viewport, WorkUnit wu)
        {
            if(viewport == null) { return; }
            if (viewport.IsBusy == false)
            {
                viewport.StartWork(wu);
            }
        }

        /// <summary>
        /// While bValue is true the model shows a wait cursor and is disabled. Invalidate forces a
        /// repaint so the change is seen at once.
        /// </summary>
        public static void IsWorking(Model viewport, bool bValue)
        {
            if (viewport == null) { return; }
            viewport.Cursor = bValue ? System.Windows.Forms.Cursors.WaitCursor : System.Windows.Forms.Cursors.Default;
            viewport.Enabled = !bValue;
            viewport.Invalidate();
        }

        /// <summary>
        /// Removes every block definition. It then reapplies the shared unit to the current block
        /// so later geometry uses _units.
        /// </summary>
        public static void ClearBlocks(Model model)
        {
            if (model != null) 
            { 
                model.Blocks.Clear(); 
                model.CurrentBlock.Units = _units;
            }
        }
        
        /// <summary>
        /// Rebuilds the layer table from scratch: the main layer first, then the names from
        /// GetLayerNames in an order that depends on the caller and test mode, and finally any
        /// "Default" layer is removed. It always returns 0.
        /// </summary>
        public static int InitLayers(Model viewport)
        {
            viewport.Layers.Clear();
            viewport.Layers.Add(_sMainLayerName);

            var layerTab = ViewportManager.GetLayerNames();
            _sExtContourName = (layerTab != null && layerTab.Count > 0) ? layerTab[0] : null;


            if (layerTab != null && layerTab.Count > 0)
            {
                if (UnfoldSettings.ApplicationContext.CallerApp == "PROFIRST")
                {
                    // In TEST mode with a test file whose _sComputeUnfold starts with "raw", all
                    // names are added in file order.
                    if (UnfoldSettings.SettingsManager._eLufMode == UnfoldSettings.LufMode.TEST && UnfoldSettings.SettingsManager._testFile != null && UnfoldSettings.SettingsManager._testFile._sComputeUnfold.StartsWith("raw"))
                    {
                        for (int i = 0; i < layerTab.Count; i++)
                        {
                            viewport.Layers.Add(layerTab[i]);
                        }
                    }
                    else
                    {
                        // Otherwise a localized text entry goes first, then the second name before
                        // the first. For example, names [A, B, C] give layers 0, text, B, A, C.
                        // With a single name, only the text entry is added and that name is not.
                        viewport.Layers.Add(IxreZa.IxreZa.DefaultSettings.Texts[374]);
                        if (layerTab.Count > 1)
                        {
                            viewport.Layers.Add(layerTab[1]);
                            viewport.Layers.Add(layerTab[0]);

                            // Names from the third onward are added unless the table already has
                            // them.
                            for (int i = 2; i < layerTab.Count; i++)
                            {
                                if (!viewport.Layers.Contains(layerTab[i]))
                                {
                                    viewport.Layers.Add(layerTab[i]);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // For any other caller, every name is added in file order.
                    for (int i = 0; i < layerTab.Count; i++)
                    {
                        viewport.Layers.Add(layerTab[i]);
                    }
                }
            }

            // Removes a "Default" layer if the table holds one after the build.
            if (viewport.Layers.Contains("Default"))
            {
                viewport.Layers.Remove("Default");
            }
            return 0;
        }

        /// <summary>
        /// Returns the cached list if there is one; otherwise it builds it. PROFIRST reads a
        /// logicad3 file from the user path. Other callers read a logitrace form file. The list is
        /// assigned before reading, so an exception during the read leaves a partial list that
        /// later calls return.
        /// </summary>
        public static List<string> GetLayerNames()
        {
            if (_layerNames != null) { return _layerNames;  }
            _layerNames = new List<string>();

            if (UnfoldSettings.ApplicationContext.CallerApp == "PROFIRST")
            {
                UnfoldSettings.LogCustomManager.WriteLog("Read PROFIRST layer names");
                string language = "e";
                // InitLanguage wins when set. Otherwise the current culture picks the code, for
                // example fr-FR gives "f", and any unlisted culture gives "e".
                if (!String.IsNullOrEmpty(UnfoldSettings.ApplicationContext.InitLanguage))
                {
                    language = UnfoldSettings.ApplicationContext.InitLanguage;
                }
                else
                {
                    switch (System.Threading.Thread.CurrentThread.CurrentCulture.Name)
                    {
                        case "fr-FR":
                            language = "f";
                            break;
                        case "de-DE":
                            language = "d";
                            break;
                        case "it-IT":
                            language = "i";
                            break;
                        case "nl-NL":
                            language = "n";
                            break;
                        default:
                            language = "e";
                            break;
                    }
                }
                string filePath;
                // Each language code selects a logicad3 file extension. An unknown code uses the
                // same file as "e".
                switch (language)
                {
                    case "f":
                        filePath = "logicad3.dat";
                        break;
                    case "d":
                        filePath = "logicad3.dad";
                        break;
                    case "e":
                        filePath = "logicad3.dae";
                        break;
                    case "i":
                        filePath = "logicad3.dai";
                        break;
                    case "n":
                        filePath = "logicad3.dan";
                        break;
                    default:
                        filePath = "logicad3.dae";
                        break;
                }
                string sPROFIRST_VXXPathUser = UnfoldSettings.SettingsManager.GetPROFIRST_VXXPathUser();
                using (StreamReader sr = new StreamReader(Path.Combine(sPROFIRST_VXXPathUser, filePath)))
                {
                    int line = 0;
                    while (!sr.EndOfStream)
                    {
                        string lineContent = sr.ReadLine();
                        if (line > 4 && line != 15)
                        {
                            string[] tabsubstr = lineContent.Split(',');
                            // Split always returns at least one element, so every line that is not
                            // skipped, even an empty one, adds a name.
                            if (tabsubstr.Length >= 1)
                            {
                                // Double quotes are stripped, so a line starting "\"Cut_1\","
                                // gives Cut_1.
                                string sUnfoldLayerName = tabsubstr[0].Replace("\"", "");
                                System.Collections.Generic.List<char> authorizedCharacters = new System.Collections.Generic.List<char> { '_', ' ', '-' };
                                string finalString = "";
                                // Underscore, space and hyphen are passed as allowed characters,
                                // with '_' as a further argument. The name stored is finalString
                                // from this call, not the raw field. The warning shows the raw
                                // field when the call returns true.
                                bool bBadCharacter = UnfoldSettings.StringProcess.ContainsUnAuthorizedCharacters(sUnfoldLayerName, authorizedCharacters, '_', out finalString);
                                if (bBadCharacter)
                                {
                                    System.Windows.Forms.MessageBox.Show(ZalnoBex.LocalizationResources.UserInfoLayerBadCharacter + tabsubstr[0], ZalnoBex.LocalizationResources.Warning, System.Windows.Forms.MessageBoxButtons.OK);
                                };

                                _layerNames.Add(finalString);
                            }
                        }
                        line++;
                    }
                    sr.Close();
                }
            }
            else
            {
                // For a logitrace caller, the language comes from the "LANGUAGE" value in the
                // Settings file under the logitrace root.
                UnfoldSettings.LogCustomManager.WriteLog("Read logitrace layer names");
                string sLogitraceRoot = UnfoldSettings.SettingsManager.GetLogitraceRoot();
                UnfoldSettings.LogCustomManager.WriteLog("LOGITRACE_ROOT = " + sLogitraceRoot);
                string _registryFile = Path.Combine(sLogitraceRoot, "Settings");
                string languageValue = RegistryMgr.GetRegistryStrValue(_registryFile, "LANGUAGE", "");
                string languageFile = "";
                // An empty LANGUAGE value means no file is read, and the cached list stays empty.
                if (!string.IsNullOrEmpty(languageValue))
                {
                    // Each code selects a form file. An unknown code uses logitrace_frm_e.txt.
                    switch (languageValue)
                    {
                        case "f":
                            {
                                languageFile = "logitrace_frm_f.txt";
                                break;
                            }

                        case "d":
                            {
                                languageFile = "logitrace_frm_d.txt";
                                break;
                            }

                        case "e":
                            {
                                languageFile = "logitrace_frm_e.txt";
                                break;
                            }

                        case "i":
                            {
                                languageFile = "logitrace_frm_i.txt";
                                break;
                            }

                        case "fin":
                            {
                                languageFile = "logitrace_frm_fin.txt";
                                break;
                            }

                        case "nl":
                            {
                                languageFile = "logitrace_frm_nl.txt";
                                break;
                            }

                        case "pl":
                            {
                                languageFile = "logitrace_frm_pl.txt";
                                break;
                            }

                        case "sp":
                            {
                                languageFile = "logitrace_frm_sp.txt";
                                break;
                            }

                        case "t":
                            {
                                languageFile = "logitrace_frm_t.txt";
                                break;
                            }

                        default:
                            {
                                languageFile = "logitrace_frm_e.txt";
                                break;
                            }
                    }
                    string pathExe = UnfoldSettings.SettingsManager.GetLogitraceInstallPath();
                    UnfoldSettings.LogCustomManager.WriteLog("PathExe = " + pathExe);
                    using (StreamReader sr = new StreamReader(Path.Combine(pathExe, languageFile)))
                    {
                        while (!sr.EndOfStream)
                        {
                            var temp = sr.ReadLine();
                            // Each matching line gives the text between its first and last double
                            // quotes, so x="Bend" gives Bend. A matching line with fewer than two
                            // quotes makes Substring throw.
                            if (temp.Contains("preselection1.valeurpardefaut"))
                            {
                                int start = temp.IndexOf('"') + 1;
                                int end = temp.LastIndexOf('"');
                                string layerName = temp.Substring(start, end - start);

                                _layerNames.Add(layerName);
                            }
                        }
                        sr.Close();
                    }
                }
            }
            return _layerNames;
        }

        /// <summary>
        /// Ignores a null entity or block name. On first use of a block name, it creates an empty
        /// block and an identity BlockReference to it in the root block. That way the block's
        /// contents are drawn once, at their own coordinates. Every added entity goes on the
        /// welding layer.
        /// </summary>
        public static void AddToViewport(Entity welding, string sBlockName, Model viewport)
        {
            if (welding == null || sBlockName == null) { return; }

            if (!viewport.Blocks.Contains(sBlockName))
            {
                Transformation trans = new Transformation();
                trans.Identity();
                BlockReference block = new BlockReference(trans, sBlockName);
                Block weldingBlock = new Block(sBlockName);
                viewport.Blocks.Add(weldingBlock);

                viewport.RootBlock.Entities.Add(block, _sWeldingLayerName);
            }
            viewport.Blocks[sBlockName].Entities.Add(welding, _sWeldingLayerName);
        }

        /// <summary>
        /// Removes the entity from the block by reference equality. Each loop breaks right after
        /// Remove, so it never keeps enumerating a collection it has changed. When the block ends
        /// up empty, the first matching root reference and the block definition are removed
        /// together.
        /// </summary>
        public static void RemoveInViewport(Entity welding, string sBlockName, Model viewport)
        {
            if (welding == null || sBlockName == null) { return; }

            if (viewport.Blocks.Contains(sBlockName))
            {
                foreach (var item in viewport.Blocks[sBlockName].Entities)
                {
                    if (item == welding)
                    {
                        viewport.Blocks[sBlockName].Entities.Remove(welding);
                        break;
                    }
                }

                if (viewport.Blocks[sBlockName].Entities.Count == 0)
                {
                    foreach (var item in viewport.RootBlock.Entities)
                    {
                        // Matches only entities whose runtime type is named exactly
                        // BlockReference, so subclasses are not found.
                        if (item.GetType().Name == "BlockReference")
                        {
                            BlockReference tempBlock = item as BlockReference;
                            if (tempBlock.BlockName == sBlockName)
                            {
                                viewport.RootBlock.Entities.Remove(tempBlock);
                                viewport.Blocks.Remove(sBlockName);

                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the welding layer only if it is missing, so repeated calls are harmless.
        /// </summary>
        public static void AddWeldingLayer(Model viewport)
        {
            if (!viewport.Layers.Contains(_sWeldingLayerName))
            {
                viewport.Layers.Add(_sWeldingLayerName);

            }
        }

        /// <summary>
        /// Makes sure the welding layer exists before any welding entity is placed on it. A pair is
        /// processed only when both sides resolve to a block reference and to a face. A face counts
        /// only if its block holds exactly one entity and that entity's type is named Brep.
        /// </summary>
        public static void RenderFeatures(Model viewport)
        {
            ViewportManager.AddWeldingLayer(viewport);

            foreach (WeldingObjectsPair wop in AIManager.Welding)
            {
                var bref1 = MathUtils.GetBlockReference(wop.BlockName1, viewport.Entities.ToList<Entity>(), viewport.Blocks, wop.EntityData1);
                Brep face1 = null;
                if (viewport.Blocks.Contains(wop.BlockName1) && viewport.Blocks[wop.BlockName1].Entities.Count == 1 && viewport.Blocks[wop.BlockName1].Entities[0].GetType().Name == "Brep")
                {
                    face1 = viewport.Blocks[wop.BlockName1].Entities[0] as Brep;
                }

                var bref2 = MathUtils.GetBlockReference(wop.BlockName2, viewport.Entities.ToList<Entity>(), viewport.Blocks, wop.EntityData2);
                Brep face2 = null;
                if (viewport.Blocks.Contains(wop.BlockName2) && viewport.Blocks[wop.BlockName2].Entities.Count == 1 && viewport.Blocks[wop.BlockName2].Entities[0].GetType().Name == "Brep")
                {
                    face2 = viewport.Blocks[wop.BlockName2].Entities[0] as Brep;
                }

                if (face1 != null && bref1 != null && face2 != null && bref2 != null)
                {
                    WeldingfaceSelection fs1 = new WeldingfaceSelection(face1, bref1, wop.Face1);
                    WeldingfaceSelection fs2 = new WeldingfaceSelection(face2, bref2, wop.Face2);

                    // After processing, RenderWelding colors the pair's WeldingParts and adds them
                    // to its welding block.
                    wop.Process(fs1, fs2, viewport, true);

                    RenderWelding(wop, viewport);
                }
            }

            // A single repaint after all pairs have been handled.
            viewport.Invalidate();

            // update welding 3D
            if(ObjectSelection._PartDetection != null)
            {
                ObjectSelection._PartDetection.UpdateWelding(viewport, true);
            }
        }

        /// <summary>
        /// CheckWeldingThickness runs before the color is read from _lWarnings.Count. A pair with
        /// any warning is drawn opaque red, otherwise half-transparent green (alpha 128). Null
        /// parts are skipped.
        /// </summary>
        static void RenderWelding(WeldingObjectsPair wop, Model viewport)
        {
            if (wop != null)
            {
                wop.CheckWeldingThickness();

                
                Color c = wop._lWarnings.Count > 0 ? Color.Red : Color.FromArgb(128, 0, 255, 0);

                foreach (Brep welding in wop.WeldingParts)
                {
                    if (welding != null)
                    {
                        // The color method is set to byEntity so the per-entity color set here
                        // is the one shown.
                        welding.ColorMethod = colorMethodType.byEntity;
                        welding.Color = c;
                        ViewportManager.AddToViewport(welding, wop.GetWeldingBlockName(), viewport);
                    }
                }
            }
        }

        /// <summary>
        /// Scans the root entities in order and returns the first reference with the given block
        /// name, or null when there is none. It uses the same exact type-name test as
        /// RemoveInViewport.
        /// </summary>
        public static BlockReference GetWeldingBlockReference(Model viewport, string sBlockName)
        {
            BlockReference blockReference = null;

            foreach (var item in viewport.RootBlock.Entities)
            {
                if (item.GetType().Name == "BlockReference")
                {
                    BlockReference tempBlock = item as BlockReference;
                    if (tempBlock.BlockName == sBlockName)
                    {
                        blockReference = tempBlock;
                        break;
                    }
                }
            }

            return blockReference;
        }

    }
}
