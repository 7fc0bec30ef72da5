/*
 * P/Invoke declarations for reading Windows shares and their permissions. A caller asks netapi32
 * for share records at level 2 or 502 and follows a level 502 record's security descriptor to its
 * DACL. It then walks the ACEs and turns each ACE's SID into a string or an account name. Field
 * order in every sequential struct must match the native layout, or the marshalled values shift.
 */
namespace Telvevan.FibroViewLite
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// The Win32 share and security calls that <see cref="NetShare"/> makes (netapi32, advapi32).
    /// </summary>
    internal static class NetShareWinApi
    {
        /// <summary>
        /// Level 2 record. The string fields are marshalled from Unicode string pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHARE_INFO_2
        {
            public string NetName;
            public int ShareType;
            public string Remark;
            public int Permissions;
            public int MaxUses;
            public int CurrentUses;
            public string Path;
            public string Password;
        }

        /// <summary>
        /// Level 502 record: level 2's fields plus a reserved value and a pointer to the share's
        /// security descriptor. That pointer lives in the buffer netapi32 returned, so it must be
        /// read before NetApiBufferFree.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHARE_INFO_502
        {
            public string shi502_netname;
            public int shi502_type;
            public string shi502_remark;
            public int shi502_permissions;
            public int shi502_max_uses;
            public int shi502_current_uses;
            public string shi502_path;
            public string shi502_passwd;
            public int shi502_reserved;
            public IntPtr shi502_security_descriptor;
        }

        /// <summary>
        /// Filled by GetAclInformation with AclSizeInformation. AceCount bounds the indexes passed
        /// to GetAce.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ACL_SIZE_INFORMATION
        {
            public uint AceCount;
            public uint AclBytesInUse;
            public uint AclBytesFree;
        }

        /// <summary>
        /// The first four bytes are the ACE header, followed by Mask. The SID begins at SidStart's
        /// offset (8), not in that field's value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ACCESS_ALLOWED_ACE
        {
            public byte AceType;
            public byte AceFlags;
            public short AceSize;
            public int Mask;
            public int SidStart;
        }

        /// <summary>
        /// The numbering matches Win32, where AclRevisionInformation is 1 and AclSizeInformation is
        /// 2.
        /// </summary>
        public enum ACL_INFORMATION_CLASS
        {
            AclRevisionInformation = 1,
            AclSizeInformation
        }

        /// <summary>
        /// Starts at 1, as the Win32 enumeration does.
        /// </summary>
        public enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }

        /// <summary>
        /// Returns 0 on success or else an error code. The buffer it allocates must be released
        /// with NetApiBufferFree, and resumeHandle starts at 0 for the first call.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetShareEnum(string serverName, int level, out IntPtr bufPtr, int prefMaxLen, out int entriesRead, out int totalEntries, ref int resumeHandle);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetShareGetInfo(string serverName, string netName, int level, out IntPtr bufPtr);

        [DllImport("netapi32.dll")]
        public static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// When daclPresent is false there is no DACL to walk. The returned dacl points inside the
        /// descriptor.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool GetSecurityDescriptorDacl(IntPtr securityDescriptor, out bool daclPresent, ref IntPtr dacl, out bool daclDefaulted);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool GetAclInformation(IntPtr acl, ref ACL_SIZE_INFORMATION aclInformation, uint aclInformationLength, ACL_INFORMATION_CLASS aclInformationClass);

        /// <summary>
        /// Declared as int: a nonzero result means success, and ace points into the ACL.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int GetAce(IntPtr acl, int aceIndex, out IntPtr ace);

        /// <summary>
        /// The SID's length in bytes, used to copy it into the byte arrays the two calls below
        /// take.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int GetLengthSid(IntPtr sid);

        /// <summary>
        /// The string returned through stringSid is allocated by the system and is released with
        /// LocalFree.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool ConvertSidToStringSid(byte[] sid, out IntPtr stringSid);

        /// <summary>
        /// The two lengths are in characters: they go in as buffer sizes and come back as the
        /// lengths used or needed.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool LookupAccountSid(string systemName, byte[] sid, StringBuilder name, ref uint nameLength, StringBuilder referencedDomainName, ref uint domainNameLength, out SID_NAME_USE use);
    }
}
