/*
 * Data records for the lettering process, which turns text entities into contour entities.
 * LetteringParams carries the model, the texts and the output options. LetteringGlyph describes
 * one character and collects its contours, and LetteringResult gathers all glyphs plus a flat list
 * of every contour produced. A glyph's descriptor combines its character code, font, size and
 * case, which makes it usable as part of an output file name.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace GalviLia.Geometry.Lettering
{
    /// <summary>
    /// Structure holding data corresponding to one glyph of lettering output
    /// </summary>
    public class LetteringGlyph
    {
        // properties
        public char Glyph { get; set; }
        public string FontName { get; set; }
        public double Size { get; set; }
        /// <summary>
        /// Joins code, font, size and case with underscores, with the size formatted to at most two
        /// decimals. For example, 'A' in font "Sans" at height 2.456 gives "A_Sans_2.46_U", and
        /// height 10 gives "A_Sans_10_U".
        /// </summary>
        public string GlyphDesc { get { return string.Format("{0}_{1}_{2:#######0.##}_{3}", GlyphCode, FontName, Size, CaseCode); } }
        /// <summary>
        /// Replaces '/', '\', ':', '?', '&lt;', '&gt;', quotes, '|' and '*' with word names, so
        /// none of these characters reaches GlyphDesc when it is used in a file name. Every other
        /// character is returned as itself.
        /// </summary>
        public string GlyphCode
        {
            get
            {
                string RetVal = Glyph.ToString();
                switch (Glyph)
                {
                    case '/':
                        RetVal = "slash";
                        break;
                    case '\\':
                        RetVal = "backslash";
                        break;
                    case ':':
                        RetVal = "dblpoint";
                        break;
                    case '?':
                        RetVal = "question";
                        break;
                    case '<':
                        RetVal = "inf";
                        break;
                    case '>':
                        RetVal = "sup";
                        break;
                    case '"':
                        RetVal = "doublequote";
                        break;
                    case '\'':
                        RetVal = "singlequote";
                        break;
                    case '|':
                        RetVal = "pipe";
                        break;
                    case '*':
                        RetVal = "asterisk";
                        break;
                } // switch Glyph
                return RetVal;
            } // get GlyphCode
        } // GlyphCode
        /// <summary>
        /// Only char.IsUpper decides this: 'A' gives "U", while 'a', '7' and '-' all give "L".
        /// </summary>
        public string CaseCode
        {
            get
            {
                if (char.IsUpper(Glyph))
                    return "U";
                else
                    return "L";
            }
        }
        public List<Entity> Contours { get; set; }

        private LetteringGlyph()
        {
        }
        /// <summary>
        /// A position past the end of the text yields a space glyph instead of an exception. The
        /// font comes from the model's text style named by the text, and the size from the text
        /// height.
        /// </summary>
        public LetteringGlyph(devDept.Eyeshot.Environment Model, Text txt, int glyphPosition)
        {
            Contours = new List<Entity>();
            if (glyphPosition < txt.TextString.Length)
            {
                Glyph = txt.TextString[glyphPosition];
            }
            else
            {
                Glyph = ' ';
            }
            var ts = Model.TextStyles[txt.StyleName];
            FontName = ts.FontFamilyName;
            Size = txt.Height;
        }
    }
    /// <summary>
    /// Parameters to run the Lettering work on
    /// </summary>
    public class LetteringParams
    {
        public devDept.Eyeshot.Environment Model { get; set; }
        /// <summary>
        /// Color.Empty means the contours keep their own color.
        /// </summary>
        public System.Drawing.Color OutputColor { get; set; }
        /// <summary>
        /// Applied only when the model already has a line type with this name.
        /// </summary>
        public string OutputLineTypeName { get; set; }
        public string OutputLayerName { get; set; }
        public string OutputPathRoot { get; set; }
        public string OutputExtension { get; set; }
        /// <summary>
        /// Writing per-glyph files also needs a non-empty OutputPathRoot.
        /// </summary>
        public bool OneFilePerGlyph { get; set; }
        /// <summary>
        /// When set, each polyline contour is refitted with arcs and lines before output.
        /// </summary>
        public bool UseArcs { get; set; }
        public List<Text> TextsToTransform { get; set; }
    } // LetteringParams
    /// <summary>
    /// Results of a Lettering operation : contains the list of glyphs and their list of outer and inner contours
    /// </summary>
    public class LetteringResult
    {
        // constructor
        public LetteringResult()
        {
            Glyphs = new List<LetteringGlyph>();
            Contours = new List<Entity>();
        }
        public List<LetteringGlyph> Glyphs { get; set; }
        public List<Entity> Contours { get; set; }
        /// <summary>
        /// The constructor does not set this list, so it stays null unless something assigns it.
        /// </summary>
        public List<string> FileList { get; set; }
    } // LetteringResult
}
