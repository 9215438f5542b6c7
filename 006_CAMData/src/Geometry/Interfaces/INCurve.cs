using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace CAMData.Geometry.Interfaces
{
    //------------------------------------------------------------------------------
    // Orientation type
    public enum CurveOrientation
    {
        Undefined = 0,
        None,
        ClockWise,
        Trigonometric
    }
    //------------------------------------------------------------------------------
    // INTERFACE ICurve ETENDUE
    public interface INCurve : ICurve, System.ICloneable, INEntity
    {
        //------------------------------------------------------------------------------
        // Déclaration interne 
        double EntityLength { get; }
        /// <summary>
        /// These members extend the Eyeshot ICurve with length-based operations. In the methods
        /// below, a length is measured from the curve's start, not given as a curve parameter.
        /// </summary>
        double Surface { get; }
        CurveOrientation Orientation { get; }

        //------------------------------------------------------------------------------
        // Fonction d'opération sur la géométrie
        Point3D PointAtLength(double length);           // Retourne le point 3D en coordonnées "monde " de la courbe situé à la longueur donnée à partir de l'origine de la courbe          
        Vector3D TangentAtLength(double length);        // Retourne le vecteur TAngeet en coordonnées "monde " de la courbe situé à la longueur donnée à partir de l'origine de la courbe          
        Vector3D NormalAtLength(double length);         // Retourne le vecteur normal en coordonnées "monde " de la courbe situé à la longueur donnée à partir de l'origine de la courbe               
        /// <summary>
        /// This returns false when the tangents cannot be obtained. The in and out tangents can
        /// differ at a corner.
        /// </summary>
        bool GetTangentsAtLength(double length, out Vector3D InTangent, out Vector3D OutTangent);
        // Retourne les vecteurs tangents de la courbes La InTangete est le vecteur tengeant inbond et la OutTangent est le vecteur tangent outbound
        bool SplitAtLength(double length, out ICurve lower, out ICurve upper);
        bool SubCurveByLength(double startLength, double endLength, out ICurve sub);                        // Retourne la sous courbe comprise entre startLength et endLength
        /// <summary>
        /// The receiver is not changed. The result is returned through newCurve, and the bool
        /// reports success.
        /// </summary>
        bool SetStartPointByLength(double length, out ICurve newCurve);
        bool SetStartPoint(Point3D pt, out ICurve newCurve);
        /// <summary>
        /// Merge and concat return a new curve through the out parameter, and the bool reports
        /// whether joining succeeded.
        /// </summary>
        bool MergeWith(ICurve other, out ICurve merged);                                                    // Fusionne cette courbe avec l'autre sil les courbes est Joinable
        bool ConcatWith(ICurve other, out ICurve concatened);
        /// <summary>
        /// An offset can yield several curves after trimming, so the result is an array.
        /// </summary>
        ICurve[] TrimmedOffset(double amount, double tol);
        ICurve[] TrimmedOffset(double amount, cornerType ct, double tol);
        ICurve[] TrimmedOffset(double amount, cornerType ct, double miterLimit, double tol);
    }
}
