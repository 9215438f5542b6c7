namespace CAMData.CAMTrajectory
{
    public enum BridgeDirection
    {
        Undefined=0,
        Horizontal,
        Vertical
    }
    // TYPE DE PONT
    public enum BridgeType
    {
        Link,
        LeadIn
    }
    // TYPE D'ACCES AU CONTOUR
    public enum LeadInType
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 is not a named member.
        /// </summary>
        LineLeadIn = 1, ArcLeadIn, CompositeLeadIn, None
    }
    // TYPE DE SORTIE AU CONTOUR
    public enum LeadOutType
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 is not a named member.
        /// </summary>
        LineLeadOut = 1, ArcLeadIut, None
    }
}
