// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot.Translators
{
    /// <summary>What ReadAutodesk hands to ReadEntity: the blocks imported so far (all of the drawing's, by name without a leading '*').</summary>
    public class ReadEntityData
    {
        internal ReadEntityData(BlockExKeyedCollection blocks)
        {
            importedBlocks = blocks;
        }

        public BlockExKeyedCollection importedBlocks;
    }
}
