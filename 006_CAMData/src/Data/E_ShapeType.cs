namespace CAMData.Data
{
    /// <summary>
    /// Values of SHEET.SHAPE, as STModel.GetDBShape computes them.
    /// </summary>
    public enum E_ShapeType : short
    {
        Undefined = 0,
        Rectangular = 1,
        Skeleton = 2,   // rectangle with holes
    }
}
