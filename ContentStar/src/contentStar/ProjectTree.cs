/*
 * Declares shared types: an exclusion mode that serialises to XML as Partial or Full, the
 * SHFILEINFO layout for shell file-info calls, small COM views of the Shell32 Folder and
 * FolderItem automation interfaces, and the kinds of tree node.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using contentStar;
using ContentStar;
using P4API;
using Shell32;

namespace ContentStar
{
    public enum ExclusionType
    {
        /// <summary>
        /// XmlEnum makes serialised XML carry Partial and Full instead of the member names PARTIAL
        /// and FULL.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("Partial")]
        PARTIAL = 0x00000000,
        [System.Xml.Serialization.XmlEnum("Full")]
        FULL = 0x00000001
    }

    public struct SHFILEINFO
    {
        public IntPtr hIcon;            // out: icon
        public IntPtr iIcon;            // out: icon index
        public uint dwAttributes;       // out: execution attributes
        /// <summary>
        /// ByValTStr with SizeConst stores the strings inline as fixed 260- and 80-character
        /// buffers, so the struct's layout matches the native layout that marshalling fills in.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;    // out: display name (or path)
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;       // out: type name
    };
}

namespace Shell32
{
    /// <summary>
    /// ComImport, Guid and TypeIdentifier let this local declaration stand in for the Shell32
    /// interop type with the same GUID; only the members declared here can be called.
    /// </summary>
    [ComImport]
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [System.Reflection.DefaultMember("Title")]
    [TypeIdentifier]
    public interface Folder
    {
        [DispId(0)]
        string Title
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(1610743813)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItem ParseName([In][MarshalAs(UnmanagedType.BStr)] string bName);
    }
    [ComImport]
    [Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    [System.Reflection.DefaultMember("Name")]
    [TypeIdentifier]
    public interface FolderItem
    {
        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1610743813)]
        object GetLink
        {
            [DispId(1610743813)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }
}

namespace contentStar
{
    public enum nodeType
    {
        NT_FILE,
        NT_FOLDER,
        NT_CONTENT_ROOT,
        NT_PROJECT_ROOT,
        NT_BRANCH_ROOT
    }
}//end namespace
