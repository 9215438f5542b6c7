/*
 * Holds head-count and head-type machine settings and converts the reference-head enum to and from
 * its stored name. Most properties pass straight through the inherited GetProperty and SetProperty
 * helpers; the short counts are stored as int and narrowed on read, and MainHead is stored as text
 * and converted on every get and set. ReferenceHeadExt supplies the name written, and
 * FromReferenceHeadString parses it back.
 */
using System;
using System.ComponentModel;

namespace CAMData.Data.Model
{
    public static class ReferenceHeadExt
    {
        /// <summary>
        /// Returns the declared member name, or null when the value is not a defined ReferenceHead
        /// member.
        /// </summary>
        public static string DBParameterValue(this ReferenceHead EnumValue)
        {
            return Enum.GetName(typeof(ReferenceHead), EnumValue);
        }
    }

    public class HeadsConfiguration : PGSubsetBase
    {
        /// <summary>
        /// The int literal matches the int the count is stored as, not the short property type.
        /// </summary>
        [DefaultValue(1)]
        [MachineParameter("HEADS")]
        public short Heads
        {
            // The stored int is cast down to short; in the default unchecked context a value
            // outside the short range wraps, so 70000 reads back as 4464.
            get { return (short)GetProperty<int>(); }
            set { SetProperty<int>(value); }
        }

        /// <summary>
        /// The default is a string because the value is kept as text; the getter parses it and the
        /// setter writes the member name, so a defined head survives a set followed by a get.
        /// </summary>
        [DefaultValue("UP")]
        [MachineParameter("MAIN_HEAD")]
        public ReferenceHead MainHead
        {
            get { return FromReferenceHeadString(GetProperty<string>()); }
            set { SetProperty(FromReferenceHead(value)); }
        }

        [DefaultValue(120d)]
        [MachineParameter("MIN_PITCH")]
        public double MinPitch
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [DefaultValue(3000d)]
        [MachineParameter("MAX_PITCH")]
        public double MaxPitch
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("AUTOPITCH")]
        public bool AutoPitch
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [MachineParameter("TECH1_HEADS")]
        public short Tech1Heads
        {
            get { return (short)(GetProperty<int>()); }
            set { SetProperty<int>(value); }
        }

        [MachineParameter("TECH2_HEADS")]
        public short Tech2Heads
        {
            get { return (short)(GetProperty<int>()); }
            set { SetProperty<int>(value); }
        }

        [DefaultValue(1)]
        [MachineParameter("MARKINGHEADS")]
        public short Markingheads
        {
            get { return (short)(GetProperty<int>()); }
            set { SetProperty<int>(value); }
        }

        [DefaultValue(false)]
        [MachineParameter("LABELMARKER")]
        public bool LabelMarker
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        [DefaultValue(1)]
        [MachineParameter("EVT600HEADS")]
        public short Evt600Heads
        {
            get { return (short)(GetProperty<int>()); }
            set { SetProperty<int>(value); }
        }

        [DefaultValue(1)]
        [MachineParameter("EVT610HEADS")]
        public short Evt610Heads
        {
            get { return (short)(GetProperty<int>()); }
            set { SetProperty<int>(value); }
        }

        [DefaultValue(SpecialTool.Drilling)]
        [MachineParameter("EVT600TYP")]
        public SpecialTool Evt600Type
        {
            get { return GetProperty<SpecialTool>(); }
            set { SetProperty(value); }
        }

        [DefaultValue(SpecialTool.Tapping)]
        [MachineParameter("EVT610TYP")]
        public SpecialTool Evt610Type
        {
            get { return GetProperty<SpecialTool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Null or empty text gives UP; anything else goes through a case-sensitive Enum.TryParse
        /// that also accepts digits, and a failed parse returns the enum's zero-valued member
        /// rather than the UP assigned first.
        /// </summary>
        public static ReferenceHead FromReferenceHeadString(string MainHeadCode)
        {
            if (!string.IsNullOrEmpty(MainHeadCode))
            {
                ReferenceHead PartReferenceType = ReferenceHead.UP;
                Enum.TryParse<ReferenceHead>(MainHeadCode, out PartReferenceType);

                return PartReferenceType;
            }
            else
            {
                return ReferenceHead.UP;
            }
        }

        public static string FromReferenceHead(ReferenceHead refHead)
        {
            return refHead.DBParameterValue();
        }
    }
}
