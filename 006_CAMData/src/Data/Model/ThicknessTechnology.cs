using Dapper.Contrib.Extensions;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace CAMData.Data.Model
{
    /// <summary>
    /// Classe regroupant toutes les technologies pour une épaisseur de matériau
    /// </summary>
    public class ThicknessTechnology
    {
        #region Constructeurs
        /// <summary>
        /// Private, so every public instance goes through the constructor that fills the subsets.
        /// </summary>
        internal ThicknessTechnology()
        { }
        public ThicknessTechnology(RuleTechnology ruleTechnology, TThickness thickness)
            :this()
        {
            // The rule and thickness are assigned before InitializeTT. Subsets get their
            // Technology back-reference during that call, and the parameter access methods use
            // both values.
            CurrentRuleTechnology = ruleTechnology;
            Thickness = thickness;
            InitializeTT();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Ensemble de règle de découpe en cours
        /// </summary>
        public RuleTechnology CurrentRuleTechnology { get; internal set; }
        /// <summary>
        /// Epaisseur du matériau traité
        /// </summary>
        public TThickness Thickness { get; internal set; }
        #endregion

        #region Initialisation
        /// <summary>
        /// Instancie chaque sous-ensemble marqué par TTSubSet et le rattache à cette technologie
        /// </summary>
        private void InitializeTT()
        {
            // Only public instance properties are scanned, and only those carrying TTSubSet are
            // filled. Adding a subset means adding a property with that attribute.
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                if (property.GetCustomAttributes().OfType<TTSubSetAttribute>().FirstOrDefault() != null)
                {
                    // The subset type needs a public parameterless constructor, or Activator
                    // throws here. Any value already in the property is replaced.
                    object subset = Activator.CreateInstance(property.PropertyType);
                    // Only TTSubsetBase subsets receive the back-reference. Other types are
                    // created but not linked to this technology.
                    if (subset is TTSubsetBase)
                        (subset as TTSubsetBase).Technology = this;
                    property.SetValue(this, subset, null);
                }
            }
        }

        #region SubSets
        /// <summary>
        /// Paramètres de coupe autofilet
        /// </summary>
        [TTSubSet]
        public TechAutoFillet AutoFilletSettings { get; set; }
        /// <summary>
        /// Paramètres de coupe chanfreins
        /// </summary>
        [TTSubSet]
        public TechChamfer ChamferSettings { get; set; }
        /// <summary>
        /// Paramètres de coupe calculs de prix
        /// </summary>
        [TTSubSet]
        public TechCosts Costs { get; set; }
        /// <summary>
        /// Paramètres de coupe contours internes pour les petits trous
        /// </summary>
        [TTSubSet]
        public TechLittleHoles LittleHoleCutSettings { get; set; }
        /// <summary>
        /// Paramètres de coupe "déchet inter trou"
        /// </summary>
        [TTSubSet]
        public TechHoleWasteCut HoleWasteCutSettings { get; set; }
        /// <summary>
        /// Paramètres de coupe des kerfs et des qualités pour les petites pièces
        /// </summary>
        [TTSubSet]
        public TechKerfAndQualityBySize KerfAndQualitySettings { get; set; }
        /// <summary>
        /// Paramètres de coupe MJ
        /// </summary>
        [TTSubSet]
        public TechMicroJoint MicroJointSettings { get; set; }
        /// <summary>
        /// Paramètres de coupe des vitesses et des temps
        /// </summary>
        [TTSubSet]
        public TechSpeedsAndTimes SpeedsAndTimes { get; set; }
        #endregion

        #endregion

        #region Accès aux informations de technologie
        /// <summary>
        /// Accès aux paramètres d'une technologie
        /// </summary>
        /// <param name="ParameterName">Nom du paramètre</param>
        /// <returns>Valeur du paramètre</returns>
        public string this[string ParameterName]
        {
            get
            {
                // The (string)null cast picks the string overload of GetParameter. An untyped null
                // would make the call ambiguous between the overloads.
                return GetParameter(ParameterName, null, (string)null, null);
            }
            set
            {
                // Passes the current thickness and rule IDs explicitly, so neither the 0 nor the
                // -1 sentinel is used.
                SetTechnologyParameter(ParameterName, value, Thickness.IDTHICKNESS, (short)CurrentRuleTechnology.Rule.IDRule);
            }
        }
        /// <summary>
        /// Récupère le paramètre sous forme de string
        /// </summary>
        public string GetParameter(string Name, string AlternateName = null, string DefaultValue = null, System.IO.StreamWriter sw = null)
        {
            // All overloads read through the current rule's machine, keyed by this thickness and
            // rule. A null anywhere along that chain throws.
            return CurrentRuleTechnology.CurrentMaterialParameters.CurrentMachine.GetTechnologyParameter(Name, Thickness.IDTHICKNESS, CurrentRuleTechnology.Rule.IDRule, AlternateName, DefaultValue, sw);
        }
        /// <summary>
        /// Récupère le paramètre sous forme d'entier
        /// </summary>
        public int GetParameter(string Name, string AlternateName = null, int DefaultValue = 0, System.IO.StreamWriter sw = null)
        {
            return CurrentRuleTechnology.CurrentMaterialParameters.CurrentMachine.GetTechnologyParameterAsInt(Name, Thickness.IDTHICKNESS, CurrentRuleTechnology.Rule.IDRule, AlternateName, DefaultValue, sw);
        }
        /// <summary>
        /// Récupère le paramètre sous forme de double
        /// </summary>
        public double GetParameter(string Name, string AlternateName = null, double DefaultValue = 0, System.IO.StreamWriter sw = null)
        {
            return CurrentRuleTechnology.CurrentMaterialParameters.CurrentMachine.GetTechnologyParameterAsDouble(Name, Thickness.IDTHICKNESS, CurrentRuleTechnology.Rule.IDRule, AlternateName, DefaultValue, sw);
        }
        /// <summary>
        /// Récupère le paramètre sous forme de booléen
        /// </summary>
        public bool GetParameter(string Name, string AlternateName = null, bool DefaultValue = false, System.IO.StreamWriter sw = null)
        {
            return CurrentRuleTechnology.CurrentMaterialParameters.CurrentMachine.GetTechnologyParameterAsBool(Name, Thickness.IDTHICKNESS, CurrentRuleTechnology.Rule.IDRule, AlternateName, DefaultValue, sw);
        }
        /// <summary>
        /// Sauve un paramètre de technologie
        /// </summary>
        /// <param name="Name">Nom du paramètre</param>
        /// <param name="Value">Valeur</param>
        /// <param name="IDThickness">ID de l'épaisseur</param>
        /// <param name="IDRule">ID de la règle de découpe. !!!! ! si zero, c'est le des valeurs par défaut</param>
        /// <returns>True en cas de réussite sinon false</returns>
        public bool SetTechnologyParameter(string Name, object Value, int IDThickness = 0, short IDRule = -1, object DefaultValue = null)
        {
            // 0 stands for the current thickness and -1 for the current rule. For example,
            // SetTechnologyParameter("X", v) writes for this thickness and rule, while IDRule = 0
            // is passed on as rule 0 as it stands.
            int idt = IDThickness == 0 ? Thickness.IDTHICKNESS : IDThickness;
            int idr = IDRule == -1 ? CurrentRuleTechnology.Rule.IDRule : IDRule;
            return CurrentRuleTechnology.CurrentMaterialParameters.CurrentMachine.SetTechnologyParameter(Name, Value, (int)idt, (short)idr, DefaultValue);
        }
        #endregion
    }


}
