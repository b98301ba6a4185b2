/*
 * Assembles in code the object hierarchy that the app's scripts expect to find in their scene,
 * then fills their fields and wakes them. Build runs BuildAll, which creates each top-level object
 * through Root so it starts inactive and is listed in roots, hangs UI and world objects under them
 * through Child, builds the templates, and assigns references and values. Only at the end does it
 * activate every root but Templates; components added to inactive objects have their Awake
 * deferred until then, so the scripts see their fields already set. Roots is what Commands.Find
 * walks, in creation order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GeneralUtilitiesNS;
using PostObjects;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Example
{
    /// <summary>
    /// Builds what the app's scene and prefabs hold: the singletons, the windows that the
    /// navigation switches by name, the menus and popups, the cameras, world and map, and the
    /// templates that the scripts clone, with the values an inspector would hold. Every root is
    /// built inactive and switched on at the end, so each script wakes with its fields set.
    /// </summary>
    public class Scene
    {
        /// <summary>
        /// Top-level objects in creation order; the final activation loop and Commands.Find both
        /// follow this order.
        /// </summary>
        private readonly List<GameObject> roots = new List<GameObject>();

        public static Scene Build(string server_url, bool dev_login = false)
        {
            Scene scene = new Scene();
            scene.BuildAll(server_url.TrimEnd('/'), dev_login);
            return scene;
        }

        public IEnumerable<GameObject> Roots()
        {
            return roots;
        }

        private GameObject Root(string name)
        {
            GameObject root = new GameObject(name);
            // Deactivated before anything is added, so no component on this root or below it wakes
            // until BuildAll switches it on.
            root.SetActive(false);
            roots.Add(root);
            return root;
        }

        private static GameObject Child(GameObject parent, string name, bool active = true)
        {
            GameObject child = new GameObject(name);
            // A RectTransform replaces the plain Transform, so UI components and sizeDelta work on
            // every child, non-UI ones included.
            child.AddComponent<RectTransform>();
            // Passing false keeps the new object's local position, rotation and scale instead of
            // preserving its world pose under the parent.
            child.transform.SetParent(parent.transform, false);
            // Children default to active and so wake with their root; passing false keeps them
            // hidden until a script shows them.
            child.SetActive(active);
            return child;
        }

        private static T Child<T>(GameObject parent, string name, bool active = true) where T : Component
        {
            return Child(parent, name, active).AddComponent<T>();
        }

        private static Image Button(GameObject parent, string name, bool active = true)
        {
            Image image = Child<Image>(parent, name, active);
            // Grey is one of the colours Commands names, so an untouched button shows as
            // color=grey.
            image.color = Color.grey;
            return image;
        }

        private static void SetPrivate(object target, string field, object value)
        {
            // Looks only at non-public instance fields found on the target's runtime type; a name
            // that is not found makes GetField return null and SetValue throw, so each name must
            // match the script's field exactly.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static RectTransform ScrollContent(GameObject container)
        {
            // The container serves as its own scroll content: it is sized 600 by 1000, and that
            // same RectTransform is returned for the content-rect fields.
            RectTransform content = container.GetComponent<RectTransform>();
            content.sizeDelta = new Vector2(600f, 1000f);
            container.AddComponent<ScrollContentObjectFix>();
            return content;
        }

        private void BuildAll(string server_url, bool dev_login)
        {
            // Singletons, in the order their Start methods rely on each other.
            General general = Root("General").AddComponent<General>();
            GeneralUtilities general_utilities = Root("GeneralUtilities").AddComponent<GeneralUtilities>();
            GameObject navigation_object = Root("MainNavigation");
            // PostCreate shares the navigation object instead of getting a root of its own.
            MainNavigation navigation = navigation_object.AddComponent<MainNavigation>();
            PostCreate post_create = navigation_object.AddComponent<PostCreate>();
            RestAPI rest_api = Root("RestAPI").AddComponent<RestAPI>();
            UserObjects.User user = Root("User").AddComponent<UserObjects.User>();
            WVSocial social = Root("WVSocial").AddComponent<WVSocial>();
            // GPS and FacebookScript get no fields here; their roots exist so these components
            // wake along with the rest.
            Root("GPS").AddComponent<GPS>();
            ARCamera ar_camera = Root("ARCamera").AddComponent<ARCamera>();
            Map map = Root("Map").AddComponent<Map>();
            AddMedia add_media = Root("AddMedia").AddComponent<AddMedia>();
            Purchases purchases = Root("Purchases").AddComponent<Purchases>();
            Root("FacebookScript").AddComponent<FacebookScript>();
            GPSDebugText gps_debug_text = Root("GPSDebugText").AddComponent<GPSDebugText>();

            // World, cameras and map.
            GameObject world_container = Root("WorldContainer");
            GameObject world = Child(world_container, "World");
            // The nesting is World beside CameraTranslateContainer under WorldContainer, with
            // CameraContainer inside the translate container holding the AR and background
            // cameras; General and ARCamera are handed these levels separately.
            GameObject camera_translate_container = Child(world_container, "CameraTranslateContainer");
            GameObject camera_container = Child(camera_translate_container, "CameraContainer");
            Camera ar_camera_cam = Child<Camera>(camera_container, "ARCamera");
            Camera background_camera = Child<Camera>(camera_container, "BackgroundCamera");
            // The background image hangs under its camera with an AspectRatioFitter, and both are
            // given to ARCamera below.
            RawImage background = Child<RawImage>(background_camera.gameObject, "Background");
            AspectRatioFitter fit = background.gameObject.AddComponent<AspectRatioFitter>();

            GameObject map_root = Root("MapWorld");
            // Tiles live under an inactive container, so the master plane and anything parented
            // there stay hidden.
            GameObject tiles_container = Child(map_root, "TilesContainer", false);
            // CreatePrimitive gives the plane a renderer, whose material the map settings take
            // below.
            GameObject master_tile = GameObject.CreatePrimitive(PrimitiveType.Plane);
            master_tile.name = "MasterTile";
            master_tile.transform.SetParent(tiles_container.transform, false);
            GameObject map_camera_container = Child(map_root, "MapCameraContainer");
            Camera map_camera = Child<Camera>(map_camera_container, "MapCamera");
            // The map camera starts disabled; the AR camera is the one General receives as its
            // active camera.
            map_camera.enabled = false;
            GameObject pointer = Child(map_root, "Pointer", false);

            // Canvases, windows, menus and popups.
            GameObject canvas_object = Root("Canvas");
            Canvas canvas = canvas_object.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas_object.AddComponent<RectTransform>();
            Canvas world_canvas = Root("WorldCanvas").AddComponent<Canvas>();
            world_canvas.renderMode = RenderMode.WorldSpace;
            // The world-space canvas uses the AR camera for its events, as each post template's
            // canvas does.
            world_canvas.worldCamera = ar_camera_cam;

            GameObject main_view = Child(canvas_object, "MainView");
            List<GameObject> windows = new List<GameObject>();
            foreach (string window_name in new string[] {
                "LoginView", "RegisterView", "ViewPostsView", "MeView", "EULAView", "ContactUsView",
                "MyFollowersView", "ImFollowingView", "ImBlockingView", "MyPostsView", "MyFeedView",
                "MeViewFirstLogin", "PasswordResetView", "SubscriptionSelectView", "TutorialView",
                "PleaseUpdateView", "UpdateView", "PelrilinMessageView" })
            {
                // Only LoginView starts active. Later fields reach windows by index in this list
                // (0 login, 1 register, 2 ViewPostsView, 3 me, 4 EULA, 6 to 10 the follower,
                // following, blocking, posts and feed lists, 13 subscriptions), so inserting or
                // reordering names shifts every one of those references.
                windows.Add(Child(main_view, window_name, window_name == "LoginView"));
            }
            GameObject login_view = windows[0];
            GameObject register_view = windows[1];
            GameObject me_view = windows[3];
            GameObject eula_view = windows[4];
            GameObject subscription_view = windows[13];

            // Both menus, both media popups, the info popup and the busy indicator start hidden.
            GameObject top_menu = Child(canvas_object, "TopMenu", false);
            GameObject bottom_menu = Child(canvas_object, "BottomMenu", false);
            GameObject info_popup = Child(canvas_object, "InfoPopup", false);
            GameObject info_popup_text = Child(info_popup, "InfoPopupText");
            info_popup_text.AddComponent<Text>();
            GameObject image_popup = Child(canvas_object, "ImageCameraOrGalleryPopup", false);
            GameObject video_popup = Child(canvas_object, "VideoCameraOrGalleryPopup", false);
            GameObject busy_indicator = Child(canvas_object, "BusyIndicator", false);
            Text busy_text = Child<Text>(busy_indicator, "BusyText");

            // The create-post view.
            GameObject create_post_view = Child(canvas_object, "CreatePostView", false);
            TMP_InputField title_input = Child<TMP_InputField>(create_post_view, "TitleInput");
            TMP_InputField description_input = Child<TMP_InputField>(create_post_view, "DescriptionInput");
            List<GameObject> create_post_windows = new List<GameObject>();
            GameObject content_view_text = Child(create_post_view, "ContentViewText");
            TMP_InputField content_text_input = Child<TMP_InputField>(content_view_text, "ContentTextInput");
            GameObject content_view_image = Child(create_post_view, "ContentViewImage", false);
            RawImage create_post_pic = Child<RawImage>(content_view_image, "CreatePostPic");
            GameObject content_view_video = Child(create_post_view, "ContentViewVideo", false);
            VideoPlayer create_post_video = Child<VideoPlayer>(content_view_video, "CreatePostVideo");
            // The create-post window list runs text, image, video in that order; only the text
            // window is active, while CreatePostView itself starts hidden.
            create_post_windows.Add(content_view_text);
            create_post_windows.Add(content_view_image);
            create_post_windows.Add(content_view_video);
            RawImage create_post_user_pic = Child<RawImage>(create_post_view, "UserProfilePic");

            // Templates, kept under an inactive holder as prefabs are kept out of the scene.
            GameObject templates = Root("Templates");
            // The AR camera becomes the event camera of the post template's world-space canvas.
            GameObject post_template = BuildPostTemplate(templates, ar_camera_cam);
            GameObject comment_template = BuildCommentTemplate(templates);
            // AddAuthor returns the FollowerObject it was given, so the follower row's object
            // comes straight from its result.
            GameObject follower_template = AddAuthor(Child<FollowerObject>(templates, "FollowerRow")).gameObject;
            GameObject feed_template = BuildFeedTemplate(templates);

            // The inspector's values.
            general.World = world;
            general.CameraTranslateContainer = camera_translate_container;
            general.ActiveCamera = ar_camera_cam.gameObject;
            general.ActiveCameraCam = ar_camera_cam;
            general.check_if_seen_by_cam = false;

            // The REST base URL is the trimmed server URL, without a trailing slash.
            rest_api.base_server_url = server_url;
            rest_api.dev_login = dev_login;

            navigation.InfoPopup = info_popup;
            navigation.InfoPopupText = info_popup_text;
            navigation.InfoImageCameraOrGalleryPopup = image_popup;
            navigation.InfoVideoCameraOrGalleryPopup = video_popup;
            navigation.TopMenu = top_menu;
            navigation.BottomMenu = bottom_menu;
            navigation.CreatePostView = create_post_view;
            navigation.CreatePostViewNavigationWindows = create_post_windows;
            // Navigation receives this same list object, not a copy.
            navigation.MainViewNavigationWindows = windows;
            navigation.eulawebviewToggle = Child(eula_view, "EULAToggle");
            navigation.eulawebviewnext = Child(eula_view, "EULANext");
            navigation.BusyActivityIndicator = busy_indicator;
            navigation.busy_activity_text = busy_text;
            // This is the RectTransform that Child added to the indicator.
            navigation.BusyActivityIndicatorRect = busy_indicator.GetComponent<RectTransform>();
            navigation.WorldCanvas = world_canvas;
            navigation.Canvas = canvas;

            post_create.PostTemplateObject = post_template;
            post_create.TitleInput = title_input;
            post_create.DescriptionInput = description_input;
            post_create.ContentTextInput = content_text_input;
            post_create.CreatePostUserProfilePicContainer = create_post_user_pic.gameObject;
            post_create.CreatePostPicContainer = create_post_pic.gameObject;
            post_create.CreatePostVideoContainer = create_post_video.gameObject;
            post_create.focused_posts = new List<PostObject>();
            post_create.posts_in_world = new List<GameObject>();
            // scene_posts and posts_in_world are one list, so a post added through either field
            // appears in both.
            post_create.scene_posts = post_create.posts_in_world;
            // Only ViewPostsView (windows[2]) counts as a post view; ARCamera below gets a
            // separate list holding the same window.
            post_create.post_views = new List<GameObject>() { windows[2] };

            user.UserLoginUserNameEmailContainer = Child<InputField>(login_view, "UserNameEmail").gameObject;
            // The login and register forms each have a child named Password, so a Commands path
            // such as RegisterView/Password is needed to reach the second one.
            user.UserLoginUserPasswordContainer = Child<InputField>(login_view, "Password").gameObject;
            user.UserRegisterUserNameContainer = Child<InputField>(register_view, "UserName").gameObject;
            user.UserRegisterFirstNameContainer = Child<InputField>(register_view, "FirstName").gameObject;
            user.UserRegisterLastNameContainer = Child<InputField>(register_view, "LastName").gameObject;
            user.UserRegisterEmailContainer = Child<InputField>(register_view, "Email").gameObject;
            user.UserRegisterPasswordContainer = Child<InputField>(register_view, "Password").gameObject;
            user.UserRegisterPasswordRepeatContainer = Child<InputField>(register_view, "PasswordRepeat").gameObject;
            user.MeProfilePicContainer = Child<RawImage>(me_view, "ProfilePic").gameObject;

            social.CommentTemplateObject = comment_template;
            social.FollowerTemplateObject = follower_template;
            social.PostTemplateObject = post_template;
            social.FeedTemplateObject = feed_template;
            social.FollowersContainer = Child(windows[6], "FollowersContainer");
            // Each list's container and its content rect are the same object, because
            // ScrollContent returns the container's own RectTransform.
            social.UserFollowersContainerContentRect = ScrollContent(social.FollowersContainer);
            social.UserFollowingContainer = Child(windows[7], "FollowingContainer");
            social.UserFollowingContainerContentRect = ScrollContent(social.UserFollowingContainer);
            social.UserBlockingContainer = Child(windows[8], "BlockingContainer");
            social.UserBlockingContainerContentRect = ScrollContent(social.UserBlockingContainer);
            social.UserPostsContainer = Child(windows[9], "PostsContainer");
            social.UserPostsContainerContentRect = ScrollContent(social.UserPostsContainer);
            social.UserFeedContainer = Child(windows[10], "FeedContainer");
            social.UserFeedContainerContentRect = ScrollContent(social.UserFeedContainer);

            ar_camera.cameraContainer = camera_container;
            ar_camera.background_camera = background_camera.gameObject;
            ar_camera.background = background;
            ar_camera.fit = fit;
            ar_camera.ARCameraObject = ar_camera_cam.gameObject;
            ar_camera.ARCameraObjectCam = ar_camera_cam;
            ar_camera.WorldContainer = world_container;
            ar_camera.post_views = new List<GameObject>() { windows[2] };

            Settings map_settings = new Settings();
            // The tile material comes from the master plane's renderer; zoom starts at 18, the
            // level whose scale below is exactly 0.0005.
            map_settings.material = master_tile.GetComponent<Renderer>().material;
            map_settings.zoom = 18;
            // These two fields are private on Map, so they are set by reflection and must keep
            // these exact names.
            SetPrivate(map, "_settings", map_settings);
            SetPrivate(map, "mapBoundsColliders", new List<Collider>());
            map.map_base_url = server_url + "/";
            map.map_key = "local";
            map.tiles_container = tiles_container;
            map.MasterTile = master_tile;
            map.tile_objects = new List<GameObject>();
            map.tile_debug = new List<int>();
            map.MapCamera = map_camera.gameObject;
            map.MapCameraCam = map_camera;
            map.MapCameraContainer = map_camera_container;
            map.PointerObject = pointer;
            // One zoom level further halves the ground that one unit of the map image covers.
            float[] zoom_scales = new float[10];
            for (int zoom = 12; zoom <= 21; zoom++)
            {
                // The scale for zoom z is 0.0005 * 2^(18 - z), stored at index z - 12: zoom 18
                // gives 0.0005 at index 6, zoom 12 gives 0.032 at index 0, zoom 21 gives 0.0000625
                // at index 9.
                zoom_scales[zoom - 12] = 0.0005f * Mathf.Pow(2f, 18 - zoom);
            }
            map.zoom_scale_12 = zoom_scales[0];
            map.zoom_scale_13 = zoom_scales[1];
            map.zoom_scale_14 = zoom_scales[2];
            map.zoom_scale_15 = zoom_scales[3];
            map.zoom_scale_16 = zoom_scales[4];
            map.zoom_scale_17 = zoom_scales[5];
            map.zoom_scale_18 = zoom_scales[6];
            map.zoom_scale_19 = zoom_scales[7];
            map.zoom_scale_20 = zoom_scales[8];
            map.zoom_scale_21 = zoom_scales[9];

            purchases.AppleDisclaimerText = Child(subscription_view, "AppleDisclaimerText", false);
            purchases.GoogleDisclaimerText = Child(subscription_view, "GoogleDisclaimerText", false);
            // The button and its two listeners are set up while everything is still inactive, so
            // Purchases is already wired when the button wakes.
            IAPButton purchase_button = Child<IAPButton>(subscription_view, "PurchaseButton");
            purchase_button.productId = "pelrilinatom001";
            purchase_button.onPurchaseComplete.AddListener(purchases.OnAtomSubscriptionSuccess);
            purchase_button.onPurchaseFailed.AddListener(purchases.OnAtomSubscriptionFail);

            GameObject gps_texts = Child(canvas_object, "GPSDebugTexts");
            gps_debug_text.Latitude = Child<Text>(gps_texts, "Latitude");
            gps_debug_text.Longitude = Child<Text>(gps_texts, "Longitude");
            gps_debug_text.Altitude = Child<Text>(gps_texts, "Altitude");

            foreach (GameObject root in roots)
            {
                // Templates stays inactive, so the template scripts never wake in place, and
                // copies made from them with Instantiate start inactive too.
                if (root != templates)
                {
                    // Roots are switched on one at a time in list order, so each root's components
                    // wake before those of the next root.
                    root.SetActive(true);
                }
            }
        }

        /// <summary>
        /// The post prefab: a world-space canvas with its windows, buttons, texts and lists.
        /// </summary>
        private static GameObject BuildPostTemplate(GameObject templates, Camera event_camera)
        {
            GameObject post_object = Child(templates, "Post");
            // The rect is 600 by 800 canvas units and the scale is 0.002, so a post spans 1.2 by
            // 1.6 world units.
            post_object.GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 800f);
            post_object.transform.localScale = Vector3.one * 0.002f;
            Canvas post_canvas = post_object.AddComponent<Canvas>();
            post_canvas.renderMode = RenderMode.WorldSpace;
            post_canvas.worldCamera = event_camera;
            post_object.AddComponent<Image>().color = Color.white;
            post_object.AddComponent<EventTrigger>();
            BoxCollider collider = post_object.AddComponent<BoxCollider>();
            // The collider uses the same local units as the rect, so once scaled it covers the
            // whole 1.2 by 1.6 post; PostObject takes it as its view-detection collider.
            collider.size = new Vector3(600f, 800f, 1f);
            PostObject post = post_object.AddComponent<PostObject>();
            // AddAuthor accepts a PostObject only because PostObject derives from FollowerObject,
            // so a post carries the same author parts as a follower row.
            AddAuthor(post);

            post.PostRayBlocker = Child<GraphicRaycaster>(post_object, "PostRayBlocker").gameObject;
            post.detect_view_obj_collider = collider;
            post.TitleObject = Child<TextMeshProUGUI>(post_object, "Title");

            post.LikeButton = Button(post_object, "LikeButton").gameObject;
            post.FollowPostButton = Button(post_object, "FollowPostButton").gameObject;
            post.BlockPostButton = Button(post_object, "BlockPostButton").gameObject;
            post.FlagPostButton = Button(post_object, "FlagPostButton").gameObject;
            // The delete button starts hidden while all the other post buttons are visible.
            post.DeletePostButton = Button(post_object, "DeletePostButton", false).gameObject;
            post.video_play_button = Button(post_object, "VideoPlayButton").gameObject;
            post.video_stop_button = Button(post_object, "VideoStopButton").gameObject;
            post.CommentsButton = Button(post_object, "CommentsButton").gameObject;
            post.CommentsButtonText = Child<Text>(post.CommentsButton, "Text");
            // The Likes, Followers and Views buttons are kept only through their Text children;
            // the button objects themselves get no field.
            post.LikesButtonText = Child<Text>(Button(post_object, "LikesButton").gameObject, "Text");
            post.FollowersButtonText = Child<Text>(Button(post_object, "FollowersButton").gameObject, "Text");
            post.ViewsButtonText = Child<Text>(Button(post_object, "ViewsButton").gameObject, "Text");

            GameObject control_panel = Child(post_object, "PostControlPanel");
            post.PostControlPanelCanvasGroup = control_panel.AddComponent<CanvasGroup>();
            // The control panel starts fully transparent.
            post.PostControlPanelCanvasGroup.alpha = 0f;

            GameObject text_view = Child(post_object, "ContentViewText");
            post.ContentTextObject = Child<TextMeshProUGUI>(text_view, "ContentText");
            post.ContentTextObject.rectTransform.sizeDelta = new Vector2(600f, 400f);
            post.text_link_handler = post.ContentTextObject.gameObject.AddComponent<TextLinkHandler>();
            post.TextDescriptionObject = Child<TextMeshProUGUI>(text_view, "Description");

            GameObject image_view = Child(post_object, "ContentViewImage", false);
            post.ImageContentObjectContainer = image_view;
            post.ContentImageObject = Child<RawImage>(image_view, "Image");
            post.ImageContentImageObject = post.ContentImageObject.gameObject;
            post.ImageDescriptionObject = Child<TextMeshProUGUI>(image_view, "Description");

            GameObject video_view = Child(post_object, "ContentViewVideo", false);
            post.VideoContentObjectContainer = video_view;
            post.ContentVideoObject = Child<VideoPlayer>(video_view, "Video");
            post.VideoContentVideoObject = post.ContentVideoObject.gameObject;
            post.VideoDescriptionObject = Child<TextMeshProUGUI>(video_view, "Description");

            GameObject comments_view = Child(post_object, "CommentsView", false);
            post.CommentsContainer = Child(comments_view, "CommentsContainer");
            // The three list content rects are private on PostObject, hence SetPrivate with their
            // exact field names.
            SetPrivate(post, "CommentsContainerContentRect", ScrollContent(post.CommentsContainer));
            post.CommentTextInputField = Child<InputField>(comments_view, "CommentInput");

            GameObject likes_view = Child(post_object, "LikesView", false);
            post.LikesContainer = Child(likes_view, "LikesContainer");
            SetPrivate(post, "LikesContainerContentRect", ScrollContent(post.LikesContainer));

            GameObject followers_view = Child(post_object, "FollowersView", false);
            post.FollowersContainer = Child(followers_view, "FollowersContainer");
            SetPrivate(post, "FollowersContainerContentRect", ScrollContent(post.FollowersContainer));

            // Window order is text, image, video, comments, likes, followers, more, user detail;
            // at build time only the text window is active.
            post.NavigationWindows = new List<GameObject>() {
                text_view, image_view, video_view, comments_view, likes_view, followers_view,
                Child(post_object, "MoreView", false), Child(post_object, "UserDetailView", false) };
            return post_object;
        }

        /// <summary>
        /// The shown user of a follower row, post or comment: picture, name, followers and the
        /// follow, block and flag toggles.
        /// </summary>
        private static FollowerObject AddAuthor(FollowerObject follower)
        {
            // Parts are added to the component's own object, so they sit beside whatever else the
            // row, post or comment holds.
            GameObject row = follower.gameObject;
            follower.follower_profile_pic = Child<RawImage>(row, "ProfilePic");
            follower.FollowerUserUserNameText = Child<TextMeshProUGUI>(row, "UserName");
            follower.FollowerUserFollowersText = Child<TextMeshProUGUI>(row, "UserFollowers");
            follower.FollowUserButton = Button(row, "FollowUserButton").gameObject;
            follower.BlockUserButton = Button(row, "BlockUserButton").gameObject;
            follower.FlagUserButton = Button(row, "FlagUserButton").gameObject;
            return follower;
        }

        private static GameObject BuildCommentTemplate(GameObject templates)
        {
            GameObject row = Child(templates, "CommentRow");
            // CommentObject also passes through AddAuthor, which the compiler allows only because
            // it derives from FollowerObject.
            CommentObject comment = row.AddComponent<CommentObject>();
            AddAuthor(comment);
            comment.CommentObjectText = Child<TextMeshProUGUI>(row, "CommentText");
            comment.ReplyToCommentButton = Button(row, "ReplyButton").gameObject;
            comment.LikeCommentButton = Button(row, "LikeCommentButton").gameObject;
            comment.BlockCommentButton = Button(row, "BlockCommentButton").gameObject;
            comment.FlagCommentButton = Button(row, "FlagCommentButton").gameObject;
            return row;
        }

        private static GameObject BuildFeedTemplate(GameObject templates)
        {
            // A feed row has its own picture and name fields instead of AddAuthor's parts.
            GameObject row = Child(templates, "FeedRow");
            FeedObject feed = row.AddComponent<FeedObject>();
            feed.feed_profile_pic = Child<RawImage>(row, "ProfilePic");
            feed.FeedUserNameText = Child<TextMeshProUGUI>(row, "UserName");
            feed.FeedActionText = Child<TextMeshProUGUI>(row, "ActionText");
            return row;
        }
    }
}
