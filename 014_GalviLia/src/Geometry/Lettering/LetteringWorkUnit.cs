/*
 * Runs text-to-contour conversion as a background WorkUnit and can write each glyph's contours to
 * a file of its own. DoWork keeps the worker and event arguments for progress reporting, validates
 * Parameters, then calls ExecuteLettering. ExecuteLettering converts each Text to outer and inner
 * polylines and passes them to BuildGlyphs, which shares them out among the text's characters.
 * PrepareContour handles each contour on the way, doing the optional arc fitting and applying the
 * output properties. When OneFilePerGlyph and OutputPathRoot are set, SaveGlyphFiles writes the
 * files. The result is published unless validation or saving fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using log4net;
using GalviLia.Geometry.CurveConverters;
using GalviLia.Geometry.Keep;

namespace GalviLia.Geometry.Lettering
{
    /// <summary>
    /// WorkUnit to handle running a Lettering conversion operation in background
    /// </summary>
    public class LetteringWorkUnit : WorkUnit
    {
        // constants
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Tolerance used for RegenParams and for writing the output files.
        /// </summary>
        private const double _Tolerance = 0.010;
        /// <summary>
        /// Looser tolerance used only when refitting polylines with arcs in PrepareContour.
        /// </summary>
        private const double _RegenTolerance = 0.100;

        private BackgroundWorker _worker = null;
        private DoWorkEventArgs _doWorkEventArgs = null;
        
        public LetteringParams Parameters { get; private set; }
        
        public LetteringResult LastResult { get; private set; }
        
        // keep Utilities object
        private KeepUtilities _ku;

        private LetteringWorkUnit() : base()
        {
        }
        /// <summary>
        /// Keeps a reference to the parameters, so their later edits, such as the default extension
        /// set in SaveGlyphFiles, show up in the caller's object.
        /// </summary>
        public LetteringWorkUnit(LetteringParams parameters) : base()
        {
            this.Parameters = parameters;
            _ku = new KeepUtilities(null, null, null, 0);
        }

        /// <summary>
        /// Main method, this is the function that will actually run in the dedicated thread and thus must not access UI elements
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="doWorkEventArgs"></param>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            // Kept in fields so that ExecuteLettering and SaveGlyphFiles can report progress and
            // check for cancellation without receiving them as parameters.
            _worker = worker;
            _doWorkEventArgs = doWorkEventArgs;

            if(this.Parameters == null)
            {
                logger.Error("LetteringWorkUnit null parameters, operation aborted");
                return;
            }
            // A missing model, or a null or empty text list, aborts with only a log entry. Result
            // and LastResult are then left untouched.
            if (Parameters.Model == null || Parameters.TextsToTransform == null || (Parameters.TextsToTransform != null && Parameters.TextsToTransform.Count < 1))
            {
                logger.Error("LetteringWorkUnit Environment missing or no text to transform, operation aborted");
                return;
            }
            LetteringResult res = ExecuteLettering();
            // Files are written only when both the per-glyph flag and a root path are given. A
            // failed save returns before the result is published.
            if(Parameters.OneFilePerGlyph && !string.IsNullOrEmpty(Parameters.OutputPathRoot))
            {
                if(!SaveGlyphFiles(res))
                {
                    logger.Error("LetteringWorkUnit Environment missing or no text to transform, operation aborted");
                    return;
                }
            }
            // Receives null when ExecuteLettering stopped on a progress check.
            if (doWorkEventArgs != null)
            {
                doWorkEventArgs.Result = res;
            }
            LastResult = res;
        } // DoWork()

        /// <summary>
        /// Runs a full lettering operation of parameterized texts in the Environment
        /// </summary>
        /// <returns></returns>
        private LetteringResult ExecuteLettering()
        {
            // Progress in this phase counts whole texts, not characters.
            int nTotalTexts = Parameters.TextsToTransform.Count;
            int nDoneTexts = 0;

            LetteringResult res = new LetteringResult();

            RegenParams regenParams = new RegenParams(_Tolerance, Parameters.Model);

            // Reports 0 of N before starting. If the check returns false, the run stops and
            // returns null instead of a partial result.
            if (!UpdateProgressAndCheckCancelled(nDoneTexts, nTotalTexts, "Lettering...", _worker, _doWorkEventArgs))
            {
                return null;
            }

            LinearPath[] textOuter = null;
            LinearPath[][] textInner = null;

            foreach (Text txt in Parameters.TextsToTransform)
            {
                // Converts the whole text at once. BuildGlyphs converts each character alone with
                // the same 0.0005 value and uses those per-character outer counts to share out
                // these whole-text arrays.
                txt.ConvertToLinearPaths(0.000500, Parameters.Model, out textOuter, out textInner);

		        BuildGlyphs(txt, textOuter, textInner, res, regenParams);

                nDoneTexts++;
                if (!UpdateProgressAndCheckCancelled(nDoneTexts, nTotalTexts, "Lettering...", _worker, _doWorkEventArgs))
                {
                    return null;
                }
            }
            return res;
        } // ExecuteLettering()

        private bool SaveGlyphFiles(LetteringResult result)
        {
            bool RetVal = false;
            // The progress total is the number of texts, while the loop below advances once per
            // saved glyph.
            int nTotalSaves = Parameters.TextsToTransform.Count;
            int nDoneSaves = 0;

            if (!UpdateProgressAndCheckCancelled(nDoneSaves, nTotalSaves, "Saving files...", _worker, _doWorkEventArgs))
            {
                return false;
            }

            // Fills in ".dxf" on the shared Parameters object when no extension is given, so later
            // calls see it as set.
            if (string.IsNullOrEmpty(Parameters.OutputExtension))
                Parameters.OutputExtension = ".dxf";

            // Spaces and other characters that produced no outer contour have empty lists, so they
            // get no file.
            var collect = result.Glyphs.Where((x) => x.Contours.Count > 0);

            foreach (LetteringGlyph glyph in collect)
            {
                // For example, root "let" with a glyph described as "A_Sans_10_U" and extension
                // ".dxf" gives "let_A_Sans_10_U.dxf". Glyphs with the same character, font, size
                // and case therefore map to the same name.
                string OutputPath = string.Format("{0}_{1}{2}", Parameters.OutputPathRoot, glyph.GlyphDesc, Parameters.OutputExtension);
                // Only the glyph's own contours are written, together with the model's layers,
                // text styles and line types, in millimeters with ACI colors and DXF 2010 format.
                var paramsIO = new WriteAutodeskParams(glyph.Contours, Parameters.Model.Layers, null, null, Parameters.Model.TextStyles, Parameters.Model.LineTypes, devDept.Geometry.linearUnitsType.Millimeters, false, null, false, _Tolerance);
                paramsIO.AciColors = true;
                paramsIO.Version = WriteAutodesk.versionType.DXF2010;
                var task = new WriteAutodesk(paramsIO, OutputPath);
                try
                {
                    task.DoWork();
                }
                catch(Exception x)
                {
                    // The first write failure is logged and ends the save with false, so the
                    // remaining glyphs are not written.
                    logger.Error("Unable to write output file for glyph " + glyph.GlyphDesc, x);
                    return RetVal;
                }

                nDoneSaves++;
                if (!UpdateProgressAndCheckCancelled(nDoneSaves, nTotalSaves, "Saving files...", _worker, _doWorkEventArgs))
                {
                    return false;
                }
            } // foreach glyph with contours in result

            // Reports the phase as complete even though the glyph count may differ from the text
            // count.
            if (!UpdateProgressAndCheckCancelled(nTotalSaves, nTotalSaves, "Saving files...", _worker, _doWorkEventArgs))
            {
                return false;
            }

            RetVal = true;
            return RetVal;
        } // SaveGlyphFiles()

        /// <summary>
        /// Convert a lettering path to a regenerated contour and applies parameterized properties if needed
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private Entity PrepareContour(LinearPath path)
        {
            // Without arc fitting, the original polyline itself is returned and changed in place.
            Entity res = path;
            if (Parameters.UseArcs)
            {
                // Refits the single polyline with the 0.1 regen tolerance. If nothing comes back,
                // the polyline is kept.
                List<ICurve> regen = OptimizeCurve.ComputeAE_CA(new List<ICurve>() { path }, _RegenTolerance);
                if (regen.Count > 0)
                {
                    res = new CompositeCurve(regen, true);
                }
                if (res == null)
                    res = path;
            }
            // Color is forced per entity only when a non-empty output color is given.
            if (Parameters.OutputColor != System.Drawing.Color.Empty)
            {
                res.Color = Parameters.OutputColor;
                res.ColorMethod = colorMethodType.byEntity;
            }
            // Layer and line type are assigned only when the model already defines a layer or line
            // type with that name, so an unknown name is ignored.
            if (!string.IsNullOrEmpty(Parameters.OutputLayerName) && Parameters.Model.Layers.Contains(Parameters.OutputLayerName))
            {
                res.LayerName = Parameters.OutputLayerName;
            }
            if (!string.IsNullOrEmpty(Parameters.OutputLineTypeName) && Parameters.Model.LineTypes.Contains(Parameters.OutputLineTypeName))
            {
                res.LineTypeName = Parameters.OutputLineTypeName;
            }
            return res;
        } // PrepareContour()
        
        /// <summary>
        /// Splits a lettering output to a LetteringResult structure, possibly isolating and regenerating each glyph's contours
        /// </summary>
        /// <param name="text"></param>
        /// <param name="textOuter"></param>
        /// <param name="textInner"></param>
        /// <param name="result"></param>
        /// <param name="regenParams"></param>
        private void BuildGlyphs(Text text, LinearPath[] textOuter, LinearPath[][] textInner, LetteringResult result, RegenParams regenParams)
        {
            // Index of the next unused entry in the whole-text outer and inner arrays, which is
            // how the characters share them out in order.
            int nextP = 0;
            for (int k = 0; k < text.TextString.Length; ++k)
            {
                // A glyph is added for every character, spaces included, so Glyphs keeps the same
                // length as the text.
                LetteringGlyph letterGlyph = new LetteringGlyph(Parameters.Model, text, k);
                result.Glyphs.Add(letterGlyph);

                // Builds a one-character Text in the same style and height only to count how many
                // outer contours this character produces.
                Text letterText = new Text(0, 0, text.TextString.Substring(k, 1), text.Height);
                letterText.StyleName = text.StyleName;

                LinearPath[] letterOuter = null;
                LinearPath[][] letterInner = null;

                letterText.ConvertToLinearPaths(0.000500, Parameters.Model, out letterOuter, out letterInner);

                // A character with no outer contour takes no entries, so nextP stays where it is.
                if (letterOuter.Length == 0) // no contours for char, it is a "space" or unprintable char
                {
                    continue;
                }
                else
                {
                    // Takes as many consecutive whole-text entries as this character produced
                    // alone. For example, if "AB" gives A one outer path and B one, A takes index
                    // 0 and B takes index 1. A character giving two outer paths consumes two
                    // consecutive indices.
                    for (int i = nextP; i < nextP + letterOuter.Length; ++i)
                    {
                        result.Contours.Add(PrepareContour(textOuter[i]));
                        letterGlyph.Contours.Add(result.Contours.Last());
                        // Holes belong to their outer path by index. Each hole is added right
                        // after its outer path, both to the flat list and to the glyph.
                        LinearPath[] inner = textInner[i];
                        foreach (LinearPath path in inner)
                        {
                            result.Contours.Add(PrepareContour(path));
                            letterGlyph.Contours.Add(result.Contours.Last());
                        }
                    }
                    // Moves past the entries taken by this character, so the next character starts
                    // where this one ended.
                    nextP += letterOuter.Length;
                }
            }
        } // BuildGlyphs()
    } // class LetteringWorkUnit
}
