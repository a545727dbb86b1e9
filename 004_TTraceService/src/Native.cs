using System;
using System.Runtime.InteropServices;

namespace TTraceService
{
    internal sealed class Native
    {
        /// <summary>
        /// Managed mirror of the Win32 security descriptor, filled in by
        /// InitializeSecurityDescriptor and then given a DACL by SetSecurityDescriptorDacl.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            /// <summary>
            /// Callers set this to the marshalled size of this struct before passing it to Win32.
            /// </summary>
            public int nLength; // DWORD
            public IntPtr lpSecurityDescriptor; // LPVOID
            /// <summary>
            /// Nonzero lets child processes inherit the handle.
            /// </summary>
            public int bInheritHandle; // BOOL
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SECURITY_DESCRIPTOR
        {
            public byte revision;
            public byte size;
            public short control;
            public IntPtr owner;
            public IntPtr group;
            public IntPtr sacl;
            public IntPtr dacl;
        }

        /// <summary>
        /// Passing daclPresent true with a null dacl attaches a null DACL, which grants every user
        /// full access to the object.
        /// </summary>
        [DllImport("advapi32", SetLastError = true)]
        public static extern bool SetSecurityDescriptorDacl(ref SECURITY_DESCRIPTOR securityDescriptor, bool daclPresent,
                                                            IntPtr dacl, bool daclDefaulted);

        /// <summary>
        /// The descriptor starts with no DACL and no owner, so it must be initialized before
        /// SetSecurityDescriptorDacl is called on it.
        /// </summary>
        [DllImport("advapi32", SetLastError = true)]
        public static extern bool InitializeSecurityDescriptor(out SECURITY_DESCRIPTOR securityDescriptor,
                                                               uint dwRevision);


        //HANDLE CreateMailslot(LPCTSTR lpName, DWORD nMaxMessageSize, DWORD lReadTimeout,LPSECURITY_ATTRIBUTES 
        //lpSecurityAttributes);
        [DllImport("kernel32", SetLastError = true)]
        public static extern Microsoft.Win32.SafeHandles.SafeFileHandle CreateMailslot(
            string lpName,
            uint nMaxMessageSize,
            uint lReadTimeout,
            IntPtr lpSecurityAttributes);

        //BOOL GetMailslotInfo(HANDLE hMailslot, LPDWORD lpMaxMessageSize, LPDWORD lpNextSize, LPDWORD lpMessageCount, LPDWORD lpReadTimeout);
        [DllImport("kernel32", SetLastError = true)]
        public static extern bool GetMailslotInfo(
            System.Runtime.InteropServices.SafeHandle hMailslot,
            // must be IntPtr.Zero or a pointer to a variable
            IntPtr /* LPDWORD */ lpMaxMessageSize,
            // pointer to maximum message size, in bytes
            ref int /* LPDWORD*/ lpNextSize,
            // pointer to size of next message, in bytes
            ref int /* LPDWORD*/ lpMessageCount,
            // pointer to number of pending messages
            IntPtr /* LPDWORD */ lpReadTimeout // pointer to read time-out value
            );

        //BOOL WINAPI CloseHandle(HANDLE hObject);
        [DllImport("kernel32", SetLastError = true)]
        public static extern bool CloseHandle(Microsoft.Win32.SafeHandles.SafeFileHandle hMailslot);
    }
}
