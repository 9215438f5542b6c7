using devDept.Eyeshot;

using UnfoldFileFormat;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Welding mode of the object selection: the welding sizes typed in the panel go to
    /// WeldingSettings; the semi-automatic creation refreshes the weldings of part detection.
    /// </summary>
    public class WeldingMode
    {
        public static event DoubleEventHandler _WeldingMode_WeldingThicknessChanged;
        public static event DoubleEventHandler _WeldingMode_WeldingLengthChanged;
        public static event DoubleEventHandler _WeldingMode_WeldingSpacingChanged;
        public static event StringEventHandler _WeldingMode_UserInfoChanged;

        private readonly Model _viewport;

        public WeldingMode(Model viewport)
        {
            _viewport = viewport;
            ViewportManager.AddWeldingLayer(_viewport);
            _WeldingMode_WeldingThicknessChanged?.Invoke(new DoubleEventArgs(WeldingSettings._dWeldingThickness));
            _WeldingMode_WeldingLengthChanged?.Invoke(new DoubleEventArgs(WeldingSettings._dWeldingLength));
            _WeldingMode_WeldingSpacingChanged?.Invoke(new DoubleEventArgs(WeldingSettings._dWeldingSpacing));
        }

        public void SetWeldingThicknessFromGUI(double dValue)
        {
            WeldingSettings._dWeldingThickness = dValue;
        }

        public void SetWeldingLengthFromGUI(double dValue)
        {
            WeldingSettings._dWeldingLength = dValue;
        }

        public void SetWeldingSpacingFromGUI(double dValue)
        {
            WeldingSettings._dWeldingSpacing = dValue;
        }

        public void SetCreationType(WeldingCreationType eCreationType)
        {
        }

        public void ProcessSemiAuto()
        {
            if (ObjectSelection._PartDetection != null)
                ObjectSelection._PartDetection.UpdateWelding(_viewport);
            _WeldingMode_UserInfoChanged?.Invoke(new StringEventArgs(ZalnoBex.LocalizationResources.PD_Weld));
            _viewport.Invalidate();
        }
    }
}
