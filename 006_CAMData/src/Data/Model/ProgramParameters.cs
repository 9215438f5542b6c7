/*
 * Program naming and output settings stored as machine parameters, plus values derived from them.
 * ProgramIncrement parses the stored increment text, and ProgramNumberFormat builds a zero pattern
 * as long as the initial program name. LastProgramNumber is held only in memory.
 */
using IxreZa;
using System.ComponentModel;

namespace CAMData.Data.Model
{
    public class ProgramParameters : PGSubsetBase
    {
        [MachineParameter("CODE")]
        public string Language { get => GetProperty<string>(); set => SetProperty(value); }
        [MachineParameter("PRGEXTENSION")]
        public string ProgramExtension { get => GetProperty<string>(); set => SetProperty(value); }
        [MachineParameter("PRGNAMEINIT")]
        public string InitialProgramName { get => GetProperty<string>(); set => SetProperty(value); }
        /// <summary>
        /// The default is a string because the base class's string branch takes its default through
        /// an as string cast.
        /// </summary>
        [DefaultValue("1")]
        [MachineParameter("PRGINC")]
        public string ProgramNameIncrement { get => GetProperty<string>(); set => SetProperty(value); }
        /// <summary>
        /// Non-numeric increment text yields 0, for example "1" gives 1 and "A" gives 0.
        /// </summary>
        public int ProgramIncrement 
        { 
            get
            {
                int iValue = 0;
                int.TryParse(this.ProgramNameIncrement, out iValue);
                return iValue;
            }
        }

        private string _ProgramNumberFormat="00000";
        /// <summary>
        /// For example, the initial name "P0100" gives "00000" and "AB12" gives "0000". An empty
        /// name gives "00000". The cached field is rebuilt only when the length changes.
        /// </summary>
        public string ProgramNumberFormat
        {
            get
            {
                if(!string.IsNullOrEmpty(this.InitialProgramName))
                {
                    if (this._ProgramNumberFormat.Length != this.InitialProgramName.Length)
                        this._ProgramNumberFormat = new string('0', this.InitialProgramName.Length);
                    return this._ProgramNumberFormat;
                }
                return "00000";
            }
        }
        /// <summary>
        /// Not attributed and not routed through the machine, so it is never read from or written
        /// to parameters.
        /// </summary>
        public string LastProgramNumber { get; set; }
        [MachineParameter("PRGPREFIX")]
        public string ProgramNamePrefix { get => GetProperty<string>(); set => SetProperty(value); }
        [MachineParameter("PRGNAMEBYIDNESTING")]
        public string ProgramNameByIDNestingTemplate { get => GetProperty<string>(); set => SetProperty(value); }
        /// <summary>
        /// SetProperty&lt;int&gt; is given explicitly so the short value is widened and written as
        /// an int, matching the int read.
        /// </summary>
        [MachineParameter("SUBIDXMGT")]
        public short SubProgramIndexManagement { get => (short)GetProperty<int>(); set => SetProperty<int>(value); }
        [MachineParameter("SUBSTARTINDEX")]
        public int SubProgramStartIndex { get => GetProperty<int>(); set => SetProperty(value); }
        [MachineParameter("SUBENDINDEX")]
        public int SubProgramendIndex { get => GetProperty<int>(); set => SetProperty(value); }

        [MachineParameter("TAFPATH")]
        public string TAFPath { get => GetProperty<string>(); set => SetProperty(value); }
    }
}
