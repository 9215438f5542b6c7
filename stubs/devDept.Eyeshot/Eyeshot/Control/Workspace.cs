// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.ComponentModel;

namespace devDept.Eyeshot.Control
{
    /// <summary>
    /// The document behind a viewport: entities, layers, blocks, line types and text styles, and the
    /// runner of WorkUnits. It draws nothing: Invalidate and Refresh change no picture; ZoomFit sets a Model's camera.
    /// </summary>
    public class Workspace : System.Windows.Forms.UserControl
    {
        private BackgroundWorker _worker;

        public LayerKeyedCollection Layers { get; } = new LayerKeyedCollection();
        private BlockKeyedCollection _blocks = new BlockKeyedCollection();

        /// <summary>The block definitions; a collection given with its root block set brings that block as the document's root.</summary>
        public BlockKeyedCollection Blocks
        {
            get { return _blocks; }
            set
            {
                _blocks = value;
                if (value.RootBlockName != null && value.Contains(value.RootBlockName))
                {
                    RootBlock = value[value.RootBlockName];
                    RootBlock.Entities.Owner = this;
                    CurrentBlock = RootBlock;
                }
            }
        }
        public LineTypeKeyedCollection LineTypes { get; } = new LineTypeKeyedCollection();
        public TextStyleKeyedCollection TextStyles { get; } = new TextStyleKeyedCollection();

        /// <summary>The block holding the document's own entities.</summary>
        public Block RootBlock { get; private set; }

        /// <summary>The block being edited (the root block).</summary>
        public Block CurrentBlock { get; set; }

        /// <summary>Size in pixels of the picking box.</summary>
        public int PickBoxSize { get; set; } = 8;

        /// <summary>The entities of the root block.</summary>
        public EntityList Entities => RootBlock.Entities;

        public event EventHandler<WorkCompletedEventArgs> WorkCompleted;
        public event EventHandler<WorkFailedEventArgs> WorkFailed;
        public event EventHandler WorkCancelled;

        public Workspace()
        {
            Layers.Add(new Layer("0"));
            RootBlock = new Block("RootBlock");
            RootBlock.Entities.Owner = this;
            Blocks.Add(RootBlock);
            CurrentBlock = RootBlock;
        }

        /// <summary>Units started on a shown control, waiting for the message loop.</summary>
        private int _pending;

        /// <summary>True while StartWork runs a unit or one waits to run.</summary>
        public bool IsBusy => _worker != null || _pending > 0;

        /// <summary>
        /// Runs the unit: DoWork, then WorkCompleted (or WorkFailed / WorkCancelled) on the unit and as an event.
        /// On a control that has its window, the unit runs from the message loop once the caller has returned,
        /// as after the real asynchronous start; otherwise it runs at once.
        /// </summary>
        public void StartWork(WorkUnit workUnit)
        {
            if (IsHandleCreated)
            {
                _pending++;
                BeginInvoke(new Action(() =>
                {
                    _pending--;
                    RunWork(workUnit);
                }));
                return;
            }
            RunWork(workUnit);
        }

        private void RunWork(WorkUnit workUnit)
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            _worker = worker;
            workUnit.Owner = this;
            DoWorkEventArgs args = new DoWorkEventArgs(null);
            Exception failure = null;
            try
            {
                workUnit.Run(worker, args);
            }
            catch (Exception ex)
            {
                failure = ex;
            }
            finally
            {
                _worker = null;
            }
            Environment env = this as Environment;
            if (failure != null)
            {
                workUnit.RaiseFailed(env);
                WorkFailed?.Invoke(this, new WorkFailedEventArgs(workUnit, failure));
            }
            else if (args.Cancel || worker.CancellationPending)
            {
                workUnit.RaiseCancelled(env);
                WorkCancelled?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                workUnit.RaiseCompleted(env);
                WorkCompleted?.Invoke(this, new WorkCompletedEventArgs(workUnit));
            }
        }

        /// <summary>Runs the unit here and now, whether or not the control has its window.</summary>
        public void DoWork(WorkUnit workUnit) { RunWork(workUnit); }

        /// <summary>Asks the running unit to stop (it sees it through UpdateProgressAndCheckCancelled).</summary>
        public void CancelWork()
        {
            _worker?.CancelAsync();
        }

        /// <summary>Recomputes the overall box of the entities.</summary>
        public void UpdateBoundingBox()
        {
            Entities.UpdateBoundingBox();
        }

        /// <summary>Fits the view to the entities: the box is brought up to date and a Model's camera centred on it.</summary>
        public void ZoomFit()
        {
            ZoomFit(5);
        }

        public void ZoomFit(int marginPercent)
        {
            Entities.UpdateBoundingBox();
            (this as Model)?.FitCamera(marginPercent);
        }

        /// <summary>Empties the document: entities, blocks other than the root, layers other than "0".</summary>
        public void Clear()
        {
            Entities.Clear();
            for (int i = Blocks.Count - 1; i >= 0; i--)
                if (Blocks[i] != RootBlock) Blocks.RemoveAt(i);
            for (int i = Layers.Count - 1; i >= 0; i--)
                if (Layers[i].Name != "0") Layers.RemoveAt(i);
        }

        /// <summary>Box the view is fitted to.</summary>
        public BoundingBox BoundingBox { get; } = new BoundingBox();

        /// <summary>Would draw the surface normals; nothing is drawn.</summary>
        public bool ShowNormals { get; set; }
}
}
