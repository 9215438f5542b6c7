/*
 * COM interface through which a host passes its site object with SetSite and later asks for it
 * back by interface id with GetSite.
 */
using System.Runtime.InteropServices;

namespace TorroRix
{
    [ComImport]
    [Guid("fc4801a3-2ba9-11cf-a229-00aa003d7352")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectWithSite
    {
        void SetSite([In, MarshalAs(UnmanagedType.IUnknown)] object pUnkSite);
        void GetSite(ref System.Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppvSite);
    }
}
