/*
 * Tracks the device location, or configured simulated values, and moves a camera container so the
 * scene follows the user around a fixed origin. Start launches a coroutine that waits for location
 * services, reads the first fix and stores it as the initial coordinates. A loop that runs at the
 * end of every frame then copies the latest fix into latitude, longitude and altitude and places
 * the camera through ConvertRealToWorld. The initial coordinates are the shared origin for both
 * conversion methods. A periodic refresh clears that origin so the next fix re-anchors the world,
 * then asks tagged posts and the map to recompute, and a static Instance exposes the component to
 * other scripts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PostObjects;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.Networking;
using GeneralUtilitiesNS;
using Debug = UnityEngine.Debug;

public class GPS : MonoBehaviour
{
    /// <summary>
    /// When true, location services are skipped and sim_latitude, sim_longitude and sim_altitude
    /// are used as the position.
    /// </summary>
    public bool sim_gps = false;
    /// <summary>
    /// When true, the per-frame loop stops moving the camera container and leaves it wherever it
    /// was placed.
    /// </summary>
    public bool sim_free_cam_transform = false;
    
    public double sim_latitude = 0d;
    public double sim_longitude = 0d;
    public double sim_altitude = 0d;
    
    
    /// <summary>
    /// Origin of world space; an initial_longitude of 0 means not yet set and lets
    /// SetInitialWorldCoordinates overwrite all three values.
    /// </summary>
    public double initial_latitude;
    public double initial_longitude;
    public double initial_altitude;

    /// <summary>
    /// Seconds between origin refreshes, used by InvokeRepeating and as the extra pause in
    /// RepeatRefreshInitialWorldCoordinates.
    /// </summary>
    public int world_pos_refresh_rate = 30;

    /// <summary>
    /// Latest position in degrees, with altitude as reported, overwritten every frame by
    /// TransformCameraPerFrame.
    /// </summary>
    public double latitude;
    public double longitude;
    public double altitude;

    /// <summary>
    /// Both values go to Input.location.Start as desired accuracy and update distance, in meters.
    /// </summary>
    public int gpsAccuracy = 1;
    public int gpsUpdateInterval = 1;

    public GameObject WorldContainer;

    private Quaternion alignWorld;

    private double previous_lat_check;
    private double previous_lon_check;
    /// <summary>
    /// Threshold in degrees used by distance_refresh_counter; 0.0001 degrees of latitude is roughly
    /// 11 m.
    /// </summary>
    public double max_lat_distance = 0.0001;

    public Vector3 CameraWorldSpaceTransform;

    private float smooth_cam_time = 1f; //this might be to much?
    private Vector3 smooth_cam_velocity = Vector3.zero;

    /// <summary>
    /// Singleton reference assigned in Start; it stays null until this component's Start has run.
    /// </summary>
    public static GPS Instance { get; set; }

    /// <summary>
    /// True until the first Running fix has been waited on; it is reset whenever the service stops
    /// running, so the 5-second settle wait happens again.
    /// </summary>
    private bool location_first_initialized = true;

    // Start is called before the first frame update
    void Start()
    {
        // Instance is assigned first so that code reached from the loops below can already use
        // GPS.Instance. Two refresh mechanisms start here: the async loop gated by General's flag,
        // and InvokeRepeating, which first fires after 10 s and then every world_pos_refresh_rate
        // seconds (30 by default).
        GPS.Instance = this;

        DontDestroyOnLoad(this.gameObject);

        StartCoroutine(StartLocationService());

       AwaitExtensions.WrapErrors(RepeatRefreshInitialWorldCoordinates());
        InvokeRepeating("RefreshInitialWorldCoordinates", 10.0f, (float) world_pos_refresh_rate); 
       AwaitExtensions.WrapErrors( TransformCameraPerFrame());
    }

    /// <summary>
    /// Coroutine that brings up location services and seeds the origin. The running flag makes a
    /// second call exit without doing anything while one is active. Timeouts and failures launch a
    /// fresh coroutine instead of retrying inline, so the flag is cleared before each restart.
    /// </summary>
    IEnumerator StartLocationService()
    {
        WaitForSeconds wait = new WaitForSeconds(1);
        
        if (!locationServiceStartUpInstanceRunning)
        {
            locationServiceStartUpInstanceRunning = true;
            if (!sim_gps)
            {
                if (!Input.location.isEnabledByUser)
                {
                    try
                    {
                        MainNavigation.Instance.OpenInfoPopUp("please enable GPS.", false);
                    }
                    catch
                    {
                    }

                    // Polls once per second, with no limit, until the user enables location.
                    while (!Input.location.isEnabledByUser)
                    {
                        yield return wait;
                    }
                }

                Input.location.Start(gpsAccuracy, gpsUpdateInterval);

                // Allows about 20 one-second polls; if the status is still Initializing after
                // that, the start counts as timed out.
                int maxWait = 20;
                while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
                {
                    yield return wait;
                    maxWait--;
                }

                if (maxWait <= 0)
                {
                    locationServiceStartUpInstanceRunning = false;
                    StartCoroutine(StartLocationService());
                    yield break;
                }

                if (Input.location.status == LocationServiceStatus.Failed)
                {
                    locationServiceStartUpInstanceRunning = false;
                    StartCoroutine(StartLocationService());
                    yield break;
                }

                Input.compass.enabled = true;

                latitude = Input.location.lastData.latitude;
                longitude = Input.location.lastData.longitude;
                altitude = Input.location.lastData.altitude;

                locationServiceStartUpInstanceRunning = false;

                // Sets the origin only while it is unset (initial_longitude == 0), so restarts
                // after the first fix keep the existing origin.
                SetInitialWorldCoordinates();
            }
            else
            {
                latitude = sim_latitude;
                longitude = sim_longitude;
                altitude = sim_altitude;

                locationServiceStartUpInstanceRunning = false;

                SetInitialWorldCoordinates();
            }


            locationServiceStartUpInstanceRunning = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    private bool locationServiceStartUpInstanceRunning = false;

    /// <summary>
    /// Every 10 s it checks General.Instance.repeat_refresh_world_coords. When the flag is set, it
    /// refreshes the origin and then waits world_pos_refresh_rate seconds more, so with the default
    /// 30 a refresh happens about every 40 s. Exceptions from the refresh are swallowed so the loop
    /// keeps running.
    /// </summary>
    private async Task RepeatRefreshInitialWorldCoordinates()
    {
        WaitForSeconds wait = new WaitForSeconds(10);

        while (true)
        {
            await wait;
            if (General.Instance.repeat_refresh_world_coords)
            {
                try
                {
                    RefreshInitialWorldCoordinates();
                }
                catch (System.Exception e)
                {
                }

                await new WaitForSeconds(this.world_pos_refresh_rate);
            
            }
        }
    }

    /// <summary>
    /// Re-anchors the world at the current position. The camera container goes back to local (0,
    /// 1.24, 0), which matches a zero offset from the new origin. Clearing initial_longitude makes
    /// SetInitialWorldCoordinates copy the current latitude, longitude and altitude. Posts tagged
    /// "Post", and then the map, are asked to recompute only after this re-anchoring.
    /// </summary>
    void RefreshInitialWorldCoordinates()
    {
        General.Instance.CameraTranslateContainer.transform.localPosition = new Vector3(0, 1.24f, 0);
        this.initial_longitude = 0;
        this.SetInitialWorldCoordinates();
        GameObject[] posts = GameObject.FindGameObjectsWithTag("Post");
        foreach (GameObject post in posts)
        {
            post.GetComponent<PostObject>().SetWorldSpaceTransforms();
        }


        try
        {
            Map.Instance.SetWorldSpaceTransforms();
        }
        catch (System.Exception e)
        {
        }
    }

    /// <summary>
    /// Converts degrees to scene units by subtracting the origin and multiplying by 90334.23;
    /// altitude passes through unchanged. Example: with initial_longitude 10.0000 and incoming_lon
    /// 10.0001, worldspace_lon = 0.0001 × 90334.23 ≈ 9.03. The parameter order is lon, alt, lat,
    /// matching x, y, z.
    /// </summary>
    public Dictionary<string, float> ConvertRealToWorld(double incoming_lon = 0, double incoming_alt = 0,
        double incoming_lat = 0)
    {
        //scaling means real world position to smaller world space

        double lon_converted = incoming_lon - initial_longitude;
        double lat_converted = incoming_lat - initial_latitude;
        
        //rough tests, calculating real life position to position in scene
        float temp_ws_lon_transform = (float) lon_converted * 90334.23f;
        float temp_ws_lat_transform = (float) lat_converted * 90334.23f;
        float temp_ws_alt_transform = (float) incoming_alt;
        //use initial lon and lat to minus from given lon and lat, and scale up by some random number, based on global scale GPS obviously is real world scale

        Dictionary<string, float> coord = new Dictionary<string, float>();
        coord.Add("worldspace_lon", temp_ws_lon_transform);
        coord.Add("worldspace_lat", temp_ws_lat_transform);
        coord.Add("worldspace_alt", temp_ws_alt_transform);

        return coord;
    }

    /// <summary>
    /// Inverse of ConvertRealToWorld: it divides by the same factor and adds the origin back, so
    /// 9.03 units from an origin at longitude 10.0 gives about 10.0001. The scaled offset is
    /// computed in float before it is added to the double origin.
    /// </summary>
    public Dictionary<string, double> ConvertWorldToReal(float incoming_ws_lon = 0, float incoming_ws_alt = 0,
        float incoming_ws_lat = 0)
    {
        float temp_real_lat_transform = incoming_ws_lat / 90334.23f;
        float temp_real_lon_transform = incoming_ws_lon / 90334.23f;

        //reverse engineer the scaling to get real world position

        double actual_lat = temp_real_lat_transform + initial_latitude;
        double actual_lon = temp_real_lon_transform + initial_longitude;
        float actual_alt = incoming_ws_alt;

        Dictionary<string, double> loc_data = new Dictionary<string, double>();
        loc_data.Add("real_lon", actual_lon);
        loc_data.Add("real_lat", actual_lat);
        loc_data.Add("real_alt", actual_alt);

        return loc_data;
    }

    /// <summary>
    /// Runs at the end of every frame for the component's lifetime. With real GPS it waits 5 s on
    /// the first Running status before using the fix. Whenever the service is not Running it
    /// launches StartLocationService again, and that method's running flag makes the extra launches
    /// exit at once. The camera still moves every frame, using the last stored position while the
    /// service is down.
    /// </summary>
    private async Task TransformCameraPerFrame()
    {
        while (true)
        {
            await new WaitForEndOfFrame();
            if (!sim_free_cam_transform)
            {
                if (!sim_gps)
                {
                    if (Input.location.status == LocationServiceStatus.Running)
                    {
                        if (location_first_initialized)
                        {
                            try
                            {
                                await new WaitForSeconds(5.0f);
                            }
                            catch (System.Exception e)
                            {
                            }

                            location_first_initialized = false;
                        }

                        latitude = Input.location.lastData.latitude;
                        longitude = Input.location.lastData.longitude;
                        altitude = Input.location.lastData.altitude;
                    }
                    else
                    {
                        location_first_initialized = true;
                        StartCoroutine(StartLocationService());
                    }
                }
                else
                {
                    latitude = sim_latitude;
                    longitude = sim_longitude;
                    altitude = sim_altitude;
                }


                TransformCamera();
            }
        }
    }

    /// <summary>
    /// Places the camera container on the ground plane: the longitude offset becomes x, the
    /// latitude offset becomes z, and y is fixed at 1.24.
    /// </summary>
    void TransformCamera()
    {
        Dictionary<string, float> coord;

        //scale down from 1:1 real world gps positions (x,z)
        coord = ConvertRealToWorld(this.longitude, altitude, this.latitude);
        General.Instance.CameraTranslateContainer.transform.localPosition = new Vector3(coord["worldspace_lon"], 1.24f,
            coord["worldspace_lat"]);
    }

    /// <summary>
    /// Zero longitude is the unset marker, so a real fix exactly on longitude 0 is copied again on
    /// every call.
    /// </summary>
    void SetInitialWorldCoordinates()
    {
        if (initial_longitude == 0)
        {
            initial_longitude = longitude;
            initial_latitude = latitude;
            initial_altitude = altitude;
        }
    }

    /// <summary>
    /// Moves the stored check point to the current position when latitude or longitude has risen by
    /// more than max_lat_distance; the differences are signed, so only increases are compared.
    /// </summary>
    void distance_refresh_counter()
    {
        if (latitude - previous_lat_check > max_lat_distance || longitude - previous_lon_check > max_lat_distance)
        {
            previous_lat_check = latitude;
            previous_lon_check = longitude;
        }
    }
}
