/*
 * Drives one post's panel in the scene: SetUpPost fills its texts, buttons and status colours from
 * a PostObjectData and then places it at the world position converted from its real coordinates.
 * Start takes a snapshot of the object's transform and launches five polling loops that run until
 * the component is destroyed: camera visibility, paging and pull-to-refresh for the comments,
 * likes and followers lists, and automatic video play and pause. The is_seen_by_camera flag set by
 * the visibility loop is the shared state that gates the list loops, the in-view video loop and
 * the per-frame turn toward the camera. Focusing parents the post to the camera and unfocusing
 * restores the snapshot, each time also switching ray blocking, the control panel, video volume
 * and membership in PostCreate's focused list. Social buttons pass this object to RestAPI or
 * WVSocial, and the public Callback methods write a returned flag into the post data and recolour
 * the matching button.
 */
using System;
using TMPro;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.Video;

namespace PostObjects
{
    /// <summary>
    /// Subclass of FollowerObject: SetUpPost assigns the inherited user field from the post data
    /// and passes it to SetUpFollower before filling the post's own UI.
    /// </summary>
    public class PostObject : FollowerObject
    {

        /// <summary>
        /// Record passed to SetUpPost; the follow, block and flag toggles read its is_*_by_you
        /// flags and the callbacks overwrite them, so those handlers need SetUpPost to have run
        /// first.
        /// </summary>
        private PostObjectData post;
        /// <summary>
        /// Compared against the literal strings "video", "text" and "image"; any other value hides
        /// the video buttons, opens no content window and makes every video method except VideoStop
        /// do nothing.
        /// </summary>
        public string post_type;
        /// <summary>
        /// Real coordinates that SetWorldSpaceTransforms passes to GPS.ConvertRealToWorld in lon,
        /// alt, lat order.
        /// </summary>
        public double real_lat;
        public double real_lon;
        public double real_alt;

        /// <summary>
        /// World placement; throughout the class lon maps to local x, alt to local y and lat to
        /// local z.
        /// </summary>
        public float worldspace_lat;
        public float worldspace_lon;
        public float worldspace_alt;
        public float worldspace_width;
        public float worldspace_height;
        /// <summary>
        /// Resting scales restored by SetToOriginalWorldSpace, the worldspace set in AR mode and
        /// the mapspace set in map mode; both are fixed constants written at Start.
        /// </summary>
        public float worldspace_scale_x;
        public float worldspace_scale_y;
        public float worldspace_scale_z;
        public float mapspace_scale_x;
        public float mapspace_scale_y;
        public float mapspace_scale_z;
        /// <summary>
        /// Local Euler angles taken at Start and reapplied whenever focus is released.
        /// </summary>
        public float worldspace_rotation_x;
        public float worldspace_rotation_y;
        public float worldspace_rotation_z;

        /// <summary>
        /// Display strings copied into the text components only when SetUpPost runs, so they must
        /// be set before that call.
        /// </summary>
        public string object_url;
        public string object_user;
        public string object_name;
        public string object_title;
        public string object_text;
        public string object_description;
        public string object_slug;
        public string object_photo_url;
        public string object_caption;
        public string object_video_url;   
        public string user_profile_pic_url;

        public int object_comments_count;
        public int object_likes_count;
        public int object_followers_count;
        public int object_views_count;
        public GameObject ProfilePicContainer;
        public GameObject UserNameText;        
        public List<PostVideoDataObject> post_videos;
        public List<PostImageDataObject> post_images;

        /// <summary>
        /// Refreshed from General.Instance.ActiveCameraCam at Start and again each time the post
        /// fits itself to the camera.
        /// </summary>
        public Camera active_cam;
        /// <summary>
        /// Parent taken at Start, which SetToOriginalWorldSpace reattaches the post to when focus
        /// ends.
        /// </summary>
        public GameObject parentGameObject;        
        public int sibling_index;
        /// <summary>
        /// is_focused reports the current layout and is set by the layout methods;
        /// toggle_focus_bool is the requested state that Update compares against it each frame, so
        /// writing the flag from outside focuses or unfocuses the post on the next frame.
        /// </summary>
        public bool is_focused;
        public bool toggle_focus_bool;
        /// <summary>
        /// Child named "PostRayBlocker", looked up in Start; its GraphicRaycaster is off while the
        /// post is focused or in window view and on again when focus ends.
        /// </summary>
        public GameObject PostRayBlocker;

        /// <summary>
        /// While true, DisablePost leaves the object active.
        /// </summary>
        public bool processing_data;

        /// <summary>
        /// Per-post switch for the turn in PostFaceToCamera;
        /// General.Instance.posts_always_face_camera, when true, makes posts turn regardless of it.
        /// </summary>
        public bool post_faces_camera = true;
        /// <summary>
        /// Gates both the image description text and the clickable-link pass in SetUpPost.
        /// </summary>
        public bool url_links_enabled = true;

        // UI Mechanics
        public List<GameObject> NavigationWindows;
        public TMP_Text TitleObject;
        public TMP_Text ImageDescriptionObject;
        public TMP_Text TextDescriptionObject;
        public TMP_Text VideoDescriptionObject;        
        public TMP_Text ContentTextObject;        
        public UnityEngine.UI.RawImage ContentImageObject;
        public GameObject ImageContentObjectContainer;
        public GameObject ImageContentImageObject;
        public GameObject VideoContentObjectContainer;
        public GameObject VideoContentVideoObject;
        public GameObject ContentVideoObjectContainer;
        /// <summary>
        /// Player every video method drives; SetContentVideoVolume writes to its direct audio track
        /// 0.
        /// </summary>
        public VideoPlayer ContentVideoObject;

        /// <summary>
        /// Mirrors the calls made on the player: VideoPlay, VideoPause and VideoStop write it, and
        /// nothing here reads it back from the player.
        /// </summary>
        public enum VideoPlayerState
        {
            isPlaying,
            isPaused,
            isStopped
        }
        public PostObject.VideoPlayerState video_player_state;

