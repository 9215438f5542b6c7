/*
 * Reads and writes machine-part records, meaning the PART table plus its PART_PICTURE, PART_FIELDS
 * and PART_GEOMETRY side rows, through Dapper on connections obtained from DBContext. The read
 * methods join PART to the material, material type, thickness, machine, picture, field, customer
 * and operator tables. They then set each part's RULENAME from pRULE rows through
 * MachineRepository.GetRuleCode, using the default PFLanguage setting. The write methods take an
 * optional DbTransaction, and UpdatePART, CopyPartToPart and RemovePart open their own when none
 * is given. CreatePartCopy chains InsertPART, CopyPartToPart, GetPart and UpdatePART in one
 * transaction, and GetNextColorPart keeps a cycling colour counter under the DBINFO key
 * LastColorPart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CAMData.Data;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Data;
using System.Data.Common;
using CAMData.Data.DBManagement;
using CopyExtension;
using IxreZa;

namespace CAMDBMgt.DataRepository
{
    /// <summary>
    /// Holds no state. Each method gets a context from DBContext.GetDBContext inside a using block
    /// and disposes it before returning, so any result handed back has already been materialised;
    /// Dapper's Query buffers rows into a list by default.
    /// </summary>
    public class PartRepository
    {

        /// <summary>
        /// Reloads the given in-memory parts with one query and copies the fresh values into the
        /// same objects through UpdateFrom, so references held elsewhere see the new data. Rows are
        /// matched back by IDPart. A listed part whose row no longer exists is left untouched, and
        /// no items are added to or removed from the list.
        /// </summary>
        public void RefreshPartsList(IList<TPart> ListToRefresh)
        {
            // Builds the id list for the IN clause. For example, parts 5, 9 and 12 give "5,9,12,"
            // and the trailing comma is cut below.
            String StringIdPartsToRefresh = "";
            foreach (var part in ListToRefresh)
            {
                StringIdPartsToRefresh = StringIdPartsToRefresh + part.IDPart + ",";
            }
            // Drops the trailing comma. With an empty list the string is empty, so Substring(0,
            // -1) throws ArgumentOutOfRangeException before any query runs; callers must pass at
            // least one part.
            StringIdPartsToRefresh = StringIdPartsToRefresh.Substring(0, StringIdPartsToRefresh.Length - 1);

            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                // Opening the connection here keeps it open across both queries, because Dapper
                // only opens and closes a connection itself when it finds it closed.
                dbcontext.CNX.Open();

                // Loads every rule row once. GetRuleCode then searches this in-memory list for
                // each refreshed part instead of querying once per part.
                var ListRules = dbcontext.CNX.Query<TRule>("Select * from pRULE order by IdMachine, IdRule, languageCode, RuleCode").ToList();

                // Aliases such as MATERIAL, MACHINENAME and PictureBA let Dapper map the joined
                // lookup values onto TPart members by name. The bracketing around each LEFT OUTER
                // JOIN is the nesting that Access (Jet/ACE) SQL needs for more than one join.
                String SqlCommand =
            @"Select P.SHAPE," +

            @"P.CCPU," +
            @"P.CHECKMATPROVIDED," +
            @"P.COLOR," +
            @"P.COMMONCUTIDPART," +
            @"P.CUTTED," +

            @"P.CUTTINGCTRNB," +
            @"P.CUTTINGLENGTH," +
            @"P.DESCRIPTION," +
            @"P.FILEDATE," +
            @"P.FILLINGPART," +
            @"P.GHOST," +
            @"P.IDCUSTOMER," +
            @"P.ALLOWROTATION," +
            @"P.ALLOWMARKINGAUTO," +
            @"P.ALLOWAUTOFILLET," +
            @"P.ANGLES," +

            @"P.IDMACHINE," +
            @"P.IDMATERIAL," +
            @"P.IDMATERIALTYPE," +
            @"P.IDOPERATOR," +
            @"P.IDPART," +
            @"P.IDRULE," +
            @"P.IDTHICKNESS," +
            @"P.LASTUSEDATE," +
            @"P.MANUFACTURINGTIME," +
            @"P.NAME," +
            @"P.OUTERRECTANGLEX," +
            @"P.OUTERRECTANGLEY," +
            @"P.TAG," +
            @"P.OUTERRECTANGLEANGLE," +
            @"P.PARTDATE," +
            @"P.PARTHEIGHT," +
            @"P.PARTWIDTH," +
            @"P.PFILE," +
            @"P.SURFACE," +
            @"P.SYMETRY," +
            @"P.TONEST," +
            @"P.WEIGHT," +

            @"M.TYPE as MATERIAL ," +
            @"MT.CODE as MATERIALTYPE ," +
            @"T.Thickness as THICKNESS ," +
            @"MA.Name as MACHINENAME," +
            @"PPic.Picture as PictureBA," +
            @"PF.Field1," +
            @"PF.Field2," +
            @"PF.Field3," +
            @"PF.Field4," +
            @"PF.Field5," +
            @"PF.Field6," +
            @"C.CUSTOMER AS CUSTOMER " +


             @" FROM ((((((((" +
            @" PART P" +
             @" LEFT OUTER JOIN MATERIAL M ON M.IDMaterial = P.IDMaterial)" +
             @" LEFT OUTER JOIN MATERIAL_TYPE MT ON MT.IDMaterialType = P.IDMaterialType)" +
             @" LEFT OUTER JOIN THICKNESS T ON T.IDThickness = P.IDThickness)" +
             @" LEFT OUTER JOIN MACHINE MA ON MA.IDMachine = P.IDMachine)" +
             @" LEFT OUTER JOIN PART_PICTURE PPic ON PPic.IDPart = P.IDPart)" +
             @" LEFT OUTER JOIN PART_FIELDS PF ON PF.IdPart = P.IdPart)" +
             @" LEFT OUTER JOIN CUSTOMERS C ON C.IdCustomer = P.IdCustomer)" +
             @" LEFT OUTER JOIN OPERATOR OP ON OP.IdOperator = P.IdOperator)" +
             @" WHERE P.IdPart In (" + StringIdPartsToRefresh + @") " ;

                // Each returned row becomes a new TPart whose values are only used to update the
                // matching caller object.
                foreach (TPart part in dbcontext.CNX.Query<TPart>(SqlCommand))
                {
                    // When the list holds the same id twice, only the first matching object is
                    // updated.
                    TPart CurPart = ListToRefresh.Where(x => x.IDPart == part.IDPart).FirstOrDefault();
                    if (CurPart != null)
                    {
                        // A rule name is resolved only when both the machine and the rule ids are
                        // set and positive and a material id is set. Otherwise RULENAME keeps whatever the fresh row
                        // mapped, and UpdateFrom copies that over.
                        if (part.IDMACHINE != null && part.IDMACHINE > 0 && part.IDRULE != null && part.IDRULE > 0 && part.IDMATERIAL != null)
                            part.RULENAME = MachineRepository.GetRuleCode(ListRules, (int)part.IDMACHINE, (int)part.IDMATERIAL, (int)part.IDRULE, IxreZa.IxreZa.DefaultSettings.PFLanguage);
                        CurPart.UpdateFrom(part);
                    }
                }
            }


        }


        /// <summary>
        /// Returns the parts with Ghost = 0 and CommonCutIdPart = 0, most recent LastUseDate first.
        /// A non-null DateLimit keeps only parts used on or after that date. ChkQteSupA0 set to
        /// true keeps only parts with ToNest &gt; 0; null or false apply no quantity filter.
        /// </summary>
        public IEnumerable<TPart> GetParts(DateTime? DateLimit, bool? ChkQteSupA0)
        {

            IEnumerable<TPart> result = null;
            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                dbcontext.CNX.Open();

                // All rule rows are loaded once and reused for every part in the loop below.
                var ListRules = dbcontext.CNX.Query<TRule>("Select * from pRULE order by IdMachine, IdRule, languageCode, RuleCode").ToList();

                // The WHERE clause opens a parenthesis here that is only closed when ORDER BY is
                // appended, so the optional filters added below fall inside it.
                string SqlCommand =
            @"Select P.SHAPE," +

            @"P.CCPU," +
            @"P.CHECKMATPROVIDED," +
            @"P.COLOR," +
            @"P.COMMONCUTIDPART," +
            @"P.CUTTED," +

            @"P.CUTTINGCTRNB," +
            @"P.CUTTINGLENGTH," +
            @"P.DESCRIPTION," +
            @"P.FILEDATE," +
            @"P.FILLINGPART," +
            @"P.GHOST," +
            @"P.IDCUSTOMER," +
            @"P.ALLOWROTATION," +
    
            @"P.IDMACHINE," +
            @"P.IDMATERIAL," +
            @"P.IDMATERIALTYPE," +
            @"P.IDOPERATOR," +
            @"P.IDPART," +
            @"P.IDRULE," +
            @"P.IDTHICKNESS," +
            @"P.LASTUSEDATE," +
            @"P.MANUFACTURINGTIME," +
            @"P.NAME," +
            @"P.OUTERRECTANGLEX," +
            @"P.OUTERRECTANGLEY," +
            @"P.TAG," +
            @"P.OUTERRECTANGLEANGLE," +
            @"P.PARTDATE," +
            @"P.PARTHEIGHT," +
            @"P.PARTWIDTH," +
            @"P.PFILE," +
            @"P.SURFACE," +
            @"P.SYMETRY," +
            @"P.TONEST," +
            @"P.WEIGHT," +

            @"M.TYPE as MATERIAL ," +
            @"MT.CODE as MATERIALTYPE ," +
            @"T.Thickness as THICKNESS," +
            @"MA.Name as MACHINENAME," +
            @"PPic.Picture as PictureBA," +
            @"PF.Field1," +
            @"PF.Field2," +
            @"PF.Field3," +
            @"PF.Field4," +
            @"PF.Field5," +
            @"PF.Field6," +
            @"C.CUSTOMER AS CUSTOMER " +

             @" FROM ((((((((" +
            @" PART P" +
             @" LEFT OUTER JOIN MATERIAL M ON M.IDMaterial = P.IDMaterial)" +
             @" LEFT OUTER JOIN MATERIAL_TYPE MT ON MT.IDMaterialType = P.IDMaterialType)" +
             @" LEFT OUTER JOIN THICKNESS T ON T.IDThickness = P.IDThickness)" +
             @" LEFT OUTER JOIN MACHINE MA ON MA.IDMachine = P.IDMachine)" +
             @" LEFT OUTER JOIN PART_PICTURE PPic ON PPic.IDPart = P.IDPart)" +
             @" LEFT OUTER JOIN PART_FIELDS PF ON PF.IdPart = P.IdPart)" +
             @" LEFT OUTER JOIN CUSTOMERS C ON C.IdCustomer = P.IdCustomer)" +
             @" LEFT OUTER JOIN OPERATOR OP ON OP.IdOperator = P.IdOperator)" +
             @" WHERE " +
             @" ( P.CommonCutIdPart = 0 And P.Ghost = 0 " ;

                if (DateLimit != null)
                {
                    // The date goes in as a parameter, so its text form does not depend on the
                    // provider or the culture.
                    SqlCommand += " And P.LastUseDate >= @Limit";
                }

                // Comparing with true makes a null ChkQteSupA0 behave like false.
                if (ChkQteSupA0 == true)
                {
                    SqlCommand += " And P.ToNest > 0 ";
                }

                // With both filters the tail of the SQL reads "P.Ghost = 0  And P.LastUseDate >=
                // @Limit And P.ToNest > 0 ) Order by P.LastUseDate Desc".
                SqlCommand += ") Order by P.LastUseDate Desc";

                if (DateLimit != null)
                {
                    // Dapper reads an ExpandoObject as a name/value dictionary, giving one
                    // parameter named Limit. The cast to object below keeps the call statically
                    // bound, because extension methods such as Query are not found when an
                    // argument is dynamic.
                    dynamic param = new System.Dynamic.ExpandoObject();
                    param.Limit = DateLimit;
                    result = dbcontext.CNX.Query<TPart>(SqlCommand, (object)param);
                }
                else
                {
                    result = dbcontext.CNX.Query<TPart>(SqlCommand);
                }

                // On a nullable int, "> 0" is false for null, so parts without a machine or rule
                // are skipped. Parts without a material id are skipped as well.
                foreach (var p in result.Where(x => x.IDMACHINE > 0 && x.IDRULE > 0 && x.IDMATERIAL != null))
                {
                    // Setting RULENAME here changes the objects the caller receives, because the
                    // buffered Query result is a list that holds these same instances.
                    p.RULENAME = MachineRepository.GetRuleCode(ListRules, (int)p.IDMACHINE, p.IDMATERIAL.Value, p.IDRULE.Value, IxreZa.IxreZa.DefaultSettings.PFLanguage);
                }


            }


            // The sequence is still readable after the context is disposed because it was buffered
            // while the connection was open.
            return result;
        }

        /// <summary>
        /// Returns the distinct ids of parts whose CommonCutIDPart equals IDPart, or an empty
        /// sequence when there are none. A passed transaction is handed to the command, so it has
        /// to belong to the same connection this context uses.
        /// </summary>
        public IEnumerable<int> GetDependentCommonCuts(int IDPart, DbTransaction Transaction = null)
        {
            IEnumerable<int> result = null;
            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                String SqlCommand = "Select distinct IDPart from Part WHERE CommonCutIDPart = @IDPART ";

                result = dbcontext.CNX.Query<int>(SqlCommand, new { IDPART = IDPart }, Transaction);
            }

            return result;
        }

        /// <summary>
        /// Returns the distinct ids of every part whose name matches exactly, ghost parts included.
        /// Names are not unique here, so several ids can come back.
        /// </summary>
        public IEnumerable<int> GetPartsNamedAs(string PartName, DbTransaction Transaction = null)
        {
            IEnumerable<int> result = null;
            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                String SqlCommand = "Select distinct IDPart from Part WHERE NAME = @NAME ";

                result = dbcontext.CNX.Query<int>(SqlCommand, new { NAME = PartName }, Transaction);
            }

            return result;
        }


        /// <summary>
        /// Returns PartName itself when no part has that name; otherwise it returns the first free
        /// PartName_n, counting n from 1. Example: with BRACKET, BRACKET_1 and BRACKET_2 present, i
        /// takes the values 1, 2 and 3, and BRACKET_3 is returned. PartExists also counts ghost
        /// parts, but the candidate query excludes them, so a suffixed name used only by a ghost
        /// part can be handed out again.
        /// </summary>
        public string GetAlternatePartName(string PartName, DbTransaction Transaction = null)
        {
            string result = PartName;
            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                // The {0} slot is filled with "%" for the LIKE filter and then with 1, 2, 3 and so
                // on for each candidate name.
                string SearchNamePattern = PartName + "_{0}";
                string SqlCommand = "Select NAME from Part WHERE NAME Like @NAME_PATTERN And Ghost = 0 Order by IDPart";
                if (PartExists(PartName, Transaction))
                {
                    // The LIKE pattern only narrows the rows fetched. The loop compares each
                    // candidate for exact equality, so extra names the pattern happens to match do
                    // not change the result.
                    IEnumerable<string> result_check = dbcontext.CNX.Query<string>(SqlCommand, new { NAME_PATTERN = String.Format(SearchNamePattern, "%") }, Transaction);

                    int i = 0;
                    bool SearchNameExist = true;
                    // Stops at the first i whose name is absent from the fetched list, which has a
                    // finite number of names.
                    while (SearchNameExist)
                    {
                        SearchNameExist = false;
                        i++;
                        string searchName = string.Format(SearchNamePattern, i);
                        SearchNameExist = result_check.Any(x => x == searchName);
                        if (!SearchNameExist)
                        {
                            result = searchName; ;
                        }

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True when at least one PART row, ghost or not, has exactly this name. A result with no
        /// rows would make FirstOrDefault return 0, which reads as false.
        /// </summary>
        public bool PartExists(string PartName, DbTransaction Transaction = null)
        {
            bool PartExist = false;
            using (DBContext dbcontext = DBContext.GetDBContext())
            {

                String SqlCommand = "Select Count(*) from Part WHERE NAME = @NAME";

                PartExist = dbcontext.CNX.Query<int>(SqlCommand, new { NAME = PartName }, Transaction).FirstOrDefault() > 0;

            }

            return PartExist;
        }

        /// <summary>
        /// Loads one part by name together with its joined lookup values, or returns null when no
        /// row matches. With several parts of that name, the first row returned wins, in whatever
        /// order the database delivers, since there is no ORDER BY. After loading it calls
        /// FixRotation, resolves RULENAME and reloads the static field labels.
        /// </summary>
        public TPart GetPart(string PartName, DbTransaction Transaction = null)
        {
            using (DBContext dbcontext = DBContext.GetDBContext())
            {

                // This SELECT adds columns the list queries leave out, such as COMMONCUTPARTQTY,
                // HOLESURFACE, QUALITY, the CTRNB counters and OP.NAME as OPERATOR.
                String SqlCommand =
           @"Select " +

           @" P.CHECKMATPROVIDED," +
           @" P.COLOR," +
           @" P.COMMONCUTIDPART," +
           @" P.COMMONCUTPARTQTY," +
           @" P.CUTTED," +

           @" P.CUTTINGCTRNB," +
           @" P.CUTTINGLENGTH," +

           @" P.DELETEAFTERNESTING," +
           @" P.EVT600CTRNB," +
           @" P.EVT610CTRNB," +
           @" P.FILLINGPART," +
           @" P.GHOST," +
           @" P.HOLESURFACE," +
           @" P.MARKINGCTRNB," +

           @" P.OUTERRECTANGLEANGLE," +


           @" P.NESTOPTIM," +

           @" P.PARTHEIGHT," +
           @" P.PARTWIDTH," +

           @" P.QUALITY," +

           @" P.REALLYCUTTED," +

           @" P.SHAPE," +
           @" P.TAG," +
           @" P.THICKNESS," +

           @" P.WEIGHT," +
           @" P.ANGLEMODE," +
           @" P.YR," +
           @" P.MT," +
           @" P.ALLOWROTATION," +
           @" P.ANGLES," +
           @" P.ALLOWMARKINGAUTO," +
           @" P.ALLOWAUTOFILLET," +

           @" P.FILEDATE," + 
           
           @" P.SHAPE," +
           @" P.CCPU," +
           @" P.CHECKMATPROVIDED," +
           @" P.COLOR," +
           @" P.COMMONCUTIDPART," +
           @" P.CUTTED," +

           @" P.CUTTINGCTRNB," +
           @" P.CUTTINGLENGTH," +
           @" P.DESCRIPTION," +
           @" P.FILEDATE," +
           @" P.FILLINGPART," +
           @" P.GHOST," +
           @" P.IDCUSTOMER," +

           @" P.IDMACHINE," +
           @" P.IDMATERIAL," +
           @" P.IDMATERIALTYPE," +
           @" P.IDOPERATOR," +
           @" P.IDPART," +
           @" P.IDRULE," +
           @" P.IDTHICKNESS," +
           @" P.LASTUSEDATE," +
           @" P.MANUFACTURINGTIME," +
           @" P.NAME," +
           @" P.OUTERRECTANGLEX," +
           @" P.OUTERRECTANGLEY," +

           @" P.PARTDATE," +

           @" P.PFILE," +
           @" P.SURFACE," +
           @" P.SYMETRY," +
           @" P.TONEST," +

           @" P.WEIGHT," +

           @" M.TYPE as MATERIAL ," +
           @" MT.CODE as MATERIALTYPE ," +
           @" T.Thickness as THICKNESS ," +
           @" MA.Name as MACHINENAME," +
           @" PPic.Picture as PictureBA ,  " +
           @" PF.Field1," +
           @" PF.Field2," +
           @" PF.Field3," +
           @" PF.Field4," +
           @" PF.Field5," +
           @" PF.Field6," +
           @" C.CUSTOMER AS CUSTOMER," +
           @" OP.NAME as OPERATOR " +

        @" FROM ((((((((" +
        @" PART P" +
         @" LEFT OUTER JOIN MATERIAL M ON M.IDMaterial = P.IDMaterial)" +
         @" LEFT OUTER JOIN MATERIAL_TYPE MT ON MT.IDMaterialType = P.IDMaterialType)" +
         @" LEFT OUTER JOIN THICKNESS T ON T.IDThickness = P.IDThickness)" +
         @" LEFT OUTER JOIN MACHINE MA ON MA.IDMachine = P.IDMachine)" +
         @" LEFT OUTER JOIN PART_PICTURE PPic ON PPic.IDPart = P.IDPart)" +
         @" LEFT OUTER JOIN PART_FIELDS PF ON PF.IdPart = P.IdPart)" +
         @" LEFT OUTER JOIN CUSTOMERS C ON C.IdCustomer = P.IdCustomer)" +
         @" LEFT OUTER JOIN OPERATOR OP ON OP.IdOperator = P.IdOperator)" +

         @" WHERE P.NAME = @NAME ";

                // Running with the caller's transaction lets it find a part inserted but not yet
                // committed in that transaction.
                TPart part = dbcontext.CNX.Query<TPart>(SqlCommand, new { NAME = PartName }, Transaction).AsList().FirstOrDefault();

                if (part != null)
                {
                    // Runs only when a row was found; a null part skips both this call and the
                    // rule lookup.
                    part.FixRotation();
                    // Comparisons on nullable ids are false for null, so all three ids must be set
                    // and above zero. Unlike the list methods, only the pRULE rows for this
                    // machine, material and rule are fetched.
                    if (part.IDMATERIAL > 0 && part.IDMACHINE > 0  && part.IDRULE > 0 )
                    {
                        var ListRules = dbcontext.CNX.Query<TRule>("Select * from pRULE Where IDMachine = @IDMACHINE and IDMaterial = @IDMATERIAL and IDRULE = @IDRULE order by IdMachine, IdRule, languageCode, RuleCode", new { IDMACHINE = part.IDMACHINE, IDMATERIAL = part.IDMATERIAL, IDRULE = part.IDRULE }).ToList();
                        part.RULENAME = MachineRepository.GetRuleCode(ListRules, (int)part.IDMACHINE, (int)part.IDMATERIAL, (int)part.IDRULE, IxreZa.IxreZa.DefaultSettings.PFLanguage);
                    }
                }

                // Runs whether or not a part was found, so every GetPart call reloads the six
                // labels into TPart's static members.
                InitializeFieldNames(Transaction);

                return part;
            }
        }

        /// <summary>
        /// Works like the by-name overload but looks the part up by vPart.IDPart. vPart is not
        /// modified; a new TPart is returned, or null when the id has no row. CreatePartCopy uses
        /// this overload to reload the copy inside its own transaction.
        /// </summary>
        public TPart GetPart(TPart vPart, DbTransaction Transaction = null)
        {
            using (DBContext dbcontext = DBContext.GetDBContext())
            {

                // Same column list and joins as the by-name overload; only the WHERE clause
                // differs.
                String SqlCommand =
           @"Select " +

           "P.CHECKMATPROVIDED," +
           "P.COLOR," +
           "P.COMMONCUTIDPART," +
           "P.COMMONCUTPARTQTY," +
           "P.CUTTED," +

           @"P.CUTTINGCTRNB," +
           "P.CUTTINGLENGTH," +

           "P.DELETEAFTERNESTING," +
           "P.EVT600CTRNB," +
           "P.EVT610CTRNB," +
           "P.FILLINGPART," +
           "P.GHOST," +
           "P.HOLESURFACE," +
           "P.MARKINGCTRNB," +

           "P.OUTERRECTANGLEANGLE," +


           "P.NESTOPTIM," +

           "P.PARTHEIGHT," +
           "P.PARTWIDTH," +

           "P.QUALITY," +

           "P.REALLYCUTTED," +

           "P.SHAPE," +
           "P.TAG," +
           "P.THICKNESS," +

           "P.WEIGHT," +
           "P.ANGLEMODE," +
           "P.YR," +
           "P.MT," +
           "P.ALLOWROTATION," +
           "P.ANGLES," +
           "P.ALLOWMARKINGAUTO," +
           "P.ALLOWAUTOFILLET," +

           "P.FILEDATE," +

           "P.SHAPE," +
           "P.CCPU," +
           "P.CHECKMATPROVIDED," +
           "P.COLOR," +
           "P.COMMONCUTIDPART," +
           "P.CUTTED," +

           "P.CUTTINGCTRNB," +
           "P.CUTTINGLENGTH," +
           "P.DESCRIPTION," +
           "P.FILEDATE," +
           "P.FILLINGPART," +
           "P.GHOST," +
           "P.IDCUSTOMER," +

           "P.IDMACHINE," +
           "P.IDMATERIAL," +
           "P.IDMATERIALTYPE," +
           "P.IDOPERATOR," +
           "P.IDPART," +
           "P.IDRULE," +
           "P.IDTHICKNESS," +
           "P.LASTUSEDATE," +
           "P.MANUFACTURINGTIME," +
           "P.NAME," +
           "P.OUTERRECTANGLEX," +
           "P.OUTERRECTANGLEY," +

           "P.PARTDATE," +

           "P.PFILE," +
           "P.SURFACE," +
           "P.SYMETRY," +
           "P.TONEST," +

           "P.WEIGHT," +

           "M.TYPE as MATERIAL ," +
           "MT.CODE as MATERIALTYPE ," +
           "T.Thickness as THICKNESS ," +
           "MA.Name as MACHINENAME," +
           "PPic.Picture as PictureBA ,  " +
           "PF.Field1," +
           "PF.Field2," +
           "PF.Field3," +
           "PF.Field4," +
           "PF.Field5," +
           "PF.Field6," +
           "C.CUSTOMER AS CUSTOMER," +
           "OP.NAME as OPERATOR " +

        "FROM ((((((((" +
        " PART P" +
         " LEFT OUTER JOIN MATERIAL M ON M.IDMaterial = P.IDMaterial)" +
         " LEFT OUTER JOIN MATERIAL_TYPE MT ON MT.IDMaterialType = P.IDMaterialType)" +
         " LEFT OUTER JOIN THICKNESS T ON T.IDThickness = P.IDThickness)" +
         " LEFT OUTER JOIN MACHINE MA ON MA.IDMachine = P.IDMachine)" +
         " LEFT OUTER JOIN PART_PICTURE PPic ON PPic.IDPart = P.IDPart)" +
         " LEFT OUTER JOIN PART_FIELDS PF ON PF.IdPart = P.IdPart)" +
         " LEFT OUTER JOIN CUSTOMERS C ON C.IdCustomer = P.IdCustomer)" +
         " LEFT OUTER JOIN OPERATOR OP ON OP.IdOperator = P.IdOperator)" +

         " WHERE P.IdPart = @IDPART ";

                TPart part = dbcontext.CNX.Query<TPart>(SqlCommand, new { IDPART = vPart.IDPart }, Transaction).AsList().FirstOrDefault();

                if (part != null)
                {
                    part.FixRotation();
                    if (part.IDMATERIAL > 0 && part.IDMACHINE > 0 && part.IDRULE > 0)
                    {
                        var ListRules = dbcontext.CNX.Query<TRule>("Select * from pRULE Where IDMachine = @IDMACHINE and IDMaterial = @IDMATERIAL and IDRULE = @IDRULE order by IdMachine, IdRule, languageCode, RuleCode", new { IDMACHINE = part.IDMACHINE, IDMATERIAL = part.IDMATERIAL, IDRULE = part.IDRULE }).ToList();
                        part.RULENAME = MachineRepository.GetRuleCode(ListRules, (int)part.IDMACHINE, (int)part.IDMATERIAL, (int)part.IDRULE, IxreZa.IxreZa.DefaultSettings.PFLanguage);
                    }
                }

                InitializeFieldNames(Transaction);

                return part;
            }
        }

        /// <summary>
        /// Dapper.Contrib's Get loads the TPartGeometry entity whose key equals vPart.IDPart, or
        /// returns null when the part has no geometry row.
        /// </summary>
        public TPartGeometry GetPartGeometry(TPart vPart, DbTransaction Transaction = null)
        {
            TPartGeometry result = null;
            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                result = dbcontext.CNX.Get<TPartGeometry>(vPart.IDPart, Transaction);
            }
            return result;
        }

        /// <summary>
        /// Fills TPart's six static FieldName labels from the DBINFO keys PUFieldCpt1 to
        /// PUFieldCpt6, passing "Field1" to "Field6" as the second argument. Because the labels are
        /// static, every TPart shares them and the last call wins.
        /// </summary>
        public void InitializeFieldNames(DbTransaction Transaction = null)
        {
            GeneralRepository gen = new GeneralRepository();

            TPart.FieldName1 = gen.LoadFromDBINFO("PUFieldCpt1", "Field1", Transaction);
            TPart.FieldName2 = gen.LoadFromDBINFO("PUFieldCpt2", "Field2", Transaction);
            TPart.FieldName3 = gen.LoadFromDBINFO("PUFieldCpt3", "Field3", Transaction);
            TPart.FieldName4 = gen.LoadFromDBINFO("PUFieldCpt4", "Field4", Transaction);
            TPart.FieldName5 = gen.LoadFromDBINFO("PUFieldCpt5", "Field5", Transaction);
            TPart.FieldName6 = gen.LoadFromDBINFO("PUFieldCpt6", "Field6", Transaction);
        }

        // retourne la liste des Descriptions et Field déjà utilisé dans les parts
        public IEnumerable<string> CBInitDescriptionList(TPart Part, ref string oDescriptionString)
        {
            // Returns every distinct description that is not blank, sorted. oDescriptionString is
            // set to the part's own description, or, when no part is given, to the first
            // description in the list; that is null when the list is empty, since FirstOrDefault
            // yields null on an empty sequence. Descriptions made only of spaces are excluded by
            // the trim test.
            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                IEnumerable<string> ListDesc;
                ListDesc = dbcontext.CNX.Query<string>("Select distinct Description from Part where ltrim(rtrim(Description)) <>'' Order by Description");
                if (Part == null)
                {
                    if (ListDesc != null)
                    {
                        oDescriptionString = ListDesc.FirstOrDefault();
                    }
                    else
                    {
                        oDescriptionString = null;
                    }

                }
                else
                {
                    oDescriptionString = Part.DESCRIPTION;
                }

                return ListDesc;
            }
        }

        /// <summary>
        /// Works like CBInitDescriptionList for one PART_FIELDS column chosen by FieldID. It
        /// returns that column's distinct values that are not blank, sorted, and sets oFieldString
        /// either to the part's value or, when no part is given, to the first listed value.
        /// </summary>
        public IEnumerable<string> CBInitFieldList(string FieldID, TPart Part, ref string oFieldString)
        {
            // FieldID is pasted into the column name, so only digits are accepted; "3" reads
            // Field3. Null, empty or any text that is not all digits throws ArgumentException
            // before the query runs.
            if (String.IsNullOrEmpty(FieldID) || !FieldID.All(Char.IsDigit))
            {
                throw new ArgumentException("Invalid field id", "FieldID");
            }

            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                IEnumerable<string> ListField;
                ListField = dbcontext.CNX.Query<string>("Select distinct Field" + FieldID + " from Part_Fields where ltrim(rtrim(Field" + FieldID + ")) <>'' Order by Field" + FieldID);
                if (Part == null)
                {
                    if (ListField != null)
                    {
                        oFieldString = ListField.FirstOrDefault();
                    }
                    else
                    {
                        oFieldString = null;
                    }

                }
                else
                {
                    // With a part, only ids 1 to 6 pick a value. Any other digit string still runs
                    // the query but leaves oFieldString as the caller passed it.
                    if (FieldID == "1")
                    {
                        oFieldString = Part.FIELD1;
                    }
                    else if (FieldID == "2")
                    {
                        oFieldString = Part.FIELD2;
                    }
                    else if (FieldID == "3")
                    {
                        oFieldString = Part.FIELD3;
                    }
                    else if (FieldID == "4")
                    {
                        oFieldString = Part.FIELD4;
                    }
                    else if (FieldID == "5")
                    {
                        oFieldString = Part.FIELD5;
                    }
                    else if (FieldID == "6")
                    {
                        oFieldString = Part.FIELD6;
                    }
                }

                return ListField;
            }
        }


        /// <summary>
        /// Inserts the PART row first, because Dapper.Contrib's Insert returns the new identity
        /// that the picture, fields and geometry rows need as their IDPART. Each side row is
        /// written only when present. The new id is stored back into Part.IDPart and into the child
        /// objects. No transaction is opened here, so without a caller's transaction each insert
        /// stands on its own.
        /// </summary>
        public Int64 InsertPART(TPart Part, DbTransaction Transaction = null)
        {
            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                Int64 result = dbcontext.CNX.Insert(Part, Transaction);
                Part.IDPart = (int)result;

                if (Part.Picture != null)
                {
                    Part.Picture.IDPART = (int)result;
                    dbcontext.CNX.Insert(Part.Picture, Transaction);
                }

                if (Part.Fields != null)
                {
                    Part.Fields.IDPART = (int)result;
                    dbcontext.CNX.Insert(Part.Fields, Transaction);
                }

                if (Part.GeometryBlob != null)
                {
                    Part.GeometryBlob.IDPART = (int)result;
                    dbcontext.CNX.Insert(Part.GeometryBlob, Transaction);
                }

                return result;
            }
        }

        /// <summary>
        /// Writes the PART row and then, unless OnlyPartTable is true, upserts the picture, fields
        /// and geometry rows through SavePartPicture, SavePartFields and SavePartGeometry. Each
        /// later step runs only while result is still true, so the first false stops the chain.
        /// Returns true only when every step that ran succeeded.
        /// </summary>
        public bool UpdatePART(TPart Part, DbTransaction Transaction = null, Boolean OnlyPartTable = false)
        {

            using (DBContext dbcontext = DBContext.GetDBContext())
            {

                // Opened unless it is already open or busy, since BeginTransaction needs an open
                // connection.
                if (dbcontext.CNX.State != ConnectionState.Open && dbcontext.CNX.State != ConnectionState.Executing && dbcontext.CNX.State != ConnectionState.Fetching)
                    dbcontext.CNX.Open();

                bool result = false;

                // myTransaction is either the caller's transaction, which this method never
                // commits or disposes, or one it begins and owns.
                DbTransaction myTransaction = Transaction;

                if (myTransaction == null)
                {
                    myTransaction = dbcontext.CNX.BeginTransaction();
                }

                try
                {

                    // Dapper.Contrib's Update returns true when it changed at least one row, so an
                    // IDPart with no PART row yields false and skips every side table.
                    result = dbcontext.CNX.Update(Part, myTransaction);

                    if (Part.Picture != null && !OnlyPartTable && result)
                    {
                        // Child ids are overwritten from Part.IDPart so the side rows are saved
                        // under the parent's id whatever id they carried before.
                        Part.Picture.IDPART = Part.IDPart;
                        result = SavePartPicture(Part.Picture, myTransaction);
                    }

                    if (Part.Fields != null && !OnlyPartTable && result)
                    {
                        Part.Fields.IDPART = Part.IDPart;
                        result = SavePartFields(Part.Fields, myTransaction);
                    }

                    if (Part.GeometryBlob != null && !OnlyPartTable && result)
                    {
                        Part.GeometryBlob.IDPART = Part.IDPart;
                        result = SavePartGeometry(Part.GeometryBlob, myTransaction);
                    }

                    // An owned transaction is committed only on full success; when result is false
                    // it is disposed in finally without a commit. A caller's transaction is left
                    // for the caller to commit.
                    if (Transaction == null && myTransaction != null && result)
                    {
                        myTransaction.Commit();
                    }

                }

                catch (Exception ex)
                {
                    // Exceptions are not rethrown. Any transaction is rolled back here, including
                    // one passed in by the caller, and the method returns false.
                    result = false;
                    if (myTransaction != null)
                        myTransaction.Rollback();
                }
                finally
                {
                    if (Transaction == null && myTransaction != null)
                    {
                        myTransaction.Dispose();
                        myTransaction = null;
                    }
                }

                return result;
            }

        }

        /// <summary>
        /// Clones FromPart into a new PART row inside one owned transaction and returns the new id,
        /// or null when the copy or the name or colour update fails. Only FromPart.IDPart is used,
        /// because CopyPartToPart rereads the source rows from the database; edits to FromPart that
        /// were never saved are not copied.
        /// </summary>
        public int? CreatePartCopy(TPart FromPart, String NewPartName = null, Boolean UseNewColor = false)
        {
            int? result = null;
            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                if (dbcontext.CNX.State != ConnectionState.Open && dbcontext.CNX.State != ConnectionState.Executing && dbcontext.CNX.State != ConnectionState.Fetching)
                    dbcontext.CNX.Open();

                using (DbTransaction mytransaction = dbcontext.CNX.BeginTransaction())
                {
                    //Cré 1 part avec les méta info La mais les Geometry,Picture et Field sont vide
                    //on Utilise le trasnaction en cours pour etre certain que rien au milieu d'un transac est jamais sav 
                    TPart nPart = new TPart();
                    // The placeholder name lasts only until CopyPartToPart overwrites this row
                    // with the source's PART values, name included. NewPartName, when given, then
                    // replaces the copied name.
                    nPart.NAME = "NEW_PART_TMP";
                    // InsertPART sets nPart.IDPart, which CopyPartToPart then uses as the target
                    // id.
                    InsertPART(nPart, mytransaction);
                    if (CopyPartToPart(FromPart, nPart, mytransaction))
                    {
                        // Reloading gives nPart every copied column. Without it, UpdatePART would
                        // write the mostly empty placeholder object back over the copied values.
                        nPart = GetPart(nPart, mytransaction); //Refresh
                        Boolean NeedUpdate = false;
                        if (!String.IsNullOrEmpty(NewPartName))
                        {
                            nPart.NAME = NewPartName;
                            NeedUpdate = true;
                        }

                        if (UseNewColor)
                        {
                            // The transaction is passed on to GetNextColorPart, which saves the
                            // advanced colour counter with it, so the counter change commits or is
                            // discarded together with the copy.
                            nPart.COLOR = (short)GetNextColorPart(48, mytransaction);
                            NeedUpdate = true;
                        }

                        if (NeedUpdate)
                        {
                            // OnlyPartTable is true because picture, fields and geometry were
                            // already copied. On failure the method returns null without
                            // committing, and leaving the using block disposes the transaction.
                            if (!UpdatePART(nPart, mytransaction, true))
                                return result;
                        }
                        result = (int)nPart.IDPart;
                        mytransaction.Commit();
                    }
                    else
                    {
                        mytransaction.Rollback();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Overwrites ToPart's database rows with FromPart's. Picture, geometry and fields are each
        /// updated when the target already has a row and inserted otherwise, and then the PART row
        /// is copied. Only the two IDPart values are read from the arguments. Returns true only
        /// when the final PART update ran. A source with no picture, geometry or fields row leaves
        /// the target's existing row as it was.
        /// </summary>
        public bool CopyPartToPart(TPart FromPart, TPart ToPart, DbTransaction Transaction = null)
        {
            bool result = false;
            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                if (dbcontext.CNX.State != ConnectionState.Open && dbcontext.CNX.State != ConnectionState.Executing && dbcontext.CNX.State != ConnectionState.Fetching)
                    dbcontext.CNX.Open();

                // With no caller transaction one is begun here, and each branch below that ends
                // the method rolls it back or commits it.
                DbTransaction myTransaction = Transaction != null ? Transaction : dbcontext.CNX.BeginTransaction();

                // ExecuteScalar<bool> converts the count to bool, so any count above 0 reads as
                // true.
                if (dbcontext.CNX.ExecuteScalar<bool>("select count(1) from PART_PICTURE Where IDPart = @IDSource", new { IDSource = FromPart.IDPart }, myTransaction))
                {
                    if (dbcontext.CNX.ExecuteScalar<bool>("select count(1) from PART_PICTURE Where IDPart = @IDTarget", new { IDTarget = ToPart.IDPart }, myTransaction))
                    {
                        // In a 64-bit process on an OleDbConnection, the ?name? form is used.
                        // Dapper rewrites each ?name? into a positional ? and adds the values in
                        // that order, matching OLE DB's positional parameters.
                        if (Environment.Is64BitProcess && dbcontext.CNX is System.Data.OleDb.OleDbConnection)
                        {
                            dbcontext.CNX.Execute("Update PART_PICTURE SET Picture = (Select Picture from PART_PICTURE Where IDPart = ?IDSource?) Where IDPart = ?IDTarget?", new { IDSource = FromPart.IDPart, IDTarget = ToPart.IDPart }, myTransaction);
                        }
                        else
                        {
                            dbcontext.CNX.Execute("Update PART_PICTURE SET Picture = (Select Picture from PART_PICTURE Where IDPart = @IDSource) Where IDPart = @IDTarget", new { IDSource = FromPart.IDPart, IDTarget = ToPart.IDPart }, myTransaction);
                        }
                    }
                    else
                    {
                        // On any OleDbConnection, 32-bit processes included, the picture is read
                        // into a TPartPicture and inserted through Dapper.Contrib instead of the
                        // INSERT with a subquery used on other connections. If no source row comes
                        // back, nothing is inserted and the copy goes on.
                        if (dbcontext.CNX is System.Data.OleDb.OleDbConnection)
                        {
                            var TmpPictureObj = dbcontext.CNX.Query<TPartPicture>("Select TOP 1 Picture from PART_PICTURE Where IDPart = @IDSource", new { IDSource = FromPart.IDPart }, myTransaction).FirstOrDefault();
                            if (TmpPictureObj != null)
                            {
                                TmpPictureObj.IDPART = ToPart.IDPart;
                                dbcontext.CNX.Insert(TmpPictureObj, myTransaction);
                            }
                        }
                        else
                        {
                            // Zero affected rows counts as failure: an owned transaction is rolled
                            // back and false is returned, while a caller's transaction is left for
                            // the caller to handle.
                            if (dbcontext.CNX.Execute("Insert into PART_PICTURE (IDPart, Picture) VALUES (@IDTarget, (Select TOP 1 Picture from PART_PICTURE Where IDPart = @IDSource))", new { IDSource = FromPart.IDPart, IDTarget = ToPart.IDPart }, myTransaction) == 0)
                            {
                                if (Transaction == null)
                                {
                                    myTransaction.Rollback();
                                }
                                return result;
                            }
                        }
                    }
                }

                //Pour la geometrie simplement une copie
                if (dbcontext.CNX.ExecuteScalar<bool>("select count(1) from PART_GEOMETRY Where IDPart = @IDSource", new { IDSource = FromPart.IDPart }, myTransaction))
                {
                    // Geometry follows the same update-or-insert pattern as the picture, except
                    // that the update uses @ parameters on every connection.
                    if (dbcontext.CNX.ExecuteScalar<bool>("select count(1) from PART_GEOMETRY Where IDPart = @IDTarget", new { IDTarget = ToPart.IDPart }, myTransaction))
                    {
                        dbcontext.CNX.Execute("Update PART_GEOMETRY SET GEOMETRY = (Select GEOMETRY from PART_GEOMETRY Where IDPART = @IDSource) Where IDPART = @IDTarget", new { IDSource = FromPart.IDPart, IDTarget = ToPart.IDPart }, myTransaction);
                    }
                    else
                    {
                        if (dbcontext.CNX is System.Data.OleDb.OleDbConnection)
                        {
                            var TmpGeomObj = dbcontext.CNX.Query<TPartGeometry>("Select TOP 1 Geometry from PART_GEOMETRY Where IDPart = @IDSource", new { IDSource = FromPart.IDPart }, myTransaction).FirstOrDefault();
                            if (TmpGeomObj != null)
                            {
                                TmpGeomObj.IDPART = ToPart.IDPart;
                                dbcontext.CNX.Insert(TmpGeomObj, myTransaction);
                            }
                        }
                        else
                        {
                            if (dbcontext.CNX.Execute("Insert into PART_GEOMETRY (IDPART, GEOMETRY) VALUES (@IDTarget, (Select GEOMETRY from PART_GEOMETRY Where IDPART = @IDSource))", new { IDSource = FromPart.IDPart, IDTarget = ToPart.IDPart }, myTransaction) == 0)
                            {
                                if (Transaction == null)
                                {
                                    myTransaction.Rollback();
                                }
                                return result;
                            }
                        }
                    }
                }

                //Pour les Champs du P2, Field1-6
                TPartField fields;
                // Takes one PART_FIELDS row of the source; null means the source has none and the
                // fields step is skipped.
                fields = dbcontext.CNX.Query<TPartField>("Select * from PART_FIELDS Where IDPart = @ID", new { ID = FromPart.IDPart }, myTransaction).FirstOrDefault();
                if (fields != null)
                {
                    // The copy is retargeted before writing, so both the update and the insert use
                    // ToPart's id. All eight FIELD columns are copied.
                    fields.IDPART = ToPart.IDPart;

                    if (dbcontext.CNX.ExecuteScalar<bool>("select count(1) from PART_FIELDS Where IDPart = @IDTarget", new { IDTarget = ToPart.IDPart }, myTransaction))
                    {
                        if (Environment.Is64BitProcess && dbcontext.CNX is System.Data.OleDb.OleDbConnection)
                        {
                            dbcontext.CNX.Execute("Update PART_FIELDS SET FIELD1 = ?FIELD1?, FIELD2 = ?FIELD2?, FIELD3 = ?FIELD3?, FIELD4 = ?FIELD4?, FIELD5 = ?FIELD5?, FIELD6 = ?FIELD6?, FIELD7 = ?FIELD7?, FIELD8 = ?FIELD8?  Where IDPART = ?IDPart?", new { FIELD1 = fields.FIELD1, FIELD2 = fields.FIELD2, FIELD3 = fields.FIELD3, FIELD4 = fields.FIELD4, FIELD5 = fields.FIELD5, FIELD6 = fields.FIELD6, FIELD7 = fields.FIELD7, FIELD8 = fields.FIELD8, IDPart = fields.IDPART }, myTransaction);
                        }
                        else
                        {
                            dbcontext.CNX.Execute("Update PART_FIELDS SET FIELD1 = @FIELD1, FIELD2 = @FIELD2, FIELD3 = @FIELD3, FIELD4 = @FIELD4, FIELD5 = @FIELD5, FIELD6 = @FIELD6, FIELD7 = @FIELD7, FIELD8 = @FIELD8  Where IDPART = @IDPart", new { FIELD1 = fields.FIELD1, FIELD2 = fields.FIELD2, FIELD3 = fields.FIELD3, FIELD4 = fields.FIELD4, FIELD5 = fields.FIELD5, FIELD6 = fields.FIELD6, FIELD7 = fields.FIELD7, FIELD8 = fields.FIELD8, IDPart = fields.IDPART }, myTransaction);
                        }
                    }
                    else
                    {
                        if (Environment.Is64BitProcess && dbcontext.CNX is System.Data.OleDb.OleDbConnection)
                        {
                            if (dbcontext.CNX.Execute("Insert into PART_FIELDS (IDPART, FIELD1, FIELD2, FIELD3, FIELD4, FIELD5, FIELD6, FIELD7, FIELD8) VALUES (?IDPart?, ?FIELD1?, ?FIELD2?, ?FIELD3?, ?FIELD4?, ?FIELD5?, ?FIELD6?, ?FIELD7?, ?FIELD8?)", new { IDPart = fields.IDPART, FIELD1 = fields.FIELD1, FIELD2 = fields.FIELD2, FIELD3 = fields.FIELD3, FIELD4 = fields.FIELD4, FIELD5 = fields.FIELD5, FIELD6 = fields.FIELD6, FIELD7 = fields.FIELD7, FIELD8 = fields.FIELD8 }, myTransaction) == 0)
                            {
                                if (Transaction == null)
                                {
                                    myTransaction.Rollback();
                                }
                                return result;
                            }
                        }
                        else
                        {
                            if (dbcontext.CNX.Execute("Insert into PART_FIELDS (IDPART, FIELD1, FIELD2, FIELD3, FIELD4, FIELD5, FIELD6, FIELD7, FIELD8) VALUES (@IDPart, @FIELD1, @FIELD2, @FIELD3, @FIELD4, @FIELD5, @FIELD6, @FIELD7, @FIELD8)", new { IDPART = fields.IDPART, FIELD1 = fields.FIELD1, FIELD2 = fields.FIELD2, FIELD3 = fields.FIELD3, FIELD4 = fields.FIELD4, FIELD5 = fields.FIELD5, FIELD6 = fields.FIELD6, FIELD7 = fields.FIELD7, FIELD8 = fields.FIELD8 }, myTransaction) == 0)
                            {
                                if (Transaction == null)
                                {
                                    myTransaction.Rollback();
                                }
                                return result;
                            }
                        }
                    }
                }


                // Holds FromPart's PART row, read by key. Giving it the target's id makes the
                // Update below write the source's values for every column Dapper.Contrib maps on
                // TPart onto the target row.
                TPart currentTargetPart = dbcontext.CNX.Get<TPart>(FromPart.IDPart, myTransaction);

                if (currentTargetPart != null)
                {
                    currentTargetPart.IDPart = ToPart.IDPart;

                    // The target must already have a PART row; otherwise nothing is written, an
                    // owned transaction is rolled back and false is returned.
                    if (dbcontext.CNX.Get<TPart>(ToPart.IDPart, myTransaction) != null)
                    {

                        // LASTUSEDATE is set to the current time rather than copied from the
                        // source.
                        currentTargetPart.LASTUSEDATE = DateTime.Now;
                        dbcontext.CNX.Update(currentTargetPart, myTransaction);
                        if (Transaction == null)
                        {
                            myTransaction.Commit();
                        }
                        result = true;
                    }
                    else
                    {
                        if (Transaction == null)
                        {
                            myTransaction.Rollback();
                        }
                    }
                }
                else
                {
                    if (Transaction == null)
                    {
                        myTransaction.Rollback();
                    }
                }

                // Only an owned transaction is disposed; a caller's transaction stays open for the
                // caller.
                if (Transaction == null)
                {
                    myTransaction.Dispose();
                }

            }

            return result;
        }

        /// <summary>
        /// Upserts FIELD1 to FIELD6 for IdPart from plain strings, turning each null into an empty
        /// string. An existing row is updated through Dapper.Contrib, which also writes back the
        /// FIELD7 and FIELD8 values it loaded. A new row is inserted with only IDPART and the six
        /// fields. Returns whether a row was inserted or changed.
        /// </summary>
        public bool SavePartFields(int IdPart, String Field1String, String Field2String, String Field3String, String Field4String, String Field5String, String Field6String, DbTransaction Transaction = null)
        {
            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                TPartField fields;
                bool result = false;
                List<TPartField> ListFields = new List<TPartField>();
                // IdPart is an int, so the concatenated text is always a number. When several rows
                // exist, only the first is used.
                ListFields = dbcontext.CNX.Query<TPartField>("Select * from Part_Fields where IdPart = " + IdPart.ToString(), null, Transaction).ToList();

                if (ListFields.Count == 0)
                {
                    fields = new TPartField();
                    fields.IDPART = IdPart;
                }
                else
                {
                    fields = ListFields[0];
                }

                fields.FIELD1 = Field1String;
                fields.FIELD2 = Field2String;
                fields.FIELD3 = Field3String;
                fields.FIELD4 = Field4String;
                fields.FIELD5 = Field5String;
                fields.FIELD6 = Field6String;
                if (fields.FIELD1 == null)
                {
                    fields.FIELD1 = "";
                }
                if (fields.FIELD2 == null)
                {
                    fields.FIELD2 = "";
                }
                if (fields.FIELD3 == null)
                {
                    fields.FIELD3 = "";
                }
                if (fields.FIELD4 == null)
                {
                    fields.FIELD4 = "";
                }
                if (fields.FIELD5 == null)
                {
                    fields.FIELD5 = "";
                }
                if (fields.FIELD6 == null)
                {
                    fields.FIELD6 = "";
                }

                if (ListFields.Count == 0)
                {
                    // Same ?name? versus @name choice as in CopyPartToPart; Dapper takes the
                    // values from the matching properties of fields.
                    if (Environment.Is64BitProcess && dbcontext.CNX is System.Data.OleDb.OleDbConnection)
                    {
                        result = dbcontext.CNX.Execute("Insert into Part_Fields (IDPART,FIELD1,FIELD2,FIELD3,FIELD4,FIELD5,FIELD6) VALUES(?IDPART?,?FIELD1?,?FIELD2?,?FIELD3?,?FIELD4?,?FIELD5?,?FIELD6?)", fields, Transaction) != 0;
                    }
                    else
                    {
                        result = dbcontext.CNX.Execute("Insert into Part_Fields (IDPART,FIELD1,FIELD2,FIELD3,FIELD4,FIELD5,FIELD6) VALUES(@IDPART,@FIELD1,@FIELD2,@FIELD3,@FIELD4,@FIELD5,@FIELD6)", fields, Transaction) != 0;
                    }

                }
                else
                {
                    result = dbcontext.CNX.Update(fields, Transaction);
                }

                return result;
            }
        }


        /// <summary>
        /// Inserts the row when Dapper.Contrib's Get finds none for fields.IDPART and updates it
        /// otherwise. Unlike the string overload, nulls are written as they are and all eight FIELD
        /// columns are inserted. Returns whether a row was inserted or changed.
        /// </summary>
        public bool SavePartFields(TPartField fields, DbTransaction Transaction = null)
        {
            bool result = false;

            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                if (dbcontext.CNX.Get<TPartField>(fields.IDPART, Transaction) == null)
                {
                    if (Environment.Is64BitProcess && dbcontext.CNX is System.Data.OleDb.OleDbConnection)
                    {
                        result = (dbcontext.CNX.Execute("Insert into Part_Fields (IDPART,FIELD1,FIELD2,FIELD3,FIELD4,FIELD5,FIELD6,FIELD7,FIELD8) VALUES(?IDPART?,?FIELD1?,?FIELD2?,?FIELD3?,?FIELD4?,?FIELD5?,?FIELD6?,?FIELD7?,?FIELD8?)", fields, Transaction) != 0);
                    }
                    else
                    {
                        result = (dbcontext.CNX.Execute("Insert into Part_Fields (IDPART,FIELD1,FIELD2,FIELD3,FIELD4,FIELD5,FIELD6,FIELD7,FIELD8) VALUES(@IDPART,@FIELD1,@FIELD2,@FIELD3,@FIELD4,@FIELD5,@FIELD6,@FIELD7,@FIELD8)", fields, Transaction) != 0);
                    }
                }
                else
                {
                    result = dbcontext.CNX.Update(fields, Transaction);
                }

            }

            return result;
        }

        /// <summary>
        /// Same insert-or-update by IDPART as SavePartFields, applied to the picture row;
        /// UpdatePART calls it first among the side tables.
        /// </summary>
        public bool SavePartPicture(TPartPicture Picture, DbTransaction Transaction = null)
        {
            bool result = false;

            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                if (dbcontext.CNX.Get<TPartPicture>(Picture.IDPART, Transaction) == null)
                {
                    if (Environment.Is64BitProcess && dbcontext.CNX is System.Data.OleDb.OleDbConnection)
                    {
                        result = (dbcontext.CNX.Execute("Insert into Part_Picture (IDPART, Picture) VALUES(?IDPART?,?PICTURE?)", Picture, Transaction) != 0);
                    }
                    else
                    {
                        result = (dbcontext.CNX.Execute("Insert into Part_Picture (IDPART, Picture) VALUES(@IDPART,@PICTURE)", Picture, Transaction) != 0);
                    }
                }
                else
                {
                    result = dbcontext.CNX.Update(Picture, Transaction);
                }
            }

            return result;
        }


        /// <summary>
        /// Same insert-or-update by IDPART, applied to the geometry row; UpdatePART calls it last,
        /// after the picture and the fields.
        /// </summary>
        public bool SavePartGeometry(TPartGeometry Geometry, DbTransaction Transaction = null)
        {
            bool result = false;

            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                if (dbcontext.CNX.Get<TPartGeometry>(Geometry.IDPART, Transaction) == null)
                {
                    if (Environment.Is64BitProcess && dbcontext.CNX is System.Data.OleDb.OleDbConnection)
                    {
                        result = (dbcontext.CNX.Execute("Insert into Part_Geometry (IDPART, GEOMETRY) VALUES(?IDPART?,?GEOMETRY?)", Geometry, Transaction) != 0);
                    }
                    else
                    {
                        result = (dbcontext.CNX.Execute("Insert into Part_Geometry (IDPART, GEOMETRY) VALUES(@IDPART,@GEOMETRY)", Geometry, Transaction) != 0);
                    }
                }
                else
                {
                    result = dbcontext.CNX.Update(Geometry, Transaction);
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes a part and its rows in PART_PICTURE, PART_GEOMETRY, PART_FIELDS, PART_CUT_TIME
        /// and PART_CUTTED in one transaction. Returns true only when the PART delete removed a
        /// row; the side rows are deleted even when no PART row matched.
        /// </summary>
        public bool RemovePart(TPart PartToRemove, DbTransaction Transaction = null)
        {
            bool result = false;

            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                if (dbcontext.CNX.State != ConnectionState.Open && dbcontext.CNX.State != ConnectionState.Executing && dbcontext.CNX.State != ConnectionState.Fetching)
                    dbcontext.CNX.Open();

                //pour avoir l'id si on a seulement le NOM de la part.
                if (PartToRemove.IDPart == 0 && PartToRemove.NAME != null && PartToRemove.NAME != "")
                {
                    // Resolves the id from the name and writes it into PartToRemove. No match
                    // gives 0, so nothing is deleted and false is returned; with several parts of
                    // that name, the first id returned is used.
                    PartToRemove.IDPart = dbcontext.CNX.Query<int>("Select IdPart from Part where NAME = @NAME", new { NAME = PartToRemove.NAME }, Transaction).FirstOrDefault();
                }


                // An IDPart of 0 whose name is null or empty skips every delete and returns false.
                if (PartToRemove.IDPart != 0)
                {
                    DbTransaction myTransaction = Transaction;
                    if (myTransaction == null)
                    {
                        myTransaction = dbcontext.CNX.BeginTransaction();
                    }

                    //Supprime SE TOUS LES INFOS LA.
                    int res = dbcontext.CNX.Execute("Delete from PART where IdPart = @IDPart ", new { IDPart = PartToRemove.IDPart }, myTransaction);
                    dbcontext.CNX.Execute("Delete from PART_PICTURE where IdPart = @IDPart ", new { IDPart = PartToRemove.IDPart }, myTransaction);
                    dbcontext.CNX.Execute("Delete from PART_GEOMETRY where IdPart = @IDPart ", new { IDPart = PartToRemove.IDPart }, myTransaction);
                    dbcontext.CNX.Execute("Delete from PART_FIELDS where IdPart = @IDPart ", new { IDPart = PartToRemove.IDPart }, myTransaction);
                    dbcontext.CNX.Execute("Delete from PART_CUT_TIME where IdPart = @IDPart ", new { IDPart = PartToRemove.IDPart }, myTransaction);
                    dbcontext.CNX.Execute("Delete from PART_CUTTED where IdPart = @IDPart ", new { IDPart = PartToRemove.IDPart }, myTransaction);

                    // The commit happens before res is checked, so an owned transaction is
                    // committed even when the PART row was already gone.
                    if (Transaction == null)
                        myTransaction.Commit();

                    if (res > 0)
                    {
                        result = true;
                    }

                    if (myTransaction != null && Transaction == null)
                        myTransaction.Dispose();
                }
            }
            return result;
        }

        //retourne le prochain color pour une nouvelle pièce
        public Int32 GetNextColorPart(int maxidcoul = 48, DbTransaction Transaction = null)
        {

            // Returns the next part colour in a cycle from 1 to maxidcoul and stores it under the
            // DBINFO key LastColorPart, so the next call continues from it. A stored value v from
            // 0 to maxidcoul-1 gives v+1, and anything else gives 1. With the default of 48: 0
            // gives 1, 47 gives 48, and 48 gives 1. An empty stored value starts from the colour
            // of the part with the highest IdPart.
            string NextColorString;
            GeneralRepository gen = new GeneralRepository();

            NextColorString = gen.LoadFromDBINFO("LastColorPart", "1", Transaction);

            if (NextColorString == "")
            {
                //On prends le tout dernier IdPart Cree pour recup la derniere Couleur utilisé.
                using (DBContext dbcontext = DBContext.GetDBContext())
                {
                    if (dbcontext.CNX.State != ConnectionState.Open && dbcontext.CNX.State != ConnectionState.Executing && dbcontext.CNX.State != ConnectionState.Fetching)
                        dbcontext.CNX.Open();

                    int MaxIDPart = 0;
                    // ExecuteScalar<int?> yields null on an empty PART table, and ?? 0 turns that
                    // into 0, which skips to the final reset to 1.
                    MaxIDPart = dbcontext.CNX.ExecuteScalar<int?>("Select max(IdPart) as maxid from Part", null, Transaction) ?? 0;
                    if (MaxIDPart > 0)
                    {
                        int IdCol = 0;
                        // A null colour on the newest part reads as 0 and so yields 1.
                        IdCol = dbcontext.CNX.ExecuteScalar<int?>("Select Color from Part where IdPart = " + MaxIDPart.ToString(), null, Transaction) ?? 0;

                        if (IdCol >= 0 && IdCol < maxidcoul)
                        {
                            IdCol = IdCol + 1; // valeur suivant 
                            gen.SaveToDBINFO("LastColorPart", IdCol.ToString(), Transaction);
                            return IdCol;
                        }
                        else
                        {
                            gen.SaveToDBINFO("LastColorPart", "1", Transaction);
                            return 1;
                        }
                    }
                }

            }
            else
            {
                //On utilise le dernier IdPart passé en Infor, Color. Ca evite de faire un select du dernier cree...
                int IdCol = System.Convert.ToInt16(NextColorString);

                // Convert.ToInt16 throws FormatException for text that is not numeric and
                // OverflowException outside -32768 to 32767. Negative values fall outside 0 to
                // maxidcoul-1 and reset to 1.
                if (IdCol >= 0 && IdCol < maxidcoul)
                {
                    IdCol = IdCol + 1; // valeur suivant 
                    gen.SaveToDBINFO("LastColorPart", IdCol.ToString(), Transaction);
                    return IdCol;
                }
                else
                {
                    gen.SaveToDBINFO("LastColorPart", "1", Transaction);
                    return 1;
                }
            }
            // Reached only when the stored value was empty and PART has no rows.
            gen.SaveToDBINFO("LastColorPart", "1", Transaction);
            return 1;
        }

        //Retourne la liste des id couleurs utilsié pour l'index set
        public List<String> GetOPListIndexColorset(DbTransaction Transaction = null)
        {
            // Returns the Msg text of every FreeOP_Var row with IdVariable 32000 as a list built
            // before the context is disposed; no matching rows give an empty list.
            using (DBContext dbcontext = DBContext.GetDBContext())
            {
                if (dbcontext.CNX.State != ConnectionState.Open && dbcontext.CNX.State != ConnectionState.Executing && dbcontext.CNX.State != ConnectionState.Fetching)
                    dbcontext.CNX.Open();

                return dbcontext.CNX.Query<String>("Select Msg from FreeOP_Var where IdVariable = 32000", null, Transaction).ToList();
            }
        }

    }
}
