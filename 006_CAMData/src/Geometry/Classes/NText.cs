/*
 * Subclasses the Eyeshot Text entity as NText so text labels belong to the program's geometry
 * types and their protobuf serialization. Every public constructor forwards its arguments
 * unchanged to the matching Text constructor, and ProtoInclude registers NCText as a serializable
 * subtype. Clone copies through the base and rewraps the result so the copy stays an NText, and
 * the finalizer calls Dispose.
 */
using System;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Runtime.Serialization;
using ProtoBuf;

namespace CAMData.Geometry.Classes
{
    /// <summary>
    /// Field number 3001 tags NCText when protobuf serializes the NText hierarchy; it must stay
    /// stable for data already written to read back.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(3001, typeof(CAMData.CAMGeometry.NCText))]
    public class NText : Text
    {
        /// <summary>
        /// Parameterless form: empty text at the origin with height 5.
        /// </summary>
        public NText() : base(0, 0, "", 5) { }
        /// <summary>
        /// Serialization constructor, forwarding the SerializationInfo fields to Text.
        /// </summary>
        public NText(SerializationInfo info, StreamingContext context) : base(info,context) { }
        public NText(Point3D insPoint, string textString, double height) : base(insPoint, textString, height) { }
        public NText(Plane textPlane, string textString, double height) : base(textPlane, textString, height) { }
        public NText(double x, double y, string textString, double height) : base(x, y, textString, height) { }
        /// <summary>
        /// The overloads differ only in how the insertion is given (point, plane, plane with point,
        /// or x and y with optional z) and in which of alignment, style name and simplify are
        /// supplied.
        /// </summary>
        public NText(Point3D insPoint, string textString, double height, alignmentType alignment) : base(insPoint, textString, height, alignment) { }
        public NText(Plane textPlane, string textString, double height, alignmentType alignment) : base(textPlane, textString, height, alignment) { }
        public NText(Plane textPlane, Point3D insPoint, string textString, double height) : base(textPlane, insPoint, textString, height) { }
        public NText(Plane sketchPlane, Point2D insPoint, string textString, double height) : base(sketchPlane, insPoint, textString, height) { }
        public NText(double x, double y, double z, string textString, double height) : base(x, y, z, textString, height) { }
        public NText(Point3D insPoint, string textString, double height, alignmentType alignment, string styleName) : base(insPoint, textString, height, alignment, styleName) { }
        public NText(Plane textPlane, string textString, double height, alignmentType alignment, string styleName) : base(textPlane, textString, height, alignment, styleName) { }
        public NText(Plane textPlane, Point3D insPoint, string textString, double height, alignmentType alignment) : base(textPlane, insPoint, textString, height, alignment) { }
        public NText(Plane sketchPlane, Point2D insPoint, string textString, double height, alignmentType alignment) : base(sketchPlane, insPoint, textString, height, alignment) { }
        public NText(double x, double y, double z, string textString, double height, alignmentType alignment) : base(x, y, z, textString, height, alignment) { }
        public NText(Point3D insPoint, string textString, double height, alignmentType alignment, string styleName, bool simplify) : base(insPoint, textString, height, alignment, styleName, simplify) { }
        public NText(Plane textPlane, string textString, double height, alignmentType alignment, string styleName, bool simplify) : base(textPlane, textString, height, alignment, styleName, simplify) { }
        public NText(Plane textPlane, Point3D insPoint, string textString, double height, alignmentType alignment, string styleName) : base(textPlane, insPoint, textString, height, alignment, styleName) { }
        public NText(Plane sketchPlane, Point2D insPoint, string textString, double height, alignmentType alignment, string styleName) : base(sketchPlane, insPoint, textString, height, alignment, styleName) { }
        public NText(double x, double y, double z, string textString, double height, alignmentType alignment, string styleName) : base(x, y, z, textString, height, alignment, styleName) { }
        public NText(Plane textPlane, Point3D insPoint, string textString, double height, alignmentType alignment, string styleName, bool simplify) : base(textPlane, insPoint, textString, height, alignment, styleName, simplify) { }
        public NText(Plane sketchPlane, Point2D insPoint, string textString, double height, alignmentType alignment, string styleName, bool simplify) : base(sketchPlane, insPoint, textString, height, alignment, styleName, simplify) { }
        public NText(double x, double y, double z, string textString, double height, alignmentType alignment, string styleName, bool simplify) : base(x, y, z, textString, height, alignment, styleName, simplify) { }
        /// <summary>
        /// Copy constructor from any Text; it is protected, so outside code gets copies through
        /// Clone.
        /// </summary>
        protected NText(Text another) : base(another) { }
        /// <summary>
        /// Protected form that takes no text string; it is reachable only from subclasses.
        /// </summary>
        protected NText(Plane textPlane, Point3D insPoint, double height, alignmentType alignment) : base(textPlane, insPoint, height, alignment) { }

        /// <summary>
        /// Deep copy of the NText
        /// </summary>
        /// <returns></returns>
        public override Object Clone()
        {
            // base.Clone produces a Text copy, which is copied once more through the Text
            // constructor, so the result has NText as its runtime type.
            return new NText(base.Clone() as Text);
        }

        ~NText()
        {
            // Calls Dispose from the finalizer thread when the instance is collected.
            this.Dispose();
        }
    }
}
