/*
 * Calls exports of the native JCCAPI32.DLL library to start up sockets, clean them up and search
 * for print servers on a given port. Each public method loads the library by name, looks up the
 * export with GetProcAddress and calls it through a matching managed delegate. It returns the
 * native result without changing it. JCSearchResult fixes the byte layout of one search result
 * record.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    class SilexWrapper
    {

        /// <summary>
        /// This function initializes Winsock functional files.
        /// </summary> 
        public static bool StartupSocket()
        {
            IntPtr hModuleSTSOCK = LoadLibrary("JCCAPI32.DLL");
            IntPtr dynFuncPtrStartSock = GetProcAddress(hModuleSTSOCK, "JCCStartupSocket");
            // GetDelegateForFunctionPointer needs a non-generic delegate type whose signature
            // matches the native export. That is why a private delegate type is declared for each
            // function.
            StartupSocketDelegate startupSocket = (StartupSocketDelegate)Marshal.GetDelegateForFunctionPointer(dynFuncPtrStartSock, typeof(StartupSocketDelegate));
            
            return startupSocket();
        }

        public static bool CleanupSocket()
        {
            IntPtr hModuleCLEANSOCK = LoadLibrary("JCCAPI32.DLL");
            IntPtr dynFuncPtrCleanSock = GetProcAddress(hModuleCLEANSOCK, "JCCCleanupSocket");
            CleanupSocketDelegate cleanupProcedure = (CleanupSocketDelegate)Marshal.GetDelegateForFunctionPointer(dynFuncPtrCleanSock, typeof(CleanupSocketDelegate));
            
            return cleanupProcedure();
        }

        [DllImport("JCCAPI32.DLL")]
        private static extern bool JCCStartupSocket();

        [DllImport("JCCAPI32.DLL")]
        private static extern bool JCCCleanupSocket();
        
        /// <summary>
        /// PServer Search
        /// </summary>
        [DllImport("JCCAPI32.DLL")]
        private static extern int JCCSearchPServer(UInt16 iPort, IntPtr resultPrt, uint iSearchMax);

        /// <summary>
        /// Read out the SilexDLL library
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern IntPtr LoadLibrary(string dllname);

        [DllImport("kernel32.dll")]
        internal static extern IntPtr GetProcAddress(IntPtr hModule, string procname);
        
        public static int SearchPrintServer(UInt16 iPort, IntPtr resultPrt, uint iSearchMax)
        {
            IntPtr hModuleSrch = LoadLibrary("JCCAPI32.DLL");
            IntPtr dynFuncPtrSrch = GetProcAddress(hModuleSrch, "JCCSearchPServer");
            
            SearchPrintServerDelegate findPserver = (SearchPrintServerDelegate)Marshal.GetDelegateForFunctionPointer(dynFuncPtrSrch, typeof(SearchPrintServerDelegate));
            // The arguments are passed straight through; resultPrt must point to memory the native
            // function can fill with up to iSearchMax results.
            return findPserver(iPort, resultPrt, iSearchMax);

        }

        /// <summary>
        /// Sequential layout with Pack = 1 leaves no padding, so one record is 6 + 4 + 4 + 32 + 16
        /// = 62 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct JCSearchResult
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] MacAddr;
            public UInt32 IPAddr1;
            public UInt32 IPAddr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] PSName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] PSType;
        }

        /// <summary>
        /// These delegate signatures must match the native exports exactly, or calls through them
        /// will misread arguments or return values.
        /// </summary>
        private delegate int SearchPrintServerDelegate(UInt16 iPort, IntPtr resultPrt, uint iSearchMax);

        private delegate bool StartupSocketDelegate();

        private delegate bool CleanupSocketDelegate();

    }
}
