// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{
    /// <summary>A work unit that reads a file (or a stream) into an array of entities.</summary>
    public abstract class ReadFileAsync : WorkUnit
    {
        protected ReadFileAsync(string fileName)
        {
            FileName = fileName;
        }

        protected ReadFileAsync(Stream stream)
        {
            Stream = stream;
        }

        public string FileName { get; private set; }

        protected Stream Stream { get; set; }

        /// <summary>The entities read; null until the work has run, or when the file could not be read.</summary>
        public Entity[] Entities { get; protected set; }

        /// <summary>The linear units the file declares.</summary>
        public linearUnitsType Units { get; protected set; } = linearUnitsType.Millimeters;

        public virtual supportedLinearUnitsType SupportedLinearUnitsType
        {
            get { return supportedLinearUnitsType.All; }
        }

        protected void CloseStream()
        {
            if (Stream != null)
            {
                Stream.Close();
                Stream = null;
            }
        }

        /// <summary>Adds the entities read to the environment.</summary>
        public virtual void AddToScene(Environment environment)
        {
            if (Entities == null) return;
            environment.Entities.AddRange(Entities.ToList());
        }

        /// <summary>Adds the entities read; the stand-in regenerates at once, whatever the options ask.</summary>
        public void AddToScene(Environment environment, RegenOptions regenOptions)
        {
            AddToScene(environment);
        }
    }
}
