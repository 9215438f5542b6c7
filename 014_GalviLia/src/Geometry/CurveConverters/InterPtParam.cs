/*
 * One intersection record: the crossing entity, also kept as an ICurve, a cloned point, its
 * parameter on the curve that found it, and an optional child CtrAuto set by GetNextCandidat.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace GalviLia.Geometry.CurveConverters
{
    /// <summary>
    /// intersection point and parameter on the selected context curve
    /// </summary>
    internal class InterPtParam
    {
        public Entity entity;
        public ICurve curve;
        public Point3D pt;
        public double param;
        public CtrAuto ctrAuto;

        public InterPtParam(Entity iEntInter, Point3D ipt, double iParam)
        {
            entity = iEntInter;
            curve = iEntInter as ICurve;
            pt = ipt.Clone() as Point3D;
            param = iParam;
        }
    }
}
