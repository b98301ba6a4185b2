/*
 * Shows the rear camera feed as a background and turns a camera rig using the gyroscope attitude
 * and compass heading, or values typed into inspector fields when simulating. Start publishes
 * Instance, runs InitializeAR once and starts a loop that plays or pauses the feed as post views
 * open and close. Each frame Update reads the heading, then the attitude, then applies both, so
 * the rotation step always uses values from the same frame. The readiness flags set at
 * initialization decide whether later frames and the public camera controls act at all.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class ARCamera : MonoBehaviour
{
    public static ARCamera Instance { get; set; }

    public bool sim_gyro = false;
    public Quaternion sim_gyro_rotation;
    public Quaternion gyro_rotation;
    public bool sim_free_cam_rot = false;
    public float compass_heading;
    public float sim_compass_heading;
    /// <summary>
    /// This is multiplied by Time.time to form the interpolation factor in UpdateCameraRotation, so
    /// the world turns toward its target faster the longer the app has run.
    /// </summary>
    public float world_slerp_speed = 0.001f;

    Gyroscope gyro;
    public GameObject cameraContainer;
    private Quaternion rotation;
    private WebCamTexture cam;


    public GameObject background_camera;
    public RawImage background;
    public AspectRatioFitter fit;

    public GameObject ARCameraObject;
    public Camera ARCameraObjectCam;
    public Quaternion compassRotation;

    public GameObject WorldContainer;

    /// <summary>
    /// This is true only when a rear camera and a gyroscope were both found during InitializeAR. It
    /// is never recomputed, so the feed controls and the real-gyro path do nothing if either was
    /// missing at startup.
    /// </summary>
    bool arReady = false;
    bool gyro_ready;
    bool cam_ready;

    public List<GameObject> post_views = new List<GameObject>();

    private float ratio;
    private float scaleY;
    private int orient;

    void Start()
    {
        Instance = this;

        DontDestroyOnLoad(gameObject);

        InitializeAR();

        CheckPostViewsEnabled().WrapErrors();
    }

    // Update is called once per frame
    void Update()
    {
        SetCompassHeading();

        SetGyroRotation();

        UpdateCameraRotation();
    }

    void SetCompassHeading()
    {
        if (sim_gyro)
            compass_heading = sim_compass_heading;
        else
            compass_heading = Input.compass.trueHeading;
    }

    void SetGyroRotation()
    {
        if (sim_gyro)
        {
            gyro_rotation = Quaternion.Euler(sim_gyro_rotation.eulerAngles);
        }
        else
        {
            if (!SystemInfo.supportsGyroscope)
            {
                gyro_ready = false;
                return;
            }

            gyro_ready = true;
            if (gyro == null)
                gyro = Input.gyro;
            gyro.enabled = true;

            gyro_rotation = gyro.attitude;
        }
    }

    void InitializeCamera()
    {
        // The first device that is not front-facing is chosen. If every device is front-facing or
        // there are none, cam stays null and the feed is never started.
        for (int index = 0; index < WebCamTexture.devices.Length; index++)
        {
            if (!WebCamTexture.devices[index].isFrontFacing)
            {
                cam = new WebCamTexture(
                    WebCamTexture.devices[index].name,
                    Screen.width,
                    Screen.height
                );

                cam_ready = false;
                break;
            }
        }

        if (cam == null)
        {
            cam_ready = false;
            return;
        }

        // set up camera plane
        cam_ready = true;
        cam.Play();
        background.texture = cam;
    }

    void InitializeAR()
    {
        SetCompassHeading();

        cameraContainer.transform.position = ARCameraObject.transform.position;
        background.enabled = true;

        // note: this has to be 90, don't know why
        ARCameraObject.transform.localRotation = Quaternion.Euler(90, 0f, 0f);

        InitializeCamera();

        // The world is turned about Y so that heading h becomes yaw h - 180. For example, a
        // heading of 90 starts the world at -90.
        WorldContainer.transform.localRotation = Quaternion.Euler(0f, compass_heading - 180, 0f);

        SetGyroRotation();

        cameraContainer.transform.rotation = Quaternion.Euler(
                90f,
                0,
                0
        );

        // The quaternion (0, 0, 1, 0) is a 180-degree turn about Z, and it is applied after the
        // gyro attitude whenever the camera rotation is set.
        rotation = new Quaternion(0, 0, 1, 0);

        if (cam_ready && gyro_ready)
            arReady = true;
    }

    void UpdateCameraRotation()
    {
        if (!sim_gyro)
        {
            if (arReady)
            {
                // Feed size and orientation are reapplied every frame. A mirrored feed flips the
                // background with a Y scale of -1, and a reported rotation of 90 turns the image
                // by -90 degrees about Z.
                ratio = (float)cam.width / (float)cam.height;
                fit.aspectRatio = ratio;
                scaleY = cam.videoVerticallyMirrored ? -1.0f : 1.0f;
                background.rectTransform.localScale = new Vector3(1f, scaleY, 1f);
                orient = -cam.videoRotationAngle;
                background.rectTransform.localEulerAngles = new Vector3(0, 0, orient);

                // Slerp clamps its factor to 1. With a speed of 0.001 the factor is 0.1 at 100
                // seconds, and from 1000 seconds on the world jumps straight to the compass target
                // every frame.
                WorldContainer.transform.localRotation = Quaternion.Slerp(
                    WorldContainer.transform.localRotation,
                    Quaternion.Euler(0f, compass_heading - 180, 0f),
                    Time.time * world_slerp_speed
                );

                ARCameraObject.transform.localRotation = gyro_rotation * rotation;
            }
        }
        else
        {
            // Simulation uses Lerp with the same growing factor. When sim_free_cam_rot is set, the
            // camera rotation is not touched here.
            WorldContainer.transform.localRotation = Quaternion.Lerp(
                WorldContainer.transform.localRotation,
                Quaternion.Euler(0f, compass_heading - 180, 0f),
                Time.time * world_slerp_speed
            );

            if (!sim_free_cam_rot)
                ARCameraObject.transform.localRotation = gyro_rotation * rotation;
        }
    }

    public void RestartCamera()
    {
        if (arReady)
            cam.Play();
    }

    public void StopCamera()
    {
        if (arReady)
            cam.Stop();
    }

    public void PauseCamera()
    {
        if (arReady)
            cam.Pause();
    }

    public void SetSimGyroModeEnabled()
    {
        sim_gyro = true;
    }

    public void SetSimGyroModeDisabled()
    {
        sim_gyro = false;
    }

    public void SetCamFPS(string fps)
    {
        // set non-gyro mode temporarily while the ar camera waits for the long initial "samsung macro" delay
        sim_gyro = false;
    }

    async Task CheckPostViewsEnabled()
    {
        WaitForSeconds wait = new WaitForSeconds(0.25f);
        await wait;
        while (true)
        {
            try
            {
                await wait;

                bool pause = false;
                // The flag ends true if any listed post view is active. In that case the feed is
                // played if it has stopped; when none is active, the feed is paused.
                foreach (GameObject current_post_view in post_views)
                {
                    if (current_post_view.activeSelf)
                        pause = true;
                }

                // only apply camera pausing in ar
                if (!sim_gyro && arReady)
                {
                    if (pause)
                    {
                        if (!cam.isPlaying)
                            cam.Play();
                    }
                    else
                    {
                        cam.Pause();
                    }
                }

            }
            catch (Exception)
            {

            }
        }
    }
}
