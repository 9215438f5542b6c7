/*
 * Subclasses the base multiline text so the type stays NMultilineText through cloning and takes
 * part in protobuf serialization, with NCMultilineText as the subtype under tag 3001. Every
 * constructor hands its arguments unchanged to the base constructor with the same parameter list.
 * None of them adds state or checks.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using ProtoBuf;
using System.Runtime.Serialization;

namespace CAMData.Geometry.Classes
{
    /// <summary>
    /// Multiline text object. 
    /// </summary>
    [ProtoContract]
    [ProtoInclude(3001, typeof(CAMData.CAMGeometry.NCMultilineText))]
    public class NMultilineText : MultilineText
    {
        /// <summary>
        /// The parameterless constructor uses the x, y overload with fixed values: insertion at 0,
        /// 0, empty text, width 1000000, height 5 and line spacing 7.
        /// </summary>
        public NMultilineText() : base(0, 0, "", 1000000, 5, 7)
        {
        }

        /// <summary>
        /// Copy constructor that wraps an existing base multiline text; Clone uses it to keep the
        /// derived type.
        /// </summary>
        public NMultilineText(devDept.Eyeshot.Entities.MultilineText another)
            : base(another)
        {
        }

        /// <summary>
        /// Standard .NET serialization constructor, which hands the stored data to the base
        /// constructor with the same parameters.
        /// </summary>
        public NMultilineText(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The overloads from here on differ only in how the position is given: an insertion point,
        /// a plane, a plane plus a point, a sketch plane plus a 2D point, or separate coordinates.
        /// </summary>
        public NMultilineText(Point3D insPoint, string textString, double width, double height, double lineSpaceDistance)
            : base(insPoint, textString, width, height, lineSpaceDistance)
        {
        }

        public NMultilineText(Plane textPlane, string textString, double width, double height, double lineSpaceDistance)
            : base(textPlane, textString, width, height, lineSpaceDistance)
        {
        }


        public NMultilineText(double x, double y, string textString, double width, double height, double lineSpaceDistance) : base(x, y, textString, width, height, lineSpaceDistance)
        {
        }

        /// <summary>
        /// Overloads with an alignment, and later a style name, pass these on as they are; the base
        /// decides how they affect layout.
        /// </summary>
        public NMultilineText(Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment) : base(insPoint, textString, width, height, lineSpaceDistance, alignment)
        {
        }

        public NMultilineText(Plane textPlane, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment) : base(textPlane, textString, width, height, lineSpaceDistance, alignment)
        {
        }

        public NMultilineText(Plane textPlane, Point3D insPoint, string textString, double width, double height, double lineSpaceDistance) : base(textPlane, insPoint, textString, width, height, lineSpaceDistance)
        {
        }

        public NMultilineText(double x, double y, double z, string textString, double width, double height, double lineSpaceDistance) : base(x, y, z, textString, width, height, lineSpaceDistance)
        {
        }

        public NMultilineText(Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName) : base(insPoint, textString, width, height, lineSpaceDistance, alignment, styleName)
        {
        }

        public NMultilineText(Plane textPlane, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName) : base(textPlane, textString, width, height, lineSpaceDistance, alignment, styleName)
        {
        }

        public NMultilineText(Plane textPlane, Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment) : base(textPlane, insPoint, textString, width, height, lineSpaceDistance, alignment)
        {
        }

        /// <summary>
        /// The sketch-plane overloads take a 2D insertion point, which the base places on that
        /// plane.
        /// </summary>
        public NMultilineText(Plane sketchPlane, Point2D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment) : base(sketchPlane, insPoint, textString, width, height, lineSpaceDistance, alignment)
        {
        }

        public NMultilineText(double x, double y, double z, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment) : base(x, y, z, textString, width, height, lineSpaceDistance, alignment)
        {
        }

        public NMultilineText(Plane textPlane, Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName) : base(textPlane, insPoint, textString, width, height, lineSpaceDistance, alignment, styleName)
        {
        }

        public NMultilineText(Plane sketchPlane, Point2D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName) : base(sketchPlane, insPoint, textString, width, height, lineSpaceDistance, alignment, styleName)
        {
        }

        public NMultilineText(double x, double y, double z, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName) : base(x, y, z, textString, width, height, lineSpaceDistance, alignment, styleName)
        {
        }

        /// <summary>
        /// In the longest overloads, wrap defaults to true when left out, and simplify must always
        /// be given.
        /// </summary>
        public NMultilineText(Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true) : base(insPoint, textString, width, height, lineSpaceDistance, alignment, styleName, simplify, wrap)
        {
        }

        public NMultilineText(Plane textPlane, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true) : base(textPlane, textString, width, height, lineSpaceDistance, alignment, styleName, simplify, wrap)
        {
        }

        public NMultilineText(Plane textPlane, Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true) : base(textPlane, insPoint, textString, width, height, lineSpaceDistance, alignment, styleName, simplify, wrap)
        {
        }

        public NMultilineText(Plane sketchPlane, Point2D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true) : base(sketchPlane, insPoint, textString, width, height, lineSpaceDistance, alignment, styleName, simplify, wrap)
        {
        }

        public NMultilineText(double x, double y, double z, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true) : base(x, y, z, textString, width, height, lineSpaceDistance, alignment, styleName, simplify, wrap)
        {
        }

        /// <summary>
        /// Protected overload without a text string, open only to subclasses such as
        /// NCMultilineText.
        /// </summary>
        protected NMultilineText(Plane textPlane, Point3D insPoint, double width, double height, double lineSpaceDistance, alignmentType alignment) : base(textPlane, insPoint, width, height, lineSpaceDistance, alignment)
        {
        }

        /// <summary>
        /// Clones through the base and wraps the copy, so the clone is an NMultilineText; a
        /// subclass that does not override this would get an NMultilineText, not its own type.
        /// </summary>
        public override object Clone()
        {
            return new NMultilineText(base.Clone() as MultilineText);
        }
        
        #region Destructor
        /// <summary>
        /// Calls the base Dispose when the garbage collector finalizes the object.
        /// </summary>
        ~NMultilineText()
        {
            base.Dispose();
        }
        #endregion
    }
}
