/*
 * Describes one sheet in a nesting: its database record, owning NNesting, machine, cut rules,
 * technology, spacing, sheet reference, and the parts, wastes, bridges and common cuts laid on it.
 * CurrentNesting points up to the nesting, while NNestedPart and NWaste point back here through
 * CurrentNestedSheet. Callers must set both directions of these links themselves.
 */
using CAMData.Data.Model;
using CAMData.Data.Model.Sheet;
using CAMData.CAMGeometry;
using System.Collections.Generic;
using CAMData.CAMTrajectory;

namespace CAMData.Data
{
    public class NNestedSheet
    {
        public TNestedSheet DBNestedSheet { get; set; }
        public string ID { get; set; }
        public NNesting CurrentNesting { get; set; }
        public Machine Machine { get; set; }
        /// <summary>
        /// DefaultRule and CurrentRule are independent properties, so changing one leaves the other
        /// as it was.
        /// </summary>
        public TCutRule DefaultRule { get; set; }
        public TCutRule CurrentRule { get; set; }
      
        public ThicknessTechnology Technology { get; set; }
        public SpacingParameters SpacingSettings { get; set; }
        public SheetReference Sheet { get; set; }
        /// <summary>
        /// None of the lists has an initializer, so each stays null until a caller assigns it.
        /// </summary>
        public List<NNestedPart> NestedParts { get; set; }
        public List<NWaste> Wastes { get; set; }
        public List<TRBridgeDefinition> Bridges { get; set; }
        public List<TRCommonCutDefinition> CommonCuts { get; set; }

        public int Repetition { get; set; }
    }

}
