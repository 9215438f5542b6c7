/*
 * Holds one constraint as a pair of integer indices plus a flag saying whether a fold is created
 * between them.
 */
using devDept.Geometry;

namespace UnfoldFileFormat
{
    public class ConstraintOneSide
    {
        public int _indexA;
        public int _indexB;
        public bool _bCreateFold = false;


        public ConstraintOneSide(int indexA, int indexB, bool bCreateFold)
        {
            _indexA = indexA;
            _indexB = indexB;
            _bCreateFold = bCreateFold;
        }
    }
}
