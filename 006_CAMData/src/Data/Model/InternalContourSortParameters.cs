
/*
 * Holds three machine settings for ordering internal contours, two int limits and a strategy enum,
 * each read and written through the inherited GetProperty and SetProperty helpers with no defaults
 * or range checks.
 */
namespace CAMData.Data.Model
{
    public class InternalContourSortParameters : PGSubsetBase
    {
        [MachineParameter("REGTRAJMAXINT")]
        public int SimpleTrajectoryLimit
        {
            get { return GetProperty<int>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("INTTRAJSTRATEGY")]
        public InternalcontourSortStrategy Strategy
        {
            get { return GetProperty<InternalcontourSortStrategy>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("INTTRAJZIGZAGCOLNB")]
        public int ZigZagComlumnLimit
        {
            get { return GetProperty<int>(); }
            set { SetProperty(value); }
        }
    }
}
