using System.Collections.Generic;
using System.IO;
using System.Linq;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

using UnfoldFileFormat;
using UnfoldFileProcessing;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Unfold viewport: the flat pattern file of the current design, written through 001's export
    /// and, when the options ask for it, drawn by 002's UnfoldFileProcessingClass.
    /// </summary>
    public class UCFUnfold : UCFViewport
    {
        public event UnfoldProcessEventHandler UnfoldProcess;
        public event UnfoldEndEventHandler UnfoldEnd;

        /// <summary>
        /// The file goes to UnfoldSettings.ApplicationContext.UnfoldDestFolder/UnfoldDestFileName, or beside the
        /// design under its name with the .dxf extension.
        /// </summary>
        private static string GetUnfoldFileName()
        {
            string sDesignFileName = ViewportManager._viewportDesign_FileName.FullFileName;
            string sFolder = string.IsNullOrEmpty(UnfoldSettings.ApplicationContext.UnfoldDestFolder) ? Path.GetDirectoryName(sDesignFileName) : UnfoldSettings.ApplicationContext.UnfoldDestFolder;
            string sName = string.IsNullOrEmpty(UnfoldSettings.ApplicationContext.UnfoldDestFileName) ? Path.GetFileNameWithoutExtension(sDesignFileName) + ".dxf" : UnfoldSettings.ApplicationContext.UnfoldDestFileName;
            return Path.Combine(sFolder, sName);
        }

        public void Unfold()
        {
            OnStatusBar(new StatusBarEventArgs() { MessageName = "Unfold", iComputing = 1 });
            string sFileName = GetUnfoldFileName();

            IList<Entity> entList;
            LayerKeyedCollection layerList;
            BlockKeyedCollection blockDict;
            ProcSurfaceObjectList.PrepareExport(sFileName, out entList, out layerList, out blockDict);
            FileManagement.Delete(sFileName);
            new WriteAutodesk(new WriteAutodeskParams(entList, layerList, blockDict), sFileName).DoWork();

            ResetViewport();
            foreach (Block block in blockDict)
                _viewport.Blocks.Add(block);
            foreach (Entity ent in entList)
                _viewport.Entities.Add(ent);
            ViewportManager._viewportUnfold_FileName.SetViewportFileName(sFileName, true, true);

            if (SettingsManager.UnfoldFileDrawBoundingRectangle || SettingsManager.UnfoldFileDrawDimensions || SettingsManager.UnfoldFileDrawCirclesAndArcsInfos
                || SettingsManager.UnfoldFileDrawCartouche || SettingsManager.UnfoldFileDrawFoldingLines || SettingsManager.UnfoldFileDrawVeContactLines
                || SettingsManager.UnfoldFileDrawBuildingLines)
            {
                Dictionary<string, string> drawingInfos = new Dictionary<string, string>() { { "DESC", ViewportManager._viewportDesign_FileName.GetFilenameWithoutDirectoryAndExtension() } };
                UnfoldFileProcessingClass.UnfoldToPROfirst(sFileName, null, sFileName, drawingInfos, null, null, null, _viewport);
            }
            _viewport.ZoomFit();
            _viewport.Invalidate();
            OnStatusBar(new StatusBarEventArgs() { iComputing = 0 });

            int iExternalContourEntities = ProcSurfaceObjectList.ProcSurfObj.Where(o => o.ExtContourAdapt != null).Sum(o => o.ExtContourAdapt.Edges.Count());
            UnfoldEnd?.Invoke(new UnfoldEndEventArgs() { FilePath = sFileName, ExternalContourEntitiesCount = iExternalContourEntities });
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
