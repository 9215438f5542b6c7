/*
 * Writes a drawing's information values as a vertical column of labelled text entities into a
 * PFReaderAsync reader. Initialize has to run first, because AddText and DecorateText read the
 * colour manager and settings it stores in static fields. InsertTexts makes sure the "STANDARD"
 * text style exists, then calls AddText once per key in a fixed order. Each call returns the point
 * for the next line, and keys that are missing or empty use no space. DecorateText prepends a
 * label taken from the settings text table, or from user settings for the six user fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot;
using devDept.Geometry;

using ACADColorMgr;
using IxreZa;

namespace GalviLia.Texts.Informations
{
    public static class ReaderInfoTextManager
    {
        /// <summary>
        /// Shared by every call and null until Initialize sets it, like Settings below. AddText
        /// turns the white ACI index into a colour through this field, and DecorateText reads every
        /// label through Settings. Calling InsertTexts with any non-empty value before Initialize
        /// therefore throws NullReferenceException.
        /// </summary>
        private static ColorManager ColorMgr = null;
        // Table des settings de l'application
        private static IxreZa.IxreZa Settings = null;


        /// <summary>
        /// Can be called again to swap the colour manager and settings; every text added afterwards
        /// uses the latest pair.
        /// </summary>
        public static void Initialize(ColorManager colorMgr, IxreZa.IxreZa settings)
        {
            GalviLia.Texts.Informations.ReaderInfoTextManager.ColorMgr = colorMgr;
            GalviLia.Texts.Informations.ReaderInfoTextManager.Settings = settings;
        }

        /// <summary>
        /// On ajoute le textestyle 'STANDARD' s'il n'est pas déjà présent
        /// Une mise en forme particulière est déterminée par le fichier PROFIRST.INI
        /// </summary>
        private static void CheckTextStyle(GalviLia.FileIO.Readers.PFReaderAsync reader)
        {
            // Builds the style only when the reader lacks one named "STANDARD"; an existing style
            // is kept untouched, whatever its font. Values come from DefaultSettings, not from the
            // settings passed to Initialize. The font name defaults to Arial, and bold, italic and
            // underline are each added only when their PROFIRST setting reads exactly "1".
            if (!reader.TextStyles.Contains("STANDARD"))
            {
                string defaultGroupFontName = IxreZa.IxreZa.DefaultSettings.GetPROFIRSTSetting("Settings",
                                                                                                       "DefautNom",
                                                                                                       "Arial");
                TextStyle defaultGroupFont = new TextStyle("STANDARD",
                                                           defaultGroupFontName,
                                                           System.Drawing.FontStyle.Regular,
                                                           1.0);
                // On recupere les autres attributs de la police par defaut des blocks d'informations (texte des dataBox des cartouches)
                if (IxreZa.IxreZa.DefaultSettings.GetPROFIRSTSetting("Settings",
                                                                             "DefautGras",
                                                                             "0") == "1")
                {
                    defaultGroupFont.Style |= System.Drawing.FontStyle.Bold;
                }
                if (IxreZa.IxreZa.DefaultSettings.GetPROFIRSTSetting("Settings",
                                                                             "DefautItalique",
                                                                             "0") == "1")
                {
                    defaultGroupFont.Style |= System.Drawing.FontStyle.Italic;
                }
                if (IxreZa.IxreZa.DefaultSettings.GetPROFIRSTSetting("Settings",
                                                                             "DefautSouligne",
                                                                             "0") == "1")
                {
                    defaultGroupFont.Style |= System.Drawing.FontStyle.Underline;
                }
                // After this, every text added by AddText can name "STANDARD" as its style.
                reader.TextStyles.Add(defaultGroupFont);
            }
        }


        /// <summary>
        /// The position moves upward in Y for each line written, so the first keys end up lowest.
        /// Reading the column from top to bottom gives CUST, QTY, IDPART and so on down to
        /// COMMENT10, counting only keys that have a value. InsertionPoint itself is never moved,
        /// because only clones are advanced.
        /// </summary>
        public static void InsertTexts(GalviLia.FileIO.Readers.PFReaderAsync reader, Point3D InsertionPoint, double Textheight, Dictionary<string, string> DrawingInfos)
        {
            // Pour ne pas modifier le point d'insertion passé en parametre
            Point3D ActualTextPlacementPosition = InsertionPoint.Clone() as Point3D;

            // Pour créer si besoin le TextStyle utilisé pour ces textes.
            CheckTextStyle(reader);

            // Counting down from 10 places COMMENT10 first and lowest, so COMMENT1 ends up above
            // the other comments, directly under FAUTO when that has a value.
            for (int commentIndex = 10; commentIndex > 0; commentIndex--)
            {
                ///* COMMENT 
                ActualTextPlacementPosition = AddText(reader, DrawingInfos, "COMMENT" + commentIndex.ToString(), ActualTextPlacementPosition, Textheight);
            }
            ///* Numauto du feuillard
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "FAUTO", ActualTextPlacementPosition, Textheight);
            ///* Numauto de chargement de la machine.
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "MAUTO", ActualTextPlacementPosition, Textheight);
            ///* ROT 
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "ROT", ActualTextPlacementPosition, Textheight);
            ///* SYM 
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "SYM", ActualTextPlacementPosition, Textheight);
            ///* Description / dessignation de la piece. Peut etre plus de 30. ( jusqu'a 64 )
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "DESC", ActualTextPlacementPosition, Textheight);
            ///* partuserfields
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "FIELD6", ActualTextPlacementPosition, Textheight);
            // FIELD6 down to FIELD1 follow the same downward count, so FIELD1 sits above FIELD6 in
            // the column.
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "FIELD5", ActualTextPlacementPosition, Textheight);
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "FIELD4", ActualTextPlacementPosition, Textheight);
            // A key added to this list also needs a case in DecorateText; without one its value is
            // written with no label. Reordering these calls changes the stacking order of the
            // lines.
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "FIELD3", ActualTextPlacementPosition, Textheight);
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "FIELD2", ActualTextPlacementPosition, Textheight);
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "FIELD1", ActualTextPlacementPosition, Textheight);
            ///* RUN RULE task
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "RULE", ActualTextPlacementPosition, Textheight);
            ///* Machine de chargement de la piece ( peut differer du GRP de la machine de chargement ) 
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "MACH", ActualTextPlacementPosition, Textheight);
            ///* THK ( PIECE OU DEVELOPPE SUIVANT LA TASK ) 
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "THK", ActualTextPlacementPosition, Textheight);
            ///* MATTYP 
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "MATTYP", ActualTextPlacementPosition, Textheight);
            ///* MAT 
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "MAT", ActualTextPlacementPosition, Textheight);
            ///* MINIIMB
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "MINIIMB", ActualTextPlacementPosition, Textheight);
            ///* PROG
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "PROGRAMMER", ActualTextPlacementPosition, Textheight);
            ///* COMMENT
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "DRAWINGCOMMENT", ActualTextPlacementPosition, Textheight);
            ///* IDPART
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "IDPART", ActualTextPlacementPosition, Textheight);

            ///* QUAN
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "QTY", ActualTextPlacementPosition, Textheight);

            ///* CUST
            ActualTextPlacementPosition = AddText(reader, DrawingInfos, "CUST", ActualTextPlacementPosition, Textheight);
        }


        // Retourne le point d'insertion suvant
        private static Point3D AddText(GalviLia.FileIO.Readers.PFReaderAsync reader, Dictionary<string, string> DrawingInfos, string InfoKey, Point3D Position, double Textheight)
        {
            // Pour ne pas modifier la position passée en parametre
            Point3D NextTextPosition = Position.Clone() as Point3D;

            // A missing key, and a present key whose value is null or empty, both return an
            // unmoved copy of Position, so absent information leaves no blank line.
            if (DrawingInfos.ContainsKey(InfoKey) == true)
            {
                string DecoratedText = DrawingInfos[InfoKey];
                if (String.IsNullOrEmpty(DecoratedText) == false)
                {
                    // Couche utilisée pour les inscriptions. (texte)
                    string Texts2Layer = "Default";
                    // The layer name always comes from DefaultSettings.Texts at TTEXT2LAYER, and
                    // the "Default" start value is replaced in both branches. When the reader has
                    // no layer of that name, one is added using Settings.GetText at the same
                    // index, coloured white through ColorMgr with PFCADConst.WHITEFONT as the ACI
                    // index.
                    if (reader.Layers.Contains(IxreZa.IxreZa.DefaultSettings.Texts[IxreZa.IxreZa.TTEXT2LAYER]) == false)
                    {
                        Texts2Layer = IxreZa.IxreZa.DefaultSettings.Texts[IxreZa.IxreZa.TTEXT2LAYER];
                        reader.Layers.Add(Settings.GetText(IxreZa.IxreZa.TTEXT2LAYER),
                                          GalviLia.Texts.Informations.ReaderInfoTextManager.ColorMgr.GetColorFromACI(GalviLia.Constantes.PFCADConst.WHITEFONT)); // On utilise le blanc
                    }
                    else
                    {
                        // An existing layer is reused as it is; its colour is not changed.
                        Texts2Layer = IxreZa.IxreZa.DefaultSettings.Texts[IxreZa.IxreZa.TTEXT2LAYER];
                    }
                    // Le bloc est regénéré, on met a jour le nom de texte et le point d'insertion.
                    reader.AddEntity(new Text((Position as Point2D).X, (Position as Point2D).Y, 0, DecorateText(InfoKey, DecoratedText), Textheight, Text.alignmentType.BaselineLeft, "STANDARD"),
                                           Texts2Layer, GalviLia.Texts.Informations.ReaderInfoTextManager.ColorMgr.GetColorFromACI(GalviLia.Constantes.PFCADConst.WHITEFONT));
                    // La ligne suivante d'attributs est décalée de 1,5 fois la hauteur du texte (50% d'interligne).
                    NextTextPosition.Y += ((GalviLia.Constantes.PFCADConst.NUM_VALUE_3F * Textheight) / GalviLia.Constantes.PFCADConst.NUM_VALUE_2F); // 3 est un chriffre magique ref : COINBL
                }
            }
            // The text entity is placed at the X and Y of Position with Z set to 0, left-aligned
            // on its baseline, in the "STANDARD" style that CheckTextStyle guarantees, and white
            // through ColorMgr. Only the Y of the returned copy grows, by NUM_VALUE_3F times the
            // height divided by NUM_VALUE_2F, so all lines share one X. With a height of 2 and a
            // ratio of 1.5, lines starting at Y 0 fall at 0, 3 and 6.
            return NextTextPosition;
        }


        // Retourne la chaine avec le bon préfixe.
        private static string DecorateText(string Key, string Value)
        {
            // Préfixe
            string decoratedText = "";

            // Looks up the label for a key and puts it directly in front of the value, with no
            // separator added, so any spacing must already be part of the label text. Most labels
            // come from Settings.GetText with a fixed index per key.
            switch (Key)
            {
                // CUST reads the Settings field directly, the same static field that the other
                // cases reach through the full class name.
                case "CUST":
                    decoratedText = Settings.GetText(228) + Value;
                    break;
                case "QTY":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(240) + Value;
                    break;
                case "MAT":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1313) + Value;
                    break;
                case "MATTYP":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(236) + Value;
                    break;
                case "THK":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(237) + Value;
                    break;
                case "MACH":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(2747) + Value;
                    break;
                case "RULE":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(2748) + Value;
                    break;
                // Les 6 champs texte configurables utilisateurs
                case "FIELD1":
                    // The six user fields take their label from the PROFIRST settings
                    // PartUserLabel1 to PartUserLabel6, with a settings text passed as the
                    // default. FIELD1 with value "X" and a label setting of "Ref: " gives "Ref:
                    // X".
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetPROFIRSTSetting("Settings",
                                                                                                                   "PartUserLabel1",
                                                                                                                   GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1647)) + Value;
                    break;
                case "FIELD2":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetPROFIRSTSetting("Settings",
                                                                                                                   "PartUserLabel2",
                                                                                                                   GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1648)) + Value;
                    break;
                case "FIELD3":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetPROFIRSTSetting("Settings",
                                                                                                                   "PartUserLabel3",
                                                                                                                   GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1649)) + Value;
                    break;
                case "FIELD4":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetPROFIRSTSetting("Settings",
                                                                                                                   "PartUserLabel4",
                                                                                                                   GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1650)) + Value;
                    break;
                case "FIELD5":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetPROFIRSTSetting("Settings",
                                                                                                                   "PartUserLabel5",
                                                                                                                   GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1651)) + Value;
                    break;
                case "FIELD6":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetPROFIRSTSetting("Settings",
                                                                                                                   "PartUserLabel6",
                                                                                                                   GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1652)) + Value;
                    break;
                case "DESC":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1030) + Value;
                    break;
                case "SYM":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(238) + Value;
                    break;
                case "ROT":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(239) + Value;
                    break;
                case "MAUTO":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1895) + Value;
                    break;
                case "FAUTO":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(2007) + Value;
                    break;
                // All ten comments share one label and add their own number and a colon, so
                // COMMENT3 with "abc" yields that label followed by "3:abc".
                case "COMMENT1":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1131) + "1:" + Value;
                    break;
                case "COMMENT2":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1131) + "2:" + Value;
                    break;
                case "COMMENT3":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1131) + "3:" + Value;
                    break;
                case "COMMENT4":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1131) + "4:" + Value;
                    break;
                case "COMMENT5":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1131) + "5:" + Value;
                    break;
                case "COMMENT6":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1131) + "6:" + Value;
                    break;
                case "COMMENT7":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1131) + "7:" + Value;
                    break;
                case "COMMENT8":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1131) + "8:" + Value;
                    break;
                case "COMMENT9":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1131) + "9:" + Value;
                    break;
                case "COMMENT10":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(1131) + "10:" + Value;
                    break;
                case "IDPART":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(3680) + Value;
                    break;
                case "DRAWINGCOMMENT":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(3681) + Value;
                    break;
                case "PROGRAMMER":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(3682) + Value;
                    break;
                case "MINIIMB":
                    decoratedText = GalviLia.Texts.Informations.ReaderInfoTextManager.Settings.GetText(3683) + Value;
                    break;
                // Unknown keys come back as the bare value. AddText only passes non-empty values,
                // so the result is never empty.
                default:
                    decoratedText = Value;
                    break;
            }
            return decoratedText;
        }
    }
}
