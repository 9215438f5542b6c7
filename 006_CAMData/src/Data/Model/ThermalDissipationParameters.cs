namespace CAMData.Data.Model
{
    /// <summary>
    /// Class gérant les paramètres de thermodissipation des passages de contours
    /// </summary>
    public class ThermalDissipationParameters : PGSubsetBase
    {
        #region Propriétés
        /// <summary>
        /// Indication de générer ou pas pour les passages (pour EVT600)
        /// </summary>
        [MachineParameter("TDPARTS")] 
        public bool IsTDParts
        {
            // EVT600 generation for passes. Its timing value is TechSpeedsAndTimes.Evt600Time.
            get
            {
                return this.GetProperty<bool>("IsTDParts");
            }
            set
            {
                this.SetProperty<bool>(value, "IsTDParts");
            }
        }
        /// <summary>
        /// Indication de générer ou pas pour les trous (pour EVT610)
        /// </summary>
        [MachineParameter("TDHOLES")]
        public bool IsTDHoles
        {
            // EVT610 generation for holes. Its timing value is TechSpeedsAndTimes.Evt610Time.
            get
            {
                return this.GetProperty<bool>("IsTDHoles");
            }
            set
            {
                this.SetProperty<bool>(value, "IsTDHoles");
            }
        }
        /// <summary>
        /// Nombre en X de la grille de thermodissipation
        /// </summary>
        [MachineParameter("TDNBZX")]
        public short NbZX
        {
            get
            {
                // The value is stored as int and exposed as short. The unchecked cast keeps only
                // the low 16 bits, so a stored 40000 is read back as -25536.
                return (short)this.GetProperty<int>("NbZX");
            }
            set
            {
                // The short widens to int implicitly, so writing never loses a value. Only reading
                // back can truncate.
                this.SetProperty<int>(value, "NbZX");
            }
        }
        /// <summary>
        /// Nombre en Y de la grille de thermodissipation
        /// </summary>
        [MachineParameter("TDNBZY")]
        public short NbZY
        {
            get
            {
                return (short)this.GetProperty<int>("NbZY");
            }
            set
            {
                this.SetProperty<int>(value, "NbZY");
            }
        }
        /// <summary>
        /// Distribution de la TD pour les pièces
        /// </summary>
        [MachineParameter("TDPARTSDISTRIBUTION")]
        public short PartsRepartition
        {
            get
            {
                // The same int-to-short narrowing applies to both distribution values.
                return (short)this.GetProperty<int>("PartsRepartition");
            }
            set
            {
                this.SetProperty<int>(value, "PartsRepartition");
            }
        }
        /// <summary>
        /// Distribution de la TD pour les trous
        /// </summary>
        [MachineParameter("TDHOLESDISTRIBUTION")]
        public short HolesRepartition
        {
            get
            {
                return (short)this.GetProperty<int>("HolesRepartition");
            }
            set
            {
                this.SetProperty<int>(value, "HolesRepartition");
            }
        }
        #endregion
    }
}
