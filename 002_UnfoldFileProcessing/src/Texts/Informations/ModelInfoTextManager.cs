/*
 * Writes a part's information values into an Eyeshot model as a column of text lines, one per
 * non-empty entry of a key/value dictionary. Initialize must run first because the static fields
 * it sets are read by the text and label code. InsertTexts makes sure the STANDARD text style
 * exists, then calls AddText once per key in a fixed order, passing the returned position on as
 * the next line's anchor. AddText puts each line on a comments layer, creating that layer if
 * needed, and DecorateText puts a label before each value.
 */
using ACADColorMgr;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using IxreZa;
using System.Collections.Generic;
using System.Drawing;

namespace UnfoldFileProcessing.Texts.Informations
{
    public static class ModelInfoTextManager
    {
        /// <summary>
        /// Colour source for the comments layer and each text entity, which both use ACI 7. It is
        /// null until Initialize is called.
        /// </summary>
        private static ColorManager ColorMgr;
        /// <summary>
        /// Gives the layer name, the label prefixes and the user field labels. It is null until
        /// Initialize is called.
        /// </summary>
        private static IxreZa.IxreZa Settings;

        /// <summary>
        /// Both fields are static, so a second call replaces them for every later InsertTexts call.
        /// </summary>
        public static void Initialize(ColorManager colorMgr, IxreZa.IxreZa settings)
        {
            ColorMgr = colorMgr;
            Settings = settings;
        }

