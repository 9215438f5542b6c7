/*
 * Caches parts and assemblies by id for as long as one cache instance lives, so each id is fetched
 * from its repository at most once through that instance. On a miss, a lookup asks the part or
 * assembly repository and stores the result. The assembly lookup passes the cache itself to the
 * assembly repository. Constructors let a caller supply either repository, or both, and create a
 * new one for any left out.
 */
using System.Collections.Generic;
using CAMData.Data;

namespace CAMDBMgt.DataRepository
{
    class CompositeCache
    {

        private Dictionary<int, TAssembly> _Assemblies { get; set; }
        private Dictionary<int, TPart> _Parts { get; set; }

        private PartRepository _PartsRepos { get; set; }
        private AssemblyRepository _AssemblyRepos { get; set; }

        public CompositeCache()
        {
            _Assemblies = new Dictionary<int, TAssembly>();
            _Parts = new Dictionary<int, TPart>();
            _PartsRepos = new PartRepository();
            _AssemblyRepos = new AssemblyRepository();
        }

        public CompositeCache(PartRepository partRepository, AssemblyRepository assemblyRepository)
        {
            _Assemblies = new Dictionary<int, TAssembly>();
            _Parts = new Dictionary<int, TPart>();
            _PartsRepos = partRepository;
            _AssemblyRepos = assemblyRepository;
        }

        public CompositeCache(PartRepository partRepository)
        {
            _Assemblies = new Dictionary<int, TAssembly>();
            _Parts = new Dictionary<int, TPart>();
            _PartsRepos = partRepository;
            _AssemblyRepos = new AssemblyRepository();
        }

        public CompositeCache(AssemblyRepository assemblyRepository)
        {
            _Assemblies = new Dictionary<int, TAssembly>();
            _Parts = new Dictionary<int, TPart>();
            _PartsRepos = new PartRepository();
            _AssemblyRepos = assemblyRepository;
        }

        /// <summary>
        /// Returns the cached part for the reference's IDPart, or loads it through the part
        /// repository and stores it under the loaded part's own IDPart; a null reference gives null
        /// without any lookup.
        /// </summary>
        public TPart GetPart(TPart partReference)
        {
            TPart part = null; 
            if (partReference == null)
                return null;
            if (!_Parts.TryGetValue(partReference.IDPart, out part))
            {
                part = _PartsRepos.GetPart(partReference);
                _Parts.Add(part.IDPart, part);
            }
            return part;

        }

        /// <summary>
        /// Builds a reference carrying only the id, so GetPart(7) checks key 7 and, on a miss, asks
        /// the repository for part 7.
        /// </summary>
        public TPart GetPart(int IDPart)
        {
            return GetPart(new TPart { IDPart = IDPart }); 
        }

        public TAssembly GetAssembly(TAssembly assemblyReference)
        {
            TAssembly assembly = null;
            if (assemblyReference == null)
                return null;
            if (!_Assemblies.TryGetValue(assemblyReference.IDASSEMBLY, out assembly))
            {
                // `this` cannot be passed by ref in a class, so a local copy is handed over,
                // letting the assembly repository resolve what it loads through these same
                // dictionaries.
                CompositeCache cache = this;
                assembly = _AssemblyRepos.GetAssemblyWithCache(assemblyReference, ref cache);
                _Assemblies.Add(assembly.IDASSEMBLY, assembly);
            }
            return assembly;

        }

        public TAssembly GetAssembly(int IDAssembly)
        {
            return GetAssembly(new TAssembly { IDASSEMBLY = IDAssembly });
        }
    }
}
