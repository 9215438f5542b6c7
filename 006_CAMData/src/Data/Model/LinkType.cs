namespace CAMData
{
    /// <summary>
    /// Values of PARAMETER.LINKTYPE for material-linked parameters: 0 keeps the values in
    /// PARAMETER_VALUE by (thickness, rule), 1 in PARAMETER_MATERIAL_VALUE by (material, rule).
    /// </summary>
    public enum LinkType : short
    {
        ProductionRule = 0,
        GenericRule = 1,
    }
}
