/*
 * Lists the network shares of one type on a Windows server, together with the accounts allowed to
 * use them, through Win32 networking and security calls wrapped by NetShareWinApi. GetShares
 * enumerates the server's shares at info level 2 and keeps those of the requested type. For each
 * one it calls GetShareTrustees, which fetches the share's security descriptor at level 502 and
 * turns each access-allowed entry of its DACL into an account name, a domain and a permission
 * level. Buffers returned by the NetShare calls are released with NetApiBufferFree.
 */
namespace Telvevan.FibroViewLite
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    internal class NetShare
    {
        /// <summary>
        /// The masks are tested from the widest to the narrowest, and an entry must contain every
        /// bit of a mask to match it.
        /// </summary>
        private const int FullControlMask = 0x1F01FF;
        private const int ReadWriteMask = 0x1301BF;
        private const int ReadOnlyMask = 0x1200A9;

        public class ShareInfo
        {
            public string NetName;
            public int ShareType;
            public string Path;
            public ShareTrustee[] Trustees;
        }

        public class ShareTrustee
        {
            public string Name { get; set; }
            public string Domain { get; set; }
            public SharePermission Permission { get; set; }
        }

        public enum SharePermission
        {
            /// <summary>
            /// The values start at 1, so a trustee whose mask matches none of the three keeps the
            /// value 0, which names no member.
            /// </summary>
            FullControl = 1,
            ReadWrite,
            ReadOnly
        }

        /// <summary>
        /// Makes a single enumeration call that asks for all entries in one buffer (preferred
        /// length -1); a non-zero result or zero entries read gives an empty list.
        /// </summary>
        public static IEnumerable<ShareInfo> GetShares(string serverName, int shareType)
        {
            var returnInfo = new List<ShareInfo>();
            IntPtr bufPtr;
            int entriesread, totalentries;
            int resumeHandle = 0;

            if ((NetShareWinApi.NetShareEnum(serverName, 2, out bufPtr, -1, out entriesread, out totalentries, ref resumeHandle) == 0) && (entriesread > 0))
            {
                var structType = typeof(NetShareWinApi.SHARE_INFO_2);
                var structSize = Marshal.SizeOf(structType);
                // The buffer holds entriesread SHARE_INFO_2 structures back to back; the address
                // advances by the marshalled struct size through a 64-bit integer, which works for
                // either pointer width.
                var current = bufPtr.ToInt64();
                for (var i = 0; i < entriesread; i++)
                {
                    var share = (NetShareWinApi.SHARE_INFO_2)Marshal.PtrToStructure(new IntPtr(current), structType);
                    current += structSize;
                    if (share.ShareType != shareType)
                        continue;

                    // Makes one extra NetShareGetInfo call per matching share; Trustees ends up as
                    // an empty array when the descriptor cannot be read or has no DACL.
                    var trustees = GetShareTrustees(serverName, share.NetName);
                    var shinfo = new ShareInfo
                    {
                        NetName = share.NetName,
                        Path = share.Path,
                        ShareType = share.ShareType,
                        Trustees = trustees != null ? trustees.ToArray() : null
                    };
                    returnInfo.Add(shinfo);
                }
            }

            NetShareWinApi.NetApiBufferFree(bufPtr);
            return returnInfo;
        }

        /// <summary>
        /// Returns an empty list, never null, when the level-502 lookup fails or the descriptor has
        /// no DACL.
        /// </summary>
        private static IEnumerable<ShareTrustee> GetShareTrustees(string serverName, string netName)
        {
            IList<ShareTrustee> trustees = new List<ShareTrustee>();

            IntPtr bufPtr = IntPtr.Zero;
            int res = 0;
            res = NetShareWinApi.NetShareGetInfo(serverName, netName, 502, out bufPtr);
            if (res == 0)
            {
                var shareInfo = (NetShareWinApi.SHARE_INFO_502)Marshal.PtrToStructure(bufPtr, typeof(NetShareWinApi.SHARE_INFO_502));
                bool daclPresent, daclDefaulted;
                IntPtr pAcl = IntPtr.Zero;
                NetShareWinApi.GetSecurityDescriptorDacl(shareInfo.shi502_security_descriptor, out daclPresent, ref pAcl, out daclDefaulted);
                if (daclPresent)
                {
                    var aclsi = new NetShareWinApi.ACL_SIZE_INFORMATION();
                    NetShareWinApi.GetAclInformation(pAcl, ref aclsi, (uint)Marshal.SizeOf(typeof(NetShareWinApi.ACL_SIZE_INFORMATION)), NetShareWinApi.ACL_INFORMATION_CLASS.AclSizeInformation);
                    for (var j = 0; j < aclsi.AceCount; j++)
                    {
                        IntPtr acePtr;
                        res = NetShareWinApi.GetAce(pAcl, j, out acePtr);
                        // The first byte of the ACE header is its type; only access-allowed
                        // entries (type 0) grant a permission.
                        if (Marshal.ReadByte(acePtr) != 0)
                            continue;

                        var ace = (NetShareWinApi.ACCESS_ALLOWED_ACE)Marshal.PtrToStructure(acePtr, typeof(NetShareWinApi.ACCESS_ALLOWED_ACE));
                        // The SID is stored inline in the ACE from the SidStart field onward, so
                        // its address is the ACE address plus that field's offset, and its length
                        // comes from GetLengthSid.
                        var sidStart = Marshal.OffsetOf(typeof(NetShareWinApi.ACCESS_ALLOWED_ACE), "SidStart");
                        var sidptr = new IntPtr(acePtr.ToInt64() + sidStart.ToInt64());
                        var dlength = NetShareWinApi.GetLengthSid(sidptr);
                        var sidbytes = new byte[dlength];
                        Marshal.Copy(sidptr, sidbytes, 0, dlength);

                        IntPtr sidstrptr;
                        NetShareWinApi.ConvertSidToStringSid(sidbytes, out sidstrptr);
                        var sidstr = Marshal.PtrToStringAuto(sidstrptr);

                        var username = new StringBuilder(256);
                        var usernamebufsize = (uint)username.Capacity;
                        var domainname = new StringBuilder(256);
                        var domainnamebufsize = (uint)domainname.Capacity;
                        NetShareWinApi.SID_NAME_USE sidtype;
                        // The SID is resolved on the server that holds the share; both name
                        // buffers hold 256 characters.
                        NetShareWinApi.LookupAccountSid(
                            serverName,
                            sidbytes,
                            username,
                            ref usernamebufsize,
                            domainname,
                            ref domainnamebufsize,
                            out sidtype);

                        var shareTrustee = new ShareTrustee()
                        {
                            Name = username.ToString(),
                            Domain = domainname.ToString()
                        };
                        if ((ace.Mask & FullControlMask) == FullControlMask)
                            shareTrustee.Permission = SharePermission.FullControl;
                        else if ((ace.Mask & ReadWriteMask) == ReadWriteMask)
                            shareTrustee.Permission = SharePermission.ReadWrite;
                        else if ((ace.Mask & ReadOnlyMask) == ReadOnlyMask)
                            shareTrustee.Permission = SharePermission.ReadOnly;

                        // Every access-allowed entry is added, including one whose mask matched
                        // none of the three levels.
                        trustees.Add(shareTrustee);
                    }
                }

                // The buffer is freed only when NetShareGetInfo succeeded.
                res = NetShareWinApi.NetApiBufferFree(bufPtr);
            }

            return trustees;
        }
    }
}
