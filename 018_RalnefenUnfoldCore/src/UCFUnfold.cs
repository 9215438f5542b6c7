using System.Collections.Generic;
using System.IO;

using devDept.Eyeshot.Translators;

using UnfoldFileFormat;
using UnfoldFileProcessing;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Unfold viewport: the flat pattern of the current design (FlatPattern), shown and written to DXF,
    /// and, when the options ask for it, drawn by 002's UnfoldFileProcessingClass.
    /// </summary>
    public class UCFUnfold : UCFViewport
    {
        public event UnfoldProcessEventHandler UnfoldProcess;
        public event UnfoldEndEventHandler UnfoldEnd;

        /// <summary>
        /// The file goes to UnfoldSettings.ApplicationContext.UnfoldDestFolder/UnfoldDestFileName. Without
        /// them, the folder is the options' output folder (CustomOutputDirectory, OutputDirectory), else the
        /// design's, in a sub folder "name_2D" when CreateOutputSubDirectories asks for one (1: always, 2: for
        /// more than one part); the name is the design's, joined to the part's by the separator as the
        /// DXFFileName* options say (ViewportFileName.GetFullCurrentBlockNameWithoutExtensionSub), with .dxf.
        /// A file that would be the flat sheet the design was opened from goes to the sub folder "name_2D"
        /// beside it instead, where 001 puts the unfold of a file outside PROFIRST (ViewportFileName.GetXDDirectory).
        /// </summary>
        private static string GetUnfoldFileName()
        {
            string sDesignFileName = ViewportManager._viewportDesign_FileName.FullFileName;
            string sDesignName = Path.GetFileNameWithoutExtension(sDesignFileName);
            bool bOnlyOnePart = ViewportFileName.GetNbPartDetected() < 2;

            string sFolder = UnfoldSettings.ApplicationContext.UnfoldDestFolder;
            if (string.IsNullOrEmpty(sFolder))
            {
                sFolder = SettingsManager.CustomOutputDirectory && !string.IsNullOrEmpty(SettingsManager.OutputDirectory) ? SettingsManager.OutputDirectory : Path.GetDirectoryName(sDesignFileName);
                if (SettingsManager.CreateOutputSubDirectories == 1 || (SettingsManager.CreateOutputSubDirectories == 2 && !bOnlyOnePart))
                    sFolder = Path.Combine(sFolder, sDesignName + "_2D");
            }

            string sName = UnfoldSettings.ApplicationContext.UnfoldDestFileName;
            if (string.IsNullOrEmpty(sName))
            {
                sName = ObjectSelection.CurrentAliasName == null ? sDesignName
                    : StringProcess.CleanFileName(ViewportFileName.GetFullCurrentBlockNameWithoutExtensionSub(sDesignName, ObjectSelection.CurrentAliasName, bOnlyOnePart));
                sName += ".dxf";
            }
            if (string.Equals(Path.Combine(sFolder, sName), UCFDesign.OpenedDXFFileName, System.StringComparison.OrdinalIgnoreCase))
                sFolder = Path.Combine(sFolder, sDesignName + "_2D");
            return Path.Combine(sFolder, sName);
        }

        public void Unfold()
        {
            OnStatusBar(new StatusBarEventArgs() { MessageName = "Unfold", iComputing = 1 });
            string sFileName = GetUnfoldFileName();
            Directory.CreateDirectory(Path.GetDirectoryName(sFileName));

            FlatPattern flat = FlatPattern.Compute(ProcSurfaceObjectList.ProcSurfObj);
            ResetViewport();
            _viewport.Entities.AddRange(flat.GetEntities());
            FileManagement.Delete(sFileName);
            new WriteAutodesk(new WriteAutodeskParams(_viewport), sFileName).DoWork();
            ViewportManager._viewportUnfold_FileName.SetViewportFileName(sFileName, true, true);

            bool b4Views = ViewportManager.Process4viewsModeOnCurrentPart();
            if (b4Views || SettingsManager.UnfoldFileDrawBoundingRectangle || SettingsManager.UnfoldFileDrawDimensions || SettingsManager.UnfoldFileDrawCirclesAndArcsInfos
                || SettingsManager.UnfoldFileDrawCartouche || SettingsManager.UnfoldFileDrawFoldingLines || SettingsManager.UnfoldFileDrawVeContactLines
                || SettingsManager.UnfoldFileDrawBuildingLines)
            {
                string sBendFileName = null;
                if (SettingsManager.UnfoldFileDrawFoldingLines)
                {
                    sBendFileName = Path.ChangeExtension(sFileName, ".PLI");
                    flat.WriteBendFile(sBendFileName);
                }
                // Four views: the views go to a file of their own, which 002 inserts beside the unfold in the
                // "_4v_" file, named as ViewportFileName names it.
                string sViewsFileName = null, sOutputFileName4V = null;
                if (b4Views)
                {
                    sViewsFileName = Path.Combine(Path.GetTempPath(), "_views_" + Path.GetFileName(sFileName));
                    sOutputFileName4V = Path.Combine(Path.GetDirectoryName(sFileName), "_4v_" + Path.GetFileName(sFileName));
                    FourViews.Write(ProcSurfaceObjectList.ProcSurfObj, _viewport.Entities, sViewsFileName);
                }
                Dictionary<string, string> drawingInfos = new Dictionary<string, string>() { { "DESC", Path.GetFileNameWithoutExtension(ViewportManager._viewportDesign_FileName.FullFileName) } };
                UnfoldFileProcessingClass.UnfoldToPROfirst(sFileName, sBendFileName, sFileName, drawingInfos, sViewsFileName, null, sOutputFileName4V, _viewport);
                if (sViewsFileName != null)
                    FileManagement.Delete(sViewsFileName);
            }
            _viewport.ZoomFit();
            _viewport.Invalidate();
            OnStatusBar(new StatusBarEventArgs() { iComputing = 0 });

            UnfoldEnd?.Invoke(new UnfoldEndEventArgs() { FilePath = sFileName, ExternalContourEntitiesCount = flat.Outline.Count });
            UnfoldProcess?.Invoke(new BoolEventArgs(true));
        }

        public void Reinit()
        {
            ResetViewport();
        }

        public void ResetViewport()
        {
            _viewport.Clear();
            ViewportManager._viewportUnfold_FileName.Reset();
            _viewport.Invalidate();
        }

        public void OnApplicationExit()
        {
            UnfoldFileProcessingClass.ReleaseResources();
        }
    }
}
