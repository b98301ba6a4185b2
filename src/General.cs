using UnityEngine;

/// <summary>
/// Scene-wide state and switches: the view mode, the active camera, the world that holds the
/// posts, the camera container that GPS moves, and the settings that turn each repeating job on or
/// off. Instance is set in Awake, because other scripts read it from their own Start.
/// </summary>
public class General : MonoBehaviour
{
    public enum ViewMode
    {
        ArMode,
        MapMode,
        WindowMode
    }

    public static General Instance { get; set; }

    public ViewMode view_mode = ViewMode.ArMode;
    public GameObject ActiveCamera;
    public Camera ActiveCameraCam;
    public GameObject World;
    public GameObject CameraTranslateContainer;

    #region Settings
    public bool enable_url_links = true;
    public bool repeat_refresh_world_coords = true;
    public bool repeat_get_posts_from_server = true;
    public bool use_dev_url = false;
    public bool load_map_tiles = true;
    public bool check_if_map_near_bounds = true;
    public bool enable_load_post_video_from_url = true;
    public bool check_active_post_videos = true;
    public bool play_videos_enabled = true;
    public bool init_video_enabled = true;
    public bool play_vid_if_in_view_enabled = true;
    public bool check_post_face_camera = true;
    public bool posts_always_face_camera = false;
    public bool check_if_seen_by_cam = true;
    public bool check_comment_ui = true;
    public bool check_follower_ui = true;

    public string android_app_version = "1.0.0";
    public string ios_app_version = "1.0.0";
    #endregion

    void Awake()
    {
        Instance = this;
    }
}
