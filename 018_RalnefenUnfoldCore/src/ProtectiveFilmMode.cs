using System.Collections.Generic;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using UnfoldFileFormat;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Protective film of the object selection: the blocks under film are shown in the film
    /// colour. In the design, the film goes on the picked face of an object.
    /// </summary>
    public class ProtectiveFilmMode
    {
        private readonly Model _viewport;
        private readonly HashSet<string> _lBlockNames = new HashSet<string>();

        public ProtectiveFilmMode(Model viewport)
        {
            _viewport = viewport;
        }

        /// <summary>
        /// The film goes on the face of the object: its top face (0, facing against its depth) or
        /// its bottom face (1); a side face takes none. The object is drawn again.
        /// </summary>
        internal static bool SetOnFace(ProcSurfaceObject obj, Surface face)
        {
            if (face == null || obj.FoldingObject)
                return false;
            double dDot = Vector3D.Dot(face.Plane.AxisZ, obj.DepthDirection) / obj.DepthDirection.Length;
            if (System.Math.Abs(dDot) < 0.5)
                return false;
            obj.ProtectiveFilm = dDot < 0 ? 0 : 1;
            obj.createSurfaceObject(EXPORT_TYPE.NONE, false, true);
            return true;
        }

        internal void Add(string sBlockName)
        {
            _lBlockNames.Add(sBlockName);
            Reload();
        }

        /// <summary>
        /// Colours the entities of the filmed blocks again (after the blocks were redrawn).
        /// </summary>
        public void Reload()
        {
            foreach (string sBlockName in _lBlockNames)
            {
                if (_viewport.Blocks.Contains(sBlockName))
                {
                    foreach (Entity ent in _viewport.Blocks[sBlockName].Entities)
                    {
                        ent.ColorMethod = colorMethodType.byEntity;
                        ent.Color = CustomColor._cProtectiveFilmColor;
                    }
                }
            }
            _viewport.Entities.Regen();
            _viewport.Invalidate();
        }
    }
}
