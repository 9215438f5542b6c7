using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using RalnefenUnfoldCore;
using CysaDex;
using UnfoldSettings;

namespace ValteRo
{
    /// <summary>
    /// Interaction logic for UCHoleDesign.xaml
    /// </summary>
    public partial class UCHoleDesign : System.Windows.Controls.UserControl
    {
        private UCFDesign _DesignViewport;

        private bool _isLoaded;
        /// <summary>
        /// Load is first called by the designer and then just once by the MainWindows. The
        /// reason it's here and not the constructor is because InitializeComponents is
        /// very time intensive and therefore
        /// if it's in Load it doesn't slow down the runtime version of the app.
        /// </summary>
        public void Load()
        {
            // Load can be called more than once, so this guard keeps InitializeComponent and the
            // focus list from running twice. Named fields stay null until Load has run. Each hole
            // session has its own ViewModelHoles (after an exit Init_UCHoleDesign makes a new one),
            // so the panel takes the current one each time it is shown.
            if (_isLoaded)
            {
                this.DataContext = new ViewModelLocator().ViewModelLogicSettings.VMHoleCreate;
                return;
            }

            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // This branch runs only at runtime, so the designer never builds the view model
                // locator or touches the settings.
                ViewModelLocator vml = new ViewModelLocator();
                //arrive here only at runtime
                this.DataContext = vml.ViewModelLogicSettings.VMHoleCreate;

                // Get our current UCFDesign
                ViewModelLogic varaintLogic = vml.ViewModelLogicSettings;
                // If the locator gives no ViewModelLogic, _DesignViewport stays null and the
                // checkbox is left unsynced with the settings.
                if (varaintLogic != null)
                {
                    _DesignViewport = varaintLogic.currentUC;

                    // Set the state of the button
                    AddMatterButton.IsChecked = SettingsManager.UseAddMatterForHoles;
                }
            }
            // The list is filled only here, after the guard, so each name appears once. A second
            // fill would repeat names.
            InitControlsList();
            // This is set last, so a failed InitializeComponent leaves the control loadable again.
            _isLoaded = true;
        }
        //List contains all controls name that need to address focus change
        private List<string> _UITabORderControls = new List<string>();
        public UCHoleDesign()
        {
            _isLoaded = false;
        }
        private void InitControlsList()
        {
            // The order of this list is the keyboard order for next and previous. Names that are
            // not in the visual tree at the moment, such as fields of a shape or copy mode not
            // shown in the presenters, are skipped when focus moves.
            _UITabORderControls.Add("IUDCopies");
            _UITabORderControls.Add("CurrPosX");
            _UITabORderControls.Add("CurrPosY");
            //create MoveLeftHole
                _UITabORderControls.Add("LCDirection");
                _UITabORderControls.Add("LCDistance");
            //create MoveCircularHole
                _UITabORderControls.Add("CCCenterX");
                _UITabORderControls.Add("CCCenterY");
                _UITabORderControls.Add("CCAngleBC");
            //create MoveMatrixHole
                _UITabORderControls.Add("MCDirection");
                _UITabORderControls.Add("MCDistanceX");
                _UITabORderControls.Add("MCDistanceY");
                _UITabORderControls.Add("MCHolesPerLine");
            //create Circular Hole
                _UITabORderControls.Add("CircleDiameter");
            //create Rectangle Hole
                _UITabORderControls.Add("RectangleWidth");
                _UITabORderControls.Add("RectangleHeight");
                _UITabORderControls.Add("RectangleAngle");
            //create Oval Hole
                _UITabORderControls.Add("OvalLength");
                _UITabORderControls.Add("OvalDiameter");
                _UITabORderControls.Add("OvalAngle");
            //create SlotCircular Hole
                _UITabORderControls.Add("SlotRadius");
                _UITabORderControls.Add("SlotAngle");
                _UITabORderControls.Add("SlotDiameter");
                _UITabORderControls.Add("SlotOrientationAngle");
            //create Hexagon Hole
                _UITabORderControls.Add("PolygonDiameter");
                _UITabORderControls.Add("PolygonSides");
                _UITabORderControls.Add("PolygonAngle");

            //create Ellipse
                _UITabORderControls.Add("EllipseWidth");
                _UITabORderControls.Add("EllipseHeight");
                _UITabORderControls.Add("EllipseAngle");

            // Add create and return button to focus list
                _UITabORderControls.Add("TBCreate");
                _UITabORderControls.Add("TBExit");
            
        }
        /// <summary>
        /// This is a depth-first search that returns the first descendant of type T whose Name
        /// matches, or null. A node of type T with another name is not a result, but its own
        /// children are still searched.
        /// </summary>
        private T GetNamedVisualChild<T>(System.Windows.DependencyObject parent, string Name) where T : System.Windows.Media.Visual
        {
            T childControlResult = null;

            int nbrOfChildren = VisualTreeHelper.GetChildrenCount(parent);

            for (int childIndex = 0; childIndex < nbrOfChildren; childIndex++)
            {
                Visual childControl = (Visual)VisualTreeHelper.GetChild(parent, childIndex);
                childControlResult = childControl as T;
                if (childControlResult == null)
                {
                    childControlResult = GetNamedVisualChild<T>(childControl, Name);//search recursively in it's children
                }
                if (childControlResult != null)
                {
                    FrameworkElement parentControl= childControlResult as FrameworkElement;
                    if (parentControl != null && parentControl.Name == Name)
                    {
                        break;//no need to try further
                    }
                    else
                    {
                        // The child is a T but has the wrong name, so the search goes on inside
                        // it. Otherwise a name nested under a typed container would never be
                        // found.
                        childControlResult = null;
                        //got to next child recursively
                        childControlResult = GetNamedVisualChild<T>(childControl, Name);//search recursively in it's children
                        if (childControlResult != null) break;// no need to try further
                    }
                }
            }
            return childControlResult;
        }//GetNamedVisualChild<T>
        