        /// <summary>
        /// Visibility timers, each lowered by 0.2 per DetectIfSeenByCamera poll. Once both are at
        /// or below zero while visible, the seen timer restarts at detect_view_reg_view_wait_min.
        /// Example: with a view time minimum of 1 it takes about five visible polls, roughly one
        /// second, before the first restart; after that the view time stays below zero, so restarts
        /// recur each time the seen timer counts down from the wait minimum again.
        /// </summary>
        public float detect_view_object_seen_delay_timer = 0;
        /// <summary>
        /// Frustum planes recomputed every poll from the active camera.
        /// </summary>
        private Plane[] detect_view_camera_planes;
        /// <summary>
        /// Collider whose world bounds are tested against the frustum; while it is null the test is
        /// skipped and is_seen_by_camera keeps its last value.
        /// </summary>
        public UnityEngine.Collider detect_view_obj_collider;
        public float detect_view_object_viewtime_min;
        public float detect_view_reg_view_wait_min;
        /// <summary>
        /// Shared gate: the facing turn, all three list checks and the in-view video loop act only
        /// while it is true; it is forced true whenever General.Instance.check_if_seen_by_cam is
        /// off.
        /// </summary>
        public bool is_seen_by_camera;
        public GameObject LikeButton;
        public GameObject FollowButton;        
        public GameObject CommentsButton;
        public UnityEngine.UI.Text CommentsButtonText;
        public GameObject CommentsContainer;
        public UnityEngine.UI.ScrollRect CommentsScrollRect;
        /// <summary>
        /// Paging state for the comments list; RefreshCommentsPositionCheck follows
        /// comment_list_search_data.links.next to load the following page.
        /// </summary>
        public int comments_page_results_count;
        public int current_comment_index;
        /// <summary>
        /// Content rect of the comments scroll view; its local y and height drive paging and
        /// pull-to-refresh.
        /// </summary>
        [SerializeField] private RectTransform CommentsContainerContentRect;
        public double tempcontainerHeight;
        public double tempcontainerPos;
        public CommentListSearchData comment_list_search_data;
        public UnityEngine.UI.InputField CommentTextInputField;
        public UnityEngine.UI.Text LikesButtonText;
        public GameObject LikesContainer;
        public UnityEngine.UI.ScrollRect LikesScrollRect;
        /// <summary>
        /// Likes counterpart of the comments paging fields, used by RefreshLikesPositionCheck.
        /// </summary>
        public int likes_page_results_count;
        public int current_like_index;
        [SerializeField] private RectTransform LikesContainerContentRect;
        public LikeListSearchData like_list_search_data;
        public UnityEngine.UI.Text FollowersButtonText;
        public GameObject FollowersContainer;
        public UnityEngine.UI.ScrollRect FollowersScrollRect;
        /// <summary>
        /// Followers counterpart of the comments paging fields, used by
        /// RefreshFollowersPositionCheck.
        /// </summary>
        public int followers_page_results_count;
        public int current_follow_index;
        [SerializeField] private RectTransform FollowersContainerContentRect;
        public FollowerListSearchData follower_list_search_data;
        public UnityEngine.UI.Text ViewsButtonText;
        public GameObject FollowPostButton;
        public GameObject BlockPostButton;
        public GameObject FlagPostButton;
        public GameObject DeletePostButton;

        /// <summary>
        /// video_stopped_by_user blocks automatic playing; VideoPause and VideoStop set it when
        /// by_user is true and clear it when by_user is false. loading_vid marks a Play issued but
        /// not yet seen as playing, so VideoPlay does not call Play again while the player
        /// prepares; video_initialized makes VideoInit's warm-up run once.
        /// </summary>
        private bool video_stopped_by_user;
        private bool loading_vid;
        private bool video_initialized;
        public GameObject video_play_button;
        public GameObject video_stop_button;
        
        
        /// <summary>
        /// This post's own mode, set here only by SetToWindowView; WindowMode blocks focus
        /// toggling, facing and world repositioning. The layout methods read the global
        /// General.Instance.view_mode instead.
        /// </summary>
        public General.ViewMode view_mode;
        /// <summary>
        /// Control panel shown only while focused; alpha, raycast blocking and interactivity are
        /// always switched together.
        /// </summary>
        public CanvasGroup PostControlPanelCanvasGroup;
        
        public bool auto_focused_on_spawn;
        public bool is_active_post;

        public TextLinkHandler text_link_handler;

        /// <summary>
        /// Order matters: the transform snapshot must be taken before anything moves the object,
        /// because SetToOriginalWorldSpace restores from it. The five loops are passed to
        /// AwaitExtensions.WrapErrors rather than awaited, so Start returns at once and they run
        /// alongside each other.
        /// </summary>
        private void Start()
        {
            active_cam = General.Instance.ActiveCameraCam;
            SetWorldPositionValuesFromCurrentPos();                       
            // transform.Find returns null when no child has that name, and reading .gameObject
            // then throws, so the prefab must contain this child.
            PostRayBlocker = gameObject.transform.Find("PostRayBlocker").gameObject;            
            // The collider lookup has to follow the camera being read, since it depends on whether
            // an active camera is set.
            InitDetectIfSeenByCamera();

            // Start Repeating Async Service with Offset
            AwaitExtensions.WrapErrors(RefreshCommentsPositionCheck());
            AwaitExtensions.WrapErrors(RefreshLikesPositionCheck());
            AwaitExtensions.WrapErrors(RefreshFollowersPositionCheck());
            AwaitExtensions.WrapErrors(PlayVidIfInViewRoutine());
            AwaitExtensions.WrapErrors(DetectIfSeenByCamera());
        }
        async Task RepeatingFunctionsService()
        {
            await new WaitForSeconds(2);
            await new WaitForSeconds(2);

            await RepeatingFunctionsService();
        }

        /// <summary>
        /// Each frame first applies any requested focus change, then turns the post toward the
        /// camera.
        /// </summary>
        private void Update()
        {
            CheckToggleFocusBool();
            PostFaceToCamera();   
        }

