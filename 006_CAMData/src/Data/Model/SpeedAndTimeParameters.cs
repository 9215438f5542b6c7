/*
 * Holds cutting-speed and cycle-time machine settings on a PGSubsetBase, each property passing
 * storage to the inherited GetProperty and SetProperty and tagged with its machine parameter name.
 */
using System.Runtime.CompilerServices;

namespace CAMData.Data.Model
{
    public class SpeedAndTimeParameters : PGSubsetBase
    {
        [MachineParameter("AVDSP")]
        public double DisplacementSpeed
        {
            // Getters here name their property with a string literal equal to the property name,
            // while setters pass only the value, so a renamed property keeps reading under the old
            // literal unless that literal is changed too.
            get { return GetProperty<double>("DisplacementSpeed"); }
            set { SetProperty(value); }
        }

        [MachineParameter("BURNINGSPEED")]
        public double BurningSpeed
        {
            get { return GetProperty<double>("BurningSpeed"); }
            set { SetProperty(value); }
        }

        [MachineParameter("LAUNCHCYCLETIME")]
        public double LaunchCycleTime
        {
            get { return GetProperty<double>("LaunchCycleTime"); }
            set { SetProperty(value); }
        }

        [MachineParameter("PIERCINGCYCLETIME")]
        public double PiercingCycleTime
        {
            get { return GetProperty<double>("PiercingCycleTime"); }
            set { SetProperty(value); }
        }

        [MachineParameter("TGASCHG")]
        public double GasChangeTime
        {
            get { return GetProperty<double>("GasChangeTime"); }
            set { SetProperty(value); }
        }

        [MachineParameter("TTORCHESCHG")]
        public double TorchesChangeTime
        {
            get { return GetProperty<double>("TorchesChangeTime"); }
            set { SetProperty(value); }
        }
    }
}
