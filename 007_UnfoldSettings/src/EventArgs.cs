/*
 * Defines small payload classes that carry one or a few values with events. Only
 * ParameterCompatibilityChangedEventArgs derives from System.EventArgs; the rest are plain
 * classes, as used by ApplicationContext's Import3DModeEventHandler, which takes a BoolEventArgs
 * directly. Constructors without arguments either set an explicit default or leave properties at
 * their language defaults of false, 0 or null.
 */
using System;
using System.Collections.Generic;


namespace UnfoldSettings
{
    public class BoolEventArgs
    {
        /// <summary>
        /// ApplicationContext.Options writes this after the parameterless constructor, setting it
        /// to true only when Options equals "3".
        /// </summary>
        public bool _bValue { get; set; }

        public BoolEventArgs()
        {
            _bValue = false;
        }
        public BoolEventArgs(bool bValue)
        {
            _bValue = bValue;
        }
    } // End Class

    public class IntEventArgs
    {
        public int _iValue { get; set; }

        public IntEventArgs()
        {
            _iValue = 0;
        }
        public IntEventArgs(int iValue)
        {
            _iValue = iValue;
        }
    } // End Class

    public class DoubleEventArgs
    {
        public double _dValue { get; set; }

        public DoubleEventArgs()
        {
            _dValue = 0.0;
        }
        public DoubleEventArgs(double dValue)
        {
            _dValue = dValue;
        }
    } // End Class

    public class FoldProcessEventArgs
    {
        public bool bFoldProcess { get; set; }

        /// <summary>
        /// The constructor is empty, so bFoldProcess starts as false until a caller sets it.
        /// </summary>
        public FoldProcessEventArgs()
        {
        }

    } // End Class

    public class ResetEventArgs
    {
        public bool bReset { get; set; }

        public ResetEventArgs()
        {
        }

    } // End Class

    public class StatusBarEventArgs
    {
        public string position { get; set; }
        public string MessageName { get; set; }

        /// <summary>
        /// This is null unless assigned; the empty constructor leaves every property at its
        /// default, including an iComputing of 0.
        /// </summary>
        public object[] Parameters { get; set; }
        public int iComputing { get; set; }

        public StatusBarEventArgs()
        {
        }

    } // End Class

    public class VisibilityEventArgs
    {
        public bool visibility { get; set; }

        public VisibilityEventArgs()
        {
            visibility = false;
        }

        public VisibilityEventArgs(bool vis)
        {
            visibility = vis;
        }

    } // End Class

    public class TextAndVisibilityEventArgs
    {
        public String sImport3DLabel { get; set; }

        public bool visibility { get; set; }

        public TextAndVisibilityEventArgs()
        {
        }

    } // End Class

    public class CurrentFileNameEventArgs
    {
        public String sFileName { get; set; }

        public CurrentFileNameEventArgs()
        {
        }

    } // End Class

    public class ToolbarVisibilityEventArgs
    {
        /// <summary>
        /// This is an int here, unlike the bool visibility in VisibilityEventArgs, so the two
        /// classes are not interchangeable.
        /// </summary>
        public int visibility { get; set; }

        public ToolbarVisibilityEventArgs()
        {
        }

    } // End Class

    /// <summary>
    /// Deriving from EventArgs lets this type be used with the generic EventHandler delegate.
    /// </summary>
    public class ParameterCompatibilityChangedEventArgs : EventArgs
    {
        public bool bAreParametersCompatible { get; set; }

        public ParameterCompatibilityChangedEventArgs()
        {
        }
    } // End Class

    public class ObjectWidthEventArgs
    {
        public string width { get; set; }

        public ObjectWidthEventArgs()
        {
        }

    } // End Class

    public class StringEventArgs
    {
        public string _sValue { get; set; }

        public StringEventArgs()
        {
            _sValue = null;
        }

        public StringEventArgs(string sValue)
        {
            _sValue = sValue;
        }
    } // End Class

    public class ListStringEventArgs
    {
        public List<string> _sValue { get; set; }

        public ListStringEventArgs()
        {
            _sValue = null;
        }

        /// <summary>
        /// The list is stored by reference, not copied, so later changes by the sender are seen by
        /// handlers.
        /// </summary>
        public ListStringEventArgs(List<string> lsValues)
        {
            _sValue = lsValues;
        }
    } // End Class

}
