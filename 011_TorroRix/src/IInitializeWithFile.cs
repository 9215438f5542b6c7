using System.Runtime.InteropServices;

namespace TorroRix
{
    /// <summary>
    /// The host hands the path of the selected file through this interface before DoPreview.
    /// </summary>
    [ComImport]
    [Guid("b7d14566-0509-4cce-a71f-0a554233bd9b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IInitializeWithFile
    {
        void Initialize([MarshalAs(UnmanagedType.LPWStr)] string pszFilePath, uint grfMode);
    }
}
