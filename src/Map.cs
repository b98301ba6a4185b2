/*
 * Shows a street map under an AR scene, built from images fetched over HTTP. Start stores the
 * singleton and launches GetTiles and ReloadMapEveryMeters without awaiting them. GetTiles waits
 * until the General, ARCamera and GPS singletons exist, then downloads one 2048x2048 static image
 * centred on the GPS fix and puts it on MasterTile's material. It then scales tiles_container for
 * the zoom and moves it to the fix's world position. The map_is_loading flag makes overlapping
 * reloads return early. GetTiles_tiles, loadTile, deg2num and num2deg form a second path that
 * fills a 3x3 grid of tile objects instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GeneralUtilitiesNS;
using System.Threading.Tasks;

public class Map : MonoBehaviour
{
    public string style = "pelrilingreycyan";
    public string tag_prefix = "c/00000000-0000-0000-0000-000000000000/";

    [SerializeField] private Settings _settings;
    private Renderer material;
    [SerializeField] private Texture2D texture;
    private GameObject tile;

    /// <summary>
    /// Each URL is this prefix followed by tag_prefix, "styles/" and style, so the prefix must end
    /// where a path can be appended.
    /// </summary>
    public string map_base_url;

    public string map_key;

    public string lat;
    public string lon;

    public List<GameObject> tile_objects;

    public GameObject tiles_container;
    public GameObject MasterTile;


    // Debug Stuff
    public List<int> tile_debug;

    // zoom scales
    public float zoom_scale_12;
    public float zoom_scale_13;
    public float zoom_scale_14;
    public float zoom_scale_15;
    public float zoom_scale_16;
    public float zoom_scale_17;
    public float zoom_scale_18;
    public float zoom_scale_19;
    public float zoom_scale_20;
    public float zoom_scale_21;
    public float scale_tweak = 1.0f;
    public GameObject MapCamera;
    public Camera MapCameraCam;
    public GameObject MapCameraContainer;
    public GameObject PointerObject;
    public static Map Instance;

    public double initial_lon;
    public double initial_lat;
    public double initial_alt;
    public double worldspace_lon;
    public double worldspace_lat;
    public double worldspace_alt;

    [SerializeField]
    private List<Collider> mapBoundsColliders;

    /// <summary>
    /// Both start at zero, so the first poll after GPS appears reloads unless the device is within
    /// the threshold of latitude 0, longitude 0.
    /// </summary>
    private double previous_lat_check = 0.0f;
    private double previous_lon_check = 0.0f;
    /// <summary>
    /// Measured in degrees and compared with the latitude and longitude changes separately, not as
    /// a distance.
    /// </summary>
    public float max_distance_lat_units = 0.0012f;

    private bool map_is_loading = false;
    
    // Start is called before the first frame update
    void Start()
    {

        Instance = this;
        GetTiles(_settings.offset).WrapErrors();
        ReloadMapEveryMeters().WrapErrors();
    }

    // Update is called once per frame
    void Update()
    {
        if ((ARCamera.Instance) && (General.Instance) && (General.Instance.view_mode == General.ViewMode.MapMode)) {

            // The Lerp factor is Time.time times the speed, and Quaternion.Lerp clamps it to 1.
            // Once that product passes 1, the container is set straight to the compass heading
            // every frame.
            MapCameraContainer.transform.localRotation = Quaternion.Lerp(MapCameraContainer.transform.localRotation, Quaternion.Euler(0.0f, ARCamera.Instance.compass_heading, 0.0f), Time.time * ARCamera.Instance.world_slerp_speed);
        }
    }

    public void ReloadMap()
    {
        if (ARCamera.Instance) {
            GetTiles(_settings.offset).WrapErrors();
        }
    }

    private async Task loadTiles(decimal lat, decimal lon, int zoom) {

        string url = string.Format(map_base_url + "{5}styles/{4}/{0}/{1}/{2}@2x.png?key={3}", zoom, lon, lat, map_key, style, tag_prefix);

        // The plane is created only once, then reused for every later call.
        if (tile == null) {
            tile = GameObject.CreatePrimitive(PrimitiveType.Plane);
            tile.transform.localScale = Vector3.one * (float)_settings.scale;
            tile.GetComponent<Renderer>().material = _settings.material;

            tile.transform.parent = this.transform;
        }
        
        await GeneralUtilities.Instance.SetImageFromUrl(url, tile);

    }

    

    private async Task loadTile(int xtile, int ytile, int zoom, GameObject tile) {
        string url = string.Format(map_base_url + "{5}styles/{4}/{0}/{1}/{2}@2x.png?key={3}", zoom, xtile, ytile, map_key, style, tag_prefix);

        await GeneralUtilities.Instance.SetImageFromUrl(url, tile);
        // Appends x and then y for each loaded tile, so the list holds coordinate pairs in load
        // order.
        tile_debug.Add(xtile);
        tile_debug.Add(ytile);

    }

    /// <summary>
    /// Slippy-map tile indices for a position. For lat 0, lon 0, zoom 1: n=2, x=(180/360)*2=1, and
    /// y=(1-ln(tan 0+1/cos 0)/π)/2*2=1, giving tile (1,1).
    /// </summary>
    private Dictionary<string, int> deg2num(decimal lat_deg, decimal lon_deg, int zoom) {
        Dictionary<string, int> returnDict = new Dictionary<string, int>();

        decimal lat_rad = (decimal)(Math.PI / 180) * lat_deg;
        decimal n = (decimal)Math.Pow(2, zoom);
        
        int xtile = (int)((lon_deg + 180) / 360 * n);
        int ytile = (int)((1.0 - Math.Log(Math.Tan((double)lat_rad) + (1 / Math.Cos((double)lat_rad))) / Math.PI) / 2 * (double)n);

        returnDict["x"] = xtile;
        returnDict["y"] = ytile;

        return returnDict;
    }

    /// <summary>
    /// Inverse of deg2num that returns the north-west corner of the tile. For tile (1,1) at zoom 1:
    /// lon=1/2*360-180=0 and lat=atan(sinh(π*(1-1)))=0.
    /// </summary>
    private Dictionary<string, decimal> num2deg(int xtile, int ytile, int zoom) {
        Dictionary<string, decimal> returnDict = new Dictionary<string, decimal>();

        decimal n = (decimal)Math.Pow(2, zoom);
        decimal lon_deg = (decimal)xtile / n * 360.0M - 180.0M;
        decimal lat_rad = (decimal)Math.Atan(Math.Sinh(Math.PI * (1 - 2 * ytile / (double)n)));
        decimal lat_deg = (decimal)(180.0 / Math.PI * (double)lat_rad);

        returnDict["lat_deg"] = lat_deg;
        returnDict["lon_deg"] = lon_deg;

        return returnDict;
    }

    private async Task GetTiles_tiles(int size_x = 0, int size_y = 0, int offset = 10) {

        var deg2num_dict = deg2num((decimal)GPS.Instance.latitude, (decimal)GPS.Instance.longitude, _settings.zoom);
        var num2deg_dict = num2deg(deg2num_dict["x"], deg2num_dict["y"], _settings.zoom);

        //Render Offset delta to fit pixel centering
        decimal lat_delta = (decimal)GPS.Instance.latitude - num2deg_dict["lat_deg"];  
        decimal lon_delta = (decimal)GPS.Instance.longitude - num2deg_dict["lon_deg"];

        decimal mapoffset_x = lat_delta * (decimal)scale_tweak * 90224.23M;
        decimal mapoffset_y = lon_delta * (decimal)scale_tweak * 90224.23M;

        // tile_objects needs at least nine entries, laid out as index=(dx+1)*3+(dy+1). For
        // example, dx=-1, dy=-1 gives 0 and dx=1, dy=1 gives 8; a shorter list throws here.
        GameObject x_minus_y_minus = tile_objects[0];
        GameObject x_minus_y = tile_objects[1];
        GameObject x_minus_y_plus = tile_objects[2];

        GameObject x_y_minus = tile_objects[3];
        GameObject x_y = tile_objects[4];
        GameObject x_y_plus = tile_objects[5];

        GameObject x_plus_y_minus = tile_objects[6];
        GameObject x_plus_y = tile_objects[7];
        GameObject x_plus_y_plus = tile_objects[8];

        // Downloads run one after another. Scale and offset are applied only after all nine have
        // finished.
        await loadTile(deg2num_dict["x"] - 1, deg2num_dict["y"] - 1, _settings.zoom, x_minus_y_minus);
        await loadTile(deg2num_dict["x"] - 1, deg2num_dict["y"], _settings.zoom, x_minus_y);
        await loadTile(deg2num_dict["x"] - 1, deg2num_dict["y"] + 1, _settings.zoom, x_minus_y_plus);

        await loadTile(deg2num_dict["x"], deg2num_dict["y"] - 1, _settings.zoom, x_y_minus);
        await loadTile(deg2num_dict["x"], deg2num_dict["y"], _settings.zoom, x_y);
        await loadTile(deg2num_dict["x"], deg2num_dict["y"] + 1, _settings.zoom, x_y_plus);

        await loadTile(deg2num_dict["x"] + 1, deg2num_dict["y"] - 1, _settings.zoom, x_plus_y_minus);
        await loadTile(deg2num_dict["x"] + 1, deg2num_dict["y"], _settings.zoom, x_plus_y);
        await loadTile(deg2num_dict["x"] + 1, deg2num_dict["y"] + 1, _settings.zoom, x_plus_y_plus);

        ScaleMap(_settings.zoom);
        OffsetMap((float)mapoffset_x, (float)mapoffset_y);
    }

    private async Task GetTiles(int offset = 10) {

        // Polls once a second, so a singleton that never appears keeps this task waiting forever.
        while(General.Instance == null || ARCamera.Instance == null || GPS.Instance == null) {
            await new WaitForSeconds(1);
        }

        // Returns before the flag and busy indicator are touched, so nothing needs resetting.
        if (General.Instance.load_map_tiles == false) {
            return;
        }
        
        // prevent multiple loadings of the map
        if (map_is_loading == true) {
            return;
        }

        map_is_loading = true;

        // The indicator is cleared after the try/catch. Because the catch swallows every
        // exception, it is also cleared when the download fails.
        MainNavigation.Instance.SetBusyTrue("loading map", MainNavigation.ActivityIndicatorPosition.TopCenter);
        

        try {
            await new WaitForSeconds(0.050f);

            double longitude = GPS.Instance.longitude;
            double latitude = GPS.Instance.latitude;

            int width = 2048;
            int height = 2048;

            // The static endpoint takes longitude before latitude, then zoom and the pixel size.
            string url = string.Format(map_base_url + "{6}styles/{5}/static/{0},{1},{2}/{3}x{4}.png?key={7}", longitude, latitude, _settings.zoom, width, height, style, tag_prefix, map_key);

            var masterTileRenderer = MasterTile.GetComponent<Renderer>();
            var material = masterTileRenderer.material;

            // The returned texture replaces the material's main texture; a failure here skips
            // scaling and positioning.
            var tex = await GeneralUtilities.Instance.SetImageFromUrl(url, null, null, true);

            material.mainTexture = tex;
            masterTileRenderer = null;
            material = null;

            ScaleMap(_settings.zoom);

            initial_lon = longitude;
            initial_lat = latitude;

            // A fixed height is used instead of the GPS altitude.
            initial_alt = 1.25f;

            // Must come after initial_lon and initial_lat are set, because it converts those
            // stored values.
            SetWorldSpaceTransforms();
        } catch (Exception) {

            map_is_loading = false;
            
        }
        
        map_is_loading = false;
        MainNavigation.Instance.SetBusyFalse();
    }

    private void OffsetMap(float mapoffset_x, float mapoffset_y) {
        // Only x and z move; the map's height is always reset to 0.
        tiles_container.transform.localPosition = new Vector3(mapoffset_x, 0.0f, mapoffset_y);
    }

    private void ScaleMap(int zoom) {

        float zoom_scale_factor = 0.0f;
        // A zoom outside 12 to 21 leaves the factor at 0, which scales the container to zero and
        // hides the map.
        if (zoom == 12) {
            zoom_scale_factor = zoom_scale_12;
        } else if (zoom == 13) {
            zoom_scale_factor = zoom_scale_13;
        } else if (zoom == 14) {
            zoom_scale_factor = zoom_scale_14;
        } else if (zoom == 15) {
            zoom_scale_factor = zoom_scale_15;
        } else if (zoom == 16) {
            zoom_scale_factor = zoom_scale_16;
        } else if (zoom == 17) {
            zoom_scale_factor = zoom_scale_17;
        } else if (zoom == 18) {
            zoom_scale_factor = zoom_scale_18;
        } else if (zoom == 19) {
            zoom_scale_factor = zoom_scale_19;
        } else if (zoom == 20) {
            zoom_scale_factor = zoom_scale_20;
        } else if (zoom == 21) {
            zoom_scale_factor = zoom_scale_21;
        } else {
            zoom_scale_factor = 0.0f;
        }

        // The factor is multiplied into all three axes. For example, a factor of 0.001 gives a
        // uniform scale of 111.133.
        float scale = 111133f * zoom_scale_factor;

        tiles_container.transform.localScale = new Vector3(scale, scale, scale);
    }

    /// <summary>
    /// Waits 0.2 s, reloads, then waits the given seconds, so each cycle lasts seconds+0.2.
    /// Exceptions are swallowed so the loop keeps running.
    /// </summary>
    private async Task ReloadMapEverySeconds(float seconds = 30) {
        while(true) {
            await new WaitForSeconds(0.2f);
            try {
                ReloadMap();
            } catch (Exception) {

            }

            await new WaitForSeconds(seconds);
        }
    }

    private async Task ReloadMapEveryMeters() {
        try {

            while(!GPS.Instance) {
                await new WaitForSeconds(5);
            }

            // Holds the instance found first, so a later replacement of GPS.Instance is not seen.
            GPS gps = GPS.Instance;
            while(true) {

                
                await new WaitForSeconds(5);
                try {
                    // Either axis crossing the threshold triggers a reload. The stored position is
                    // updated before reloading, so a failed reload is not retried until the device
                    // moves again.
                    if (Math.Abs((decimal)previous_lat_check - (decimal)gps.latitude) >= (decimal)max_distance_lat_units || Math.Abs((decimal)previous_lon_check - (decimal)gps.longitude) >= (decimal)max_distance_lat_units) {
                        previous_lat_check = gps.latitude;
                        previous_lon_check = gps.longitude;
                        try {
                            ReloadMap();
                        } catch {

                        }

                    }
                } catch (Exception) {
                }

            }

        } catch (Exception) {
        }
    }

    /// <summary>
    /// Every 30.2 s, when the bounds check is enabled, tests whether any bounds collider falls
    /// inside the map camera's frustum and reloads if one does. count grows by one per reload.
    /// </summary>
    private async Task ReloadMapIfNearBounds()
    {
        int count = 0;
        while (true) {
            await new WaitForSeconds(0.2f);

            if (General.Instance.check_if_map_near_bounds) {
                
                try {
                    if (ARCamera.Instance) {

                        var reload = false;
                        foreach (var mapBoundsCollider in mapBoundsColliders) {
                            // The planes come from MapCameraCam's current transform, so the result
                            // follows the camera's rotation set in Update.
                            var planes = GeometryUtility.CalculateFrustumPlanes(MapCameraCam);
                            if (GeometryUtility.TestPlanesAABB(planes, mapBoundsCollider.bounds)) {
                                reload = true;
                            }
                        }

                        if (reload) {
                            count++;
                            ReloadMap();
                        }
                    }

                } catch (Exception) {

                }
            }

            await new WaitForSeconds(30);
        }
       
    }

    public void SetWorldSpaceTransforms(){
        try{ 

            // The argument order is longitude, altitude, latitude. A missing key or other
            // exception is swallowed before the position is set, leaving the container where it
            // was.
            var converted = GPS.Instance.ConvertRealToWorld(initial_lon, initial_alt, initial_lat);

            
            worldspace_lon = converted["worldspace_lon"];
            worldspace_lat = converted["worldspace_lat"];
            worldspace_alt = converted["worldspace_alt"];
 
            // Keeps the container's current y and places world longitude on x and world latitude
            // on z.
            tiles_container.transform.localPosition = new Vector3((float) worldspace_lon, tiles_container.transform.localPosition.y, (float) worldspace_lat);

        } catch (Exception){
        }

    }
}
