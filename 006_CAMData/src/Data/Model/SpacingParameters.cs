/*
 * Exposes five sheet offset values that are not kept on the object itself but read from and
 * written to the technology parameters of the current machine, reached through
 * CurrentMaterialParameters.CurrentMachine and keyed by parameter name and the current thickness's
 * IDTHICKNESS. Every offset property goes through GetParameter or SetParameter with a literal
 * equal to its MachineParameter key. CurrentMaterialParameters, its CurrentMachine and
 * CurrentThickness must all be set before the offsets mean anything; until then reads return a
 * fixed fallback and writes are lost.
 */
using System.Runtime.CompilerServices;

namespace CAMData.Data.Model
{
    /// <summary>
    /// Paramètres d'interlignes compatibles appariement
    /// </summary>
    public class SpacingParameters
    {
        /// <summary>
        /// Matériel courant
        /// </summary>
        public MaterialParameters CurrentMaterialParameters { get; set; }

        /// <summary>
        /// Returns 10.0 unless material, machine and thickness are all present; for example, with
        /// CurrentThickness null, Offset reads 10.0 even after Offset = 3 was assigned, because
        /// that write was skipped.
        /// </summary>
        private double GetParameter(string Name)
        {
            double Result = 10.0;
            
            if(CurrentMaterialParameters != null &&
                CurrentThickness != null &&
                CurrentMaterialParameters.CurrentMachine != null)
            {
                Result  = CurrentMaterialParameters.CurrentMachine.GetTechnologyParameterAsDouble(
                    Name, CurrentThickness.IDTHICKNESS, 0);
            }

            return Result;
        }

        /// <summary>
        /// Uses the same null checks as GetParameter, so a write made while any link is missing is
        /// dropped without an error.
        /// </summary>
        private void SetParameter(string Name, double Value)
        {
            if(CurrentMaterialParameters != null &&
                CurrentThickness != null &&
                CurrentMaterialParameters.CurrentMachine != null)
            {
                CurrentMaterialParameters.CurrentMachine.SetTechnologyParameter(Name, Value, CurrentThickness.IDTHICKNESS, 0);
            }
        }

        /// <summary>
        /// Epaisseur courante
        /// </summary>
        public TThickness CurrentThickness { get; set; }

        /// <summary>
        /// Bout coupe externe
        /// </summary>
        [MachineParameter("SHEETOFFSET", MaterialLinked = true, ThicknessLinked = true)]
        public double Offset
        {
            get { return GetParameter("SHEETOFFSET"); }
            set { SetParameter("SHEETOFFSET", value); }
        }

        /// <summary>
        /// Bout coupe gauche
        /// </summary>
        [MachineParameter("SHEETOFFSETLEFT", MaterialLinked = true, ThicknessLinked = true)]
        public double OffsetLeft
        {
            get { return GetParameter("SHEETOFFSETLEFT"); }
            set { SetParameter("SHEETOFFSETLEFT", value); }
        }

        /// <summary>
        /// Bout coupe droite
        /// </summary>
        [MachineParameter("SHEETOFFSETRIGHT", MaterialLinked = true, ThicknessLinked = true)]
        public double OffsetRight
        {
            get { return GetParameter("SHEETOFFSETRIGHT"); }
            set { SetParameter("SHEETOFFSETRIGHT", value); }
        }

        /// <summary>
        /// Bout coupe haut
        /// </summary>
        [MachineParameter("SHEETOFFSETTOP", MaterialLinked = true, ThicknessLinked = true)]
        public double OffsetTop
        {
            get { return GetParameter("SHEETOFFSETTOP"); }
            set { SetParameter("SHEETOFFSETTOP", value); }
        }

        /// <summary>
        /// Bout coupe bas
        /// </summary>
        [MachineParameter("SHEETOFFSETBOTTOM", MaterialLinked = true, ThicknessLinked = true)]
        public double OffsetBottom
        {
            get { return GetParameter("SHEETOFFSETBOTTOM"); }
            set { SetParameter("SHEETOFFSETBOTTOM", value); }
        }
    }
}