        /// <summary>
        /// Acts only when the requested flag and is_focused disagree; the focus methods also set
        /// toggle_focus_bool themselves, so a change made through ToggleFocus is not undone on the
        /// next frame.
        /// </summary>
        private void CheckToggleFocusBool()
        {
            // Check if focused or not
            if (toggle_focus_bool == true)
            {
                if (is_focused == false) { SetPostFocusedOn(); }
            }

            else if (toggle_focus_bool == false)
            {
                if (is_focused == true) { SetPostFocusedOff(); }
            }
        }


        /// <summary>
        /// post must not be null despite its default, as its user is read at once. view_mode here
        /// is the parameter, not the field; only WindowMode changes anything, by switching to
        /// window view after the world placement.
        /// </summary>
        public void SetUpPost(General.ViewMode view_mode = General.ViewMode.ArMode, PostObjectData post = null)
        {
            this.post = post;
            
            this.user = post.user;            

            SetUpFollower(user);
            
            if (post_type == "video")
            {                
                video_play_button.SetActive(true);
                video_stop_button.SetActive(true);
            }
            else
            {
                video_play_button.SetActive(false);
                video_stop_button.SetActive(false);
            }

            // The delete button is switched on only for the signed-in user's own posts, matched by
            // username; nothing here switches it off.
            if (this.post.user.username == UserObjects.User.Instance.user.username)
            {
                DeletePostButton.SetActive(true);
            }

            ContentTextObject.text = object_text;

            TitleObject.text = object_title;
            TextDescriptionObject.text = object_description;
            // Only the image description depends on links being enabled; the text and video
            // descriptions are always filled.
            if (url_links_enabled)
            {
                ImageDescriptionObject.text = object_description;
            }
            VideoDescriptionObject.text = object_description;
            if (url_links_enabled)
            {
                // GetComponentsInChildren skips inactive objects, so handlers under hidden windows
                // are not asked; this pass runs after all texts above are assigned.
                TextLinkHandler[] text_links = this.GetComponentsInChildren<TextLinkHandler>();
                foreach (TextLinkHandler text_link in text_links)
                {
                    AwaitExtensions.WrapErrors(text_link.MakeTextClickable(null));
                }
            }

            // Each status colour is applied in its own try, so a missing button does not stop the
            // others being set.
            try { if (post.is_followed_by_you) { _SetPostFollowedByUserStatus(true); } else { _SetPostFollowedByUserStatus(false); } } catch (Exception e) { }
            try { if (post.is_blocked_by_you) { _SetPostBlockedByUserStatus(true); } else { _SetPostBlockedByUserStatus(false); } } catch (Exception e) { }
            try { if (post.is_flagged_by_you) { _SetPostFlaggedByUserStatus(true); } else { _SetPostFlaggedByUserStatus(false); } } catch (Exception e) { }

            // Placement runs after the UI is filled; in WindowMode, SetToWindowView then flattens
            // local z to 0.
            SetWorldSpaceTransforms();


            if (view_mode == General.ViewMode.WindowMode) // Windows mode overrides spawn in mode
            {  
                SetToWindowView();
            }
        }

        private void SetPostControlPanelOff()
        {
            try
            {
                PostControlPanelCanvasGroup.alpha = 0f;
                PostControlPanelCanvasGroup.blocksRaycasts = false;
                PostControlPanelCanvasGroup.interactable = false;
            }
            catch (System.Exception e)
            {
            }
        }


        // Spatial Functions
        public void SetWorldSpaceTransforms()
        {          

            // ConvertRealToWorld takes lon, alt, lat and returns a dictionary read by its three
            // worldspace_* keys; a missing key throws KeyNotFoundException. The stored values are
            // always refreshed, but the object moves only when unfocused and not in window mode,
            // so a focused post takes its new spot when SetToOriginalWorldSpace runs.
            GPS g = GPS.Instance;
            Dictionary<string, float> world_position;
            world_position = g.ConvertRealToWorld(real_lon, real_alt, real_lat);
            worldspace_lon = world_position["worldspace_lon"];
            worldspace_lat = world_position["worldspace_lat"];
            worldspace_alt = world_position["worldspace_alt"];

            if (is_focused == false && view_mode != General.ViewMode.WindowMode)
            {                
                gameObject.transform.localPosition = new Vector3(worldspace_lon, worldspace_alt, worldspace_lat);
            }

        }
        /// <summary>
        /// Snapshot taken once in Start: local x, y and z become lon, alt and lat. Scales are
        /// constants rather than read from the transform, so the prefab's own scale is replaced on
        /// the first return from focus. A missing RectTransform or parent makes the reads below
        /// throw.
        /// </summary>
        private void SetWorldPositionValuesFromCurrentPos()
        {
            
            // Object World Position
            worldspace_lat = gameObject.transform.localPosition.z;
            worldspace_lon = gameObject.transform.localPosition.x;
            worldspace_alt = gameObject.transform.localPosition.y;


            // Object Size
            RectTransform ObjRect = gameObject.GetComponent<RectTransform>();

            // Object Scale 
            worldspace_scale_x = 0.002f;
            worldspace_scale_y = 0.002f;
            worldspace_scale_z = 0.002f;
            mapspace_scale_x = 0.025f;
            mapspace_scale_y = 0.025f;
            mapspace_scale_z = 0.025f;

            // Object Rotation
            worldspace_rotation_x = ObjRect.localEulerAngles.x;
            worldspace_rotation_y = ObjRect.localEulerAngles.y;
            worldspace_rotation_z = ObjRect.localEulerAngles.z;

            // Object Size
            worldspace_width = ObjRect.sizeDelta.x;
            worldspace_height = ObjRect.sizeDelta.y;

            // Object Parent
            parentGameObject = gameObject.transform.parent.gameObject;

            // Object Sibling Index
            sibling_index = gameObject.transform.GetSiblingIndex();

        }

