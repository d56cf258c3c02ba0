/*
 * Returns the string form of the security identifier (SID) of the account the current process runs
 * as. GetSid calls LookupAccountName twice: first to learn the buffer sizes, then to fill an
 * unmanaged SID buffer. It passes that buffer to ConvertSidToStringSid and frees it on every exit
 * after allocation. Each Win32 failure is raised as an Exception carrying the system message for
 * the last error.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace Uteis.Comum
{
    public static class ControlSID
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool LookupAccountName(
            [In, MarshalAs(UnmanagedType.LPTStr)] string systemName,
            [In, MarshalAs(UnmanagedType.LPTStr)] string accountName,
            IntPtr sid,
            ref Int32 cbSid,
            StringBuilder referencedDomainName,
            ref Int32 cbReferencedDomainName,
            out int use);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool ConvertSidToStringSid
              (IntPtr sid, [In, Out, MarshalAs(UnmanagedType.LPTStr)] ref string pStringSid);

        public static string GetSid()
        {
            string username = WindowsIdentity.GetCurrent().Name;

            IntPtr securityIdentifier = IntPtr.Zero;
            Int32 sidLength = 0;
            Int32 domainNameLength = 0;
            int use;

            StringBuilder domainName = new StringBuilder();
            int error = 0;
            string sSID = "";

            // A zero-length SID buffer and zero domain length make the call report the sizes it
            // needs in sidLength and domainNameLength. Any last error other than 122 here ends the
            // method with an exception before anything is allocated.
            LookupAccountName(null, username, securityIdentifier, ref sidLength, domainName, ref domainNameLength, out use);
            error = Marshal.GetLastWin32Error();

            if (error != 122)
            {
                throw (new Exception(new Win32Exception(error).Message));
            }

            // The two lengths set by the first call size the domain buffer and the unmanaged SID
            // allocation for the second call.
            domainName = new StringBuilder(domainNameLength);
            securityIdentifier = Marshal.AllocHGlobal(sidLength);
            bool rc = LookupAccountName(null, username, securityIdentifier, ref sidLength, domainName, ref domainNameLength, out use);

            if (!rc)
            {
                error = Marshal.GetLastWin32Error();
                Marshal.FreeHGlobal(securityIdentifier);
                throw (new Exception(new Win32Exception(error).Message));
            }

            // On success, sSID receives the textual SID that the method returns.
            rc = ConvertSidToStringSid(securityIdentifier, ref sSID);

            if (!rc)
            {
                error = Marshal.GetLastWin32Error();
                Marshal.FreeHGlobal(securityIdentifier);
                throw (new Exception(new Win32Exception(error).Message));
            }

            Marshal.FreeHGlobal(securityIdentifier);

            return sSID;
        }
    }
}
