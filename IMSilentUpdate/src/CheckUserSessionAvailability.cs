/*
 * Decides whether the console session is one an interactive installer can run in: it reads the
 * active console session ID, asks Windows Terminal Services for that session's connection state,
 * and reports true only when that state is WTSActive. Every other outcome, including a rejected ID
 * or a failed or too short query, yields false. The two private enums are passed to and read from
 * the native calls as plain integers, so the order of their members fixes their values.
 */
using System;
using System.Net.NetworkInformation;

using SOLRATRA.InstallManagerData.Factories;
using SOLRATRA.InstallManagerData.Interface;
using System.Runtime.InteropServices;

namespace IMSilentUpdate
{
    class CheckUserSessionAvailability
    {
        [DllImport("Kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U4)]
        public static extern int WTSGetActiveConsoleSessionId();
        
        [DllImport("Wtsapi32.dll")]
        private static extern bool WTSQuerySessionInformation(
          IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);
        [DllImport("Wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pointer);

        public static bool isUserSessionActive()
        {
            IInstallManagerDataProvider dataProvider;
            dataProvider = ObjectFactory.NewInstallManagerDataProvider();
            int sessionId = WTSGetActiveConsoleSessionId();
            dataProvider.Logger?.WriteLine($"Current active console session ID: {sessionId}");

            // Zero, negative IDs and the value 16777215 skip the query and fall through to false.
            if (sessionId > 0 && sessionId != 16777215)
            {
                IntPtr buffer;
                int length = 0;
                WTS_CONNECTSTATE_CLASS connectState = WTS_CONNECTSTATE_CLASS.WTSDown;
                if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WTS_INFO_CLASS.WTSConnectState, out buffer, out length))
                {
                    dataProvider.Logger?.WriteLine($"WTSQuerySessionInformation success with buffer length: {length}");
                    // The state is read as a 32-bit integer from the returned buffer; with one
                    // byte or none returned, nothing is read and the method returns false.
                    if (length > 1)
                    {
                        connectState = (WTS_CONNECTSTATE_CLASS)Marshal.ReadInt32(buffer);
                        WTSFreeMemory(buffer);
                        dataProvider.Logger?.WriteLine($"Current user connection status: {connectState}");
                        // WTSActive is the first enum member and so equals 0, which means only a
                        // native value of 0 gives true; a connected or disconnected session
                        // returns false.
                        return connectState.Equals(WTS_CONNECTSTATE_CLASS.WTSActive);
                    }
                }
            }
            return false;
        }
          
        private enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        /// <summary>
        /// WTSConnectState sits at position 8, and that value is what WTSQuerySessionInformation
        /// receives; inserting or reordering members changes what is queried.
        /// </summary>
        private enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames,
            WTSClientInfo,
            WTSSessionInfo,
            WTSSessionInfoEx,
        }
    }
}
