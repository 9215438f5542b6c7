/*
 * Keeps process-wide registries of per-part statistics, tapping entries, one marking entry and
 * welding pairs for the unfold workflow. Parts enter by name, either from ready statistics or by
 * building them from the selected entities of a block, and later calls swap their surfaces, apply
 * a transformation or recolour their entities. Statistics are read through AIEntry, which
 * regenerates them on demand when flagged. Welding pairs are checked for duplicates on insert and
 * then grouped by thickness into totals. All state is static, so Reset must run before a new data
 * set is loaded.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using UnfoldFileFormat;

namespace UnfoldFileFormat.AI
{
    /// <summary>
    /// Static store shared across the application; nothing is thread-guarded, and entries live
    /// until Reset.
    /// </summary>
    public static class AIManager
    {
        #region FIELDS
        /// <summary>
        /// Part entries keyed by part name; the first entry stored for a name is kept and later
        /// adds with that name are ignored.
        /// </summary>
        private static Dictionary<string, AIEntry> _lEntries = new Dictionary<string, AIEntry>();
        /// <summary>
        /// Tapping entries, keyed and deduplicated the same way as part entries.
        /// </summary>
        private static Dictionary<string, AIEntry> _lTapping = new Dictionary<string, AIEntry>();
        /// <summary>
        /// Only one marking entry is held; each AddMarking replaces it.
        /// </summary>
        private static AIEntry? _Marking = null;
        /// <summary>
        /// Welding pairs in insertion order; duplicates are rejected by AddWelding, not by the list
        /// itself.
        /// </summary>
        private static List<WeldingObjectsPair> _lWelding = new List<WeldingObjectsPair>();
        #endregion

        #region PROPERTIES
        public static Dictionary<string, AIEntry> Entries
        {
            get { return _lEntries; }
        }
        public static Dictionary<string, AIEntry> lTapping
        {
            get { return _lTapping; }
        }
        public static AIEntry? Marking
        {
            get { return _Marking; }
        }
        public static List<WeldingObjectsPair> Welding
        {
            get { return _lWelding; }
        }
        #endregion

        #region FUNCTIONS
        /// <summary>
        /// Empties every registry, including the marking slot, so no state carries over between
        /// loads.
        /// </summary>
        public static void Reset()
        {
            _lEntries.Clear();
            _lTapping.Clear();
            _Marking = null;
            _lWelding.Clear();
        }
        /// <summary>
        /// Add an AI Entry
        /// </summary>
        /// <param name="stats"></param>
        public static void Add(PartStatistics? stats)
        {
            if (stats == null)
            {
                return;
            }
            AIEntry entry = new AIEntry(stats);
            // An existing name keeps its first statistics; the new entry is dropped rather than
            // overwriting.
            if (_lEntries.ContainsKey(stats._sName) == false)
            {
                _lEntries.Add(stats._sName, entry);
            }
        }
        /// <summary>
        /// Replaces a registered part's geometry with already-transformed surfaces; unknown names
        /// are ignored.
        /// </summary>
        public static void Update(string? sBlockName, List<devDept.Eyeshot.Entities.Surface>? lTransformedSurfaces)
        {
            if (sBlockName == null || lTransformedSurfaces == null)
            {
                return;
            }
            if (_lEntries.ContainsKey(sBlockName))
            {
                PartStatistics? stats = _lEntries[sBlockName].GetStats();
                if (stats == null)
                {
                    return;
                }
                // Old entities are cleared first, so a part whose surfaces all fail conversion
                // ends up with an empty entity list.
                stats.Entities.Clear();
                CustomEntity? ent;
                foreach (var surf in lTransformedSurfaces)
                {
                    ent = new CustomEntity(surf, false, false, true, true);
                    // Surfaces whose converted entity has no external edges are skipped and not
                    // stored.
                    if(ent == null || ent.ExtEdges == null)
                    {
                        continue;
                    }
                    stats.Entities.Add(ent);
                }
            }
        }
        public static void Update(string? sBlockName, Transformation trans)
        {
            if (sBlockName == null || trans == null)
            {
                return;
            }
            if (_lEntries.ContainsKey(sBlockName))
            {
                PartStatistics? stats = _lEntries[sBlockName].GetStats();
                if (stats == null)
                {
                    return;
                }
                // Regenerates the statistics in place with the given transformation instead of
                // replacing the entities.
                stats.Regen(true, trans);
            }
        }
        public static bool Contains(string sPartName)
        {
            return _lEntries.ContainsKey(sPartName);
        }

        /// <summary>
        /// Goes through AIEntry.GetStats, so with the default flag a part marked for regeneration
        /// is rebuilt before it is returned.
        /// </summary>
        public static PartStatistics? GetStats(string? sPartName, bool bForceRegenIfNecessary=true)
        {
            PartStatistics? stats = null;
            if (sPartName != null && _lEntries.ContainsKey(sPartName))
            {
                stats = _lEntries[sPartName].GetStats(bForceRegenIfNecessary);
            }
            return stats;
        }
        public static void SetColorization(string? sPartName, Color color)
        {
            // Looks up by the base form of the name, so a derived or suffixed name still reaches
            // its part.
            string? sName = UnfoldSettings.StringProcess.GetBase(sPartName);
            // GetStats is called here with its default flag, so this check can itself trigger a
            // regeneration.
            if (_lEntries.ContainsKey(sName) && _lEntries[sName].GetStats().Entities != null)
            {
                foreach (CustomEntity ent in _lEntries[sName].GetStats().Entities)
                {
                    ent.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                    // Setting colour by layer together with the explicit colour is applied to
                    // every entity of the part.
                    ent.Color = color;
                }
            }
        }
        /// <summary>
        /// Builds and registers statistics from the current entities of a block; returns 0 on
        /// success and -1 when the block has no entities.
        /// </summary>
        public static int Add(string? sBlockName)
        {
            var entities = ObjectSelection.GetEntities(sBlockName);
            if (entities.Count > 0)
            {
                IAData iaData = new IAData(entities, sBlockName, true, null);
                // Statistics use the user-mode tolerance; if the name is already registered, Add
                // keeps the older entry.
                PartStatistics stats = new PartStatistics(sBlockName, iaData._lEntities, UnfoldSettings.UserMode._dTolerance, false, null);
                Add(stats);
                return 0;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Picks the part with the most characters in its name so the longest output path can be
        /// tested.
        /// </summary>
        public static string? GetLongestPartName()
        {
            if (_lEntries != null)
            {
                List<KeyValuePair<string, AIEntry>> list = _lEntries.ToList<KeyValuePair<string, AIEntry>>();
                KeyValuePair<string, AIEntry>? longestKeyValuePair = list.OrderByDescending(x => x.Key.Length).FirstOrDefault();
                // With no entries, FirstOrDefault yields a default pair whose key is null, so null
                // is returned.
                string? longestPartName = longestKeyValuePair.Value.Key;
                return longestPartName;
            }
            return null;
        }
        /// <summary>
        /// Builds the DXF output name for the longest part and warns the user when the full file
        /// name cannot be produced.
        /// </summary>
        public static void CheckOutputFileNames()
        {

            string? longestPartName = GetLongestPartName();
            if (longestPartName != null)
            {
                // The alias is set temporarily so the import viewport's alias-based name resolves
                // to the longest part.
                ObjectSelection.CurrentAliasName = longestPartName;
                ViewportFileName viewportFilenameDXF = new ViewportFileName();
                viewportFilenameDXF.SetViewportFileName(ViewportManager._viewportImport3D_FileName.GetFullCurrentAliasNameWithoutExtension(), false, false);

                ViewportFileName vpf = new ViewportFileName();
                string sDXFfilename = viewportFilenameDXF.GetFullFilenameWithoutExtension() + ".dxf";
                // The name is rebuilt with a .dxf extension before its full path, name, extension
                // and directory are resolved.
                vpf.SetViewportFileName(sDXFfilename, false, false);
                string filenameFullPath;
                string filename;
                string fileExtension;
                string directory;
                bool b = vpf.GetFullFileNames(out filenameFullPath, out filename, out fileExtension, out directory);

                if (!b)
                {
                    MessageBox.Show(ZalnoBex.LocalizationResources.WCheckOutputFileNames_TooLongOutputFileNames, ZalnoBex.LocalizationResources.Warning, MessageBoxButtons.OK);
                }
                // Both selection names are cleared afterwards, whatever they held before this
                // call.
                ObjectSelection.CurrentBlockName = "";
                ObjectSelection.CurrentAliasName = "";
            }
        }
        #region Tappings

        /// <summary>
        /// Add a tapping AI Entry
        /// </summary>
        /// <param name="stats"></param>
        public static void AddTapping(PartStatistics? stats)
        {
            if (stats == null)
            {
                return;
            }
            AIEntry entry = new AIEntry(stats);
            // Same first-wins rule as part entries.
            if (_lTapping.ContainsKey(stats._sName) == false)
            {
                _lTapping.Add(stats._sName, entry);
            }
        }
        #endregion

        #region Marking
        public static void AddMarking(PartStatistics? stats)
        {
            if (stats == null)
            {
                return;
            }
            _Marking = new AIEntry(stats);
        }
        #endregion

        #region Welding
        /// <summary>
        /// Returns 0 when the pair is added and -1 when an equal pair already exists, in either
        /// block order.
        /// </summary>
        public static int AddWelding(WeldingObjectsPair? welding)
        {
            bool bAlreadyIn = false;
            if (welding!=null)
            {
                //Check if the welding is already in our list, for different welding direction
                foreach(var v in _lWelding)
                {
                    // A match needs all six fields to agree, either side by side or with the two
                    // sides swapped (as in the next branch).
                    if (welding.BlockName1 == v.BlockName1 && welding.EntityData1 == v.EntityData1 && welding.BlockName2 == v.BlockName2 && welding.EntityData2==v.EntityData2 && welding.Face1 == v.Face1 && welding.Face2 == v.Face2)
                    {
                        bAlreadyIn = true;
                        break;
                    }
                    else if (welding.BlockName1 == v.BlockName2 && welding.EntityData1 == v.EntityData2 && welding.BlockName2 == v.BlockName1 && welding.EntityData2 == v.EntityData1 && welding.Face1 == v.Face2 && welding.Face2 == v.Face1)
                    {
                        bAlreadyIn = true;
                        break;
                    }
                }
                if (!bAlreadyIn)
                {
                    _lWelding.Add(welding);
                }
            }
            
            // Because the flag stays false for null input, a null pair returns 0 while adding
            // nothing.
            if (!bAlreadyIn)
            {
                return 0;
            }
            else
            {
                return -1;
            }
            
        }
        /// <summary>
        /// Looser duplicate test than the other overload: same blocks and entities in either order,
        /// plus equal faces or any shared welding curve; the existing pair is returned through
        /// duplicate.
        /// </summary>
        public static int AddWelding(WeldingObjectsPair? welding, out WeldingObjectsPair? duplicate)
        {
            duplicate = null;
            if (welding != null)
            {
                //Check if the welding is already in our list, in both directions, by faces or by a shared curve
                foreach (var v in _lWelding)
                {
                    // Both orientations are tested with separate ifs, so a pair matching the
                    // direct blocks but failing the face and curve test is still tried reversed.
                    if (welding.BlockName1 == v.BlockName1 && welding.EntityData1 == v.EntityData1 && welding.BlockName2 == v.BlockName2 && welding.EntityData2 == v.EntityData2)
                    {
                        if ((welding.Face1 == v.Face1 && welding.Face2 == v.Face2) || HasCommonCurve(welding, v))
                        {
                            duplicate = v;
                            break;
                        }
                    }
                    if (welding.BlockName1 == v.BlockName2 && welding.EntityData1 == v.EntityData2 && welding.BlockName2 == v.BlockName1 && welding.EntityData2 == v.EntityData1)
                    {
                        if ((welding.Face1 == v.Face2 && welding.Face2 == v.Face1) || HasCommonCurve(welding, v))
                        {
                            duplicate = v;
                            break;
                        }
                    }
                }
                // Added only when no duplicate was found.
                if (duplicate == null)
                {
                    _lWelding.Add(welding);
                }
            }

            if (duplicate != null)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// True when any curve of one pair equals any curve of the other; direction is ignored
        /// because the reversed flag is discarded.
        /// </summary>
        private static bool HasCommonCurve(WeldingObjectsPair welding1, WeldingObjectsPair welding2)
        {
            bool bReversed;
            foreach (ICurve curve1 in welding1.WeldingCurves)
            {
                foreach (ICurve curve2 in welding2.WeldingCurves)
                {
                    if (CustomLib2D.AreSame(curve1, curve2, out bReversed))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static void RemoveWelding(WeldingObjectsPair? welding)
        {
            if (welding != null)
            {
                _lWelding.Remove(welding);
            }
        }

        /// <summary>
        /// Groups welding pairs whose thickness is within the user tolerance and sums their curve
        /// counts and lengths per group.
        /// </summary>
        public static List<WeldingType> GetWeldingTypes()
        {
            List<WeldingType> lWeldingType = new List<WeldingType>();

            List<int> iWeldingProccessed = new List<int>();
            for (int i = 0; i < Welding.Count; i++)
            {
                // Each unprocessed pair seeds a new group; pairs already claimed by an earlier
                // seed are skipped.
                if (!iWeldingProccessed.Contains(i))
                {
                    iWeldingProccessed.Add(i);
                    WeldingObjectsPair weldingObjectsPair = Welding[i];
                    double dWeldingThickness = weldingObjectsPair._dWeldingThickness;
                    int iNbStartWelding = weldingObjectsPair.WeldingCurves.Count;
                    double dLength = weldingObjectsPair.GetWeldingLength();
                    for (int j = i+1 ; j < Welding.Count; j++)
                    {
                        // Later pairs are compared to the seed's thickness, not to each other:
                        // with tolerance 0.01, thicknesses 3, 5, 3.005 give groups {3, 3.005} and
                        // {5}.
                        if (!iWeldingProccessed.Contains(j) && Math.Abs(Welding[j]._dWeldingThickness-weldingObjectsPair._dWeldingThickness)<UnfoldSettings.UserMode._dTolerance)
                        {
                            iWeldingProccessed.Add(j);
                            iNbStartWelding += Welding[j].WeldingCurves.Count;
                            dLength += Welding[j].GetWeldingLength();
                        }
                    }
                    // The group takes its block name and thickness from the seed pair, and each
                    // welding curve counts as one start.
                    lWeldingType.Add(new WeldingType(weldingObjectsPair.GetWeldingBlockName(), dWeldingThickness, iNbStartWelding, dLength));
                }
            }
            return lWeldingType;
        }
        #endregion
        #endregion
    }


    /// <summary>
    /// Arfisticial Intelligence entry
    /// </summary>
    public class AIEntry
    {
        #region FIELDS
        /// <summary>
        /// Statistics for one part, tapping or marking, passed in at construction.
        /// </summary>
        PartStatistics _stats;
        #endregion

        #region CONSTRUCTOR
        public AIEntry(PartStatistics stats)
        {
            _stats = stats;
        }
        #endregion

        #region FUNCTIONS
        /// <summary>
        /// Returns the stored statistics, regenerating them first without a transformation when
        /// they are flagged and the caller allows it.
        /// </summary>
        public PartStatistics? GetStats(bool bForceRegenIfNecessary = true)
        {
            if (_stats != null && _stats.NeedRegen==true)
            {
                if (bForceRegenIfNecessary)
                {
                    _stats.Regen(true, null);
                }
            }
            return _stats;
        }
        #endregion
    }
    /// <summary>
    /// Per-thickness welding total built by GetWeldingTypes.
    /// </summary>
    public class WeldingType
    {
        public string? _sName;
        public double _dWeldingThickness;
        /// <summary>
        /// Number of welding curves in the group, summed over all its pairs.
        /// </summary>
        public int _iNbStartWelding;
        public double _dLength;

        public WeldingType(string? sName, double dWeldingThickness, int iNbStartWelding, double dLength)
        {
            _sName = sName;
            _dWeldingThickness= dWeldingThickness;
            _iNbStartWelding = iNbStartWelding;
            _dLength = dLength;
        }
    }
}
