using devDept.Eyeshot;
using devDept.Eyeshot.Translators;

namespace GalviLia.FileIO.Writers
{
    /// <summary>
    /// Parameter class for writing geometry to a GEO file
    /// </summary>
    public class WriteGeoParams : WriteParams
    {
        /// <summary>
        /// 3D environment
        /// </summary>
        public Environment Model { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="environment">3D environment</param>
        /// <param name="selectedOnly">Selected only</param>
        public WriteGeoParams(Environment environment , bool selectedOnly = false) :
            base(environment, selectedOnly)
        {
            // Kept under its own name so GEO writers read the environment directly.
            this.Model = environment;
        }
    }
}
