namespace GalviLia.FileIO
{
    /// <summary>
    /// Windows special folder identifiers
    /// </summary>
    public enum SpecialFolderType
    {
        /// <summary>
        /// <para>A.K.A Windows APPDATA Folder, for the current user, which is the roaming data AppData Folder</para>
        /// <para>Alias   : CSIDL_APPDATA</para>
        /// <para>Address : C:\Users\user_name\AppData\Roaming</para>
        /// </summary>
        W_CSIDL_APPDATA = 0x1a,
        /// <summary>
        /// <para>The application data folder shared by all users</para>
        /// <para>Alias   : CSIDL_COMMON_APPDATA</para>
        /// <para>Address : C:\ProgramData</para>
        /// </summary>
        W_CSIDL_COMMON_APPDATA = 0x23,
        /// <summary>
        /// <para>The virtual folder representing the My Documents desktop item.</para>
        /// <para>Alias   : CSIDL_MYDOCUMENTS, CSIDL_PERSONAL</para>
        /// <para>Address : C:\Users\user_name\Documents</para>
        /// </summary>
        W_CSIDL_MYDOCUMENTS= 0x5,
        /// <summary>
        /// Version 5.0.
        /// The file system directory that contains documents shared by all users on the system.
        /// Address_95 : C:\WINDOWS\ALLUSR~1\DOCUMENTS
        /// Address_XP : C:\Documents and Settings\All Users\DOCUME~1
        /// </summary>
        W_CSIDL_COMMON_DOCUMENTS=0x2e
    }
}
