/*
 * Writes a column of labelled information texts into an Eyeshot Model, one line for each
 * dictionary entry whose value is not empty. Initialize stores the color manager and settings
 * object that later calls read, so it must run before InsertTexts. InsertTexts walks a fixed key
 * order and passes the current position through AddText. AddText places one text at that position
 * and returns the point one line higher. A key that is missing or empty leaves the position
 * unchanged, so it leaves no gap in the column.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using IxreZa;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviLia.Texts.Informations
{
    public static class InfosTextsMgr
    {
        /// <summary>
        /// Set only by Initialize. It supplies ACI color 7 for the layer and for every inserted
        /// text.
        /// </summary>
        private static ACADColorMgr.ColorManager ColorMgr;
        /// <summary>
        /// Set only by Initialize. It supplies the layer name and each line's prefix. If it is
        /// still null, AddText throws as soon as it meets a value that is not empty.
        /// </summary>
        private static IxreZa.IxreZa Settings;

        /// <summary>
        /// Overwrites both shared fields, so a second call redirects all later inserts to the new
        /// objects.
        /// </summary>
        static public void Initialize(ACADColorMgr.ColorManager colorMgr, IxreZa.IxreZa settings)
        {
            ColorMgr = colorMgr;
            Settings = settings;

        }
        /// <summary>
        /// Texts stack upward from InsertionPoint in the order called below, so COMMENT10 is the
        /// lowest line and CUST the top one. For example, with Y = 0, Textheight 2 and only MAT and
        /// CUST filled, MAT goes at Y = 0 and CUST at Y = 3. The point is cloned, so the caller's
        /// InsertionPoint is never moved.
        /// </summary>
        public static void InsertTexts(Model model, Point3D InsertionPoint, double Textheight, Dictionary<string, string> DrawingInfos)
        {

            Point3D current = InsertionPoint.Clone() as Point3D;

            // Counts down, so COMMENT10 ends below COMMENT1 in the finished column.
            for (int i = 10; i > 0; i--)
                current = AddText(model, DrawingInfos, "COMMENT" + i.ToString(), current, Textheight);

            current = AddText(model, DrawingInfos, "FAUTO", current, Textheight);
            current = AddText(model, DrawingInfos, "MAUTO", current, Textheight);
            current = AddText(model, DrawingInfos, "ROT", current, Textheight);
            current = AddText(model, DrawingInfos, "SYM", current, Textheight);
            current = AddText(model, DrawingInfos, "DESC", current, Textheight);

            // Counts down for the same reason: FIELD6 ends up below FIELD1.
            for (int i = 6; i > 0; i--)
                current = AddText(model, DrawingInfos, "FIELD" + i.ToString(), current, Textheight);

            current = AddText(model, DrawingInfos, "RULE", current, Textheight);
            current = AddText(model, DrawingInfos, "MACH", current, Textheight);
            current = AddText(model, DrawingInfos, "THK", current, Textheight);
            current = AddText(model, DrawingInfos, "MATTYP", current, Textheight);

            current = AddText(model, DrawingInfos, "MAT", current, Textheight);

            current = AddText(model, DrawingInfos, "GEO_MINI_IMB", current, Textheight);
            current = AddText(model, DrawingInfos, "GEO_BEARBEITER", current, Textheight);
            current = AddText(model, DrawingInfos, "GEO_COMMENT", current, Textheight);
            current = AddText(model, DrawingInfos, "GEO_PART_ID", current, Textheight);

            current = AddText(model, DrawingInfos, "QTY", current, Textheight);
            current = AddText(model, DrawingInfos, "CUST", current, Textheight);
        }

        /// <summary>
        /// Returns a copy of Position, raised by 1.5 × Textheight only when a text was actually
        /// added. The text itself is anchored at the unraised Position.
        /// </summary>
        private static Point3D AddText(Model model, Dictionary<string, string> DrawingInfos, String InfoKey, Point3D Position, double Textheight)
        {

            Point3D positionbis = Position.Clone() as Point3D;

            if (DrawingInfos.ContainsKey(InfoKey))
            {
                string Value = DrawingInfos[InfoKey];
                if (!string.IsNullOrEmpty(Value))
                {
                    String EntityLayer = "Default";
                    // The layer named by Settings.GetText(294) is created with ACI color 7 only
                    // when the model lacks it. Both branches choose that layer, so the starting
                    // value "Default" is never used.
                    if (!model.Layers.Contains(Settings.GetText(294)))
                    {
                        EntityLayer = Settings.GetText(294);
                        model.Layers.Add(Settings.GetText(294), ColorMgr.GetColorFromACI(7));
                    }
                    else
                        EntityLayer = Settings.GetText(294);

                    // Every text is given ACI color 7 explicitly, whatever color its layer has.
                    model.Entities.Add(new devDept.Eyeshot.Entities.Text(Position.X, Position.Y, DecorateText(InfoKey, Value), Textheight), EntityLayer, ColorMgr.GetColorFromACI(7));
                    // Line pitch is 1.5 × Textheight; for example, a height of 2.5 raises the next
                    // line by 3.75.
                    positionbis.Y = positionbis.Y + 1.5 * Textheight; ;
                }

            }

            return positionbis;

        }
        /// <summary>
        /// Builds the displayed line by putting a settings text directly before the value, with no
        /// separator added here. Unknown keys return the bare value, but every key InsertTexts
        /// sends has its own case.
        /// </summary>
        private static string DecorateText(String Key, string Value)
        {
            string Prefix = "";

            switch (Key)
            {
                case "CUST":
                    Prefix = Settings.GetText(228) + Value;
                    break;

                case "QTY":
                    Prefix = Settings.GetText(240) + Value;
                    break;
                case "MAT":
                    Prefix = Settings.GetText(1313) + Value;
                    break;
                case "MATTYP":
                    Prefix = Settings.GetText(236) + Value;
                    break;
                case "THK":
                    Prefix = Settings.GetText(237) + Value;
                    break;
                case "MACH":
                    Prefix = Settings.GetText(2747) + Value;
                    break;
                case "RULE":
                    Prefix = Settings.GetText(2748) + Value;
                    break;
                case "FIELD1":
                    // FIELD labels come from GetGALVALIASetting, using the PartUserLabel1..6
                    // entries of the "Settings" section, with a GetText value as the third
                    // argument.
                    Prefix = Settings.GetGALVALIASetting("Settings", "PartUserLabel1", Settings.GetText(1647)) + Value;
                    break;
                case "FIELD2":
                    Prefix = Settings.GetGALVALIASetting("Settings", "PartUserLabel2", Settings.GetText(1648)) + Value;
                    break;
                case "FIELD3":
                    Prefix = Settings.GetGALVALIASetting("Settings", "PartUserLabel3", Settings.GetText(1649)) + Value;
                    break;
                case "FIELD4":
                    Prefix = Settings.GetGALVALIASetting("Settings", "PartUserLabel4", Settings.GetText(1650)) + Value;
                    break;
                case "FIELD5":
                    Prefix = Settings.GetGALVALIASetting("Settings", "PartUserLabel5", Settings.GetText(1651)) + Value;
                    break;
                case "FIELD6":
                    Prefix = Settings.GetGALVALIASetting("Settings", "PartUserLabel6", Settings.GetText(1652)) + Value;
                    break;
                case "DESC":
                    Prefix = Settings.GetText(1030) + Value;
                    break;
                case "SYM":
                    Prefix = Settings.GetText(238) + Value;
                    break;
                case "ROT":
                    Prefix = Settings.GetText(239) + Value;
                    break;
                case "MAUTO":
                    Prefix = Settings.GetText(1895) + Value;
                    break;
                case "FAUTO":
                    Prefix = Settings.GetText(2007) + Value;
                    break;
                // All ten comment lines share one prefix and add their number and a colon; for
                // example, COMMENT3 with value "x" gives that prefix followed by "3:x".
                case "COMMENT1":
                    Prefix = Settings.GetText(1131) + "1:" + Value;
                    break;
                case "COMMENT2":
                    Prefix = Settings.GetText(1131) + "2:" + Value;
                    break;
                case "COMMENT3":
                    Prefix = Settings.GetText(1131) + "3:" + Value;
                    break;
                case "COMMENT4":
                    Prefix = Settings.GetText(1131) + "4:" + Value;
                    break;
                case "COMMENT5":
                    Prefix = Settings.GetText(1131) + "5:" + Value;
                    break;
                case "COMMENT6":
                    Prefix = Settings.GetText(1131) + "6:" + Value;
                    break;
                case "COMMENT7":
                    Prefix = Settings.GetText(1131) + "7:" + Value;
                    break;
                case "COMMENT8":
                    Prefix = Settings.GetText(1131) + "8:" + Value;
                    break;
                case "COMMENT9":
                    Prefix = Settings.GetText(1131) + "9:" + Value;
                    break;
                case "COMMENT10":
                    Prefix = Settings.GetText(1131) + "10:" + Value;
                    break;
                case "GEO_PART_ID":
                    Prefix = Settings.GetText(3680) + Value;
                    break;
                case "GEO_COMMENT":
                    Prefix = Settings.GetText(3681) + Value;
                    break;
                case "GEO_BEARBEITER":
                    Prefix = Settings.GetText(3682) + Value;
                    break;
                case "GEO_MINI_IMB":
                    Prefix = Settings.GetText(3683) + Value;
                    break;
                default:
                    Prefix = Value;
                    break;
            }
            return Prefix;
        }
    }
}
