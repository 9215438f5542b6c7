/*
 * Holds one mutable creation-mode integer, default 0, shared through UserMode.TrimModeSet.
 */
namespace UnfoldSettings
{
    public class TrimModeSettings
    {
        private int iCreationMode = 0;

        public int CreationMode
        {
            get { return iCreationMode; }
            set { iCreationMode = value; }
        }
    }
}
