using devDept.Eyeshot;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Contains the parameters attached to the BlockKeyedCollectionChanged event.
    /// </summary>
    public class BlockKeyedCollectionEventArgs
    {
        /// <summary>
        /// May be null when the parameterless constructor is used.
        /// </summary>
        public BlockKeyedCollection _sValue { get; set; }

        /// <summary>
        /// Class constructor.
        /// </summary>
        public BlockKeyedCollectionEventArgs()
        {
            _sValue = null;
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="lsValues">The value sent with the event.</param>
        public BlockKeyedCollectionEventArgs(BlockKeyedCollection lsValues)
        {
            _sValue = lsValues;
        }    
    }
}
