/*
 * Holds five profile-mode settings as plain get/set properties with no validation or persistence;
 * UserMode keeps one shared static instance in ProfilModeSet, so a change made through it is seen
 * by every reader.
 */
namespace UnfoldSettings
{
    public class ProfilModeSettings
    {
        private int _iCurrentCotaStartFace = 0;
        private int _iProfilBasePattern = 0;

        /// <summary>
        /// Width starts at 100 and rectangle length at 200 until a caller assigns other values.
        /// </summary>
        private double _dWidth = 100;
        private double _dRectangleLength = 200;
        private bool _bProfileRectangleUseOrig = true;

        public int CurrentCotaStartFace
        {
            get { return _iCurrentCotaStartFace; }
            set { _iCurrentCotaStartFace = value; }
        }

        public double Width
        {
            get { return _dWidth; }
            set { _dWidth = value; }
        }

        public double RectangleLength
        {
            get { return _dRectangleLength; }
            set { _dRectangleLength = value; }
        }

        public int ProfilBasePattern
        {
            get { return _iProfilBasePattern; }
            set { _iProfilBasePattern = value; }
        }

        public bool ProfileRectangleUseOrig
        {
            get { return _bProfileRectangleUseOrig; }
            set { _bProfileRectangleUseOrig = value; }
        }
    }

}
