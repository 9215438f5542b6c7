/*
 * Sorts a part name into a localized category name (the model) and a standard or size string (the
 * type) by matching whole-word keywords against the lower-cased name. DetectModelType tries fixed
 * category keyword lists in a fixed order. DetectModelTypeFromPartName walks a list of template
 * entries instead: entries with IdProductTemplate -1 use category matching, and the others match
 * by designation, where the longest match wins. Both lower-case the name and share
 * ContainsValidKeyWord, which checks word boundaries with StringProcess.IsValidSeparator, and
 * DetectStandard, which writes values such as "DIN 933" into the type.
 * GetUnfoldProductTemplateEntries builds placeholder entries for the categories that a reference
 * list lacks. No state is kept between calls.
 */
using System.Collections.Generic;
using ZalnoBex;
using DraleRix;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public static class PartDetectionUtilities
    {
        /// <summary>
        /// Both outputs start as null and stay null for a null PartName. Otherwise the model is the
        /// localized name of the first category that matches, and the type is the first standard
        /// found, if any.
        /// </summary>
        public static void DetectModelType(string PartName, out string ModelDetected, out string TypeDetected)
        {
            ModelDetected = null;
            TypeDetected = null;

            if (PartName != null)
            {
                // Every comparison below is case-sensitive, so lower-casing the name here is what
                // lets lower-case keywords match names typed in any case.
                string sPartNameLower = PartName.ToLower();

                // The order of the chain is the priority: a name that matches both the Screw and
                // the Nut keywords reports Screw, because each later test runs only while
                // ModelDetected is still null.
                ModelDetected = DetectTypeSub(sPartNameLower, PartDetection.Screw, LocalizationResources.PD_Screw);
                if (ModelDetected == null)
                {
                    ModelDetected = DetectTypeSub(sPartNameLower, PartDetection.Nut, LocalizationResources.PD_Nut);
                }

                if (ModelDetected == null)
                {
                    ModelDetected = DetectTypeSub(sPartNameLower, PartDetection.Washer, LocalizationResources.PD_Washer);
                }

                if (ModelDetected == null)
                {
                    ModelDetected = DetectTypeSub(sPartNameLower, PartDetection.Beam, LocalizationResources.PD_Beam);
                }

                if (ModelDetected == null)
                {
                    ModelDetected = DetectTypeSub(sPartNameLower, PartDetection.Weld, LocalizationResources.PD_Weld);
                }

                if (ModelDetected == null)
                {
                    ModelDetected = DetectTypeSub(sPartNameLower, PartDetection.Bolt, LocalizationResources.PD_Bolt);
                }

                if (ModelDetected == null)
                {
                    ModelDetected = DetectTypeSub(sPartNameLower, PartDetection.Spring, LocalizationResources.PD_Spring);
                }

                // DetectStandard runs even when no category matched, so a name that holds only a
                // standard still gets a type while the model stays null.
                string detectedModel = ModelDetected;
                string detectedType = TypeDetected;
                if (DetectStandard(sPartNameLower, ref detectedModel, ref detectedType))
                {
                    if (detectedModel != ModelDetected)
                    {
                        ModelDetected = detectedModel;
                    }

                    if (detectedType != TypeDetected)
                    {
                        TypeDetected = detectedType;
                    }
                }
            }

        }

        /// <summary>
        /// lModelEntries must not be null, and its order matters: the first entry with
        /// IdProductTemplate -1 whose category matches ends the scan. A model entry wins only by
        /// having a strictly longer designation than every earlier match.
        /// </summary>
        public static void DetectModelTypeFromPartName(string PartName, List<ProductTemplateEntry> lModelEntries, out string ModelDetected, out string TypeDetected)
        {
            ModelDetected = null;
            TypeDetected = null;


            //-----------------------------------------------------
            if (PartName != null)
            {
                string sPartNameLower = PartName.ToLower();

                // This list and the localized one below are paired by index. Reordering one
                // without the other would return the wrong localized name for a matched category.
                List<string> lPartDetectionTypesList = new List<string>()
                {
                    PartDetection.Screw.ToLower(),
                    PartDetection.Nut.ToLower(),
                    PartDetection.Washer.ToLower(),
                    PartDetection.Beam.ToLower(),
                    PartDetection.Weld.ToLower(),
                    PartDetection.Bolt.ToLower(),
                    PartDetection.Spring.ToLower()
                };

                List<string> lPartDetectionTypesLocList = new List<string>()
                {
                    LocalizationResources.PD_Screw,
                    LocalizationResources.PD_Nut,
                    LocalizationResources.PD_Washer,
                    LocalizationResources.PD_Beam,
                    LocalizationResources.PD_Weld,
                    LocalizationResources.PD_Bolt,
                    LocalizationResources.PD_Spring
                };

                //-----------------------------------------------------
                // Pour enregistrer le plus "grand" modèle détecté et respecter la règle des modèles avec un indice plus fort
                // On prend celui ou detected a le plus de charactères, par exemple si on a un 3x16 et un x, il faut prendre le 3x16
                int nOldDesignationLength = 0;

                // Declared outside the loop, so a value set while handling one entry is still
                // present when the next entry is examined.
                string sDetected = null;

                // Parcours de tous les modèles DB
                foreach (ProductTemplateEntry ptEnt in lModelEntries)
                {
                    // Cas des types => méthode du type DetectTypeSub
                    // -1 permet d'identifier les types aux modèles
                    if (ptEnt.IdProductTemplate == -1)
                    {
                        // The entry's designation is looked up as a plain substring of each
                        // category's keyword string. The first category that contains it supplies
                        // the keywords, which are then matched against the part name with word
                        // boundaries.
                        for (int i = 0; i < lPartDetectionTypesList.Count; i++)
                        {
                            if (lPartDetectionTypesList[i].Contains(ptEnt.Designation.ToLower()))
                            {
                                sDetected = DetectTypeSub(sPartNameLower, lPartDetectionTypesList[i], lPartDetectionTypesLocList[i]);
                                break;
                            }
                        }

                        // si le type n'as pas été détecté => entrée suivante
                        if (sDetected == null)
                            continue;

                        // On sauvegarde le modèle et le type détecté
                        ModelDetected = sDetected;

                        // Same standard detection as in DetectModelType. After it, the break
                        // leaves the entry loop, so no later entry can replace this result.
                        string detectedModel = ModelDetected;
                        string detectedType = TypeDetected;

                        // Detection des normes
                        if (DetectStandard(sPartNameLower, ref detectedModel, ref detectedType))
                        {
                            if (detectedModel != ModelDetected)
                            {
                                ModelDetected = detectedModel;
                            }

                            if (detectedType != TypeDetected)
                            {
                                TypeDetected = detectedType;
                            }
                        }

                        // Dans le cas du BoltandNut, on aurais pas le type détecté car
                        // l'ajout du boulon et de l'écrou se font simultanément => il faut attendre
                        // l'exécution de la méthode d'ajout de type du pour
                        break;
                    }
                    else
                    {

                        // This makes the longest designation win. If "x" matched first,
                        // nOldDesignationLength is 1 and "3x16" (length 4) is still tested. If
                        // "3x16" matched first, "x" is skipped. Two designations of equal length
                        // keep the earlier one.
                        if (string.IsNullOrEmpty(ptEnt.Designation) || ptEnt.Designation.Length <= nOldDesignationLength)
                        {
                            // ne pas prendre les modèles Unknown et ceux dont la taille de la désignation est inférieur au modèle trouvé précédemment
                            continue;
                        }

                        // Détection du modèle dans le nom de la pièce.
                        if (ContainsValidKeyWord(sPartNameLower, ptEnt.Designation.ToLower()))
                        {
                            sDetected = ptEnt.Designation;
                        }
                        else
                        {
                            sDetected = null;
                        }

                        if (sDetected != null)
                        {
                            ModelDetected = sDetected;

                            // The profile type is found by plain substring, with no boundary
                            // check. There is no break, so when several types occur in the name,
                            // the last matching profile in the list wins.
                            foreach (ProductProfileEntry productProfileEntry in ptEnt.ProductProfileEntries)
                            {
                                if (sPartNameLower.Contains(productProfileEntry.Type.ToLower()))
                                {
                                    TypeDetected = productProfileEntry.Type;
                                    // ne pas forcer le unbreak pour la détection des types pour les écrous et boulons
                                }
                            }

                            // Recorded only after a successful match, so designations that fail to
                            // match never raise the length threshold.
                            nOldDesignationLength = ptEnt.Designation.Length;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// sLocalizedPartName is only passed back as the result. Any non-null value therefore turns
        /// the caller's null test into a plain "some keyword matched" test.
        /// </summary>
        private static string DetectTypeSub(string sPartNameLower, string sPartDetectionType, string sLocalizedPartName)
        {
            // One category string holds several keywords separated by commas. Any one of them
            // matching as a whole word is enough.
            List<string> lsKeyWord = StringProcess.Parse(sPartDetectionType, ',');

            bool bContains = false;
            foreach (string sKeyWord in lsKeyWord)
            {
                if (ContainsValidKeyWord(sPartNameLower, sKeyWord))
                {
                    bContains = true;
                    break;
                }
            }

            if (bContains)
            {
                return sLocalizedPartName;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A hit counts only when the keyword starts at the beginning of the name or after a
        /// separator, and ends at the end of the name or before a separator. For example, "nut" in
        /// "nut" is valid because both ends are string bounds.
        /// </summary>
        private static bool ContainsValidKeyWord(string sPartNameLower, string sKeyWord)
        {
            // detect
            int i = sPartNameLower.IndexOf(sKeyWord);
            // Every occurrence is tried, so an early occurrence inside a longer word does not hide
            // a later standalone one.
            while (i > -1)
            {
                // check previous
                bool bIsValidVPrevious = false;
                if (i > 0)
                {
                    char cPrevious = sPartNameLower[i - 1];
                    if (StringProcess.IsValidSeparator(cPrevious))
                    {
                        bIsValidVPrevious = true;
                    }
                }
                else
                {
                    bIsValidVPrevious = true;
                }

                // check next
                if (bIsValidVPrevious)
                {
                    // j is the index just past the keyword. When j equals the length, the keyword
                    // ends the name and the right boundary is met.
                    int j = i + sKeyWord.Length;
                    if (j < sPartNameLower.Length)
                    {
                        char cNext = sPartNameLower[j];
                        if (StringProcess.IsValidSeparator(cNext))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }

                // Searching again from i + 1, not from the end of the match, also finds
                // overlapping occurrences.
                i = sPartNameLower.IndexOf(sKeyWord, i + 1);
            }

            return false;
        }

        /// <summary>
        /// The keywords are tried in list order, and only the first one that yields a standard
        /// writes sDetectedType. On false, both ref values are left exactly as passed in.
        /// </summary>
        private static bool DetectStandard(string sPartNameLower, ref string sDetectedModel, ref string sDetectedType)
        {
            List<string> lsKeyWord = new List<string>
            {
                "iso",
                "din",
                "m",
                "hm"
            };

            bool bContains = false;
            foreach (string sKeyWord in lsKeyWord)
            {
                string sFullStandard;
                if (ContainsValidStandard(sPartNameLower, sKeyWord, out sFullStandard))
                {
                    sDetectedType = sFullStandard;
                    bContains = true;
                    break;
                }
            }

            return bContains;
        }

        /// <summary>
        /// A keyword followed by a number becomes the upper-case keyword, a space and the number.
        /// For example, "din933" traces to "DIN 933" and "m12" to "M 12".
        /// </summary>
        private static bool ContainsValidStandard(string sPartNameLower, string sKeyWord, out string sFullStandard)
        {
            // détecte le mot clé et une valeur numéric à la suite
            // Cas particulié des m : m8x20 => m suivi de 8x20 => résultat M8x20
            // Cas particulié des m : le modèle contient un m => résultat M
            sFullStandard = null;

            // detect
            int i = sPartNameLower.IndexOf(sKeyWord);
            string sValueNextKeyWord = null;
            // The loop stops at the first occurrence that produces a standard. Occurrences without
            // a valid left boundary or without a following number are passed over.
            while (i > -1 && sFullStandard == null)
            {
                // check previous
                bool bIsValidVPrevious = false;
                if (i > 0)
                {
                    char cPrevious = sPartNameLower[i - 1];
                    if (StringProcess.IsValidSeparator(cPrevious))
                    {
                        bIsValidVPrevious = true;
                    }
                }
                else
                {
                    bIsValidVPrevious = true;
                }

                // check next value
                if (bIsValidVPrevious)
                {
                    int j = i + sKeyWord.Length;
                    if (j < sPartNameLower.Length)
                    {
                        // The value may come after separators, since StartWithNumberOrDim skips
                        // leading ones before it reads digits.
                        if (StartWithNumberOrDim(sPartNameLower.Substring(j), out sValueNextKeyWord))
                        {
                            // For the one-letter keyword "m", a value longer than two characters
                            // rejects the whole name at once, with no later occurrences tried.
                            // "m12" gives "M 12", but "m120" and "m8x20" both return false here.
                            if (sKeyWord.Length == 1 && sValueNextKeyWord.Length > 2)
                            {
                                // dans le cas d'un M il faut faire attention de ne pas prendre 73 ou 74 .... pour les normes DIN ou ISO, c'est une norme qui suit donc prendre ce qu'il y a derrière
                                return false;
                            }
                            sFullStandard = sKeyWord.ToUpper() + " " + sValueNextKeyWord;
                        }
                    }
                    else
                    {
                        // A keyword at the very end of the name counts alone only if it has more
                        // than one letter. A trailing "iso" gives "ISO", while a trailing "m"
                        // gives nothing.
                        if (sKeyWord.Length>1)
                            sFullStandard = sKeyWord.ToUpper();
                    }
                }

                i = sPartNameLower.IndexOf(sKeyWord, i + 1);
            }

            return sFullStandard != null;
        }

        /// <summary>
        /// The leading separators are skipped first. Then ASCII digits are collected, and an 'x' is
        /// accepted whenever some digit has already been collected. Reading stops at any other
        /// character. For example, "8x20 long" gives "8x20", and "x8" gives "".
        /// </summary>
        private static bool StartWithNumberOrDim(string sInput, out string sResult)
        {
            // est un entier suivi eventuellement d'une dimension 6x20
            sResult = "";
            int i = -1;
            int iLength = sInput.Length;

            bool bNotStarted = true;
            // i starts at -1, so the first pass tests index 0. After the loop, i is the first
            // non-separator index, or the length if there is none.
            while (bNotStarted && i < iLength)
            {
                i++;
                bNotStarted = i < iLength && StringProcess.IsValidSeparator(sInput[i]);
            }

            bool bFindEnd = true;
            bool bFoundDim = false;
            while (bFindEnd && i < iLength)
            {
                // 47 and 58 bracket the ASCII codes of '0' to '9', so only those ten characters
                // count as digits.
                if (sInput[i] > 47 && sInput[i] < 58)
                {
                    // int
                    sResult += sInput[i];
                }
                else
                {
                    // autre
                    if (!bFoundDim && sInput[i] == 'x' && sResult != "")
                    {
                        // dim
                        sResult += 'x';
                    }
                    else
                    {
                        break;
                    }
                }
                i++;
            }

            // True only when at least one digit was read. Input made only of separators leaves the
            // result empty.
            return sResult != "";

        }

        /// <summary>
        /// Returns one new entry, built from the localized name and "-", for each category whose
        /// keywords match no designation in lRef. If every category is present, the result is
        /// empty. Every designation in lRef must be non-null.
        /// </summary>
        public static List<ProductTemplateEntry> GetUnfoldProductTemplateEntries(List<ProductTemplateEntry> lRef)
        {
            List<ProductTemplateEntry> lpte = new List<ProductTemplateEntry>();


            List<string> lPartDetectionTypesList = new List<string>()
            {
                    PartDetection.Screw,
                    PartDetection.Nut,
                    PartDetection.Washer,
                    PartDetection.Beam,
                    PartDetection.Weld,
                    PartDetection.Bolt,
                    PartDetection.Spring
            };

            List<string> lPartDetectionTypesLocList = new List<string>()
            {
                    LocalizationResources.PD_Screw,
                    LocalizationResources.PD_Nut,
                    LocalizationResources.PD_Washer,
                    LocalizationResources.PD_Beam,
                    LocalizationResources.PD_Weld,
                    LocalizationResources.PD_Bolt,
                    LocalizationResources.PD_Spring
            };

            // type_nbr follows the position in lPartDetectionTypesList, so it picks the matching
            // localized name. Both lists must stay in the same order.
            int type_nbr = -1;

            foreach (var detection_type in lPartDetectionTypesList)
            {
                type_nbr++;
                string type_detected = null;
                foreach (ProductTemplateEntry pte in lRef)
                {
                    // An empty string is passed as the localized name only so that a match returns
                    // non-null. The designation is lower-cased, but the category keywords are used
                    // as they are.
                    if (DetectTypeSub(pte.Designation.ToLower(), detection_type, "") != null)
                    {
                        type_detected = detection_type;
                        break;
                    }
                }

                if (type_detected == null)
                {
                    // This is added only after the whole of lRef has been searched without a hit
                    // for this category.
                    lpte.Add(new ProductTemplateEntry(lPartDetectionTypesLocList[type_nbr], "-"));
                }
            }

            return lpte;
        }
    }
}