        private UIElement FindNamedChild(string ControlName)
        {
            UIElement name = null;
            name= GetNamedVisualChild<UIElement>(this, ControlName);
            return name;
        }
        public bool SetFocusOnPrevControl()
        {
            bool result = false;
            // The index of the focused entry counts every list entry, found or not, so it stays in
            // step with _UITabORderControls.
            int controlIndex = 0;
            int currentFocusedControlIndex = -1;

            IInputElement elementWithFocus = System.Windows.Input.Keyboard.FocusedElement;
            // If nothing has focus, focus goes to the last entry of the list.
            if (elementWithFocus == null)
            {
                UIElement element = FindNamedChild("TBExit");
                if (element != null)
                {
                    UIElement control = element as UIElement;
                    if (control != null)
                    {
                        control.Focus();
                        result = control.IsKeyboardFocused || control.IsKeyboardFocusWithin;
                    }
                }
            }
            else
            {
                //search the control that have focus
                //and the previous control that need focus also
                foreach (string UIControl in _UITabORderControls)
                {
                    UIElement element = FindNamedChild(UIControl);
                    if (element != null)
                    {
                        // IsKeyboardFocusWithin also matches a composite control, such as the
                        // up-down, when one of its inner parts holds the focus.
                        if (element.IsKeyboardFocused || element.IsKeyboardFocusWithin)
                        {
                            // This stores the entry before the focused one. On the first entry it
                            // becomes -1, the range check below fails, and the method returns
                            // false, so focus does not wrap.
                            currentFocusedControlIndex = controlIndex - 1;
                            break;
                        }//Found the focus element in xaml name list
                    }//we found a named element
                    controlIndex++;
                }//foreach
                //We search until the start of the list if one of the element from the list is accepting focus
                if (currentFocusedControlIndex < _UITabORderControls.Count && currentFocusedControlIndex >=0)
                {
                    // The loop walks backward until an element really takes focus. Focus() can
                    // fail on hidden, disabled or non-focusable elements, so the result is read
                    // back instead of assumed.
                    for (; currentFocusedControlIndex >= 0 && result == false; currentFocusedControlIndex--)
                    {
                        UIElement element = FindNamedChild(_UITabORderControls[currentFocusedControlIndex]);
                        if (element != null)
                        {
                            UIElement UIControl = element as UIElement;
                            if (UIControl != null)
                            {
                                UIControl.Focus();
                                result = UIControl.IsKeyboardFocused || UIControl.IsKeyboardFocusWithin;
                            }
                        }
                    }//for
                }//valid range
            }//parse control list
            return result;
        }//SetFocusOnPrevControl

