// Stand-in for the Unity engine: Application, SystemInfo, Screen and Input, as seen by a program that runs
// on a desktop with no screen or touch input.
// Settings (environment variables):
//   UNITY_PERSISTENT_DATA_PATH  the folder of Application.persistentDataPath (default: PersistentData
//                               beside the program); it is made on first use.
//   UNITY_DEVICE_ID             SystemInfo.deviceUniqueIdentifier (default: a hash of the machine and
//                               user names, so it stays the same on one machine).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        internal const string PersistentDataPathVariable = "UNITY_PERSISTENT_DATA_PATH";

        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        /// <summary>Raised by Quit, after OnApplicationQuit has gone to the behaviours: the host ends the program.</summary>
        public static event Action quitting;

        public static bool isEditor { get { return false; } }

        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    return RuntimePlatform.WindowsPlayer;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(AppContext.BaseDirectory, "PersistentData");
                path = Path.GetFullPath(path);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The application's id, as a store knows it: the program's name.</summary>
        public static string identifier { get { return System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "Game"; } }

        /// <summary>There is no browser or store here: the address is written to the console.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }

        /// <summary>Sends OnApplicationQuit to every live behaviour, then raises quitting.</summary>
        public static void Quit()
        {
            foreach (var behaviour in EngineLoop.Behaviours())
                if (behaviour.awoken && !behaviour.destroyed)
                    MessageDispatch.Send(behaviour, "OnApplicationQuit");
            quitting?.Invoke();
        }

        /// <summary>There is no advertising id on this platform: false, and the callback is never called.</summary>
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            return false;
        }

        internal static void Reset()
        {
            quitting = null;
        }
    }

    public static class SystemInfo
    {
        internal const string DeviceIdVariable = "UNITY_DEVICE_ID";

        public static string deviceUniqueIdentifier
        {
            get
            {
                var id = Environment.GetEnvironmentVariable(DeviceIdVariable);
                if (!string.IsNullOrEmpty(id))
                    return id;
                var hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        public static string deviceModel { get { return "PC"; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
    }

    /// <summary>A fixed landscape screen.</summary>
    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    /// <summary>No touch screen, mouse or keyboard: nothing is ever pressed.</summary>
    public static class Input
    {
        public static bool touchSupported { get { return false; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Vector3 mousePosition { get { return Vector3.zero; } }

        public static bool GetMouseButton(int button)
        {
            return false;
        }
    }
}
