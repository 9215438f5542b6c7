using System.Collections.Generic;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Protective film of the object selection: the blocks under film are shown in the film
    /// colour.
    /// </summary>
    public class ProtectiveFilmMode
    {
        private readonly Model _viewport;
        private readonly HashSet<string> _lBlockNames = new HashSet<string>();

        public ProtectiveFilmMode(Model viewport)
        {
            _viewport = viewport;
        }

        internal void Add(string sBlockName)
        {
            _lBlockNames.Add(sBlockName);
            Reload();
        }

        /// <summary>
        /// Colours the entities of the filmed blocks again (after the blocks were redrawn).
        /// </summary>
        public void Reload()
        {
            foreach (string sBlockName in _lBlockNames)
            {
                if (_viewport.Blocks.Contains(sBlockName))
                {
                    foreach (Entity ent in _viewport.Blocks[sBlockName].Entities)
                    {
                        ent.ColorMethod = colorMethodType.byEntity;
                        ent.Color = CustomColor._cProtectiveFilmColor;
                    }
                }
            }
            _viewport.Entities.Regen();
            _viewport.Invalidate();
        }
    }
}
