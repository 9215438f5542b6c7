/*
 * Runs background work on plain threads and collects the results through callbacks.
 * GetGalvaliaDataBases starts a loader thread whose callback stores material settings and
 * initializes GetInfos. ComputeStatistics splits a list of parts into chunks, taken in order, and
 * starts one ThreadComputeStatistics per chunk. It then polls a shared counter that each chunk's
 * callback lowers after merging its results and updating progress under a lock. SectionAnalysis
 * runs one analysis thread from its constructor and waits for it, aborting it after two seconds.
 * GetResult then returns whatever the callback delivered, or an empty list.
 */
using DraleRix;
using System.Collections.Generic;
using CAMData.Data;
using UnfoldSettings;
using System.Threading;
using System;
using ZalnoBex;
using UnfoldFileFormat.AI;

namespace UnfoldFileFormat.Threading
{
    /// <summary>
    /// Thread Managers : launch threads, wait and get results from threads execution
    /// </summary>
    static public class ThreadManager
    {
        /// <summary>
        /// Returns as soon as the thread starts. Nothing waits for the callback, so the material
        /// settings and GetInfos are filled only after it has run.
        /// </summary>
        public static void GetGalvaliaDataBases()
        {
            LogCustomManager.WriteLog("GetProfirstDataBases: start", true);

            ThreadInitGalvaliaDataBase oInitProfirstDataBaseExtractor = new ThreadInitGalvaliaDataBase(InitProfirstDataBaseResult_Callback);
            System.Threading.Thread InitProfirstDataBaseExtractorThread = new System.Threading.Thread(oInitProfirstDataBaseExtractor.ThreadProc);
            InitProfirstDataBaseExtractorThread.Start();
        }

        /// <summary>
        /// Publishes the loaded data: material entries go to SettingsManager, and the rest, with
        /// the three pipe ids, go to GetInfos.Init.
        /// </summary>
        public static void InitProfirstDataBaseResult_Callback(List<MaterialEntry> lMaterialEntries, List<DraleRix.TMaterial> lMaterials, List<TProductTemplate> lProductTemplate, List<TProductProfile> lProductProfile, List<ProductTemplateEntry> lProductTemplateEntries, int IdRoundPipe, int IdRectangularPipe, int IdSquarePipe)
        {
            SettingsManager._lMaterialSettings = lMaterialEntries;
            GetInfos.Init(lProductTemplate, lProductProfile, lMaterials, lProductTemplateEntries, IdRoundPipe, IdRectangularPipe, IdSquarePipe);

            LogCustomManager.WriteLog("GetProfirstDataBases : end", true);
        }


        #region compute stats

        /// <summary>
        /// Shared by every worker callback and cleared at the start of each ComputeStatistics call.
        /// The caller receives this same list object, so a later call also empties what an earlier
        /// caller holds.
        /// </summary>
        static private List<PartStatistics> _lPartStatisticsResult = new List<PartStatistics>();
        /// <summary>
        /// Number of threads still expected to report; ComputeStatistics waits until it is no
        /// longer above zero.
        /// </summary>
        static private int _iNbThreadLaunched;
        static private AIWorkUnit _aiwu;
        /// <summary>
        /// Guards the result list, the progress count and the thread counter among concurrent
        /// callbacks.
        /// </summary>
        static private readonly object _statsLock = new object();
        static public void ComputeStatisticsResult_Callback(List<PartStatistics> lStats)
        {
            lock (_statsLock)
            {
                // Null entries are left out of the results, but lStats.Count below still counts
                // them for progress.
                if (lStats != null)
                {
                    foreach (PartStatistics stats in lStats)
                    {
                        if (stats != null)
                            _lPartStatisticsResult.Add(stats);
                    }
                }

                // The thread counter is lowered only inside this check, when a work unit is set.
                if (_aiwu != null)
                {
                    _iComputedEntities += lStats.Count;
                    _aiwu.UpdateProgress(_iComputedEntities, _iNbEntities, _sProgressBarMsg);
                    _iNbThreadLaunched--;
                }
            }


        }

        static private string _sProgressBarMsg;
        static private int _iComputedEntities;
        static private int _iNbEntities;

