/*
 * Subclasses the Eyeshot Vector3D as NVector3D so vectors can be handled as INEntity, forwarding
 * each constructor to the base.
 */
using System;
using CAMData.Geometry.Interfaces;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace CAMData.Geometry.Classes
{
    public class NVector3D : Vector3D, INEntity
    {
        public NVector3D() : base() { }

        public NVector3D(double[] coords) : base(coords) { }

        protected NVector3D(Vector3D another) : base(another) { }

        protected NVector3D(NVector3D another) : base(another) { }

        public NVector3D(double x, double y) : base(x, y) { }

        public NVector3D(double x, double y, double z) : base(x, y, z) { }

        public override Object Clone()
        {
            // The protected copy constructor keeps the clone's type NVector3D rather than
            // Vector3D.
            return new NVector3D(this);
        }
    }
}
