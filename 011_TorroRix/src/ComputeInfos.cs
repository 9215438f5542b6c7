/*
 * Background work unit that measures the bounding-box size of a set of entities in the given
 * linear units. DoWork clears the three sizes and then fills them from an
 * UnfoldFileFormat.CustomBoundingBox built over a list of the entities. WorkCompleted does
 * nothing, so the caller reads the public size fields once the work has finished.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using System;
using System.ComponentModel;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace TorroRix
{
    internal class ComputeInfos: WorkUnit
    {
        private EntityList _entities;
        private linearUnitsType _units;


        public double _dBoxSizeX;
        public double _dBoxSizeY;
        public double _dBoxSizeZ;
        public ComputeInfos(EntityList entities, linearUnitsType units)
        {
            if (entities != null)
            {
                _entities = entities;
                _units = units;
            }
        }

        protected override void DoWork(System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs doWorkEventArgs)
        {
            // Reset before each run so the sizes come only from this run's bounding box.
            _dBoxSizeX = 0;
            _dBoxSizeY = 0;
            _dBoxSizeZ = 0;

            Process();
        }

        private void Process()
        {
            // The entity collection is handed over as a new List, together with the units given to
            // the constructor.
            UnfoldFileFormat.CustomBoundingBox customBoundingBox_unfolded = new UnfoldFileFormat.CustomBoundingBox(_entities.ToList(), false, _units);

            if (customBoundingBox_unfolded != null)
            {
                _dBoxSizeX = customBoundingBox_unfolded._dBoxSizeX;
                _dBoxSizeY = customBoundingBox_unfolded._dBoxSizeY;
                _dBoxSizeZ = customBoundingBox_unfolded._dBoxSizeZ;
            }
        }
        protected override void WorkCompleted(devDept.Eyeshot.Environment viewportLayout)
        {
           
        }
    }
}