        /// <summary>
        /// Adds STANDARD only when the model lacks it, so an existing STANDARD style keeps its
        /// font. It reads IxreZa.IxreZa.DefaultSettings rather than the Settings field, so it does
        /// not depend on Initialize.
        /// </summary>
        private static void CheckTextStyle(Model model)
        {
            // STANDARD
            if (!model.TextStyles.Contains("STANDARD"))
            {
                // "Arial" is passed as the fallback value for the DefautNom setting.
                string sFontFamily = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "DefautNom", "Arial");
                TextStyle ts = new TextStyle("STANDARD", sFontFamily, FontStyle.Regular, 1.0);

                // Each flag is ORed in only when its setting is exactly "1", and the flags
                // combine: values 1, 0, 1 give Regular | Bold | Underline.
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "DefautGras", "0") == "1")
                    ts.Style |= FontStyle.Bold;
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "DefautItalique", "0") == "1")
                    ts.Style |= FontStyle.Italic;
                if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "DefautSouligne", "0") == "1")
                    ts.Style |= FontStyle.Underline;
                model.TextStyles.Add(ts);
            }
        }

        /// <summary>
        /// Lines stack upward from InsertionPoint, and a key with no value uses no space. With Y =
        /// 0, Textheight = 2, and only COMMENT1, MAT and CUST filled, the lines go at Y = 0, 3 and
        /// 6.
        /// </summary>
        public static void InsertTexts(Model model, Point3D InsertionPoint, double Textheight, Dictionary<string, string> DrawingInfos)
        {
            // Working cursor that each AddText call replaces with the next line's position.
            Point3D tempPos = InsertionPoint.Clone() as Point3D;

            // Must come before any Text is added, because every entity refers to the "STANDARD"
            // style by name.
            CheckTextStyle(model);

            // Comments     
            for (int i = 10; i > 0; i--)
            {
                tempPos = AddText(model, DrawingInfos, "COMMENT" + i.ToString(), tempPos, Textheight);
            }
            // AutoFillet
            tempPos = AddText(model, DrawingInfos, "FAUTO", tempPos, Textheight);
            // AutoMarking
            tempPos = AddText(model, DrawingInfos, "MAUTO", tempPos, Textheight);
            // Rotation
            tempPos = AddText(model, DrawingInfos, "ROT", tempPos, Textheight);
            // Symetry
            tempPos = AddText(model, DrawingInfos, "SYM", tempPos, Textheight);
            // Description
            tempPos = AddText(model, DrawingInfos, "DESC", tempPos, Textheight);
            // ZoneUser6
            tempPos = AddText(model, DrawingInfos, "FIELD6", tempPos, Textheight);
            // ZoneUser5
            tempPos = AddText(model, DrawingInfos, "FIELD5", tempPos, Textheight);
            // ZoneUser4
            tempPos = AddText(model, DrawingInfos, "FIELD4", tempPos, Textheight);
            // ZoneUser3
            tempPos = AddText(model, DrawingInfos, "FIELD3", tempPos, Textheight);
            // ZoneUser2
            tempPos = AddText(model, DrawingInfos, "FIELD2", tempPos, Textheight);
            // ZoneUser1
            tempPos = AddText(model, DrawingInfos, "FIELD1", tempPos, Textheight);
            // Rule
            tempPos = AddText(model, DrawingInfos, "RULE", tempPos, Textheight);
            // Machine
            tempPos = AddText(model, DrawingInfos, "MACH", tempPos, Textheight);
            // Thickness
            tempPos = AddText(model, DrawingInfos, "THK", tempPos, Textheight);
            // Material type
            tempPos = AddText(model, DrawingInfos, "MATTYP", tempPos, Textheight);
            // Material
            tempPos = AddText(model, DrawingInfos, "MAT", tempPos, Textheight);
            // Mini-nesting
            tempPos = AddText(model, DrawingInfos, "MINIIMB", tempPos, Textheight);   
            // Programmer
            tempPos = AddText(model, DrawingInfos, "PROGRAMMER", tempPos, Textheight);
            // Drawing comment
            tempPos = AddText(model, DrawingInfos, "DRAWINGCOMMENT", tempPos, Textheight);
            // Id part
            tempPos = AddText(model, DrawingInfos, "IDPART", tempPos, Textheight);
            // Quantity
            tempPos = AddText(model, DrawingInfos, "QTY", tempPos, Textheight );
            // Customer
            tempPos = AddText(model, DrawingInfos, "CUST", tempPos, Textheight);
        }

        /// <summary>
        /// Returns where the next line goes: Position unchanged if nothing was drawn, otherwise 1.5
        /// × Textheight higher.
        /// </summary>
        private static Point3D AddText(Model model, Dictionary<string, string> DrawingInfos, string InfoKey, 
            Point3D Position, double Textheight)
        {
            // The returned point is a copy, so the caller's Position is never changed.
            Point3D tempPos = Position.Clone() as Point3D;

            // A missing key or a null or empty value adds no entity and leaves no gap.
            if (DrawingInfos.ContainsKey(InfoKey))
            {
                string infoValue = DrawingInfos[InfoKey];

                if (!string.IsNullOrEmpty(infoValue))
                {
                    // Layer
                    string sLayer = "Default";
                    // The layer name comes from Settings.GetText(294). If the model lacks that
                    // layer it is added with ACI colour 7, so later lines find and reuse it.
                    if (model.Layers.Contains(Settings.GetText(294)))
                        sLayer = Settings.GetText(294);
                    else
                    {
                        string sCommentsLayer = Settings.GetText(294);
                        model.Layers.Add(sCommentsLayer, ColorMgr.GetColorFromACI(7));
                        sLayer = sCommentsLayer;
                    }

                    // Text
                    model.Entities.Add(new Text(Position.X, Position.Y, 0, DecorateText(InfoKey, infoValue), Textheight, Text.alignmentType.TopLeft, "STANDARD"), sLayer, ColorMgr.GetColorFromACI(7));
                    // Text is anchored TopLeft at Position. With height 2, a line whose top is at
                    // Y = 0 reaches down to −2, and the next top goes to 3, leaving a gap of half
                    // a text height between lines.
                    tempPos.Y += 1.5 * Textheight;
                }
            }
            return tempPos;
        }

        /// <summary>
        /// Builds the displayed string as a label followed by the value. It needs Initialize
        /// because every label comes through Settings.
        /// </summary>
        private static string DecorateText(string Key, string Value)
        {
            string sResult = "";

            // These case labels compile because the PartInfoType members are const strings. The
            // "COMMENT" + i keys built in InsertTexts must match the literal cases below.
            switch(Key)
            {
                case PartInfoType.Customer:
                    sResult = Settings.GetText(228) + Value; 
                    break;
                 case PartInfoType.Quantity:
                    sResult = Settings.GetText(240) + Value; 
                    break;
                 case PartInfoType.Material:
                    sResult = Settings.GetText(1313) + Value;
                    break;
                 case PartInfoType.MaterialType:
                    sResult = Settings.GetText(236) + Value;
                    break;
                 case PartInfoType.Thickness:
                    sResult = Settings.GetText(237) + Value;
                    break;
                 case PartInfoType.Machine:
                    sResult = Settings.GetText(2747) + Value;
                    break;
                 case PartInfoType.Rule:
                    sResult = Settings.GetText(2748) + Value;
                    break;
                 case PartInfoType.Field1:
                    // Label comes from the PartUserLabel1 setting, with Settings.GetText(1647)
                    // passed as the fallback. FIELD2 to FIELD6 follow the same pattern.
                    sResult = Settings.GetGALVALIASetting("Settings", "PartUserLabel1", Settings.GetText(1647)) + Value;
                    break;
                 case PartInfoType.Field2:
                    sResult = Settings.GetGALVALIASetting("Settings", "PartUserLabel2", Settings.GetText(1648)) + Value;
                    break;
                 case PartInfoType.Field3:
                    sResult = Settings.GetGALVALIASetting("Settings", "PartUserLabel3", Settings.GetText(1649)) + Value;
                    break;
                 case PartInfoType.Field4:
                    sResult = Settings.GetGALVALIASetting("Settings", "PartUserLabel4", Settings.GetText(1650)) + Value;
                    break;
                 case PartInfoType.Field5:
                    sResult = Settings.GetGALVALIASetting("Settings", "PartUserLabel5", Settings.GetText(1651)) + Value;
                    break;
                 case PartInfoType.Field6:
                    sResult = Settings.GetGALVALIASetting("Settings", "PartUserLabel6", Settings.GetText(1652)) + Value;
                    break;
                 case PartInfoType.Description:
                    sResult = Settings.GetText(1030) + Value;
                    break;
                 case PartInfoType.Symetry:
                    sResult = Settings.GetText(238) + Value;
                    break;
                 case PartInfoType.Rotation:
                    sResult = Settings.GetText(239) + Value;
                    break;
                 case PartInfoType.AllowAutoMarking:
                    sResult = Settings.GetText(1895) + Value;
                    break;
                case PartInfoType.AllowAutoFillet:
                    sResult = Settings.GetText(2007) + Value;
                    break;
                // Comment lines put their number and a colon after the shared label: COMMENT3 with
                // value "abc" gives GetText(1131) + "3:abc".
                case "COMMENT1":
                    sResult = Settings.GetText(1131) + "1:" + Value;
                    break;
                case "COMMENT2":
                    sResult = Settings.GetText(1131) + "2:" + Value;
                    break;
                case "COMMENT3":
                    sResult = Settings.GetText(1131) + "3:" + Value;
                    break;
                case "COMMENT4":
                    sResult = Settings.GetText(1131) + "4:" + Value;
                    break;
                case "COMMENT5":
                    sResult = Settings.GetText(1131) + "5:" + Value;
                    break;
                case "COMMENT6":
                    sResult = Settings.GetText(1131) + "6:" + Value;
                    break;
                case "COMMENT7":
                    sResult = Settings.GetText(1131) + "7:" + Value;
                    break;
                case "COMMENT8":
                    sResult = Settings.GetText(1131) + "8:" + Value;
                    break;
                case "COMMENT9":
                    sResult = Settings.GetText(1131) + "9:" + Value;
                    break;
                case "COMMENT10":
                    sResult = Settings.GetText(1131) + "10:" + Value;
                    break;
                case PartInfoType.IdPart:
                    sResult = Settings.GetText(3680) + Value;
                    break;
                case PartInfoType.DrawingComment:
                    sResult = Settings.GetText(3681) + Value;
                    break;
                case PartInfoType.Programmer:
                    sResult = Settings.GetText(3682) + Value;
                    break;
                case PartInfoType.MiniNesting:
                    sResult = Settings.GetText(3683) + Value;
                    break;
                // Any other key gets the value with no label. Each key that InsertTexts passes has
                // its own case above.
                default:
                    sResult = Value;
                    break;
            }
            return sResult;
        }
    }
}
