using System;

namespace UnfoldSettings
{
    /// <summary>
    /// Unfolding parameters for one part; defaults assume a 10 thickness with the interior radius
    /// at 0 until Ep is set.
    /// </summary>
    public class Settings
    {
        public int iMaterialType;                           //Type de métal associé à l'ensemble à déplier
        public string sMaterialType;
        public string sMaterialTone;                        //Choix de teinte pour laquelle il y a eu un coefficient de pliage appris
        public double dMaterialToneCoeff;                   //Coefficient d'apprentissage pour la teinte choisie pour ce metal
        public Boolean bCornerAdjustment;                   //Ce dépliage créé-t-il des congés ? Auquel cas, alors pas de trou.
        public double overlap;                              //Recouvrement entre deux faces
        public double dCornerAdjustmentRadius;              //Rayon de congé dans les angles découpés dans le dépliage
        public int typpli;                                  //Type de pliage, 0 ou 1 (kfactor associé)
        public double dNotchWidth;                           //Largeur de l'entaille
        public double dNotchDepth;                           //Profondeur de l'entaille
        public int cota_ob;                                 //Trait pour le pliage intérieur, converti en long
        public int cota_ai;                                 //Trait pour le pliage extérieur, converti en long
        public double dInteriorRadius;                      //Rayon intérieur : si pliage 0, doit être égal à epaisseur * coeff
        private double _ep;                                  //Epaisseur. Comme le rayon intérieur dépend de l'epaisseur, prendre un recalcul
        public double KFactor;                              //Ki
        public int iCota_startFace;                         //Trait pour la face de départ, converti en long
        public int iCota_endFace0;                          //Trait pour les faces de rang 0, converti en long
        public int iCota_endFace1;                          //Trait pour les faces de rang 1, converti en long
        public int iCota_endFace2;                          //Trait pour les faces de rang 2, converti en long
        public int iForceValues;                            //Forcer la valeur de dépliage, ignorer les valeurs du driver
        public double dBordMini;                             //Dimension pour l'affichage du rectangle

        /// <summary>
        /// Setting the thickness also resets the interior radius to the same value and raises
        /// dBordMini from its default 100 to 200, overwriting any earlier values.
        /// </summary>
        public double Ep
        {
            get { return _ep; }
            set
            {
                _ep = value;
                dInteriorRadius = _ep;
                dBordMini = 200;
            }
        }

        public Settings()
        {
            iMaterialType = 1;      //1 : aluminium, 2 : acier
            sMaterialType = "";
            sMaterialTone = "";
            // -1 marks no learned tone coefficient yet.
            dMaterialToneCoeff = -1;
            bCornerAdjustment = false;
            overlap = 0;
            dCornerAdjustmentRadius = 0;
            // -1 means no bend type chosen; valid values are 0 or 1.
            typpli = -1;
            dNotchWidth = 0;
            dNotchDepth = 0;
            // The -1 stroke values mean not set; the comments give the value each one is later
            // derived from.
            cota_ob = -1;           //Ep + kfactor
            cota_ai = -1;           //Ep
            dInteriorRadius = 0;
            _ep = 10;
            KFactor = 0;
            iCota_startFace = -1;   //Epaisseur
            iCota_endFace0 = -1;    //Epaisseur + kfactor
            iCota_endFace1 = -1;    //2 * Epaisseur
            iCota_endFace2 = -1;    //Dimension mini de texte dans AddUnfoldFaceDimension
            iForceValues = 0;       //Force values pass as param instead of value trom the dimension driver
            dBordMini = 100;
        }
    }
}
