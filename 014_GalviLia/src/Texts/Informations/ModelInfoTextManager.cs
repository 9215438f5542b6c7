/*
 * Writes a part's information values into an Eyeshot model as a column of single-line text
 * entities, each prefixed with a label. Initialize must run before InsertTexts, because AddText
 * and DecorateText read the stored color manager and settings object. InsertTexts first makes sure
 * a "STANDARD" text style exists. It then calls AddText for a fixed sequence of keys, passing each
 * returned point into the next call so every placed text moves the following one up. Keys that are
 * absent or hold an empty value add nothing and leave the point where it was.
 */
using ACADColorMgr;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using IxreZa;
using System.Collections.Generic;
using System.Drawing;

namespace GalviLia.Texts.Informations
{
    public static class ModelInfoTextManager
    {
        /// <summary>
        /// Must be set through Initialize before any text is added, since AddText takes every layer
        /// and entity color from it.
        /// </summary>
        private static ColorManager ColorMgr;
        /// <summary>
        /// Supplies the localized label texts for the layer name and the DecorateText prefixes,
        /// plus the user field labels. It is set only by Initialize.
        /// </summary>
        private static IxreZa.IxreZa Settings;

        /// <summary>
        /// Both dependencies go into static fields, so one pair serves every model this class
        /// writes to, and a later call replaces them for all following calls.
        /// </summary>
        public static void Initialize(ColorManager colorMgr, IxreZa.IxreZa settings)
        {
            ColorMgr = colorMgr;
            Settings = settings;
        }

        /// <summary>
        /// Adds a "STANDARD" style only when the model has none by that name, so an existing style
        /// and its font are left unchanged. The font name defaults to Arial, and bold, italic and
        /// underline are each added only when their setting reads exactly "1". These values come
        /// from the static default settings object, not from the one passed to Initialize.
        /// </summary>
        private static void CheckTextStyle(Model model)
        {
            if (!model.TextStyles.Contains("STANDARD"))
            {
                string DefautNom = IxreZa.IxreZa.DefaultSettings.GetPROFIRSTSetting("Settings", "DefautNom", "Arial");
                TextStyle ts = new TextStyle("STANDARD", DefautNom, FontStyle.Regular, 1);
                if (IxreZa.IxreZa.DefaultSettings.GetPROFIRSTSetting("Settings", "DefautGras", "0") == "1")
                {
                    // The flags are OR-ed, so the options combine; with bold and italic both set
                    // the style becomes Bold | Italic.
                    ts.Style = ts.Style | FontStyle.Bold;
                }
                if (IxreZa.IxreZa.DefaultSettings.GetPROFIRSTSetting("Settings", "DefautItalique", "0") == "1")
                {
                    ts.Style = ts.Style | FontStyle.Italic;
                }
                if (IxreZa.IxreZa.DefaultSettings.GetPROFIRSTSetting("Settings", "DefautSouligne", "0") == "1")
                {
                    ts.Style = ts.Style | FontStyle.Underline;
                }
                model.TextStyles.Add(ts);
            }
        }

        /// <summary>
        /// InsertionPoint is cloned, so the caller's point is not moved. Texts go from COMMENT10
        /// down to COMMENT1 and then through the listed keys, ending with CUST, and each placed
        /// text raises the next position by 1.5 × Textheight. For example, with Textheight 2, a
        /// start Y of 0 and only QTY and CUST holding values, QTY lands at Y 0 and CUST at Y 3.
        /// Keys in DrawingInfos outside this sequence are never drawn.
        /// </summary>
        public static void InsertTexts(Model model, Point3D InsertionPoint, double Textheight, Dictionary<string, string> DrawingInfos)
        {
            Point3D InsPt = InsertionPoint.Clone() as Point3D;
            // Runs before any AddText call because every Text entity it creates names the
            // "STANDARD" style.
            CheckTextStyle(model);
            // Counting down gives COMMENT10 the lowest position and puts COMMENT1 directly below
            // FAUTO.
            for (int i = 10; i > 0; i--)
            {
                InsPt = AddText(model, DrawingInfos, "COMMENT" + i.ToString(), InsPt, Textheight);
            }
            InsPt = AddText(model, DrawingInfos, "FAUTO", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "MAUTO", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "ROT", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "SYM", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "DESC", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "FIELD6", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "FIELD5", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "FIELD4", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "FIELD3", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "FIELD2", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "FIELD1", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "RULE", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "MACH", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "THK", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "MATTYP", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "MAT", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "MINIIMB", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "PROGRAMMER", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "DRAWINGCOMMENT", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "IDPART", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "QTY", InsPt, Textheight);
            InsPt = AddText(model, DrawingInfos, "CUST", InsPt, Textheight);
        }

