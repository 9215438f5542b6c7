/*
 * Makes the single-line text entity from the NText base into a machinable item with Quality and
 * IsDone. Every public constructor passes its arguments unchanged to the base, so the text
 * geometry comes from there. The class adds only the two IMachining properties, their protobuf
 * tags and a Clone that keeps them.
 */
using static devDept.Eyeshot.Entities.Text;
using devDept.Geometry;
using ProtoBuf;
using System.Runtime.Serialization;

namespace CAMData.CAMGeometry
{
    [ProtoContract]
    public class NCText : Geometry.Classes.NText, IMachining
    {
        /// <summary>
        /// This parameterless constructor builds an empty text at (0,0) with height 5. Protobuf
        /// uses it when it builds an instance during deserialization.
        /// </summary>
        public NCText () : base(0.00,0.00,"",5) { }
        /// <summary>
        /// This is the ISerializable deserialization constructor. It passes info and context to the
        /// base unchanged.
        /// </summary>
        public NCText(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public NCText(Point3D insPoint, string textString, double height) : base(insPoint, textString, height) { }

        public NCText(Plane textPlane, string textString, double height) : base(textPlane, textString, height) { }

        public NCText(double x, double y, string textString, double height) : base(x, y, textString, height) { }

        public NCText(Point3D insPoint, string textString, double height, alignmentType alignment) : base(insPoint, textString, height, alignment) { }

        public NCText(Plane textPlane, string textString, double height, alignmentType alignment) : base(textPlane, textString, height, alignment) { }

        public NCText(Plane textPlane, Point3D insPoint, string textString, double height) : base(textPlane, insPoint, textString, height) { }

        /// <summary>
        /// This overload and the others that take a Point2D place the insertion point on
        /// sketchPlane through the base.
        /// </summary>
        public NCText(Plane sketchPlane, Point2D insPoint, string textString, double height) : base(sketchPlane, insPoint, textString, height) { }

        public NCText(double x, double y, double z, string textString, double height) : base(x, y, z, textString, height) { }

        public NCText(Point3D insPoint, string textString, double height, alignmentType alignment, string styleName) : base(insPoint, textString, height, alignment, styleName) { }

        public NCText(Plane textPlane, string textString, double height, alignmentType alignment, string styleName) : base(textPlane, textString, height, alignment, styleName) { }

        public NCText(Plane textPlane, Point3D insPoint, string textString, double height, alignmentType alignment) : base(textPlane, insPoint, textString, height, alignment) { }

        public NCText(Plane sketchPlane, Point2D insPoint, string textString, double height, alignmentType alignment) : base(sketchPlane, insPoint, textString, height, alignment) { }

        public NCText(double x, double y, double z, string textString, double height, alignmentType alignment) : base(x, y, z, textString, height, alignment) { }

        public NCText(Point3D insPoint, string textString, double height, alignmentType alignment, string styleName, bool simplify) : base(insPoint, textString, height, alignment, styleName, simplify) { }

        public NCText(Plane textPlane, string textString, double height, alignmentType alignment, string styleName, bool simplify) : base(textPlane, textString, height, alignment, styleName, simplify) { }

        public NCText(Plane textPlane, Point3D insPoint, string textString, double height, alignmentType alignment, string styleName) : base(textPlane, insPoint, textString, height, alignment, styleName) { }

        public NCText(Plane sketchPlane, Point2D insPoint, string textString, double height, alignmentType alignment, string styleName) : base(sketchPlane, insPoint, textString, height, alignment, styleName) { }

        public NCText(double x, double y, double z, string textString, double height, alignmentType alignment, string styleName) : base(x, y, z, textString, height, alignment, styleName) { }

        public NCText(Plane textPlane, Point3D insPoint, string textString, double height, alignmentType alignment, string styleName, bool simplify) : base(textPlane, insPoint, textString, height, alignment, styleName, simplify) { }

        public NCText(Plane sketchPlane, Point2D insPoint, string textString, double height, alignmentType alignment, string styleName, bool simplify) : base(sketchPlane, insPoint, textString, height, alignment, styleName, simplify) { }

        public NCText(double x, double y, double z, string textString, double height, alignmentType alignment, string styleName, bool simplify) : base(x, y, z, textString, height, alignment, styleName, simplify) { }

        /// <summary>
        /// This protected overload takes no text string and can be called only from derived types.
        /// </summary>
        protected NCText(Plane textPlane, Point3D insPoint, double height, alignmentType alignment) : base(textPlane, insPoint, height, alignment) { }

        /// <summary>
        /// Copies an Eyeshot Text through the base, and Clone uses it. It does not copy Quality or
        /// IsDone, which keep 0 and true.
        /// </summary>
        protected NCText(devDept.Eyeshot.Entities.Text another) : base(another) { }

        /// <summary>
        /// Clone copies the base entity, then sets Quality and IsDone explicitly. A new IMachining
        /// property must be added here too, or clones will drop it.
        /// </summary>
        public override object Clone()
        {
            return new NCText(this) { Quality = Quality, IsDone = IsDone };
        }
        #region IMachining members
        [ProtoMember(1)] public byte Quality { get; set; }
        /// <summary>
        /// IsRequired makes protobuf always write IsDone. Without it, a false value would be
        /// omitted and would read back as the initializer's true.
        /// </summary>
        [ProtoMember(2, IsRequired = true)] public bool IsDone { get; set; } =true;
        #endregion
    }
}
