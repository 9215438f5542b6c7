using System;

namespace TorroRix
{
    // PreviewHandlerAttribute
    // 
    // Purpose:
    //  Class attribute to describe handled file.

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class PreviewHandlerAttribute : Attribute
    {
        /// <summary>
        /// Set once in the constructor and exposed read-only. AllowMultiple = false lets a class
        /// carry only one of these.
        /// </summary>
        private string _name;
        private string _extension;
        private string _appId;

        // Constructor -- PreviewHandlerAttribute
        // 
        // Purpose:
        //  Initialize a new instance of this class.

        // Parameters:
        //  name = Descriptive name that appears in Visual Studio's Add New
        //         Item dialog box.
        //  extension = File extension, in form ".xyz", describing the file
        //              type for which this handler provides previews.
        //  appId = AppId this preview handler runs inside. Use standard
        //          string form, surrounded with {}.
        public PreviewHandlerAttribute(string name, string extension, string appId)
        {
            // All three values are required. A null throws when the attribute is constructed,
            // which happens when it is read through reflection. Empty strings are accepted.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (extension == null)
            {
                throw new ArgumentNullException("extension");
            }
            if (appId == null)
            {
                throw new ArgumentNullException("appId");
            }

            _name = name;
            _extension = extension;
            _appId = appId;
        }

        // Name read-only property
        // 
        // Purpose:
        //  Name of the handler, such as "XYZ Preview Handler"

        public string Name
        {
            get
            {
                return _name;
            }
        }

        // Extension read-only property
        // 
        // Purpose:
        //  Extension handled, such as ".xyz"

        public string Extension
        {
            get
            {
                return _extension;
            }
        }

        // AppId read-only property
        // 
        // Purpose:
        //  AppID the preview handler runs in.

        public string AppId
        {
            get
            {
                return _appId;
            }
        }
    }
}
