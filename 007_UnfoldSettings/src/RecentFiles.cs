/*
 * Keeps recently opened file paths in a bounded queue, oldest at the front, and mirrors it to
 * numbered registry parameters through RegistryMgr. Init must run first: it reads the maximum from
 * SettingsManager, creates the queue and loads saved entries. Each change is then saved and
 * announced through RecentChanged.
 */
using Common.RegistryManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnfoldSettings
{
    public static class RecentFiles
    {
        private static Queue<string> _sRecentFiles;
        public static event RecentFilesListChangedHandler RecentChanged
        {
            add { h += value; }
            remove { h -= value; }
        }
        private static RecentFilesListChangedHandler h;
        private static int _iNbMaxRecentFiles;

        /// <summary>
        /// ToList returns a new list on each call, so callers cannot alter the queue through it.
        /// </summary>
        public static List<string> SRecentFiles => _sRecentFiles.ToList();

        public static void Init()
        {
            _iNbMaxRecentFiles = SettingsManager.MaxNumberOfRecentFiles;
            _sRecentFiles = new Queue<string>(_iNbMaxRecentFiles);
            LoadRecent();
        }

        public static void AddToRecentFiles(string FilePath)
        {
            // Only a repeat of the newest entry is skipped; an older duplicate stays, and the path
            // is added again. When the queue is full, the oldest path is dropped first.
            if (SRecentFiles.Count == 0 || SRecentFiles[_sRecentFiles.Count - 1] != FilePath)
            {
                if (_sRecentFiles.Count >= _iNbMaxRecentFiles)
                    _sRecentFiles.Dequeue();
                _sRecentFiles.Enqueue(FilePath);
                SaveRecent();
                OnRecentChanged(null);
            }
        }

        private static void SaveRecent()
        {
            List<string> lFileAllPaths = new List<string>();
            foreach (string filePath in SRecentFiles)
                lFileAllPaths.Add(filePath);
            // Reversing writes the newest path to slot 1, so a queue of a, b, c becomes 1=c, 2=b,
            // 3=a. Slots 4 up to the maximum are then blanked so stale entries are cleared.
            lFileAllPaths.Reverse();

            int i = 1;
            foreach (string fileAllPath in lFileAllPaths)
            {
                RegistryMgr.SaveParameter(string.Format("RecentFiles\\{0}", i), fileAllPath, false);
                i++;
            }
            for (; i <= _iNbMaxRecentFiles; i++)
            {
                RegistryMgr.SaveParameter(string.Format("RecentFiles\\{0}", i), "", false);
            }
        }

        private static void LoadRecent()
        {
            List<string> lFileAllPaths = new List<string>();
            _sRecentFiles.Clear();
            string param;
            for (int i = 1; i <= _iNbMaxRecentFiles; i++)
            {
                param = RegistryMgr.GetParameter(string.Format("RecentFiles\\{0}", i), "", false);
                if (!string.IsNullOrEmpty(param))
                    lFileAllPaths.Add(param);
            }

            // Empty slots are skipped, and reversing restores oldest-first order so the newest
            // path ends up at the back again.
            lFileAllPaths.Reverse();

            foreach (string FilePath in lFileAllPaths)
            {
                _sRecentFiles.Enqueue(FilePath);
            }

            OnRecentChanged(null);
        }

        public static void OnRecentChanged(EventArgs args)
        {
            if (h != null)
                h(args);
        }
    }
}
