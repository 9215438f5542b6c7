/*
 * Makes the multiline text entity from the NMultilineText base into a machinable item that carries
 * Quality and IsDone. Every constructor passes its arguments unchanged to the base, so placement,
 * layout, alignment and wrapping all come from there. The class adds only the two IMachining
 * properties, their protobuf tags and a Clone that keeps them.
 */
using static devDept.Eyeshot.Entities.Text;
using devDept.Geometry;
using ProtoBuf;
using System.Runtime.Serialization;

namespace CAMData.CAMGeometry
{
    [ProtoContract]
    public class NCMultilineText : Geometry.Classes.NMultilineText, IMachining
    {
        /// <summary>
        /// This parameterless constructor builds an empty text at (0,0) with width 1000000, height
        /// 5 and line spacing 7. Protobuf uses it when it builds an instance during
        /// deserialization.
        /// </summary>
        public NCMultilineText () : base(0.00,0.00,"",1000000.00,5.00,7.00) { }
        /// <summary>
        /// Copies an existing Eyeshot MultilineText through the base. Quality and IsDone keep their
        /// initial values here (0 and true), which is why Clone sets them afterwards.
        /// </summary>
        public NCMultilineText(devDept.Eyeshot.Entities.MultilineText another) : base(another) { }

        /// <summary>
        /// This is the ISerializable deserialization constructor. It passes info and context
        /// straight to the base.
        /// </summary>
        public NCMultilineText(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public NCMultilineText(Point3D insPoint, string textString, double width, double height, double lineSpaceDistance) : base(insPoint, textString, width, height, lineSpaceDistance) { }

        public NCMultilineText(Plane textPlane, string textString, double width, double height, double lineSpaceDistance) : base(textPlane, textString, width, height, lineSpaceDistance) { }

        public NCMultilineText(double x, double y, string textString, double width, double height, double lineSpaceDistance) : base(x, y, textString, width, height, lineSpaceDistance) { }

        public NCMultilineText(Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment) : base(insPoint, textString, width, height, lineSpaceDistance, alignment) { }

        public NCMultilineText(Plane textPlane, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment) : base(textPlane, textString, width, height, lineSpaceDistance, alignment) { }

        public NCMultilineText(Plane textPlane, Point3D insPoint, string textString, double width, double height, double lineSpaceDistance) : base(textPlane, insPoint, textString, width, height, lineSpaceDistance) { }

        public NCMultilineText(double x, double y, double z, string textString, double width, double height, double lineSpaceDistance) : base(x, y, z, textString, width, height, lineSpaceDistance) { }

        public NCMultilineText(Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName) : base(insPoint, textString, width, height, lineSpaceDistance, alignment, styleName) { }

        public NCMultilineText(Plane textPlane, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName) : base(textPlane, textString, width, height, lineSpaceDistance, alignment, styleName) { }

        public NCMultilineText(Plane textPlane, Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment) : base(textPlane, insPoint, textString, width, height, lineSpaceDistance, alignment) { }

        /// <summary>
        /// These overloads take a 2D insertion point, which the base places on sketchPlane.
        /// </summary>
        public NCMultilineText(Plane sketchPlane, Point2D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment) : base(sketchPlane, insPoint, textString, width, height, lineSpaceDistance, alignment) { }

        public NCMultilineText(double x, double y, double z, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment) : base(x, y, z, textString, width, height, lineSpaceDistance, alignment) { }

        public NCMultilineText(Plane textPlane, Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName) : base(textPlane, insPoint, textString, width, height, lineSpaceDistance, alignment, styleName) { }

        public NCMultilineText(Plane sketchPlane, Point2D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName) : base(sketchPlane, insPoint, textString, width, height, lineSpaceDistance, alignment, styleName) { }

        public NCMultilineText(double x, double y, double z, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName) : base(x, y, z, textString, width, height, lineSpaceDistance, alignment, styleName) { }

        /// <summary>
        /// In this overload and the four after it, wrap defaults to true when only simplify is
        /// given.
        /// </summary>
        public NCMultilineText(Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true) : base(insPoint, textString, width, height, lineSpaceDistance, alignment, styleName, simplify, wrap) { }

        public NCMultilineText(Plane textPlane, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true) : base(textPlane, textString, width, height, lineSpaceDistance, alignment, styleName, simplify, wrap) { }

        public NCMultilineText(Plane textPlane, Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true) : base(textPlane, insPoint, textString, width, height, lineSpaceDistance, alignment, styleName, simplify, wrap) { }

        public NCMultilineText(Plane sketchPlane, Point2D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true) : base(sketchPlane, insPoint, textString, width, height, lineSpaceDistance, alignment, styleName, simplify, wrap) { }

        public NCMultilineText(double x, double y, double z, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true) : base(x, y, z, textString, width, height, lineSpaceDistance, alignment, styleName, simplify, wrap) { }

        /// <summary>
        /// This protected overload takes no text string and can be called only from derived types.
        /// </summary>
        protected NCMultilineText(Plane textPlane, Point3D insPoint, double width, double height, double lineSpaceDistance, alignmentType alignment) : base(textPlane, insPoint, width, height, lineSpaceDistance, alignment) { }

        /// <summary>
        /// Clone goes through the copy constructor, which copies only the base entity, then copies
        /// Quality and IsDone itself. Any new IMachining property must also be copied here, or
        /// clones will lose it.
        /// </summary>
        public override object Clone()
        {
            return new NCMultilineText(this) { Quality = Quality, IsDone = IsDone };
        }

        #region IMachining members
        /// <summary>
        /// Quality is 0 until it is set.
        /// </summary>
        [ProtoMember(1)] public byte Quality { get; set; }
        /// <summary>
        /// IsRequired makes protobuf write IsDone even when it is false. Without it, false would be
        /// skipped as the default, and the object would come back with the initializer's true.
        /// </summary>
        [ProtoMember(2, IsRequired = true)] public bool IsDone { get; set; } = true;
        #endregion

    }
}
