using System.Reflection;
using log4net;

namespace CysaDex
{
    using GalaSoft.MvvmLight.Ioc;
    using CommonServiceLocator;
    using UnfoldSettings;



   

    /// <summary>
/// This class contains static references to all the view models in the
/// application and provides an entry point for the bindings.
/// </summary>
    public class ViewModelLocator
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
       

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelLocator"/> class.
        /// </summary>
       public ViewModelLocator()
        {
            // ServiceLocator.Current resolves from SimpleIoc.Default only after this line. The
            // properties below depend on it.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Each registered type is resolved as one shared instance, because GetInstance is
            // called without a key.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<ViewModelLogic>();
            SimpleIoc.Default.Register<ViewModelTextBox>();

        }
       
        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel  Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }
        /// <summary>
        /// Gets the Settings property.
        /// </summary>
        public ViewModelLogic ViewModelLogicSettings
        {
            get
            {
                // Writes a log entry on every read of the property, not only the first.
                LogCustomManager.WriteLog("ViewModelLogicSettings: Get", true);
                return ServiceLocator.Current.GetInstance<ViewModelLogic>();
            }
        }
      
 
        public ViewModelTextBox ViewModelTextBoxExtrusionLevel
        {
            get
            {
                // Returns the same shared ViewModelTextBox as any other keyless lookup of that
                // type.
                return ServiceLocator.Current.GetInstance<ViewModelTextBox>();
            }
        }
       

        /// <summary>
        /// Cleans up all the resources.
        /// </summary>
        public static void Cleanup()
        {
          
        }
    }
}