        /// <summary>
        /// Public entry for UI buttons, ignored in window mode; it flips focus directly instead of
        /// through toggle_focus_bool.
        /// </summary>
        public void ToggleFocus()
        {
            if (view_mode != General.ViewMode.WindowMode) {
                if (is_focused == true) { SetPostFocusedOff(); }
                else if (is_focused == false) { SetPostFocusedOn(); }
            }
        }
        /// <summary>
        /// The panel is shown and the post moved in front of the camera before its world raycaster
        /// and EventTrigger are disabled; it is then registered, PostCreate.DisableInActivePosts is
        /// started, video volume set to 100 and the AR camera restarted. If any step throws, the
        /// later ones are skipped and nothing propagates.
        /// </summary>
        private void SetPostFocusedOn()
        {
            try
            {
                SetPostControlPanelOn();
                SetToFitCameraView();
                // This prevents the post from being chosen by the ray when it disapears 

                PostRayBlocker.GetComponent < UnityEngine.UI.GraphicRaycaster >().enabled = false; // ACHTUNG!!!

                // This blocks pointer events thru the Billboard            
                GetComponent<EventTrigger>().enabled = false; // ACHTUNG!!!

                toggle_focus_bool = true;

                RegisterFocusedPost();

                AwaitExtensions.WrapErrors(PostCreate.Instance.DisableInActivePosts());

                

                SetContentVideoVolume(100);

                ARCamera.Instance.RestartCamera();
            }
            catch (System.Exception e)
            {
            }



        }
        /// <summary>
        /// Mirror of SetPostFocusedOn: restores the world transform, re-enables ray hits and
        /// pointer events, unregisters, starts PostCreate.EnableAllPosts, mutes the video and
        /// pauses the AR camera, with the same skip-on-throw behaviour.
        /// </summary>
        private void SetPostFocusedOff()
        {
            try
            {
                SetPostControlPanelOff();
                SetToOriginalWorldSpace();

                PostRayBlocker.GetComponent < UnityEngine.UI.GraphicRaycaster >().enabled = true;
                GetComponent<EventTrigger>().enabled = true;

                toggle_focus_bool = false;

                UnRegisterFocusedPost();

                AwaitExtensions.WrapErrors(PostCreate.Instance.EnableAllPosts());

                SetContentVideoVolume(0);

                ARCamera.Instance.PauseCamera();
            }
            catch (System.Exception e)
            {
            }


        }


        /// <summary>
        /// Adds this post once; a repeat call leaves PostCreate.focused_posts unchanged.
        /// </summary>
        private void RegisterFocusedPost()
        {
            try
            {
                if (!PostCreate.Instance.focused_posts.Contains(this))
                {
                    PostCreate.Instance.focused_posts.Add(this);
                }
            }
            catch (System.Exception e)
            {
            }
        }
        /// <summary>
        /// Removes this post if present; calling it for a post not in the list changes nothing.
        /// </summary>
        private void UnRegisterFocusedPost()
        {
            try
            {
                if (PostCreate.Instance.focused_posts.Contains(this))
                {
                    PostCreate.Instance.focused_posts.Remove(this);
                }
            }
            catch (System.Exception e)
            {
            }
        }
        private void SetPostControlPanelOn()
        {

            try
            {
                PostControlPanelCanvasGroup.alpha = 1f;
                PostControlPanelCanvasGroup.blocksRaycasts = true;
                PostControlPanelCanvasGroup.interactable = true;
            }
            catch (System.Exception e)
            {
            }

        }

        /// <summary>
        /// Sets the field to WindowMode, which from then on blocks ToggleFocus, facing and world
        /// repositioning. Scale becomes 1 and only local z is zeroed, so x and y stay as the world
        /// placement in SetUpPost left them.
        /// </summary>
        private void SetToWindowView()
        {
            view_mode = General.ViewMode.WindowMode;
            // This prevents the post from being chosen by the ray when it disapears 

            PostRayBlocker.GetComponent < UnityEngine.UI.GraphicRaycaster >().enabled = false; // ACHTUNG!!!


            // This blocks pointer events thru the Billboard            
            GetComponent<EventTrigger>().enabled = false; // ACHTUNG!!!


            // Scale down post
            gameObject.transform.localScale = new Vector3(1f, 1f, 1f);

            gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, 0f);
        }
        /// <summary>
        /// Parents the post to the active camera and pins it at local (0, 0.02, 0.32) with no
        /// rotation, so it faces along the camera, scaled 0.00017 in AR mode or 0.0003 in map mode.
        /// Any other global mode leaves the transform as reparenting left it.
        /// </summary>
        public void SetToFitCameraView()
        {
            is_focused = true;
            active_cam = General.Instance.ActiveCameraCam;

            gameObject.transform.SetParent(active_cam.transform);            

            double z = 0.06 * Mathf.Tan((float)(active_cam.fieldOfView * 0.5 * Mathf.Deg2Rad));            
            double y = z * active_cam.aspect;
            z = y / active_cam.aspect;

            if (General.Instance.view_mode == General.ViewMode.ArMode)
            {                
                gameObject.GetComponent<RectTransform>().localScale = new Vector3(0.00017f, 0.00017f, 0.00017f);
                gameObject.GetComponent<RectTransform>().localPosition = new Vector3(0.0f, 0.02f, 0.32f);
                gameObject.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);        
            }

