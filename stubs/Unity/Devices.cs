// Stand-in for the device side of the Unity engine (location, compass, gyroscope, pointer, web
// cameras, video player, Application, the camera/gallery picker), for local runs and tests.
// Devices is the stand-in's own control panel: only the start program and tests set it, never the
// app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    /// <summary>What the device reports: set by the start's commands and by tests.</summary>
    public static class Devices
    {
        internal static bool has_fix;
        internal static LocationInfo fix;
        internal static float heading;
        internal static bool has_gyro;
        internal static Quaternion gyro_attitude = Quaternion.identity;
        internal static readonly List<WebCamDevice> web_cams = new List<WebCamDevice>();
        internal static Vector3 pointer;
        private static string default_persistent_path;

        /// <summary>The file the camera/gallery picker returns; null means the user cancels.</summary>
        public static string media_file;
        /// <summary>The access token a social login answers with; null means the user cancels.</summary>
        public static string facebook_token;
        public static NetworkReachability reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string data_path = DefaultDataPath();
        public static string persistent_data_path = DefaultPersistentDataPath();
        /// <summary>Every URL passed to Application.OpenURL, in order.</summary>
        public static List<string> opened_urls = new List<string>();

        /// <summary>Gives a location fix; location services count as enabled from then on.</summary>
        public static void SetLocation(double lat, double lon, double alt)
        {
            fix = new LocationInfo((float)lat, (float)lon, (float)alt);
            has_fix = true;
        }

        public static void SetHeading(float deg) { heading = deg; }

        /// <summary>Gives the device a gyroscope with this attitude.</summary>
        public static void SetGyro(Quaternion attitude)
        {
            gyro_attitude = attitude;
            has_gyro = true;
        }

        public static void AddWebCam(string name, bool front_facing)
        {
            web_cams.Add(new WebCamDevice(name, front_facing));
        }

        /// <summary>Moves the pointer (Input.mousePosition) to screen pixel (x, y).</summary>
        public static void SetPointer(float x, float y) { pointer = new Vector3(x, y, 0f); }

        public static void Reset()
        {
            has_fix = false;
            fix = default(LocationInfo);
            heading = 0f;
            has_gyro = false;
            gyro_attitude = Quaternion.identity;
            web_cams.Clear();
            pointer = Vector3.zero;
            media_file = null;
            facebook_token = null;
            reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            platform = RuntimePlatform.LinuxPlayer;
            data_path = DefaultDataPath();
            persistent_data_path = DefaultPersistentDataPath();
            opened_urls = new List<string>();
            Input.location = new LocationService();
            Input.compass = new Compass();
            Input.gyro = new Gyroscope();
            Screen.Reset();
        }

        // The app's src/ folder (its asset folder): found by walking up from the program to the
        // folder that holds src/App.csproj; else the current folder.
        private static string DefaultDataPath()
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "src", "App.csproj")))
                    return Path.Combine(dir.FullName, "src");
            }
            return Directory.GetCurrentDirectory();
        }

        // One temporary folder per process.
        private static string DefaultPersistentDataPath()
        {
            if (default_persistent_path == null)
            {
                default_persistent_path = Path.Combine(Path.GetTempPath(), "app-persistent-" + Environment.ProcessId);
                Directory.CreateDirectory(default_persistent_path);
            }
            return default_persistent_path;
        }
    }

    /// <summary>The camera/gallery picker.</summary>
    public static class MediaPicker
    {
        /// <summary>Answers next frame, on the main thread, with Devices.media_file (null: cancelled).</summary>
        public static void Pick(bool video, bool from_camera, Action<string> on_picked)
        {
            FrameLoop.NextFrame(() =>
            {
                string path = Devices.media_file;
                Host.Write("picker returned " + (path ?? "nothing"));
                on_picked?.Invoke(path);
            });
        }
    }

    public static class Application
    {
        public static RuntimePlatform platform { get { return Devices.platform; } }
        public static string dataPath { get { return Devices.data_path; } }
        public static string persistentDataPath { get { return Devices.persistent_data_path; } }
        public static NetworkReachability internetReachability { get { return Devices.reachability; } }

        /// <summary>The browser stand-in: records and prints the URL.</summary>
        public static void OpenURL(string url)
        {
            Devices.opened_urls.Add(url);
            Host.Write("open url: " + url);
        }
    }

    public static class SystemInfo
    {
        public static bool supportsGyroscope { get { return Devices.has_gyro; } }
    }

    public static class Input
    {
        public static LocationService location { get; internal set; } = new LocationService();
        public static Compass compass { get; internal set; } = new Compass();
        public static Gyroscope gyro { get; internal set; } = new Gyroscope();

        public static Vector3 mousePosition { get { return Devices.pointer; } }

        /// <summary>The stand-in has no button presses: always false.</summary>
        public static bool GetMouseButtonDown(int button) { return false; }
    }

    public enum LocationServiceStatus
    {
        Stopped,
        Initializing,
        Running,
        Failed
    }

    public struct LocationInfo
    {
        private readonly float lat;
        private readonly float lon;
        private readonly float alt;

        internal LocationInfo(float lat, float lon, float alt)
        {
            this.lat = lat;
            this.lon = lon;
            this.alt = alt;
        }

        public float latitude { get { return lat; } }
        public float longitude { get { return lon; } }
        public float altitude { get { return alt; } }
    }

    /// <summary>
    /// Stopped until started; once started it is Initializing for one second, then Running with
    /// the latest fix, or Failed when the user has location off (no fix given).
    /// </summary>
    public sealed class LocationService
    {
        private const float startup_seconds = 1f;
        private float started_at = -1f;

        public bool isEnabledByUser { get { return Devices.has_fix; } }

        public LocationServiceStatus status
        {
            get
            {
                if (started_at < 0f) return LocationServiceStatus.Stopped;
                if (!Devices.has_fix) return LocationServiceStatus.Failed;
                if (Time.time - started_at < startup_seconds) return LocationServiceStatus.Initializing;
                return LocationServiceStatus.Running;
            }
        }

        public LocationInfo lastData { get { return Devices.fix; } }

        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
        {
            if (started_at < 0f) started_at = Time.time;
        }
    }

    public sealed class Compass
    {
        public bool enabled { get; set; }
        public float trueHeading { get { return Devices.heading; } }
    }

    public sealed class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get { return Devices.gyro_attitude; } }
    }

    public struct WebCamDevice
    {
        private readonly string device_name;
        private readonly bool front_facing;

        internal WebCamDevice(string name, bool front_facing)
        {
            device_name = name;
            this.front_facing = front_facing;
        }

        public string name { get { return device_name; } }
        public bool isFrontFacing { get { return front_facing; } }
    }

    /// <summary>
    /// A web camera feed. It plays when its device exists (an empty name means the first device);
    /// its size is the requested one once started, 16 x 16 before.
    /// </summary>
    public sealed class WebCamTexture : Texture
    {
        private readonly int requested_width;
        private readonly int requested_height;
        private bool ever_started;

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            this.deviceName = deviceName ?? "";
            requested_width = requestedWidth > 0 ? requestedWidth : 640;
            requested_height = requestedHeight > 0 ? requestedHeight : 480;
        }

        public static WebCamDevice[] devices { get { return Devices.web_cams.ToArray(); } }

        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }
        public bool videoVerticallyMirrored { get { return false; } }
        public int videoRotationAngle { get { return 0; } }

        public override int width
        {
            get { return ever_started ? requested_width : 16; }
            set { }
        }

        public override int height
        {
            get { return ever_started ? requested_height : 16; }
            set { }
        }

        public void Play()
        {
            bool found = deviceName.Length == 0 ? Devices.web_cams.Count > 0 : Devices.web_cams.Any(d => d.name == deviceName);
            if (!found)
            {
                Debug.LogError("Cannot start the web camera: no device named '" + deviceName + "'.");
                return;
            }
            isPlaying = true;
            ever_started = true;
        }

        public void Pause() { isPlaying = false; }

        public void Stop() { isPlaying = false; }
    }
}

namespace UnityEngine.Video
{
    /// <summary>Plays the clip at url: the stand-in keeps the play state; audio volumes are ignored.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        public string url { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool canSetDirectAudioVolume { get { return true; } }

        /// <summary>Starts playing; without a url there is nothing to play.</summary>
        public void Play()
        {
            if (string.IsNullOrEmpty(url)) return;
            isPlaying = true;
            isPaused = false;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            isPlaying = false;
            isPaused = true;
        }

        public void Stop()
        {
            isPlaying = false;
            isPaused = false;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume) { }
    }
}

namespace UnityEngine.Android
{
    // The scripts import this namespace for runtime permissions; nothing in it is used.
    internal static class NamespaceMarker { }
}

namespace UnityEngine.SocialPlatforms
{
    // The scripts import this namespace; nothing in it is used.
    internal static class NamespaceMarker { }
}

namespace UIComponents
{
    // The scripts import this namespace of UI widgets; nothing in it is used.
    internal static class NamespaceMarker { }
}