        public bool SetFocusOnNextControl()
        {
            bool result = false;
            int controlIndex = 0;
            int currentFocusedControlIndex = -1;
            
            IInputElement elementWithFocus = System.Windows.Input.Keyboard.FocusedElement;
            // If nothing has focus, focus goes to the first entry of the list.
            if (elementWithFocus == null)
            {
                UIElement element = FindNamedChild("IUDCopies");
                if (element != null)
                {
                    UIElement control = element as UIElement;
                    if (control != null)
                    {
                        control.Focus();
                        result = control.IsKeyboardFocused || control.IsKeyboardFocusWithin;
                    }
                }                
            }
            else
            {
                //search the control that have focus
                //and the next control that need focus also
                foreach (string UIControl in _UITabORderControls)
                {
                    // Each lookup walks the whole visual tree, so one move costs one tree walk for
                    // each entry passed.
                    UIElement element = FindNamedChild(UIControl);
                    if (element != null)
                    {
                        if (element.IsKeyboardFocused || element.IsKeyboardFocusWithin)
                        {
                            // On the last entry this becomes Count, which fails the range check,
                            // so focus does not wrap. If the focused element is in none of the
                            // listed names, the index stays -1 and nothing moves.
                            currentFocusedControlIndex = controlIndex + 1;
                            break;
                        }//Found the focus element in xaml name list
                    }//we found a named element
                    controlIndex++;
                }//foreach
                //We search until the end of the list if one of the element from the list is accepting focus
                if (currentFocusedControlIndex < _UITabORderControls.Count && currentFocusedControlIndex >= 0)
                {
                    // The loop walks forward, skipping entries that are absent or refuse focus,
                    // until one holds the keyboard focus.
                    for (; currentFocusedControlIndex < _UITabORderControls.Count && result == false; currentFocusedControlIndex++)
                    {
                        UIElement element = FindNamedChild(_UITabORderControls[currentFocusedControlIndex]);
                        if (element != null)
                        {
                            UIElement UIControl = element as UIElement;
                            if (UIControl != null)
                            {
                                UIControl.Focus();
                                result = UIControl.IsKeyboardFocused || UIControl.IsKeyboardFocusWithin;
                            }
                        }
                    }//for
                }//valid range
            }//parse control list
            return result;
        }//SetFocusOnNextControl
        /// <summary>
        /// This returns true only if the named element actually holds or contains the keyboard
        /// focus after the call. An unknown name gives false.
        /// </summary>
        public bool SetFocusOnControl(string ControlName)
        {
            bool result = false;
            UIElement element = FindNamedChild(ControlName);
            if (element != null)
            {
                UIElement control = element as UIElement;                
                if(control!=null)
                {
                    control.Focus();
                    result = control.IsKeyboardFocused ||  control.IsKeyboardFocusWithin;
                }
            }
            return result;
        }

        private void AddMatterModeChecked(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked during Load also raises this handler, which writes back the value
            // just read from the settings.
            SettingsManager.UseAddMatterForHoles = true;
        }

        private void AddMatterModeUnchecked(object sender, RoutedEventArgs e)
        {
            SettingsManager.UseAddMatterForHoles = false;
        }
    }//class UCHoleDesign
}//namespace ValteRo