        /// <summary>
        /// Returns a clone of Position, raised on Y by 1.5 × Textheight only when a text was added.
        /// Otherwise the same coordinates come back, so skipped keys leave no gap. The text itself
        /// is drawn at Position's X and Y, with Z fixed at 0.
        /// </summary>
        private static Point3D AddText(Model model, Dictionary<string, string> DrawingInfos, string InfoKey, Point3D Position, double Textheight)
        {
            Point3D InsPt = Position.Clone() as Point3D;
            if (DrawingInfos.ContainsKey(InfoKey))
            {
                string Value = DrawingInfos[InfoKey];
                if (!string.IsNullOrEmpty(Value))
                {
                    string LayerName = "Default";
                    // The layer named by label text 294 is created with ACI color 7 the first time
                    // it is needed. Both branches then take that name, so every text ends up on
                    // that layer.
                    if (!model.Layers.Contains(Settings.GetText(294)))
                    {
                        LayerName = Settings.GetText(294);
                        model.Layers.Add(Settings.GetText(294), ColorMgr.GetColorFromACI(7));
                    }
                    else
                    {
                        LayerName = Settings.GetText(294);
                    }
                    // TopLeft alignment anchors the text's top-left corner at the point, and the
                    // entity color is also ACI 7.
                    model.Entities.Add(new Text(Position.X, Position.Y, 0, DecorateText(InfoKey, Value), Textheight, Text.alignmentType.TopLeft, "STANDARD"), LayerName, ColorMgr.GetColorFromACI(7));
                    // The 1.5 factor leaves half a text height of space between consecutive lines.
                    InsPt.Y += 1.5 * Textheight;
                }
            }
            return InsPt;
        }

        /// <summary>
        /// Builds the displayed string as a label prefix followed by the raw value, with no
        /// separator added. Most keys take a fixed localized text. FIELD1 to FIELD6 take the
        /// PartUserLabelN setting, falling back to texts 1647 to 1652. COMMENT keys take text 1131
        /// plus the number and a colon, so COMMENT3 with "abc" gives text 1131 followed by "3:abc".
        /// Unknown keys return the value unchanged.
        /// </summary>
        private static string DecorateText(string Key, string Value)
        {
            string Result = "";
            switch (Key)
            {
                case "CUST":
                    Result = Settings.GetText(228) + Value;
                    break;

                case "QTY":
                    Result = Settings.GetText(240) + Value;
                    break;

                case "MAT":
                    Result = Settings.GetText(1313) + Value;
                    break;

                case "MATTYP":
                    Result = Settings.GetText(236) + Value;
                    break;

                case "THK":
                    Result = Settings.GetText(237) + Value;
                    break;

                case "MACH":
                    Result = Settings.GetText(2747) + Value;
                    break;

                case "RULE":
                    Result = Settings.GetText(2748) + Value;
                    break;

                case "FIELD1":
                    Result = Settings.GetPROFIRSTSetting("Settings", "PartUserLabel1", Settings.GetText(1647)) + Value;
                    break;

                case "FIELD2":
                    Result = Settings.GetPROFIRSTSetting("Settings", "PartUserLabel2", Settings.GetText(1648)) + Value;
                    break;

                case "FIELD3":
                    Result = Settings.GetPROFIRSTSetting("Settings", "PartUserLabel3", Settings.GetText(1649)) + Value;
                    break;

                case "FIELD4":
                    Result = Settings.GetPROFIRSTSetting("Settings", "PartUserLabel4", Settings.GetText(1650)) + Value;
                    break;

                case "FIELD5":
                    Result = Settings.GetPROFIRSTSetting("Settings", "PartUserLabel5", Settings.GetText(1651)) + Value;
                    break;

                case "FIELD6":
                    Result = Settings.GetPROFIRSTSetting("Settings", "PartUserLabel6", Settings.GetText(1652)) + Value;
                    break;


                case "DESC":
                    Result = Settings.GetText(1030) + Value;
                    break;

                case "SYM":
                    Result = Settings.GetText(238) + Value;
                    break;

                case "ROT":
                    Result = Settings.GetText(239) + Value;
                    break;

                case "MAUTO":
                    Result = Settings.GetText(1895) + Value;
                    break;

                case "FAUTO":
                    Result = Settings.GetText(2007) + Value;
                    break;

                case "COMMENT1":
                    Result = Settings.GetText(1131) + "1:" + Value;
                    break;

                case "COMMENT2":
                    Result = Settings.GetText(1131) + "2:" + Value;
                    break;

                case "COMMENT3":
                    Result = Settings.GetText(1131) + "3:" + Value;
                    break;

                case "COMMENT4":
                    Result = Settings.GetText(1131) + "4:" + Value;
                    break;

                case "COMMENT5":
                    Result = Settings.GetText(1131) + "5:" + Value;
                    break;

                case "COMMENT6":
                    Result = Settings.GetText(1131) + "6:" + Value;
                    break;

                case "COMMENT7":
                    Result = Settings.GetText(1131) + "7:" + Value;
                    break;

                case "COMMENT8":
                    Result = Settings.GetText(1131) + "8:" + Value;
                    break;

                case "COMMENT9":
                    Result = Settings.GetText(1131) + "9:" + Value;
                    break;

                case "COMMENT10":
                    Result = Settings.GetText(1131) + "10:" + Value;
                    break;

                case "IDPART":
                    Result = Settings.GetText(3680) + Value;
                    break;

                case "DRAWINGCOMMENT":
                    Result = Settings.GetText(3681) + Value;
                    break;

                case "PROGRAMMER":
                    Result = Settings.GetText(3682) + Value;
                    break;

                case "MINIIMB":
                    Result = Settings.GetText(3683) + Value;
                    break;

                default:
                    Result = Value;
                    break;
            }
            return Result;
        }
    }
}
