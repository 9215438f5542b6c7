/*
 * Declares plain data holders, most nested in KeepUtilities plus a standalone MEntity. They hold
 * index pairs, snapshots of an entity's display properties, curves with bounding boxes and segment
 * lists, and point pairs. None has behavior beyond constructors.
 */
using GalviLia.Geometry.Data;
using GalviLia.Geometry.Keep;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Remoting.Messaging;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing.Text;
using static GalviLia.Geometry.Data.TextJointeStructures;
using GalviLia.ProfileBuilder;
using IxreZa.Helpers;
using static IxreZa.Events.EventEnums;

namespace GalviLia.Geometry.Keep
{
    public partial class KeepUtilities : WorkUnit
    {
        /// <summary>
        /// Holds a first and a last curve index as a pair.
        /// </summary>
        private struct Loop
        {
            public int iCurvDeb;
            public int iCurvFin;
        }
        public struct PropertiesClickEntity
        {
            public Entity Ent;
            public bool SolidLine;
            public string LineTypName;
            public System.Drawing.Color Color;
        };
        /// <summary>
        /// boxmin and boxmax are the corners of a box stored with the curve. Segs is null until
        /// assigned, as with any reference field in a struct.
        /// </summary>
        public struct InfoCtr
        {
            public devDept.Eyeshot.Entities.ICurve curve;
            public Point3D boxmin;
            public Point3D boxmax;
            public List<Seg> Segs;
        };
        public struct Seg
        {
            public Point2DOpt pt1;
            public Point2DOpt pt2;
        };

        /// <summary>
        /// Unlike Seg, seg also carries the source curve, a bounding box, and the color and line
        /// type name that JointElement exposes.
        /// </summary>
        public struct seg
        {
            public Point2DOpt start;
            public Point2DOpt end;
            public Point3D boxmin, boxmax;
            public devDept.Eyeshot.Entities.ICurve Ic;
            public System.Drawing.Color Color;
            public string LineTypeName;

        };
    }

    class MEntity
    {

        public MPoint pt1;
        public MPoint pt2;
        public System.Drawing.Color color;

        public MEntity()
        { }
    }
}
