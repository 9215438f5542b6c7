/*
 * Loads machines from the database through Dapper and assembles them into Machine objects, each
 * with its post-processor files, its cutting rules and its parameters and their values. It also
 * writes those objects back. GetMachine(int) fetches the stored rows through GetDBMachine and its
 * Get* helpers, adds default rules for materials that have none, and builds the Machine.
 * SaveMachineSettings runs the reverse path in one transaction: it updates the machine row, then
 * calls SavePostProcessorFiles, SaveRulesChanges and SaveParametersChanges, which act on each
 * item's CurrentState and on the Removed* lists. Each method opens its own DBContext and passes
 * along any transaction it is given. The remaining methods are lookups that fill selection lists
 * or fall back to a default row.
 */
using CAMData.Data;
using CAMData.Data.ChangeTracking;
using CAMData.Data.Model;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CAMDBMgt.DataRepository
{
    /// <summary>
    /// Holds no fields of its own, so every call works only from its arguments and the database.
    /// The static GetRuleCode is the one method that needs no connection: it searches a rule list
    /// already in memory.
    /// </summary>
    public class MachineRepository
    {
        /// <summary>
        /// Retourne le texte pour la machine en fonction des règles
        /// </summary>
        /// <param name="Rules"></param>
        /// <param name="IDMachine"></param>
        /// <param name="IDMaterial"></param>
        /// <param name="IDRule"></param>
        /// <param name="LanguageCode"></param>
        /// <returns></returns>
        public static string GetRuleCode(List<TRule> Rules, int IDMachine, int IDMaterial, int IDRule, string LanguageCode)
        {
            // Returns "" when Rules is null. It tries three filters in turn and keeps the first
            // one that yields a non-empty code: the exact language, then language "e", then any
            // language. If no row matches at all, it returns null from FirstOrDefault. For
            // example, with rows (machine 1, material 2, rule 0) in "e" = "X" and "f" = "Y",
            // asking for "d" returns "X". Asking for "f" returns "Y".
            string RuleCode = "";
            if (Rules != null)
            {
                // An entry with a null or empty RULECODE counts as missing here, so the search
                // falls through to the next filter even though a row exists.
                RuleCode = Rules.Where(x => x.IDMACHINE == IDMachine && x.IDMATERIAL == IDMaterial && x.IDRULE == IDRule && x.LANGUAGECODE == LanguageCode).Select(x => x.RULECODE).FirstOrDefault();

                if (string.IsNullOrEmpty(RuleCode))
                {
                    // Second try: language "e" is the fallback language before any other.
                    RuleCode = Rules.Where(x => x.IDMACHINE == IDMachine && x.IDMATERIAL == IDMaterial && x.IDRULE == IDRule && x.LANGUAGECODE == "e").Select(x => x.RULECODE).FirstOrDefault();

                    if (string.IsNullOrEmpty(RuleCode))
                    {
                        // Last try ignores the language. Whichever matching entry comes first in
                        // the list wins, so the order of the list decides the result.
                        RuleCode = Rules.Where(x => x.IDMACHINE == IDMachine && x.IDMATERIAL == IDMaterial && x.IDRULE == IDRule).Select(x => x.RULECODE).FirstOrDefault();
                    }
                }
            }
            // The result can be "", a code, or null. Callers that test only for "" will miss the
            // null case.
            return RuleCode;
        }

        /// <summary>
        /// Retourne la liste des noms de machines 
        /// </summary>
        /// <returns></returns>
        public List<TMachine> GetMachinesAll(System.Data.Common.DbTransaction Transaction = null)
        {
            // Every machine row is returned with all its columns, ordered by Name. No files, rules
            // or parameters are loaded; those come only through GetMachine.
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                return Dapper.SqlMapper.Query<TMachine>(dbctx.CNX, "Select * from MACHINE order by Name", null, Transaction).ToList();
            }
        }

        /// <summary>
        /// Returns every pRULE row for every machine, in all languages. The sort order (machine,
        /// rule, language, code) keeps the captions of one rule next to each other.
        /// </summary>
        public List<TRule> GetRulesAll(System.Data.Common.DbTransaction Transaction = null)
        {
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                return Dapper.SqlMapper.Query<TRule>(dbctx.CNX, "Select * from pRULE order by IdMachine, IdRule, languageCode, RuleCode", null, Transaction).ToList();
            }
        }

        /// <summary>
        /// Retourne la liste des noms de machines  + ID
        /// </summary>
        /// <returns></returns>
        public List<Tuple<string, int>> GetMachineNames(System.Data.Common.DbTransaction Transaction = null)
        {
            // Pairs each machine's Name with its IDMachine, keeping the name order from the query.
            // No rows gives an empty list, not null.
            List<Tuple<string, int>> Machines = new List<Tuple<string, int>>();
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                var result = Dapper.SqlMapper.Query<dynamic>(dbctx.CNX, "Select IDMachine, Name from MACHINE order by Name", null, Transaction);
                if (result != null)
                {
                    foreach (var name in result)
                    {
                        // The dynamic row columns are cast straight to string and int, so the
                        // selected column names must stay IDMachine and Name.
                        Tuple<string, int> ensemble = new Tuple<string, int>((string)name.Name, (int)name.IDMachine);
                        Machines.Add(ensemble);
                    }
                }
            }
            return Machines;
        }

        /// <summary>
        /// Retourne la liste des machines correspondant à la liste de noms
        /// </summary>
        /// <param name="MachineNames"></param>
        /// <param name="Materials"></param>
        /// <param name="Thicknesses"></param>
        /// <param name="Transaction"></param>
        /// <returns></returns>
        public List<Machine> GetMachinesByName(IEnumerable<string> MachineNames, IEnumerable<TMaterial> Materials = null, IEnumerable<TThickness> Thicknesses = null, System.Data.Common.DbTransaction Transaction = null)
        {
            // Names are turned into ids first, and each id is then loaded through GetMachinesById.
            // The full object is built only in one place.
            List<Machine> Machines = new List<Machine>();
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                IEnumerable<int> IDMachines = null;
                // A null MachineNames leaves IDMachines null, which GetMachinesById takes to mean
                // every machine. A name with no matching row is simply left out.
                if (MachineNames != null)
                {
                    // Dapper expands "in @names" into one parameter per name.
                    IDMachines = Dapper.SqlMapper.Query<int>(dbctx.CNX, "Select IDMachine from Machine where Name in @names", new { names = MachineNames }, Transaction);
                }
                // Runs inside this method's using block. The passed transaction is forwarded so
                // that the nested queries can see uncommitted rows.
                Machines = GetMachinesById(IDMachines, Materials, Thicknesses, Transaction);
            }
            return Machines;
        }

        /// <summary>
        /// Retourne la liste des machines correspondant la liste d'id
        /// </summary>
        /// <param name="MachineIds"></param>
        /// <param name="Materials"></param>
        /// <param name="Thicknesses"></param>
        /// <param name="Transaction"></param>
        /// <returns></returns>
        public List<Machine> GetMachinesById(IEnumerable<int> MachineIds = null, IEnumerable<TMaterial> Materials = null, IEnumerable<TThickness> Thicknesses = null, System.Data.Common.DbTransaction Transaction = null)
        {
            // Loads each id in MachineIds one at a time through GetMachine(int). The results keep
            // the order of the id sequence.
            List<Machine> Machines = new List<Machine>();
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                // A null id list means all machines. Unlike GetMachinesAll, this query has no
                // ORDER BY, so the order of the machines is whatever the database returns.
                if (MachineIds == null)
                {
                    MachineIds = Dapper.SqlMapper.Query<int>(dbctx.CNX, "Select IDMachine from Machine", null, Transaction);
                }
                // When only thicknesses are given, the materials are taken from those thicknesses.
                // This narrows the rules and material-linked values to the same materials, and it
                // keeps GetMachine from reloading all materials.
                if (Materials == null && Thicknesses != null)
                {
                    // Thicknesses without a material id are dropped, and duplicate ids are
                    // collapsed. For example, thicknesses with material ids 3, 3, null and 5 give
                    // {3, 5}.
                    var mats = Thicknesses.Select(x => x.IDMATERIAL).Distinct().Where(x => x != null).Select(x => (int)x.Value);

                    // The same Materials sequence is then reused for every machine in the loop
                    // below, so it is computed once and not per machine.
                    Materials = Dapper.SqlMapper.Query<TMaterial>(dbctx.CNX, "Select * from Material Where IDMaterial in @mats", new { mats }, Transaction);
                }
                // MachineIds may be a lazy Dapper result. It is enumerated here, inside the using
                // block.
                foreach (int MachineId in MachineIds)
                {
                    Machine mc = GetMachine(MachineId, Materials, Thicknesses, Transaction);
                    if (mc != null)
                    {
                        Machines.Add(mc);
                    }
                }
            }
            return Machines;
        }
        #region Public

        /// <summary>
        /// Retourne l'objet machine associé au nom saisi
        /// </summary>
        /// <param name="MachineName"></param>
        /// <param name="Materials"></param>
        /// <param name="Transaction"></param>
        /// <returns></returns>
        public Machine GetMachine(string MachineName, IEnumerable<TMaterial> Materials = null, IEnumerable<TThickness> Thicknesses = null, System.Data.Common.DbTransaction Transaction = null)
        {
            // Returns null when MachineName is null or empty, or when no machine has that exact
            // name.
            Machine result = null;
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                int MachineId = 0;
                if (!string.IsNullOrEmpty(MachineName))
                {
                    // FirstOrDefault on int gives 0 when there is no row, and the test below
                    // treats an id of 0 or less as not found.
                    MachineId = Dapper.SqlMapper.Query<int>(dbctx.CNX, "Select IDMachine from Machine where Name = @name", new { name = MachineName }, Transaction).FirstOrDefault();
                    if (MachineId > 0)
                    {
                        result = GetMachine(MachineId, Materials, Thicknesses, Transaction);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Retourne l'objet machine associé à l'id saisi
        /// </summary>
        /// <param name="MachineID"></param>
        /// <returns></returns>
        public Machine GetMachine(int MachineID, IEnumerable<TMaterial> Materials = null, IEnumerable<TThickness> Thicknesses = null, System.Data.Common.DbTransaction Transaction = null)
        {
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // GetDBMachine receives Materials and Thicknesses as given by the caller. When they
            // are null, the rules and parameters it loads are not filtered by material or
            // thickness.
            TMachine thisMachine = GetDBMachine(MachineID, Materials, Thicknesses, Transaction);
            sw.Stop();

            // When Materials is null, every material is loaded for the Machine constructor and for
            // CheckMachineRules. Thicknesses are filled in only in this branch, so a caller that
            // passes materials but no thicknesses leaves Thicknesses null.
            if (Materials == null)
            {
                MaterialRepository mr = new MaterialRepository();
                Materials = mr.GetAllMaterials(Transaction);
                if (Thicknesses == null)
                {
                    Thicknesses = mr.GetThicknesses(null, Transaction);
                }
            }
            // Default rules are added only when a machine row was found and a material list is
            // available.
            if (Materials != null && thisMachine != null)
            {
                CheckMachineRules(thisMachine, Materials);
            }
            sw.Reset();
            sw.Start();
            // The Machine is built from the stored TMachine and the material and thickness lists.
            // thisMachine is passed as is, even when no row matched the id.
            Machine mc = new Machine(thisMachine, Materials, Thicknesses);
            sw.Stop();
            return mc;
        }

        /// <summary>
        /// Makes sure that every material in Materials has at least one cutting rule on the
        /// machine. It first creates an empty Rules list if there is none.
        /// </summary>
        protected void CheckMachineRules(TMachine tMch, IEnumerable<TMaterial> Materials)
        {
            if (tMch.Rules == null)
            {
                tMch.Rules = new List<TCutRule>();
            }

            // This is a deferred query. Each Contains call below runs it again over tMch.Rules, so
            // it also sees rules added earlier in the loop. A material id listed twice in
            // Materials therefore gets only one default rule.
            var IDMatsRule = tMch.Rules.Select(x => x.IDMATERIAL).Distinct();

            // Only materials with no rule at all for this machine get a default rule. A material
            // that already has any rule is left alone.
            foreach (var material in Materials.Where(x => !IDMatsRule.Contains(x.IDMATERIAL)))
            {
                // The default rule has IDRULE 0 and one caption for each of the five language
                // codes "e", "f", "d", "i" and "n". A caption in "e" exists, so GetRuleCode's "e"
                // fallback finds it.
                TRule[] rules = new TRule[5];
                rules[0] = new TRule { IDMACHINE = tMch.IDMACHINE, IDMATERIAL = material.IDMATERIAL, IDRULE = 0, LANGUAGECODE = "e", RULECODE = "DEFAULT" };
                rules[1] = new TRule { IDMACHINE = tMch.IDMACHINE, IDMATERIAL = material.IDMATERIAL, IDRULE = 0, LANGUAGECODE = "f", RULECODE = "DEFAUT" };
                rules[2] = new TRule { IDMACHINE = tMch.IDMACHINE, IDMATERIAL = material.IDMATERIAL, IDRULE = 0, LANGUAGECODE = "d", RULECODE = "STANDARD" };
                rules[3] = new TRule { IDMACHINE = tMch.IDMACHINE, IDMATERIAL = material.IDMATERIAL, IDRULE = 0, LANGUAGECODE = "i", RULECODE = "PREDEFINITA" };
                rules[4] = new TRule { IDMACHINE = tMch.IDMACHINE, IDMATERIAL = material.IDMATERIAL, IDRULE = 0, LANGUAGECODE = "n", RULECODE = "STANDAARD" };
                TCutRule rule = new TCutRule { RuleCaptions = rules };
                tMch.Rules.Add(rule);
            }
            return;
        }

        /// <summary>
        /// A null Machine returns false without touching the database. Otherwise the save works on
        /// the machine's DBMachine record.
        /// </summary>
        public bool SaveMachineSettings(Machine Machine, System.Data.Common.DbTransaction Transaction = null)
        {
            bool result = false;
            if (Machine != null)
            {
                result = SaveMachineSettings(Machine.DBMachine, Transaction);
            }
            return result;
        }

        /// <summary>
        /// Méthode propre pour sauvegarder une machine avec ses différentes informations associées lié
        /// UNIQUEMENT pour la SaveMachineSettings sur le client
        /// </summary>
        /// <param name="DBMachine"></param>
        /// <returns></returns>
        public bool SaveMachineSettings(TMachine DBMachine, System.Data.Common.DbTransaction Transaction = null)
        {
            // Returns true only if the machine row is updated and every collection that is present
            // is saved. When no transaction is passed, the method creates its own and owns it.
            bool Saved = false;
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                // The connection is opened only when it isn't already in use, because
                // BeginTransaction below needs an open connection.
                if (dbctx.CNX.State != System.Data.ConnectionState.Open && dbctx.CNX.State != System.Data.ConnectionState.Executing && dbctx.CNX.State != System.Data.ConnectionState.Fetching)
                {
                    dbctx.CNX.Open();
                }
                // A transaction given by the caller is used as is and left for the caller to
                // commit. Otherwise one is started here on this context's connection.
                var trans = Transaction;
                if (Transaction == null)
                {
                    trans = dbctx.CNX.BeginTransaction();
                }
                try
                {
                    // Dapper.Contrib's Update returns false when no row matched the machine's key.
                    // In that case the && chain below skips every other save.
                    Saved = dbctx.CNX.Update<TMachine>(DBMachine, trans);
                    // Each collection is saved only when it is non-null. A null collection leaves
                    // its stored rows untouched, while an empty list can clear them. Because &&
                    // short-circuits, once a step fails, the later helpers are not called at all.
                    if (DBMachine.PostProcessorFiles != null)
                    {
                        Saved = Saved && SavePostProcessorFiles(DBMachine, trans);
                    }

                    if (DBMachine.Rules != null)
                    {
                        Saved = Saved && SaveRulesChanges(DBMachine, trans);
                    }

                    if (DBMachine.Parameters != null)
                    {
                        Saved = Saved && SaveParametersChanges(DBMachine, trans);
                    }
                    if (Transaction == null && Saved)
                    {
                        // Commit happens only for an owned transaction, and only when every step
                        // saved; otherwise disposing it below rolls it back.
                        trans.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception inside the try is caught and turned into a false result. The
                    // transaction is rolled back here whether it was created here or passed in by
                    // the caller.
                    Saved = false;
                    if (trans != null) trans.Rollback();
                }
                // Only a transaction created in this method is disposed. A caller's transaction
                // stays open for the caller, even after the rollback above.
                if (trans != null && Transaction == null) trans.Dispose();

            }
            return Saved;
        }

        #region SaveMachineSettings specific methods

        /// <summary>
        /// Sauvegarde les fichiers PP associés à la machine saisie
        /// </summary>
        /// <param name="DBMachine"></param>
        /// <param name="Transaction"></param>
        /// <returns></returns>
        private bool SavePostProcessorFiles(TMachine DBMachine, System.Data.Common.DbTransaction Transaction = null)
        {
            // Replaces the machine's post-processor files as a whole. If the list is empty, the
            // delete alone runs and the machine ends up with no files.
            bool Saved = false;
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                // The machine's former POST_PROCESSOR rows are removed (there may be none), then
                // its files are inserted.
                dbctx.CNX.Execute("Delete from POST_PROCESSOR where IDMachine = @IDMachine", new { IDMachine = DBMachine.IDMACHINE }, Transaction);
                Saved = true;
                if (Saved)
                {
                    // Each file is inserted as given. Its IDMACHINE comes from the file object
                    // itself, not from DBMachine.
                    foreach (TPostProcessor TPP in DBMachine.PostProcessorFiles)
                    {
                        // With an OleDb connection in a 64-bit process, the statement uses
                        // Dapper's ?NAME? form. Dapper turns it into positional ? markers bound in
                        // the order they appear. Every other case uses named @NAME parameters. The
                        // column order and the placeholder order must match.
                        if (Environment.Is64BitProcess && dbctx.CNX is System.Data.OleDb.OleDbConnection)
                        {
                            // An insert that affects no rows makes Saved false. The && then skips
                            // every later insert, so the rest of the files are not written.
                            Saved = Saved && dbctx.CNX.Execute("Insert into POST_PROCESSOR (IDMACHINE,FILENAME,FILEPATH,PFILE,FILETYPE,VERSION) VALUES (?IDMACHINE?,?FILENAME?,?FILEPATH?,?PFILE?,?FILETYPE?,?VERSION?)", TPP, Transaction) != 0;
                        }
                        else
                        {
                            Saved = Saved && dbctx.CNX.Execute("Insert into POST_PROCESSOR (IDMACHINE,FILENAME,FILEPATH,PFILE,FILETYPE,VERSION) VALUES (@IDMACHINE,@FILENAME,@FILEPATH,@PFILE,@FILETYPE,@VERSION)", TPP, Transaction) != 0;
                        }
                    }
                }
            }
            return Saved;
        }
        /// <summary>
        /// Sauvegarde des rules modifiées / mise à jour
        /// </summary>
        /// <param name="DBMachine"></param>
        /// <param name="Transaction"></param>
        /// <returns></returns>
        private bool SaveRulesChanges(TMachine DBMachine, System.Data.Common.DbTransaction Transaction = null)
        {
            // Writes the rule changes: first the removed rules, then the changed ones. Every
            // statement must affect a row. After the first one that doesn't, the remaining
            // statements are skipped.
            bool Saved = false;
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                Saved = true;
                // Each removed rule deletes all its language rows, matched by machine, material
                // and rule id. If a removed rule has no stored rows, the delete affects nothing
                // and the save fails.
                foreach (var Rule in DBMachine.RemovedRules)
                {
                    if (Environment.Is64BitProcess && dbctx.CNX is System.Data.OleDb.OleDbConnection)
                    {
                        Saved = Saved && dbctx.CNX.Execute("Delete from PRULE where IDMachine = ?IDMachine? and IDMaterial = ?IDMaterial? and IDRule = ?IDRule?", new { IDMachine = Rule.IDMACHINE, IDMaterial = Rule.IDMATERIAL, IDRule = Rule.IDRule }, Transaction) != 0;
                    }
                    else
                    {
                        Saved = Saved && dbctx.CNX.Execute("Delete from PRULE where IDMachine = @IDMachine and IDMaterial = @IDMaterial and IDRule = @IDRule",    new { IDMachine = Rule.IDMACHINE, IDMaterial = Rule.IDMATERIAL, IDRule = Rule.IDRule }, Transaction) != 0;
                    }
                }
                // Rules in the Unchanged state are skipped entirely.
                foreach (TCutRule Rule in DBMachine.Rules)
                {
                    // A Modified rule first has all its stored captions deleted, then every
                    // caption is inserted again. This replaces the whole rule, including captions
                    // that were dropped. The delete must find at least one row.
                    if (Rule.CurrentState == EntityState.Modified)
                    {
                        if (Environment.Is64BitProcess && dbctx.CNX is System.Data.OleDb.OleDbConnection)
                        {
                            Saved = Saved && dbctx.CNX.Execute("Delete from PRULE where IDMachine = ?IDMACHINE? and IDMaterial = ?IDMATERIAL? and IDRule = ?IDRule?", new { IDMACHINE = Rule.IDMACHINE, IDMATERIAL = Rule.IDMATERIAL, IDRule = Rule.IDRule }, Transaction) != 0;
                        }
                        else
                        {
                            Saved = Saved && dbctx.CNX.Execute("Delete from PRULE where IDMachine = @IDMACHINE and IDMaterial = @IDMATERIAL and IDRule = @IDRule", new { IDMACHINE = Rule.IDMACHINE, IDMATERIAL = Rule.IDMATERIAL, IDRule = Rule.IDRule }, Transaction) != 0;
                        }
                    }
                    // Any rule that isn't Unchanged has all its RuleCaptions inserted. For an
                    // Added rule, no delete runs first. The values come from each caption, so the
                    // captions must carry the machine, material and rule ids themselves.
                    if (Rule.CurrentState != EntityState.Unchanged)
                    {
                        foreach (TRule RC in Rule.RuleCaptions)
                        {
                            if (Environment.Is64BitProcess && dbctx.CNX is System.Data.OleDb.OleDbConnection)
                            {
                                Saved = Saved && dbctx.CNX.Execute("Insert into PRULE (IDMACHINE,IDMATERIAL,IDRULE,LANGUAGECODE,RULECODE) VALUES (?IDMACHINE?,?IDMATERIAL?,?IDRULE?,?LANGUAGECODE?,?RULECODE?)", new { IDMACHINE = RC.IDMACHINE, IDMATERIAL = RC.IDMATERIAL, IDRULE = RC.IDRULE, LANGUAGECODE = RC.LANGUAGECODE, RULECODE = RC.RULECODE }, Transaction) != 0;
                            }
                            else
                            {
                                Saved = Saved && dbctx.CNX.Execute("Insert into PRULE (IDMACHINE,IDMATERIAL,IDRULE,LANGUAGECODE,RULECODE) VALUES (@IDMACHINE,@IDMATERIAL,@IDRULE,@LANGUAGECODE,@RULECODE)", new { IDMACHINE = RC.IDMACHINE, IDMATERIAL = RC.IDMATERIAL, IDRULE = RC.IDRULE, LANGUAGECODE = RC.LANGUAGECODE, RULECODE = RC.RULECODE }, Transaction) != 0;
                            }
                        }
                    }
                }
            }
            return Saved;
        }
        /// <summary>
        /// Savegarde des paramètres modifiés / mise à jour
        /// </summary>
        /// <param name="DBMachine"></param>
        /// <param name="Transaction"></param>
        /// <returns></returns>
        private bool SaveParametersChanges(TMachine DBMachine, System.Data.Common.DbTransaction Transaction = null)
        {
            // Applies parameter changes: removed parameters first, then every parameter whose
            // state isn't Unchanged. Added and modified parameters are handled in separate
            // branches.
            bool Saved = false;
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                Saved = true;
                // For each removed parameter, its values are deleted from the table that matches
                // its link kind, then its captions, then the parameter row. The children go before
                // the parent row.
                foreach (var Parameter in DBMachine.RemovedParameters)
                {
                    // The same test appears throughout this method. MATERIALLINKED true together
                    // with LinkType.GenericRule means the values live in PARAMETER_MATERIAL_VALUE;
                    // anything else means PARAMETER_VALUE.
                    if (Parameter.MATERIALLINKED == true && Parameter.LINKTYPE == (short)CAMData.LinkType.GenericRule)
                    {
                        dbctx.CNX.Execute("Delete from PARAMETER_MATERIAL_VALUE where IDPARAMETER = @IDPARAMETER", new { IDPARAMETER = Parameter.IDPARAMETER}, Transaction);
                    }
                    else
                    {
                        dbctx.CNX.Execute("Delete from PARAMETER_VALUE where IDPARAMETER = @IDPARAMETER", new { IDPARAMETER = Parameter.IDPARAMETER}, Transaction);
                    }
                    dbctx.CNX.Execute("Delete from PARAMETER_CAPTION where IDPARAMETER = @IDPARAMETER", new { IDPARAMETER = Parameter.IDPARAMETER}, Transaction);
                    // Only the PARAMETER delete must affect a row for Saved to stay true, as a
                    // parameter may have no values or no captions.
                    Saved = Saved && dbctx.CNX.Execute("Delete from PARAMETER where IDPARAMETER = @IDPARAMETER", new { IDPARAMETER = Parameter.IDPARAMETER}, Transaction) != 0;
                }
                // Only parameters whose state isn't Unchanged are written. Parameters that are
                // only in RemovedParameters were handled above.
                foreach (TParameter Parameter in DBMachine.Parameters.Values.Where(x => x.CurrentState != EntityState.Unchanged))
                {
                    // For an Added parameter, the parameter row is inserted first so that its new
                    // id exists. That id is then given to its captions and values before they are
                    // inserted.
                    if (Parameter.CurrentState == EntityState.Added)
                    {
                        // On insert la première ligne du parametre
                        long NewID = dbctx.CNX.Insert(Parameter, Transaction);
                        // Dapper.Contrib's Insert returns the generated key. A value of 0 or less
                        // counts as a failure. Even then, the id is still assigned to the
                        // parameter and to its children below.
                        Saved = Saved && NewID > 0;
                        Parameter.IDPARAMETER = (int)NewID;
                        // On fait un insert dans parameter_caption
                        if (Parameter.LocalCaptions != null)
                        {
                            // Each caption gets the new id before its insert, so the caption
                            // objects in memory now point to the stored parameter.
                            foreach (TParameterCaption ListItem in Parameter.LocalCaptions)
                            {
                                ListItem.IDPARAMETER = (int)NewID;
                                if (Environment.Is64BitProcess && dbctx.CNX is System.Data.OleDb.OleDbConnection) 
                                {
                                    Saved = Saved && dbctx.CNX.Execute("Insert into PARAMETER_CAPTION (IDPARAMETER,LANGUAGECODE,CAPTION) VALUES (?IDPARAMETER?,?LANGUAGECODE?,?CAPTION?)", ListItem, Transaction) != 0;
                                }
                                else
                                {
                                    Saved = Saved && dbctx.CNX.Execute("Insert into PARAMETER_CAPTION (IDPARAMETER,LANGUAGECODE,CAPTION) VALUES (@IDPARAMETER,@LANGUAGECODE,@CAPTION)", ListItem, Transaction) != 0;
                                }
                            }
                        }
                        // On fait un insert dans paramtervalue ou parametermaterialvalue
                        if (Parameter.MATERIALLINKED == true && Parameter.LINKTYPE == (short)CAMData.LinkType.GenericRule)
                        {
                            // Values already marked Deleted are not inserted for a new parameter.
                            // Every other value is inserted with the new id, whatever its state.
                            foreach (TParameterMaterialValue ValueItem in Parameter.ParameterMaterialValues.Values.Where(x => x.CurrentState != EntityState.Deleted))
                            {
                                ValueItem.IDPARAMETER = (int)NewID;

                                if (Environment.Is64BitProcess && dbctx.CNX is System.Data.OleDb.OleDbConnection)
                                {
                                    Saved = Saved && dbctx.CNX.Execute("Insert into PARAMETER_MATERIAL_VALUE (IDMACHINE,IDMATERIAL,IDPARAMETER,QUALITY,STRVALUE) VALUES (?IDMACHINE?,?IDMATERIAL?,?IDPARAMETER?,?QUALITY?,?STRVALUE?)", ValueItem, Transaction) != 0;
                                }
                                else
                                {
                                    Saved = Saved && dbctx.CNX.Execute("Insert into PARAMETER_MATERIAL_VALUE (IDMACHINE,IDMATERIAL,IDPARAMETER,QUALITY,STRVALUE) VALUES (@IDMACHINE,@IDMATERIAL,@IDPARAMETER,@QUALITY,@STRVALUE)", ValueItem, Transaction) != 0;
                                }
                            }
                        }
                        else
                        {
                            // Same as above for PARAMETER_VALUE: each non-Deleted value gets the
                            // new id and is inserted with its IDMACHINE and IDTHICKNESS.
                            foreach (TParameterValue ValueItem in Parameter.Values.Values.Where(x => x.CurrentState != EntityState.Deleted))
                            {
                                ValueItem.IDPARAMETER = (int)NewID;
                                if (Environment.Is64BitProcess && dbctx.CNX is System.Data.OleDb.OleDbConnection)
                                {
                                    Saved = Saved && dbctx.CNX.Execute("Insert into PARAMETER_VALUE (IDMACHINE,IDPARAMETER,IDTHICKNESS,QUALITY,STRVALUE) VALUES (?IDMACHINE?,?IDPARAMETER?,?IDTHICKNESS?,?QUALITY?,?STRVALUE?)", ValueItem, Transaction) != 0;
                                }
                                else
                                {
                                    Saved = Saved && dbctx.CNX.Execute("Insert into PARAMETER_VALUE (IDMACHINE,IDPARAMETER,IDTHICKNESS,QUALITY,STRVALUE) VALUES (@IDMACHINE,@IDPARAMETER,@IDTHICKNESS,@QUALITY,@STRVALUE)", ValueItem, Transaction) != 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        // This branch handles a parameter that exists already. Its values are
                        // applied per state in a fixed order: deletes, then inserts, then updates.
                        // Its captions are replaced, and its row is updated last.
                        if (Parameter.CurrentState != EntityState.Unchanged)
                        {
                            // Pour un changement du linktype
                            if (Parameter.MATERIALLINKED == true && Parameter.LINKTYPE == (short)CAMData.LinkType.GenericRule)
                            {
                                // Each deleted material value is removed by its full key:
                                // parameter, machine, material and quality. The delete must find
                                // the row.
                                foreach (TParameterMaterialValue ValueItem in Parameter.ParameterMaterialValues.Values.Where(x => x.CurrentState == EntityState.Deleted))
                                {
                                    if (Environment.Is64BitProcess && dbctx.CNX is System.Data.OleDb.OleDbConnection)
                                    {
                                        Saved = Saved && dbctx.CNX.Execute("Delete from PARAMETER_MATERIAL_VALUE WHERE IDPARAMETER = ?IDPARAMETER? AND IDMACHINE = ?IDMACHINE? AND IDMATERIAL = ?IDMATERIAL? AND QUALITY = ?QUALITY?", ValueItem, Transaction) != 0;
                                    }
                                    else
                                    {
                                        Saved = Saved && dbctx.CNX.Execute("Delete from PARAMETER_MATERIAL_VALUE WHERE IDPARAMETER = @IDPARAMETER AND IDMACHINE = @IDMACHINE AND IDMATERIAL = @IDMATERIAL AND QUALITY = @QUALITY", ValueItem, Transaction) != 0;
                                    }
                                }
                                // Each added material value is inserted with its own IDPARAMETER.
                                // Unlike the Added branch above, the id is not reassigned here, so
                                // it must already be set.
                                foreach (TParameterMaterialValue ValueItem in Parameter.ParameterMaterialValues.Values.Where(x => x.CurrentState == EntityState.Added))
                                {
                                    if (Environment.Is64BitProcess && dbctx.CNX is System.Data.OleDb.OleDbConnection)
                                    {
                                        Saved = Saved && dbctx.CNX.Execute("Insert into PARAMETER_MATERIAL_VALUE (IDMACHINE,IDPARAMETER,IDMATERIAL,QUALITY,STRVALUE) VALUES (?IDMACHINE?,?IDPARAMETER?,?IDMATERIAL?,?QUALITY?,?STRVALUE?)", ValueItem, Transaction) != 0;
                                    }
                                    else
                                    {
                                        Saved = Saved && dbctx.CNX.Execute("Insert into PARAMETER_MATERIAL_VALUE (IDMACHINE,IDPARAMETER,IDMATERIAL,QUALITY,STRVALUE) VALUES (@IDMACHINE,@IDPARAMETER,@IDMATERIAL,@QUALITY,@STRVALUE)", ValueItem, Transaction) != 0;
                                    }
                                }
                                // Modified material values go through Dapper.Contrib's Update. It
                                // returns false when no row matches the key.
                                foreach (TParameterMaterialValue ValueItem in Parameter.ParameterMaterialValues.Values.Where(x => x.CurrentState == EntityState.Modified))
                                {
                                    Saved = Saved && dbctx.CNX.Update(ValueItem, Transaction);
                                }
                            }
                            else
                            {
                                // This is the thickness counterpart of the branch above, and it
                                // runs in the same order: deleted values, added values, modified
                                // values. Rows are keyed by parameter, machine, thickness and
                                // quality.
                                foreach (TParameterValue ValueItem in Parameter.Values.Values.Where(x => x.CurrentState == EntityState.Deleted))
                                {
                                    if (Environment.Is64BitProcess && dbctx.CNX is System.Data.OleDb.OleDbConnection)
                                    {
                                        Saved = Saved && dbctx.CNX.Execute("Delete from PARAMETER_VALUE WHERE IDPARAMETER = ?IDPARAMETER? AND IDMACHINE = ?IDMACHINE? AND IDTHICKNESS = ?IDTHICKNESS? AND QUALITY = ?QUALITY?", ValueItem, Transaction) != 0;
                                    }
                                    else
                                    {
                                        Saved = Saved && dbctx.CNX.Execute("Delete from PARAMETER_VALUE WHERE IDPARAMETER = @IDPARAMETER AND IDMACHINE = @IDMACHINE AND IDTHICKNESS = @IDTHICKNESS AND QUALITY = @QUALITY", ValueItem, Transaction) != 0;
                                    }
                                }

                                foreach (TParameterValue ValueItem in Parameter.Values.Values.Where(x => x.CurrentState == EntityState.Added))
                                {
                                    if (Environment.Is64BitProcess && dbctx.CNX is System.Data.OleDb.OleDbConnection)
                                    {
                                        Saved = Saved && dbctx.CNX.Execute("Insert into PARAMETER_VALUE (IDPARAMETER,IDMACHINE,IDTHICKNESS,QUALITY,STRVALUE) VALUES (?IDPARAMETER?,?IDMACHINE?,?IDTHICKNESS?,?QUALITY?,?STRVALUE?)", ValueItem, Transaction) != 0;
                                    }
                                    else
                                    {
                                        Saved = Saved && dbctx.CNX.Execute("Insert into PARAMETER_VALUE (IDPARAMETER,IDMACHINE,IDTHICKNESS,QUALITY,STRVALUE) VALUES (@IDPARAMETER,@IDMACHINE,@IDTHICKNESS,@QUALITY,@STRVALUE)", ValueItem, Transaction) != 0;
                                    }
                                }
                                foreach (TParameterValue ValueItem in Parameter.Values.Values.Where(x => x.CurrentState == EntityState.Modified))
                                {
                                    Saved = Saved && dbctx.CNX.Update(ValueItem, Transaction);
                                }
                            }
                            // All captions of the parameter are deleted, and the result is
                            // ignored, because a parameter may have none. The current
                            // LocalCaptions are then inserted, so the stored captions always equal
                            // the list in memory.
                            dbctx.CNX.Execute("Delete from PARAMETER_CAPTION Where IDPARAMETER = @IDPARAMETER", new { IDPARAMETER = Parameter.IDPARAMETER }, Transaction);
                            if (Parameter.LocalCaptions != null)
                            {
                                foreach (TParameterCaption ListItem in Parameter.LocalCaptions)
                                {
                                    if (Environment.Is64BitProcess && dbctx.CNX is System.Data.OleDb.OleDbConnection)
                                    {
                                        Saved = Saved && dbctx.CNX.Execute("Insert into PARAMETER_CAPTION (IDPARAMETER,LANGUAGECODE,CAPTION) VALUES (?IDPARAMETER?,?LANGUAGECODE?,?CAPTION?)", ListItem, Transaction) != 0;
                                    }
                                    else
                                    {
                                        Saved = Saved && dbctx.CNX.Execute("Insert into PARAMETER_CAPTION (IDPARAMETER,LANGUAGECODE,CAPTION) VALUES (@IDPARAMETER,@LANGUAGECODE,@CAPTION)", ListItem, Transaction) != 0;
                                    }
                                }
                            }
                            // The parameter row itself is updated last, after its values and
                            // captions.
                            Saved = Saved && dbctx.CNX.Update(Parameter, Transaction);
                        }
                    }
                }
            }
            return Saved;
        }
        #endregion SaveMachineSettings specific methods


        /// <summary>
        /// Retourne l'objet machine associé à l'id saisi
        /// </summary>
        /// <param name="MachineId"></param>
        /// <returns></returns>
        private TMachine GetDBMachine(int MachineId, IEnumerable<TMaterial> Materials = null, IEnumerable<TThickness> Thicknesses = null, System.Data.Common.DbTransaction Transaction = null)
        {
            // Returns null when no machine has this id. The files, rules and parameters are loaded
            // only for a machine that exists.
            TMachine tMachine = null;
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                tMachine = Dapper.SqlMapper.Query<TMachine>(dbctx.CNX, "Select * from Machine Where IDMachine = @Id", new { Id = MachineId }, Transaction).FirstOrDefault();
                if (tMachine != null)
                {
                    tMachine.PostProcessorFiles = GetPPFiles(MachineId, Transaction);
                    tMachine.Rules = GetCutRules(MachineId, Materials, Transaction);
                    tMachine.Parameters = GetParameters(MachineId, Materials, Thicknesses, Transaction);
                }
            }
            return tMachine;
        }

        private IList<TPostProcessor> GetPPFiles(int MachineId, System.Data.Common.DbTransaction Transaction = null)
        {
            // Returns every POST_PROCESSOR row of the machine as a list. With no rows, the list is
            // empty.
            List<TPostProcessor> TPPs = null;
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                TPPs = Dapper.SqlMapper.Query<TPostProcessor>(dbctx.CNX, "Select * from POST_PROCESSOR Where IDMachine = @Id", new { Id = MachineId }, Transaction).ToList();
            }
            return TPPs;
        }

        private IList<TCutRule> GetCutRules(int MachineId, IEnumerable<TMaterial> Materials = null, System.Data.Common.DbTransaction Transaction = null)
        {
            // Builds one TCutRule for each (material, rule id) pair. Its RuleCaptions hold that
            // pair's rows in every language.
            List<TCutRule> Rules = new List<TCutRule>();
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                string strSQL;
                // With no material list, all the machine's rules are read. With a list, only rules
                // for those materials are read, and an empty list gives no rules.
                if (Materials == null)
                {
                    strSQL = "Select * from pRule Where IDMachine = @Id order by IDMaterial, IDRule";
                }
                else
                {
                    strSQL = "Select * from pRule Where IDMachine = @Id and IdMaterial in @Materials order by IDMaterial, IDRule";
                }
                // GroupBy keeps groups in the order their keys first appear, which here follows
                // the ORDER BY on material and rule. For example, the rows (3,1,"e"), (3,1,"f")
                // and (3,2,"e") give two rules: the first has two captions and the second has one.
                var Results = Dapper.SqlMapper.Query<TRule>(dbctx.CNX, strSQL, new { Id = MachineId, Materials = Materials?.Select(x => x.IDMATERIAL) }, Transaction).GroupBy(x => new { x.IDMATERIAL, x.IDRULE }, x => x);

                if (Results.Count() > 0)
                {
                    foreach (var Result in Results)
                    {
                        TCutRule CurrentDBRule = new TCutRule
                        {
                            RuleCaptions = Result.ToArray()
                        };
                        Rules.Add(CurrentDBRule);
                    }
                }
            }
            return Rules;
        }

        /// <summary>
        /// Retourne la liste des paramètres correspondant à la machine saisie
        /// </summary>
        /// <param name="MachineId"></param>
        /// <returns></returns>
        private Dictionary<string, TParameter> GetParameters(int MachineId, IEnumerable<TMaterial> Materials = null, IEnumerable<TThickness> Thicknesses = null, System.Data.Common.DbTransaction Transaction = null)
        {
            // Loads the machine's parameters with their captions and values, keyed by parameter
            // name. Thickness-linked and material-linked parameters are read by two separate
            // queries that fill the same lookup.
            Dictionary<string, TParameter> Parameters = null;
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                // All the machine's captions are read once and grouped by parameter id. Both
                // mapping passes below then take them from this dictionary.
                var captions = Dapper.SqlMapper.Query<TParameterCaption>(dbctx.CNX, "Select pc.IDParameter as IDParameter, pc.LanguageCode, pc.Caption from PARAMETER_CAPTION pc INNER JOIN PARAMETER p ON pc.IDParameter = p.IDParameter Where p.IDMachine = @Id order by pc.IDParameter, pc.LanguageCode", new { Id = MachineId }, Transaction);
                var captionsDico = captions.GroupBy(x => x.IDPARAMETER).ToDictionary(g => g.Key, g => g.ToList());

                // This is shared by both queries. It maps a parameter id to one TParameter object,
                // so the many joined rows of one parameter are merged into a single object.
                Dictionary<int, TParameter> lookup = new Dictionary<int, TParameter>();
                // The value columns are aliased with a pv prefix. The alias pvIDParameter marks
                // where Dapper splits each row between the parameter and the value.
                string strSQL = "Select p.IDParameter as IDParameter, p.IDMachine as IDMachine, p.Name, p.MaterialLinked, p.UserParameter, p.DefaultValue, p.ValueInfo, p.LinkType, pv.IDParameter as pvIDParameter, pv.IDThickness, pv.IDMachine as pvIDMachine, pv.Quality, pv.StrValue ";
                strSQL += "from PARAMETER p LEFT OUTER JOIN PARAMETER_VALUE pv on pv.IDParameter = p.IDParameter Where p.LINKTYPE = 0 and p.IDMachine = @MId ";
                // The thickness filter sits in the WHERE clause on a pv column. A parameter with
                // no value row for the listed thicknesses therefore returns no row at all and is
                // left out of the result, even though the join is an outer join.
                if (Thicknesses != null)
                {
                    strSQL += "and pv.IDThickness in @Thicks ";
                }
                strSQL += "Order by p.IDParameter, pv.IDThickness";
                // Dapper's Query buffers the rows by default, so this lambda runs for every row
                // during this call. The returned sequence is not used: only the lookup it fills
                // matters.
                var ReqThickness = dbctx.CNX.Query<TParameter, TParameterValue, TParameter>(strSQL, (p, pv) =>
                {
                    TParameter parameterEntry;
                    // The first row of a parameter stores its object in the lookup. Later rows of
                    // the same parameter add their values to that stored object.
                    if (!lookup.TryGetValue(p.IDPARAMETER, out parameterEntry))
                    {
                        lookup.Add(p.IDPARAMETER, parameterEntry = p);
                    }
                    // With the LEFT OUTER JOIN, a parameter with no value row arrives with pv
                    // null. Its Values then stay null, and its captions are set below.
                    if (pv != null)
                    {
                        // The aliased columns pvIDParameter and pvIDMachine don't map onto the
                        // value's id properties. The ids are therefore copied from the parameter
                        // row.
                        pv.IDPARAMETER = p.IDPARAMETER;
                        pv.IDMACHINE = p.IDMACHINE;
                        if (parameterEntry.Values == null)
                        {
                            parameterEntry.Values = new Dictionary<Tuple<int?, int?>, TParameterValue>();
                        }
                        if (parameterEntry.LocalCaptions == null)
                        {
                            if (captionsDico.ContainsKey(p.IDPARAMETER))
                            {
                                parameterEntry.LocalCaptions = captionsDico[p.IDPARAMETER];
                            }
                            else
                            {
                                parameterEntry.LocalCaptions = new List<TParameterCaption>();
                            }
                        }
                        // Values are keyed by (thickness, quality). Two rows with the same
                        // thickness and quality for one parameter would make Add throw.
                        parameterEntry.Values.Add(new Tuple<int?, int?>(pv.IDTHICKNESS, pv.QUALITY == null ? (int?)null : pv.QUALITY), pv);
                    }
                    return parameterEntry;
                },
                new { MId = MachineId, Thicks = Thicknesses?.Select(x => x.IDTHICKNESS) }, Transaction, splitOn: "pvIDParameter");

                // The second pass reads parameters with LINKTYPE 1 and their values from
                // PARAMETER_MATERIAL_VALUE. The first pass reads LINKTYPE 0. A parameter id
                // appears in only one of the two passes, and rows with any other link type are
                // never loaded.
                strSQL = "Select p.IDParameter as IDParameter, p.IDMachine as IDMachine, p.Name, p.MaterialLinked, p.UserParameter, p.DefaultValue, p.ValueInfo, p.LinkType as LINKTYPE, pmv.IDParameter as pmvIDParameter, pmv.IDMaterial, pmv.IDMachine as pmvIDMachine, pmv.Quality, pmv.StrValue ";
                // As with thicknesses, the material filter in the WHERE clause drops any
                // material-linked parameter that has no value for the listed materials.
                strSQL += "from PARAMETER p LEFT OUTER JOIN PARAMETER_MATERIAL_VALUE pmv on pmv.IDParameter = p.IDParameter Where p.LINKTYPE = 1 and p.IDMachine = @MId ";
                if (Materials != null)
                {
                    strSQL += "and pmv.IDMaterial in @Mats ";
                }
                strSQL += "Order by p.IDParameter, pmv.IDMaterial";
                var ReqMaterial = dbctx.CNX.Query<TParameter, TParameterMaterialValue, TParameter>(strSQL, (p, pmv) =>
                {
                    // LINKTYPE is set to 1 on every parameter mapped here. This matches the WHERE
                    // filter, so the value does not depend on how the column maps.
                    p.LINKTYPE = (Int16)1;
                    TParameter parameterEntry;
                    if (!lookup.TryGetValue(p.IDPARAMETER, out parameterEntry))
                    {
                        lookup.Add(p.IDPARAMETER, parameterEntry = p);
                    }
                    if (pmv != null)
                    {
                        pmv.IDPARAMETER = p.IDPARAMETER;
                        // A null machine id on the parameter becomes 0 on the value.
                        pmv.IDMACHINE = p.IDMACHINE.GetValueOrDefault();
                        if (parameterEntry.ParameterMaterialValues == null)
                        {
                            parameterEntry.ParameterMaterialValues = new Dictionary<Tuple<int?, int?>, TParameterMaterialValue>();
                        }
                        // Material values are keyed by (material, quality). A duplicate pair would
                        // make Add throw.
                        parameterEntry.ParameterMaterialValues.Add(new Tuple<int?, int?>(pmv.IDMATERIAL, (int?)pmv.QUALITY), pmv);
                    }
                    return parameterEntry;
                },
                new { MId = MachineId, Mats = Materials?.Select(x => x.IDMATERIAL) }, Transaction, splitOn: "pmvIDParameter");

                // Parameters are returned by name rather than by id, so two parameters with the
                // same name end up as one entry.
                Parameters = new Dictionary<string, TParameter>();
                foreach (TParameter Value in lookup.Values)
                {
                    // Only a thickness-linked parameter with a value row got its captions above;
                    // every parameter gets them, so that saving it re-inserts them all.
                    if (Value.LocalCaptions == null)
                    {
                        Value.LocalCaptions = captionsDico.ContainsKey(Value.IDPARAMETER) ? captionsDico[Value.IDPARAMETER] : new List<TParameterCaption>();
                    }
                    // When names collide, a later material-linked parameter replaces the entry. A
                    // later parameter that isn't material-linked is dropped, and the earlier one
                    // is kept.
                    if (Parameters.ContainsKey(Value.NAME))
                    {
                        if (Value.MATERIALLINKED != null && Value.MATERIALLINKED == true)
                        {
                            // On remplace la valeur de dico par le plus complet
                            Parameters.Remove(Value.NAME);
                            Parameters.Add(Value.NAME, Value);
                        }
                    }
                    else
                    {
                        Parameters.Add(Value.NAME, Value);
                    }
                }
            }
            return Parameters;
        }

        /// <summary>
        /// Retourne la liste des Machine + la Machine ciblée via iD
        /// </summary>
        /// <param name="IdMachine"></param>
        /// <param name="oMachine"></param>
        /// <returns></returns>
        public IEnumerable<TMachine> CBInitMachine(int? IdMachine, out TMachine oMachine)
        {
            // Returns every machine ordered by name, with a placeholder first, and picks the
            // selected machine through the out parameter. The queries run outside any transaction.
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                List<TMachine> Machines = Dapper.SqlMapper.Query<TMachine>(dbctx.CNX, "Select * from Machine Order by Name").ToList();
                // The placeholder has IDMACHINE 0 and its name comes from GetText(2722). It is
                // inserted at index 0, so First() always returns it.
                TMachine newmac = new TMachine();
                newmac.IDMACHINE = 0;
                newmac.NAME = IxreZa.IxreZa.DefaultSettings.GetText(2722);
                Machines.Insert(0, newmac);
 
                IEnumerable<TMachine> result = Machines;
                // With no id, the placeholder is selected.
                if (!IdMachine.HasValue)
                {
                    oMachine = result.First();
                }
                else
                {
                    // An id that matches no machine leaves oMachine null, and the check below then
                    // falls back to the placeholder. An id of 0 also selects the placeholder,
                    // because it comes first in the list.
                    oMachine = result.Where(x => x.IDMACHINE == Convert.ToInt32(IdMachine)).FirstOrDefault();
                }

                if (oMachine == null)
                {
                    oMachine = result.First();
                }
                return result;
            }
        }
        /// <summary>
        /// Initialisation de 
        /// </summary>
        /// <param name="IdMachine"></param>
        /// <param name="IdMaterial"></param>
        /// <param name="IdRule"></param>
        /// <param name="oRuleString"></param>
        /// <returns></returns>
        public List<TRule> CBInitRule(int? IdMachine, int? IdMaterial, int? IdRule, ref TRule oRuleString)
        {
            //On a un machine selectionnée ?
            if (IdMachine >= 0)
            {
                //On a un materiau selectionné ?
                if (IdMaterial > 0)
                {
                    // This block runs only when both ids are set: IdMachine 0 or more and
                    // IdMaterial above 0. A null id makes the lifted comparison false, so the
                    // method returns null and oRuleString stays unchanged.
                    using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
                    {
                        // Only rules in the current PFLanguage are listed, sorted by their code.
                        List<TRule> Rules = Dapper.SqlMapper.Query<TRule>(dbctx.CNX, "Select * from PRule where LanguageCode = @LanguageCode And IdMachine = @IdMachine And IdMaterial = @IdMaterial Order by RuleCode", new { LanguageCode = Convert.ToString(IxreZa.IxreZa.DefaultSettings.PFLanguage), IdMachine = IdMachine, IdMaterial = IdMaterial }).ToList();
                        //on rajoute undefined dans la rule string
                        if (Rules.Count != 1)
                        {
                            // A placeholder with IDRULE -1 is put first whenever the query returns
                            // no rule or more than one. With exactly one rule, the list has no
                            // placeholder and that rule is the only choice.
                            TRule newrul = new TRule();
                            newrul.IDMACHINE = IdMachine;
                            newrul.IDMATERIAL = IdMaterial;
                            newrul.LANGUAGECODE = "f";
                            newrul.RULECODE = IxreZa.IxreZa.DefaultSettings.GetText(2722);
                            newrul.IDRULE = -1;
                            Rules.Insert(0, newrul);

                        }

                        IEnumerable<TRule> result = Rules;
                        // Since IdMachine is at least 0 here, this branch runs only for machine 0,
                        // and it selects the first entry.
                        if (IdMachine <= 0)
                        {
                            oRuleString = result.First();
                        }
                        else
                        {
                            // Convert.ToInt32 turns a null IdRule into 0, so a missing rule id
                            // selects the rule with IDRULE 0 if there is one. For example, with
                            // IdRule null and rules 0 and 3, rule 0 is selected.
                            oRuleString = result.Where(x => x.IDRULE == Convert.ToInt32(IdRule) && x.IDMACHINE == Convert.ToInt32(IdMachine)).FirstOrDefault();
                        }

                        if (oRuleString == null)
                        {
                            oRuleString = result.First();
                        }
                        return Rules;
                    }
                }
            }
            // Reached when either id is missing or out of range. The caller gets null and no list.
            return null;
        }
        /// <summary>
        /// Permet de déterminer la bonne machine pour l'exécution
        /// </summary>
        /// <param name="IdMaterial"></param>
        /// <param name="IdMaterialType"></param>
        /// <param name="IdThickness"></param>
        /// <param name="oIdRule"></param>
        /// <returns></returns>
        public TMachine GetAssociateTMachine(int? IdMaterial, int? IdMaterialType, int? IdThickness, out int? oIdRule)
        {
            // Finds the machine and rule tied to a material, material type and thickness. It
            // returns null, with oIdRule set to -1, when no association row matches or its machine
            // no longer exists.
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                // In SQL, comparing with NULL is never true, so a null argument matches no
                // association row and leads to the not-found result.
                IEnumerable<TAssociateMachineMaterial> ResultQuery = Dapper.SqlMapper.Query<TAssociateMachineMaterial>(dbctx.CNX, "Select * from ASSOCIATE_MACHINE_MATERIAL where IdMaterial = @IdMaterial And IdmaterialType = @IdMaterialType And IdThickness = @IdThickness", new { IdMaterial = IdMaterial, IdMaterialType = IdMaterialType, IdThickness = IdThickness });
                if (ResultQuery.Count() > 0)
                {
                    bool Exits = false;
                    // When several rows match, only the first one is used. Its IDRULE and
                    // IDMACHINE must not be null, because .Value is read directly.
                    oIdRule = ResultQuery.First().IDRULE.Value;
                    int Id = ResultQuery.First().IDMACHINE.Value;
                    // GetTMachine returns the default machine when the id is unknown, but Exits is
                    // then false, so that fallback is not used here.
                    TMachine Item = GetTMachine(Id, out Exits);
                    if (Exits)
                    {
                        return Item;
                    }
                }
                // This also overwrites the rule id read above when the machine row is missing.
                oIdRule = -1;
                return null;
            }
        }

        public TMachine GetTMachine(string Name, out bool Exist)
        {
            // Exist is true only when a machine has this exact name. Otherwise the first machine
            // by name is returned with Exist false, and null is returned when the table is empty.
            Exist = false;
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {

                IEnumerable<TMachine> ResultQuery = Dapper.SqlMapper.Query<TMachine>(dbctx.CNX, "Select * from Machine Where Name = @Name", new { Name = Name });

                if (ResultQuery.Count() > 0)
                {
                    Exist = true;
                    return ResultQuery.First();
                }
                else
                {
                    //récupération de la machine par défaut
                    ResultQuery = Dapper.SqlMapper.Query<TMachine>(dbctx.CNX, "Select Top 1 * from Machine Order by Name");
                    // Falls back to the first machine in name order, the same machine
                    // GetTMachine(int?, out) falls back to.
                    if (ResultQuery.Count() > 0)
                    {
                        return ResultQuery.First();
                    }
                    return null;
                }
            }

        }


        /// <summary>
        /// Works like the name-based overload, but looks the machine up by id. A null IdMachine
        /// matches no row and so returns the default machine with Exist false.
        /// </summary>
        public TMachine GetTMachine(int? IdMachine, out bool Exist)
        {
            Exist = false;
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                IEnumerable<TMachine> ResultQuery = Dapper.SqlMapper.Query<TMachine>(dbctx.CNX, "Select * from Machine Where IdMachine = @IdMachine", new { IdMachine = IdMachine });

                if (ResultQuery.Count() > 0)
                {
                    Exist = true;
                    return ResultQuery.First();
                }
                else
                {
                    //récupération de la machine par défaut
                    ResultQuery = Dapper.SqlMapper.Query<TMachine>(dbctx.CNX, "Select Top 1 * from Machine Order by Name");
                    if (ResultQuery.Count() > 0)
                    {
                        return ResultQuery.First();
                    }
                    return null;
                }
            }
        }


        /// <summary>
        /// Returns null both when the id has no row and when IdMachine is null. Unlike the
        /// overloads above, it has no fallback.
        /// </summary>
        public TMachine GetTMachine(int? IdMachine)
        {
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {
                IEnumerable<TMachine> ResultQuery = Dapper.SqlMapper.Query<TMachine>(dbctx.CNX, "Select * from Machine Where IdMachine = @IdMachine", new { IdMachine = IdMachine });
                if (ResultQuery.Count() > 0)
                {
                    return ResultQuery.First();
                }
            }
            return null;
        }

        /// <summary>
        /// Tries three things in turn: an exact match on machine, material, code and language
        /// (Exist true); then any rule of that machine, material and language (Exist false); then a
        /// new TRule that is not stored.
        /// </summary>
        public TRule GetTRule(int? IdMachine, int? IdMaterial, string RuleCode, string LanguageCode, out bool Exist)
        {
            Exist = false;
            using (CAMData.Data.DBManagement.DBContext dbctx = CAMData.Data.DBManagement.DBContext.GetDBContext())
            {

                IEnumerable<TRule> ResultQuery = Dapper.SqlMapper.Query<TRule>(dbctx.CNX, "Select * from pRULE Where IDMachine = @IdMachine And IDMaterial = @IdMaterial And RuleCode = @RuleCode And LanguageCode = @LanguageCode", new { IdMachine = IdMachine, IdMaterial = IdMaterial, RuleCode = RuleCode, LanguageCode = LanguageCode });
                if (ResultQuery.Count() > 0)
                {
                    Exist = true;
                    return ResultQuery.First();
                }
                else
                {
                    //récupération de la règle par défaut
                    ResultQuery = Dapper.SqlMapper.Query<TRule>(dbctx.CNX, "Select Top 1 * from pRULE Where IDMachine = @IdMachine And IDMaterial = @IdMaterial And LanguageCode = @LanguageCode", new { IdMachine = IdMachine, IdMaterial = IdMaterial, LanguageCode = LanguageCode });
                    // Top 1 here has no ORDER BY, so which rule of the machine and material comes
                    // back is not fixed by the query.
                    if (ResultQuery.Count() > 0)
                    {
                        return ResultQuery.First();
                    }
                }
                // The last fallback is built in memory only. It has IDRULE 0 and an empty
                // RULECODE, carries the ids and language that were passed in, and is never written
                // to the database.
                return new TRule { IDMACHINE = IdMachine, IDMATERIAL = IdMaterial, IDRULE = 0, LANGUAGECODE = LanguageCode, RULECODE = "" };
            }
        }

        #endregion Public
    }
}
