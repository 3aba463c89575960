/*
 * Wraps the native SDK library's global setup. It starts the tracking, promotion and vending
 * subsystems, forwards native log and global-id callbacks to optional managed listeners, and
 * formats version strings. Native code is always handed the same static internal delegates. The
 * public setters only swap the managed target those delegates forward to, so a listener can be
 * replaced or cleared without re-registering anything native holds.
 */
using System.Runtime.InteropServices;
using AOT;

namespace obrario
{
    public static class PellaNoSdk
    {
        public delegate bool LoggerListener(int logLevel, string tag, string msg);

        private delegate bool CLoggerListener(int logLevel, string tag, string msg);

        public delegate void GlobalIdListener(string globalId);

        private delegate void CGlobalIdListener(string globalId, System.IntPtr param);

        private static LoggerListener _externalLoggerListener = null;
        private static GlobalIdListener _externalGlobalIdListener = null;

        // The delegates handed to native code stay referenced here, so they are never collected
        // while native code may still call them.
        private static readonly LoggerListener _loggerListener = _internalLoggerListener;
        private static readonly CGlobalIdListener _globalIdListener = _internalGlobalIdListener;

        public static int VersionMajor = 4;
        public static int VersionMinor = 1;
        public static int VersionPatch = 0;
        public static int VersionBuild = 3;

        [DllImport(SdkLibrary.LibraryName)]
        static extern void PellaNoSdk_setLogLevel(int logLevel, LoggerListener listener);

        [DllImport(SdkLibrary.LibraryName)]
        static extern void PellaNoSdk_enableLogLevel();

        [DllImport(SdkLibrary.LibraryName)]
        static extern void PellaNoSdk_setGlobalIdListener(CGlobalIdListener listener,
                                                            System.IntPtr param);

        /// <summary>
        /// Marshals its result as a one-byte bool. With no listener set it returns true; otherwise
        /// it returns whatever the listener returns for that message.
        /// </summary>
        [MonoPInvokeCallback(typeof(CLoggerListener))]
        [return: MarshalAs(UnmanagedType.I1)]
        static bool _internalLoggerListener(int logLevel, string tag, string msg)
        {
            return _externalLoggerListener == null
                   || _externalLoggerListener(logLevel, tag, msg);
        }

        [MonoPInvokeCallback(typeof(CGlobalIdListener))]
        static void _internalGlobalIdListener(string globalId, System.IntPtr param)
        {
            if (_externalGlobalIdListener != null)
            {
                _externalGlobalIdListener(globalId);
            }
        }

        public static void sdkInitialize()
        {
            AppEventTracker.initialize();
            Promotion.initialize();
            Vending.initialize();
        }

        /// <summary>
        /// A null listener throws NullReferenceException before anything is registered or
        /// initialized; otherwise the listener is in place before the subsystems start.
        /// </summary>
        public static void sdkInitialize(GlobalIdListener listener)
        {
            if (listener == null)
            {
                throw new System.NullReferenceException();
            }

            setGlobalIdListener(listener);
            sdkInitialize();
        }

        /// <summary>
        /// Both arguments have defaults, so a call with none sets level kLogLevelNone (0) and
        /// clears any listener, after which native code gets true for every message.
        /// </summary>
        public static void setLogLevel(
            LogLevel logLevel = LogLevel.kLogLevelNone, LoggerListener listener = null)
        {
            _externalLoggerListener = listener;
            PellaNoSdk_setLogLevel((int)logLevel, _loggerListener);
        }

        [DllImport(SdkLibrary.LibraryName)]
        static extern string Types_toHumanReadable(int errorCode);

        public static string toHumanReadable(ErrorCode errorCode)
        {
            return Types_toHumanReadable((int)errorCode);
        }

        /// <summary>
        /// Only the managed target changes; native code always receives the same static delegate
        /// and a zero param, which the internal forwarder ignores.
        /// </summary>
        public static void setGlobalIdListener(GlobalIdListener listener)
        {
            _externalGlobalIdListener = listener;
            PellaNoSdk_setGlobalIdListener(_globalIdListener, System.IntPtr.Zero);
        }

        public static void enableDebugMode()
        {
            PellaNoSdk_enableLogLevel();
        }

        /// <summary>
        /// Omits the build number: with the field values shown this yields "4.1.0", while the
        /// verbose form yields "PellaNo SDK v4.1.0 (build 3)". Both read the public fields at call
        /// time.
        /// </summary>
        public static string GetVersionString()
        {
            return string.Format("{0}.{1}.{2}", VersionMajor, VersionMinor, VersionPatch);
        }

        public static string GetVersionVerboseString()
        {
            return string.Format("PellaNo SDK v{0}.{1}.{2} (build {3})",
                VersionMajor, VersionMinor, VersionPatch, VersionBuild);
        }
    }
}
