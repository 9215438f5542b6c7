/*
 * Builds two lookup tables that map cutting-path kinds to GDI colors, seeding both from the
 * drawing styles in the default settings. A ColorManager is created once per process and reused.
 * On first use it loads a color configuration and a part color file from the install path, and
 * after that it turns each style's ACADColorIndex into a color through GetColorFromACI. Each new
 * ColorsMapping reads DrawingStyles, picks one style per kind, and fills DefaultMappings and
 * UserMappings with the same colors, except that Construction goes only into the defaults.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using IxreZa;
using ACADColorMgr;
using log4net;
using System.Windows.Media;

namespace GalviLia.Geometry.Keep
{
    public class ColorsMapping
    {
        /// <summary>
        /// Reads DefaultSettings on every call, so the install path and drawing styles are whatever
        /// the settings hold at that moment.
        /// </summary>
        public static IxreZa.IxreZa GALVALIASettings
        {
            get { return IxreZa.IxreZa.DefaultSettings; }
        }

        /// <summary>
        /// Styles captured by the constructor. The mappings index it up to position 21, so it needs
        /// at least 22 entries for construction to finish.
        /// </summary>
        public List<DrawingStyle> PFStyles;

        private static ColorManager _ColorManager;
        /// <summary>
        /// Built on first access and cached from then on. The configuration file is loaded before
        /// the part colors file, and both paths come from PFInstallPath as read at that first
        /// access, so a later change to that path has no effect here.
        /// </summary>
        public static ColorManager ColorManager
        {
            get
            {
                if (_ColorManager == null)
                {
                    _ColorManager = null;
                    _ColorManager = new ColorManager();
                    _ColorManager.LoadConfiguration(Path.Combine(GALVALIASettings.PFInstallPath, "ACADColors.cfg"));
                    _ColorManager.LoadPartsColor(Path.Combine(GALVALIASettings.PFInstallPath, "Part_Colors_PF.dat"));
                }
                return _ColorManager;
            }
        }

        // Mapping CUT stores as Dictionary<"Galvalia number", "GDI Color">
        public enum IDKEEPColors
        {
            /// <summary>
            /// The constructor gives no color to the Preselection kinds, PReselection12, Offset,
            /// SheetBorder, Protection or EmptyRun. Indexing either table with one of them
            /// therefore throws KeyNotFoundException, so lookups for these need TryGetValue or
            /// ContainsKey.
            /// </summary>
            CutCW = 0,
            /// <summary>
            /// Has no style of its own: in both tables it takes the same color as CutCW, from style
            /// 0.
            /// </summary>
            CutCW2 = 0x100,
            Preselection11 = 0x16,
            Bevel = 0x15,
            Welding = 20,
            Marking2 = 0x13,
            Preselection7 = 0x12,
            Preselection6 = 0x11,
            Bending = 0x10,
            Milling = 15,
            MarkingArea = 14,
            Tapping = 13,
            PReselection12 = 0x17,
            Piercing = 12,
            Offset = 10,
            SheetBorder = 9,
            Protection = 8,
            EmptyRun = 7,
            LeadOut = 6,
            LeadIn = 5,
            CutCCW = 4,
            Marking = 3,
            Open = 2,
            Construction = 1,
            PartContour = 11
        }

        /// <summary>
        /// Starts as an entry-for-entry copy of the default colors, minus Construction, so it holds
        /// one key fewer than DefaultMappings.
        /// </summary>
        public Dictionary<IDKEEPColors, System.Drawing.Color> UserMappings = new Dictionary<IDKEEPColors, System.Drawing.Color>();
        
        public Dictionary<IDKEEPColors, System.Drawing.Color> DefaultMappings = new Dictionary<IDKEEPColors, System.Drawing.Color>();

        static ColorsMapping()
        {
        }
        /// <summary>
        /// Every entry resolves through the shared ColorManager, so creating the first instance
        /// also loads both color files. An exception from a style index or a color lookup stops
        /// construction with the tables only partly filled.
        /// </summary>
        public ColorsMapping()
        {
                PFStyles = GALVALIASettings.DrawingStyles;

                // Each kind uses the style whose position equals its enum value, for example
                // Marking2 = 0x13 uses PFStyles[19] and Bevel = 0x15 uses PFStyles[21]. The only
                // exception is CutCW2 (0x100), which reuses style 0, so reordering the style list
                // changes these colors.
                DefaultMappings.Add(IDKEEPColors.CutCW, ColorManager.GetColorFromACI(PFStyles[0].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.CutCW2, ColorManager.GetColorFromACI(PFStyles[0].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.CutCCW, ColorManager.GetColorFromACI(PFStyles[4].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.Open, ColorManager.GetColorFromACI(PFStyles[2].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.Marking, ColorManager.GetColorFromACI(PFStyles[3].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.Marking2, ColorManager.GetColorFromACI(PFStyles[19].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.Bending, ColorManager.GetColorFromACI(PFStyles[16].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.Milling, ColorManager.GetColorFromACI(PFStyles[15].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.Piercing, ColorManager.GetColorFromACI(PFStyles[12].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.Tapping, ColorManager.GetColorFromACI(PFStyles[13].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.Construction, ColorManager.GetColorFromACI(PFStyles[1].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.LeadIn, ColorManager.GetColorFromACI(PFStyles[5].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.LeadOut, ColorManager.GetColorFromACI(PFStyles[6].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.PartContour, ColorManager.GetColorFromACI(PFStyles[11].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.Welding, ColorManager.GetColorFromACI(PFStyles[20].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.Bevel, ColorManager.GetColorFromACI(PFStyles[21].ACADColorIndex));
                DefaultMappings.Add(IDKEEPColors.MarkingArea, ColorManager.GetColorFromACI(PFStyles[14].ACADColorIndex));
            
                // Filled from the same style positions as the defaults, so the two tables agree
                // until one of them is changed.
                UserMappings.Add(IDKEEPColors.CutCW, ColorManager.GetColorFromACI(PFStyles[0].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.CutCW2, ColorManager.GetColorFromACI(PFStyles[0].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.CutCCW, ColorManager.GetColorFromACI(PFStyles[4].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.Open, ColorManager.GetColorFromACI(PFStyles[2].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.Marking, ColorManager.GetColorFromACI(PFStyles[3].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.Marking2, ColorManager.GetColorFromACI(PFStyles[19].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.Bending, ColorManager.GetColorFromACI(PFStyles[16].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.Milling, ColorManager.GetColorFromACI(PFStyles[15].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.Piercing, ColorManager.GetColorFromACI(PFStyles[12].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.Tapping, ColorManager.GetColorFromACI(PFStyles[13].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.LeadIn, ColorManager.GetColorFromACI(PFStyles[5].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.LeadOut, ColorManager.GetColorFromACI(PFStyles[6].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.PartContour, ColorManager.GetColorFromACI(PFStyles[11].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.Welding, ColorManager.GetColorFromACI(PFStyles[20].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.Bevel, ColorManager.GetColorFromACI(PFStyles[21].ACADColorIndex));
                UserMappings.Add(IDKEEPColors.MarkingArea, ColorManager.GetColorFromACI(PFStyles[14].ACADColorIndex));
            }
    }
}