        /// <summary>
        /// Compute statitics from model data
        /// </summary>
        /// <param name="lData"></param>
        /// <param name="aiwu"></param>
        /// <returns></returns>
        static public List<PartStatistics> ComputeStatistics(List<IAData> lData, AIWorkUnit aiwu)
        {
            // reset threads result
            _aiwu = aiwu;
            _lPartStatisticsResult.Clear();
            _iNbThreadLaunched = 0;

            // get system config for multithreading
           int iNbcores = Environment.ProcessorCount;
           // Uses half the logical processors, with a minimum of 1; for example, 8 processors
           // allow 4 threads and 1 processor allows 1.
           int iMaxThread = (iNbcores > 1) ? iNbcores / 2 : 1;

            // compute what number of threads we will launch
            int iNbThreadToLaunch;
            // Never starts more threads than there are items, and always at least one. An empty
            // list still starts one thread with no items, and its callback ends the wait.
            if (lData.Count > iMaxThread)
                iNbThreadToLaunch = iMaxThread;
            else
                iNbThreadToLaunch = (lData.Count > 1) ? lData.Count : 1;

            // The first thread also takes the remainder; for example, 10 items on 4 threads gives
            // chunks of 4, 2, 2 and 2.
            int iNbEntitiesMin = lData.Count / iNbThreadToLaunch;
            int iNbEntitiesFirstStart = iNbEntitiesMin + lData.Count % iNbThreadToLaunch;


            _sProgressBarMsg = LocalizationResources.Loading;
            _iComputedEntities = 0;
            _iNbEntities = lData.Count;
            _aiwu.UpdateProgress(_iComputedEntities, _iNbEntities,  _sProgressBarMsg);

            int iPreviousIndex = 0;
            for (int iIndexThreadToLaunch = 0; iIndexThreadToLaunch < iNbThreadToLaunch; iIndexThreadToLaunch++)
            {
                List<IAData> lDataCompute = new List<IAData>();
                int iNbEntityPerThread = (iIndexThreadToLaunch == 0) ? iNbEntitiesFirstStart : iNbEntitiesMin;
                for(int i = 0; i < iNbEntityPerThread; i++)
                {
                    lDataCompute.Add(lData[iPreviousIndex + i]);
                }
                iPreviousIndex += iNbEntityPerThread;

                // Create the thread object, passing in the data to compute
                ThreadComputeStatistics oComputeStatistics = new ThreadComputeStatistics(lDataCompute, ComputeStatisticsResult_Callback);

                // Create a thread to execute the task, and then start the thread.
                System.Threading.Thread ComputeStatisticsThread = new System.Threading.Thread(oComputeStatistics.ThreadProc);
                ComputeStatisticsThread.Start();
                // Raised under the same lock the callbacks use to lower it.
                lock (_statsLock)
                    _iNbThreadLaunched++;
            }

            // Wait until we get all results from theards
            while (_iNbThreadLaunched > 0)
                System.Threading.Thread.Sleep(100); // 0.1s

            // Reached once the 100 ms poll no longer finds the counter above zero.
            return _lPartStatisticsResult;
        }
        #endregion
    }

    /// <summary>
    /// Represent the thread that will compute the statistics of a set of parts
    /// </summary>
    public class ThreadComputeStatistics
    {
        private List<IAData> _lData;
        private List<PartStatistics> _lStats;
        /// <summary>
        /// Receives the finished list once, at the end of ThreadProc.
        /// </summary>
        private ComputeStatisticsResult_Callback_Delegate _callback;

        // default accessor
        public List<PartStatistics> lStats { get => _lStats; set => _lStats = value; }

        public ThreadComputeStatistics(List<IAData> lData, ComputeStatisticsResult_Callback_Delegate callbackDelegate)
        {
            _lData = lData;
            _lStats = new List<PartStatistics>();
            _callback = callbackDelegate;
        }

        /// <summary>
        /// Builds one PartStatistics per item, in list order, using the tolerance from UserMode and
        /// the item's transformation, or null if it has none. Then it reports the whole list
        /// through the callback once. With no callback, the results are kept only in lStats.
        /// </summary>
        public void ThreadProc()
        {
            if (_lData != null)
            {
                int i = 0;
                foreach (IAData data in _lData)
                {
                    devDept.Geometry.Transformation transformation;
                    if (data._transformation != null)
                        transformation = data._transformation;
                    else
                        transformation = null;
                    _lStats.Add(new PartStatistics(data._sName, data._lEntities, UserMode._dTolerance, false, transformation));
                    i++;
                }
            }
            if (_callback != null)
                _callback(_lStats);
        }
    }

    /// <summary>
    /// start thread to do section analysis and get results from thread
    /// </summary>
    public class SectionAnalysis
    {
        /// <summary>
        /// Starts empty, is replaced by the list the callback delivers, and is cleared when the
        /// thread runs too long.
        /// </summary>
        private List<devDept.Eyeshot.Entities.ICurve[]> _lSectionsResult;

        /// <summary>
        /// Blocks the caller until the analysis thread is no longer alive. After 2000 ms it aborts
        /// the thread and clears the result, then keeps polling every 100 ms, repeating the abort
        /// on each pass, until the thread has ended.
        /// </summary>
        public SectionAnalysis(PartStatistics stats)
        {
            _lSectionsResult = new List<devDept.Eyeshot.Entities.ICurve[]>();
            // Create the thread object, passing in the part statistics
            ThreadSectionAnalysis oSectionAnalysis = new ThreadSectionAnalysis(stats, SectionAnalysisResult_Callback);
            // Create a thread to execute the task, and then start the thread.
            System.Threading.Thread SectionAnalysisThread = new System.Threading.Thread(oSectionAnalysis.ThreadProc);
            SectionAnalysisThread.Start();

            bool bContinue = true;
            System.Diagnostics.Stopwatch stopWatch = System.Diagnostics.Stopwatch.StartNew();

            while (bContinue)
            {
                bContinue = false;

                if (SectionAnalysisThread.IsAlive)
                {
                    if (stopWatch.ElapsedMilliseconds > 2000)
                    {
                        SectionAnalysisThread.Abort();
                        // Empties whichever list the field holds at that moment, which may already
                        // be the callback's list.
                        _lSectionsResult.Clear();
                    }

                    System.Threading.Thread.Sleep(100);
                    bContinue = true;
                }
            }
            stopWatch.Stop();

        }

        /// <summary>
        /// Callback result
        /// </summary>
        /// <param name="lSections"></param>
        public void SectionAnalysisResult_Callback(List<devDept.Eyeshot.Entities.ICurve[]> lSections)
        {
            // Replaces the current result list rather than adding to it.
            _lSectionsResult = lSections;
        }

        /// <summary>
        /// Returns the callback's list, or an empty list if the callback never ran or the result
        /// was cleared after a timeout.
        /// </summary>
        public List<devDept.Eyeshot.Entities.ICurve[]> GetResult()
        {
            return _lSectionsResult;
        }


    }
}