            if (General.Instance.view_mode == General.ViewMode.MapMode)
            {                
                gameObject.GetComponent<RectTransform>().localScale = new Vector3(0.0003f, 0.0003f, 0.0003f);
                gameObject.GetComponent<RectTransform>().localPosition = new Vector3(0.0f, 0.02f, 0.32f);
                gameObject.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);

            }
        }
        public void SetToMapView()
        {
            
        }
        public void SetSphereView()
        {
            
        }
        /// <summary>
        /// Detaches, then reattaches under the saved parent with worldPositionStays false, and
        /// restores the snapshot scale, position and rotation for the global mode; other modes
        /// leave the local transform unchanged. Position uses the latest worldspace values, which
        /// SetWorldSpaceTransforms keeps updating even while focused.
        /// </summary>
        public void SetToOriginalWorldSpace()
        {
            try
            {
                is_focused = false;
                // Setting the parent to null first moves the post out from under the camera before
                // it is attached to the saved parent.
                gameObject.transform.parent = null;
                gameObject.transform.SetParent(parentGameObject.transform, false);

                if (General.Instance.view_mode == General.ViewMode.ArMode)
                {
                    gameObject.GetComponent<RectTransform>().localScale = new Vector3(worldspace_scale_x, worldspace_scale_y, worldspace_scale_z);
                    gameObject.GetComponent<RectTransform>().localPosition = new Vector3(worldspace_lon, worldspace_alt, worldspace_lat);
                    gameObject.GetComponent<RectTransform>().localRotation = Quaternion.Euler(worldspace_rotation_x, worldspace_rotation_y, worldspace_rotation_z);
                }

                if (General.Instance.view_mode == General.ViewMode.MapMode)
                {
                    gameObject.GetComponent<RectTransform>().localScale = new Vector3(mapspace_scale_x, mapspace_scale_y, mapspace_scale_z);
                    gameObject.GetComponent<RectTransform>().localPosition = new Vector3(worldspace_lon, worldspace_alt, worldspace_lat);
                    gameObject.GetComponent<RectTransform>().localRotation = Quaternion.Euler(worldspace_rotation_x, worldspace_rotation_y, worldspace_rotation_z);

                }
            }
            catch (System.Exception e)
            {
            }
            

        }




        // Interactions
        void OnObjectTouched()
        {
            if (Input.GetMouseButtonDown(0))
            {
                Ray ray = General.Instance.ActiveCameraCam.ScreenPointToRay(Input.mousePosition);

                if (EventSystem.current.IsPointerOverGameObject())
                {
                    return;
                }
            }
        }








        public string buttonTest()
        {
            return "run";
        }


        public virtual void button3()
        {

        }


        /// <summary>
        /// Switches to the followers window, then starts loading this post's followers through
        /// WVSocial.
        /// </summary>
        public void OnPostFollowersClicked()
        {
            PostWindowNavigator("FollowersView");
            AwaitExtensions.WrapErrors(WVSocial.Instance.LoadPostFollowers(this));
        }

        /// <summary>
        /// Switches to the likes window, then starts loading this post's likes through WVSocial.
        /// </summary>
        public void OnPostLikesClicked()
        {
            PostWindowNavigator("LikesView");
            AwaitExtensions.WrapErrors(WVSocial.Instance.LoadPostLikes(this));
        }


        /// <summary>
        /// Chooses create or remove from the cached post.is_followed_by_you; the flag and colour
        /// change only when FollowPostToggleClickedCallback is called, so two quick clicks both see
        /// the old flag and send the same request.
        /// </summary>
        public void OnFollowPostToggleClicked()
        {
            if (post.is_followed_by_you == false)
            {
                AwaitExtensions.WrapErrors(RestAPI.Instance.CreatePostFollow(this, this));

            }
            else
            {
                AwaitExtensions.WrapErrors(RestAPI.Instance.PostUnFollow(this, this));
            }
        }
        /// <summary>
        /// Writes the returned state into the post data first, so the next toggle click sends the
        /// opposite request.
        /// </summary>
        public void FollowPostToggleClickedCallback(bool is_followed_by_you)
        {

            post.is_followed_by_you = is_followed_by_you;
            _SetPostFollowedByUserStatus(is_followed_by_you);
        }

        /// <summary>
        /// Green marks the active state and grey the inactive; the block and flag buttons use the
        /// same colours.
        /// </summary>
        private void _SetPostFollowedByUserStatus(bool status)
        {
            if (status == true)
            {
                FollowPostButton.GetComponent<UnityEngine.UI.Image>().color = Color.green;
            }
            else
            {
                FollowPostButton.GetComponent<UnityEngine.UI.Image>().color = Color.grey;
            }
        }



        /// <summary>
        /// Same create-or-remove choice as following, driven by post.is_blocked_by_you and settled
        /// by BlockPostToggleClickedCallback.
        /// </summary>
        public void OnBlockPostToggleClicked()
        {
            if (post.is_blocked_by_you == false)
            {
                AwaitExtensions.WrapErrors(RestAPI.Instance.CreatePostBlock(this, this));

            }
            else
            {
                AwaitExtensions.WrapErrors(RestAPI.Instance.PostUnBlock(this, this));
            }
        }
        public void BlockPostToggleClickedCallback(bool is_blocked_by_you)
        {

            post.is_blocked_by_you = is_blocked_by_you;
            _SetPostBlockedByUserStatus(is_blocked_by_you);
        }

        private void _SetPostBlockedByUserStatus(bool status)
        {
            if (status == true)
            {
                BlockPostButton.GetComponent<UnityEngine.UI.Image>().color = Color.green;
            }
            else
            {
                BlockPostButton.GetComponent<UnityEngine.UI.Image>().color = Color.grey;
            }
        }


        /// <summary>
        /// Same create-or-remove choice as following, driven by post.is_flagged_by_you and settled
        /// by FlagPostToggleClickedCallback.
        /// </summary>
        public void OnFlagPostToggleClicked()
        {
            if (post.is_flagged_by_you == false)
            {
                AwaitExtensions.WrapErrors(RestAPI.Instance.CreatePostFlag(this, this));

            }
            else
            {
                AwaitExtensions.WrapErrors(RestAPI.Instance.PostUnFlag(this, this));
            }
        }
        public void FlagPostToggleClickedCallback(bool is_flagged_by_you)
        {

            post.is_flagged_by_you = is_flagged_by_you;
            _SetPostFlaggedByUserStatus(is_flagged_by_you);
        }

        private void _SetPostFlaggedByUserStatus(bool status)
        {
            if (status == true)
            {
                FlagPostButton.GetComponent<UnityEngine.UI.Image>().color = Color.green;
            }
            else
            {
                FlagPostButton.GetComponent<UnityEngine.UI.Image>().color = Color.grey;
            }
        }

        /// <summary>
        /// Likes can only be created from here; nothing in the post data is changed, and
        /// LikePostToggleClickedCallback only turns the button green.
        /// </summary>
        public void OnLikePostToggleClicked()
        {
            // API Like Post
            AwaitExtensions.WrapErrors(RestAPI.Instance.CreatePostLike(this));
        }
        public void LikePostToggleClickedCallback()
        {
            // Disable like button            
            LikeButton.GetComponent<UnityEngine.UI.Image>().color = Color.green;
        }


        /// <summary>
        /// The post object is removed only through DeletePostClickedCallback.
        /// </summary>
        public void OnDeletePostButtonClicked()
        {
            AwaitExtensions.WrapErrors(RestAPI.Instance.DeletePost(this,this));
            
        }

        /// <summary>
        /// Destroys this object only when called with false; a true result leaves the post and the
        /// button as they were.
        /// </summary>
        public void DeletePostClickedCallback(bool exists)
        {
            if (exists == false)
            {
                DeletePostButton.GetComponent<UnityEngine.UI.Image>().color = Color.red;
                GameObject.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Switches to the comments window, then starts loading this post's comments through
        /// WVSocial.
        /// </summary>
        public void OnPostCommentsNavClicked()
        {
            PostWindowNavigator("CommentsView");
            AwaitExtensions.WrapErrors(WVSocial.Instance.LoadPostComments(this));

        }
        public void OnMoreNavClicked()
        {
            PostWindowNavigator("MoreView");
        }


        public void OnUserProfilePicClicked()
        {
            PostWindowNavigator("UserDetailView");
        }
        public void OnUserNameClicked()
        {
            PostWindowNavigator("UserDetailView");
        }

        public void OnUserPostsClicked()
        {
        }

        /// <summary>
        /// Chooses the content window by post_type; an unknown type leaves all windows as they are.
        /// </summary>
        public void OnContentClicked()
        {
            
            if (post_type == "video")
                PostWindowNavigator("ContentViewVideo");
            else if (post_type == "text")
                PostWindowNavigator("ContentViewText");
            else if(post_type == "image")
                PostWindowNavigator("ContentViewImage");
        }



        /// <summary>
        /// Started with StartCoroutine, unlike the Task-based loads, so CreatePostComment runs on
        /// this component's coroutine schedule.
        /// </summary>
        public void OnCreatePostCommentClicked()
        {
            StartCoroutine(WVSocial.Instance.CreatePostComment(this));
        }




        /// <summary>
        /// Activates each entry of NavigationWindows whose GameObject name equals WindowName and
        /// deactivates the rest, so names must match exactly and an unknown name hides every
        /// window. It always returns null.
        /// </summary>
        public GameObject PostWindowNavigator(string WindowName)
        {
            WindowStates all_states = new WindowStates();
            List<GameObject> pause_objects = new List<GameObject>();

            foreach (GameObject window in NavigationWindows)
            {

                if (window.name != WindowName)
                {
                    window.SetActive(false);
                    pause_objects.Add(window);
                }

                if (window.name == WindowName) {
                    window.SetActive(true);
                }
            }
            
            return null;
        }

        /// <summary>
        /// Needs all four conditions: the global check switch, not window mode, the global or
        /// per-post facing flag, and visibility. It gives the post the camera's rotation rather
        /// than aiming it at the camera's position, so all facing posts stay parallel to the view
        /// plane.
        /// </summary>
        private void PostFaceToCamera()
        {
            if (General.Instance.check_post_face_camera)
            {
                if (view_mode != General.ViewMode.WindowMode)
                {                    
                    if (General.Instance.posts_always_face_camera || post_faces_camera)
                    {                        
                        if (is_seen_by_camera)
                        {
                            gameObject.transform.LookAt(transform.position + General.Instance.ActiveCamera.transform.rotation *
                                                                    Vector3.forward,
                                                            General.Instance.ActiveCamera.transform.rotation *
                                                                    Vector3.up);
                        }
                    }
                }
            }
        }


        //Which Post Is Being Looked At
        //https://forum.unity.com/threads/script-to-detect-if-ui-object-is-currently-onscreen.456288/  
        //https://stackoverflow.com/questions/30477879/unity-how-to-check-if-gameobject-is-visible-from-camera/30483875   
        private void InitDetectIfSeenByCamera()
        {
            // The collider is taken from this object only when no active camera is set at Start;
            // otherwise it has to be assigned in the inspector.
            if (General.Instance.ActiveCameraCam == null)
            {
                detect_view_obj_collider = gameObject.GetComponent<Collider>();
            }
        }

        /// <summary>
        /// Polls every 0.2 s after a 0.2 s start delay until the component is destroyed, which
        /// makes while (this) false through Unity's object test. With the check on, visibility
        /// means the collider bounds intersect the camera frustum, which ignores anything blocking
        /// the view.
        /// </summary>
        async Task DetectIfSeenByCamera()
        {
            // This needs some tiny dealy to make sure the containers are assigned and ready

            await new WaitForSeconds(0.2f);

            while (this)
            {
                await new WaitForSeconds(0.2f);

                if (General.Instance.check_if_seen_by_cam)
                {

                    try
                    {
                        // Runs once every 0.2 s of waiting, so each poll lowers the timers by 0.2.
                        this.detect_view_object_seen_delay_timer -= 0.2f;
                        if (this.detect_view_obj_collider != null)
                        {
                            this.detect_view_camera_planes = GeometryUtility.CalculateFrustumPlanes(General.Instance.ActiveCameraCam);
                            if (GeometryUtility.TestPlanesAABB(this.detect_view_camera_planes, this.detect_view_obj_collider.bounds))//test if visible to camera)
                            {
                                this.is_seen_by_camera = true;
                                this.detect_view_object_viewtime_min -= 0.2f;
                                if (this.detect_view_object_viewtime_min <= 0 &&
                                    this.detect_view_object_seen_delay_timer <= 0)
                                {
                                    this.detect_view_object_seen_delay_timer = this.detect_view_reg_view_wait_min;
                                }
                            }
                            else
                            {
                                this.is_seen_by_camera = false;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
                else
                {
                    is_seen_by_camera = true;
                }
            }
        }


        /// <summary>
        /// Polls about every 0.4 s while the global comment check is on, the post is seen and the
        /// comments container is active. Content y divided by content height at 0.8 or more loads
        /// the next page: height 1000 and y 820 give 0.82, so the page is awaited before
        /// continuing. A zero height gives NaN when y is 0, which never passes, or infinity when y
        /// is positive, which does.
        /// </summary>
        async Task RefreshCommentsPositionCheck()
        {
            // This needs some tiny dealy to make sure the containers are assigned and ready
            
            string NextCommentsUrl;

            while (this)
            {
                await new WaitForSeconds(0.2f);

                if (General.Instance.check_comment_ui && is_seen_by_camera)
                {
                    if (CommentsContainer.activeInHierarchy) // Safety check
                    {
                        float containerPos = CommentsContainerContentRect.localPosition.y;
                        Vector2 tempcontainer = CommentsContainerContentRect.sizeDelta;
                        float containerHeight = tempcontainer.y;
                        float scrollbarpos_offset = containerPos / containerHeight;

                        if (scrollbarpos_offset >= .8f) //-.5 means all page is shown, .8 means the rest of 20% of page is free to load new comments
                        {
                            try
                            {
                                // A null search result or links object throws inside the try,
                                // which only skips the load.
                                if (!string.IsNullOrEmpty(comment_list_search_data.links.next))
                                {
                                    
                                    NextCommentsUrl = comment_list_search_data.links.next;
                                    await WVSocial.Instance.LoadPostComments(this, NextCommentsUrl);
                                    
                                }
                            }
                            catch (Exception e)
                            {
                            }
                            await new WaitForSeconds(0.1f);
                        }

                        double height_min_offset = 10f;

                        // Content pulled below -10 starts one refresh, then the loop waits in
                        // one-second steps until y is back at -2 or above, plus one more second,
                        // so a single pull starts a single refresh.
                        if (CommentsContainerContentRect.localPosition.y < (height_min_offset * -1))
                        {

                            StartCoroutine(WVSocial.Instance.RefreshPostComments(this));

                            while (CommentsContainerContentRect.localPosition.y < (2f *-1))
                            {
                                await new WaitForSeconds(1);
                            }

                            await new WaitForSeconds(1);

                        }

                    }
                }
                await new WaitForSeconds(0.2f);
            }
        }


        /// <summary>
        /// Same paging and pull-to-refresh scheme as the comments loop, applied to the likes list,
        /// except that it does not check General.Instance.check_comment_ui.
        /// </summary>
        async Task RefreshLikesPositionCheck()
        {
            // This needs some tiny dealy to make sure the containers are assigned and ready

            string NextLikesUrl;

            while (this)
            {
                await new WaitForSeconds(0.2f);

                if (is_seen_by_camera)
                {
                    if (LikesContainer.activeInHierarchy)
                    {
                        
                        float containerPos = LikesContainerContentRect.localPosition.y;
                        Vector2 tempcontainer = LikesContainerContentRect.sizeDelta;
                        float containerHeight = tempcontainer.y;
                        float scrollbarpos_offset = containerPos / containerHeight;

                        if (scrollbarpos_offset >= .8f) //-.5 means all page is shown, .8 means the rest of 20% of page is free to load new comments
                        {

                            try
                            {
                                if (!string.IsNullOrEmpty(like_list_search_data.links.next))
                                {
                                    NextLikesUrl = like_list_search_data.links.next;
                                    await WVSocial.Instance.LoadPostLikes(this, NextLikesUrl);
                                }
                            }
                            catch (Exception e)
                            {
                            }
                            await new WaitForSeconds(0.1f);
                        }

                        double height_min_offset = 10f;

                        if (LikesContainerContentRect.localPosition.y < (height_min_offset * -1))
                        {

                            StartCoroutine(WVSocial.Instance.RefreshPostLikes(this));

                            while (LikesContainerContentRect.localPosition.y < (2f *-1))
                            {
                                await new WaitForSeconds(1);
                            }

                            await new WaitForSeconds(1);

                        }

                    }
                }
                await new WaitForSeconds(0.2f);
            }
        }

        /// <summary>
        /// Same paging and pull-to-refresh scheme as the likes loop, applied to the followers list.
        /// </summary>
        async Task RefreshFollowersPositionCheck()
        {
            // This needs some tiny dealy to make sure the containers are assigned and ready

            string NextFollowersUrl;

            while (this)
            {
                await new WaitForSeconds(0.2f);

                if (is_seen_by_camera)
                {
                    if (FollowersContainer.activeInHierarchy)
                    {
                        float containerPos = FollowersContainerContentRect.localPosition.y;
                        Vector2 tempcontainer = FollowersContainerContentRect.sizeDelta;
                        float containerHeight = tempcontainer.y;
                        float scrollbarpos_offset = containerPos / containerHeight;

                        if (scrollbarpos_offset >= .8f) //-.5 means all page is shown, .8 means the rest of 20% of page is free to load new comments
                        {

                            try
                            {
                                if (!string.IsNullOrEmpty(follower_list_search_data.links.next))
                                {
                                    NextFollowersUrl = follower_list_search_data.links.next;
                                    await WVSocial.Instance.LoadPostFollowers(this, NextFollowersUrl);
                                }
                            }
                            catch (Exception e)
                            {
                            }
                            await new WaitForSeconds(0.1f);
                        }

                        double height_min_offset = 10f;

                        if (FollowersContainerContentRect.localPosition.y < (height_min_offset * -1))
                        {
                            StartCoroutine(WVSocial.Instance.RefreshPostFollowers(this));

                            while (FollowersContainerContentRect.localPosition.y < (2f  * -1))
                            {
                                await new WaitForSeconds(1);
                            }

                            await new WaitForSeconds(1);

                        }

                    }
                }
                await new WaitForSeconds(0.2f);
            }
        }

        /// <summary>
        /// An active post is tinted green on its background; an inactive one shows it plain.
        /// </summary>
        public void SetActivePostColor()
        {
            GetComponent<UnityEngine.UI.Image>().color = Color.green;
        }

        public void SetInactivePostColor()
        {
            GetComponent<UnityEngine.UI.Image>().color = Color.white;
        }

        /// <summary>
        /// Leaves the object active whenever processing_data is true.
        /// </summary>
        public void DisablePost()
        {
            if (processing_data == false)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Reactivates and, unless focused, snaps back to the stored world transform, picking up
        /// any position change made while it was off.
        /// </summary>
        public void EnablePost()
        {
            gameObject.SetActive(true);

            if (is_focused == false)
            {
                SetToOriginalWorldSpace();
            }
        }


        // Video Handling
        public void SetContentVideoVolume(float volume)
        {
            // Only for video posts whose player allows direct audio volume; the value is written
            // to track 0 as passed, and callers here pass 100 for on and 0 for off.
            try
            {
                if (post_type == "video" && ContentVideoObject.canSetDirectAudioVolume)
                {
                    ContentVideoObject.SetDirectAudioVolume(0, volume);
                    
                }
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Nothing happens unless this is a video post and General.Instance.play_videos_enabled is
        /// on. A playing player clears loading_vid; a player neither playing nor loading gets Play,
        /// with volume 100 for a user start or 0 for an automatic one, and loading_vid then stops
        /// repeat Play calls while it prepares.
        /// </summary>
        public void VideoPlay(bool by_user = true)
        {

            if (post_type == "video" && General.Instance.play_videos_enabled)
            {
                try
                {
                    
                    if (ContentVideoObject.isPlaying == true) { loading_vid = false; }
                    
                    if ( !ContentVideoObject.isPlaying && !loading_vid)
                    {
                        if (by_user)
                        {
                            SetContentVideoVolume(100); 
                        }
                        else
                        {
                            SetContentVideoVolume(0);
                        }

                        try
                        {
                            ContentVideoObject.Play();
                            video_player_state = VideoPlayerState.isPlaying;
                        }
                        catch (System.Exception e)
                        {

                        }



                        loading_vid = true;
                    }
                    

                }
                catch (Exception e)
                {
                }
            }
            
        }
        /// <summary>
        /// Acts only while the player is playing, so a call during preparation changes no state;
        /// by_user decides whether automatic playing is now blocked.
        /// </summary>
        public void VideoPause(bool by_user = true)
        {
            
            if (post_type == "video")
            {
                if (ContentVideoObject.isPlaying)
                {
                    ContentVideoObject.Pause();

                    video_player_state = VideoPlayerState.isPaused;
                    if (by_user) { video_stopped_by_user = true; } else { video_stopped_by_user = false; }
                    loading_vid = false;
                }

            }
           
        }

        // Instantly stops as well...
        public void VideoStop(bool by_user = true)
        {
            // Unlike VideoPause it does not check post_type; VideoPlayer.Stop also returns
            // playback to the start.
            if (ContentVideoObject.isPlaying)
            {
                ContentVideoObject.Stop();
                
                video_player_state = VideoPlayerState.isStopped;
                if (by_user) { video_stopped_by_user = true; } else { video_stopped_by_user = false; }
                loading_vid = false;
            }
        }

        /// <summary>
        /// Runs when General.Instance.init_video_enabled is on, always after a 0.1 s delay. For an
        /// uninitialised video post it starts playback muted, polls every 0.2 s until the player
        /// plays or the state is paused, for at most 25 counted polls (5 s), then pauses as
        /// automatic and marks the video initialised, so later calls only wait.
        /// </summary>
        async Task VideoInit()
        {            
            if (General.Instance.init_video_enabled)
            {
                try
                {
                    await new WaitForSeconds(0.1f);

                    if (post_type == "video" && video_initialized == false)
                    {
                        VideoPlay(false);
                        // Blindly loop until all video buffering has completed i.e. video state changes to paused
                        int tryCount = 25;
                        int i = 0;

                        while (ContentVideoObject.isPlaying != true && video_player_state != VideoPlayerState.isPaused && i < tryCount)
                        {
                            // This makes it try to init videos only if they are able to init, suppressed many errors to init i.e. posts not being init due to end of field
                            if (gameObject.activeSelf == true) { 
                                // Polls count only while the object is active, so an inactive post
                                // keeps waiting past the 25-poll limit.
                                i++; 
                            }

                            await new WaitForSeconds(.2f);

                        }
                        VideoPause(false);
                        video_initialized = true;
                    } 
                }
                catch (Exception e)
                {
                }


            }
            
        }
        /// <summary>
        /// Every 0.25 s, for video posts with the global switch on, it awaits the warm-up, then
        /// plays a visible post only when PostCreate's active video count is below the maximum and
        /// the user has not stopped it, muted unless focused. This loop reads the count but does
        /// not change it.
        /// </summary>
        async Task PlayVidIfInViewRoutine()
        {
            try
            {
                while (this)
                {
                    await new WaitForSeconds(.25f);

                    if (General.Instance.play_vid_if_in_view_enabled)
                    {
                        try
                        {
                            if (post_type == "video")
                            {
                                await VideoInit();

                                if (is_seen_by_camera)
                                {
                                    // No new video starts once the count reaches
                                    // max_active_videos.
                                    if (PostCreate.Instance.active_videos_count < PostCreate.Instance.max_active_videos)
                                    {
                                        if (video_stopped_by_user == false) {
                                            if (is_focused == false)
                                            {
                                                SetContentVideoVolume(0);
                                            }
                                            else
                                            {
                                                SetContentVideoVolume(100);
                                            }

                                            // Playing through VideoPlay(false) means a video that
                                            // is already playing only has its volume updated.
                                            VideoPlay(false); 
                                        }
                                    }
                                }
                                else
                                {
                                    // VideoPause acts only on a playing video, so a post the user
                                    // stopped keeps its block while out of view.
                                    VideoPause(false);
                                }

                            }
                        }
                        catch (Exception e)
                        {
                        } 
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
    }

}
