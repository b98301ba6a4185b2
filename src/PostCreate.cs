/*
 * Lets the user attach media to a new post, sends new posts to a server, and spawns post
 * GameObjects from server data, then keeps the spawned posts in line through timed batch passes
 * and two polling loops. Start registers the component as the static Instance and launches the
 * loops, and most methods then reach shared state through Instance. Media picked in AddVideoToPost
 * or AddImageToPost piles up in pending_media_files until CreateNewPost publishes it. CreatePost
 * has two paths: with publish it builds a PostObjectData, sends it and returns null; without it,
 * it clones PostPlaceholder, fills its PostObject and tracks it in posts_in_world. The batch
 * methods walk a copy of posts_in_world and pause wait_time before each post.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using PostObjects;
using GeneralUtilitiesNS;
using Newtonsoft.Json;


public partial class PostCreate : MonoBehaviour
{
    //UI
    public string current_post_type = "text";
    /// <summary>
    /// Prefab that CreatePost clones for every spawned post.
    /// </summary>
    public GameObject PostTemplateObject;
    /// <summary>
    /// Holds only the most recent clone and is overwritten on each spawn.
    /// </summary>
    public GameObject NewPostObject;
    public TMP_InputField TitleInput;
    public TMP_InputField DescriptionInput;
    public TMP_InputField ContentTextInput;


    /// <summary>
    /// PostObject of the post being spawned; every Setup helper reads it, so CreatePost must assign
    /// it before calling them.
    /// </summary>
    public PostObject postScript;
    /// <summary>
    /// Each entry holds an "image" key, a "video" key or both, mapped to a media path; CreatePost
    /// copies both kinds into the outgoing post and then the list is cleared.
    /// </summary>
    public List<Dictionary<string, string>> pending_media_files;
    /// <summary>
    /// CreatePostsFromServer assigns posts_in_world here in non-window modes, so both names then
    /// refer to one list; ClearPosts and CheckActivePostVideos iterate it.
    /// </summary>
    public List<UnityEngine.GameObject> scene_posts;
    public bool auto_fetch_posts = true;

    public GameObject CreatePostUserProfilePicContainer;
    public GameObject CreatePostUserNameText;
    public GameObject CreatePostPicContainer;
    public GameObject CreatePostVideoContainer;
    /// <summary>
    /// CreatePost only reads the count, to decide whether a new post may take focus on spawn.
    /// </summary>
    public List<PostObject> focused_posts;
    /// <summary>
    /// Every post spawned outside window mode is added here. Nothing in this class removes entries,
    /// so entries can become destroyed objects, and each loop over this list checks for null.
    /// </summary>
    public List<GameObject> posts_in_world;
    /// <summary>
    /// Post view panels; while none is active, CheckPostViewsEnabled hides all posts.
    /// </summary>
    public List<GameObject> post_views;
    /// <summary>
    /// Written by CheckActivePostVideos with the number of videos playing at its last check.
    /// </summary>
    public int active_videos_count;

    #region Settings
    public float post_create_delay = 0.2f; //200ms
    public int max_posts = 15;
    public int max_active_videos = 15;
    /// <summary>
    /// Pause in seconds before each post in the batch passes; at 0.02 s a pass over 50 posts takes
    /// about one second.
    /// </summary>
    public float wait_time = 0.02f;

    #endregion

    /// <summary>
    /// Set in Start; other code in this class reaches shared lists through it.
    /// </summary>
    public static PostCreate Instance { get; set; }


    // Start is called before the first frame update
    void Start()
    {
        // Instance is assigned before the loops start because both loops and the media methods go
        // through it.
        Instance = this;
        Instance.pending_media_files = new List<Dictionary<string, string>>();
        // Neither loop is awaited; each runs for the rest of the component's life, and WrapErrors
        // handles the returned tasks.
        CheckActivePostVideos().WrapErrors();
        CheckPostViewsEnabled().WrapErrors();
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Coroutine that opens the camera-or-gallery popup for video. It polls every 0.2 s until the
    /// popup closes. If a source was chosen, it requests the media and then polls once a second
    /// while AddMedia is still processing and has no file.
    /// </summary>
    public IEnumerator AddVideoToPost()
    {
        // Logs an app event for the add-video click.
        FacebookScript.LogAppEvent("clicked_add_video", 1);
        MainNavigation.Instance.OpenInfoVideoCameraOrGalleryPopup();
        var wait = new WaitForSeconds(0.2f);
        var wait_one = new WaitForSeconds(1f);


        // The choice is read only after the popup closes, because AddMedia.media_choice is set
        // while the popup is open.
        while (MainNavigation.Instance.InfoVideoCameraOrGalleryPopup.activeSelf)
        {
            yield return wait;
        }

        if (AddMedia.media_choice != AddMedia.GetMedia.None)
        {
            Dictionary<string, string> media_file = AddMedia.Instance.AddMediaRequest(media: AddMedia.media_choice);
            // The wait gives up after 2000 one-second cycles, about 33 minutes. The code then goes
            // on with whatever AddMedia.pending_media_file holds.
            int max_cycle = 2000;
            int cycle = 0;
            while (AddMedia.pending_media_file == null && AddMedia.processing_media_file == true)
            {
                if (cycle < max_cycle)
                {
                    cycle++;
                    yield return wait_one;
                }
                else
                {
                    break;
                }

            }
            var pending_media_file = AddMedia.pending_media_file;
            // The static slot is cleared so the next media request doesn't pick up this file
            // again.
            AddMedia.pending_media_file = null;
            // Processing that ended without a file adds nothing, so the post can still be sent.
            if (pending_media_file != null)
            {
                Instance.pending_media_files.Add(pending_media_file);
            }

            try
            {
                // Plays the file's "video" entry in the create-post preview through
                // LoadPostVideoFromUrl, which depends on General's video-loading flag.
                LoadPostVideoFromUrl(pending_media_file["video"], CreatePostVideoContainer);
            }
            catch (Exception ex)
            {

            }
            
        }

        yield return null;

    }


    /// <summary>
    /// Image version of AddVideoToPost, with the same popup wait, the same 2000-cycle limit and the
    /// same slot handling. The result is shown in the create-post picture preview.
    /// </summary>
    public IEnumerator AddImageToPost()
    {
        FacebookScript.LogAppEvent("clicked_add_image", 1);
        MainNavigation.Instance.OpenInfoImageCameraOrGalleryPopup();
        var wait = new WaitForSeconds(0.2f);
        var wait_one = new WaitForSeconds(1f);


        // Waits in 0.2 s steps for the image popup to close before reading the chosen source.
        while (MainNavigation.Instance.InfoImageCameraOrGalleryPopup.activeSelf)
        {
            yield return wait;
        }

        if (AddMedia.media_choice != AddMedia.GetMedia.None)
        {
            Dictionary<string, string> media_file = AddMedia.Instance.AddMediaRequest(media: AddMedia.media_choice);

            int max_cycle = 2000;
            int cycle = 0;
            while (AddMedia.pending_media_file == null && AddMedia.processing_media_file == true)
            {
                if (cycle < max_cycle)
                {
                    cycle++;
                    yield return wait_one;
                }
                else
                {
                    break;
                }

            }
            var pending_media_file = AddMedia.pending_media_file;
            AddMedia.pending_media_file = null;
            if (pending_media_file != null)
            {
                Instance.pending_media_files.Add(pending_media_file);
            }
            try
            {
                // Loads the picked file's "image" entry into the create-post picture container.
                GeneralUtilities.Instance.SetImageFromUrl(pending_media_file["image"], CreatePostPicContainer).WrapErrors();
            }
            catch (Exception ex)
            {

            }

        }

        yield return null;

    }


    /// <summary>
    /// Resets the create-post preview, builds a title and hands the form contents to CreatePost.
    /// With publish true the post is sent to the server. With false, a local post is spawned
    /// instead.
    /// </summary>
    public void CreateNewPost(bool publish = true)
    {

        try
        {
            
            FacebookScript.LogAppEvent("created_post", 1);
            // Puts the template picture back into the preview and stops the preview video, so the
            // form looks empty again after posting.
            GeneralUtilities.Instance.SetImageFromUrl("file://" + Application.dataPath + "/SampleImages/TemplatePostPic.jpg", CreatePostPicContainer).WrapErrors();
            var player = CreatePostVideoContainer.GetComponent<VideoPlayer>();
            if (player)
            {
                player.Stop();

            }
        }
        catch (Exception ex)
        {
        }




        string created_title = "post";
        try
        {
            // An empty title becomes the user's name plus "'s post", e.g. user1 gives "user1's
            // post". If that lookup throws, the default "post" is kept.
            if (string.IsNullOrEmpty(TitleInput.text))
            {
                created_title = UserObjects.User.Instance.user.username + "'s post";

            }
            else
            {
                created_title = TitleInput.text;
            }
        }
        catch (Exception ex)
        {
        }


        var current_content_text = ContentTextInput.text;
        // Position comes from GPS.Instance at the moment of posting. Altitude is fixed at 1.6 and
        // all worldspace values are zero.
        var current_lon = GPS.Instance.longitude;
        var current_post_type = Instance.current_post_type;


        // Name, slug and media URL arguments are fixed strings or empty. Attached media travels
        // through pending_media_files rather than these arguments.
        CreatePost(
                object_user: "object_user",
                post_object_name: "TESTPOST",
                object_name: "testPost",
                object_title: created_title,
                object_text: current_content_text,
                object_description: DescriptionInput.text,
                object_slug: string.Empty,
                object_photo_url: string.Empty,
                object_caption: string.Empty,
                object_video_url: string.Empty,
                post_type: current_post_type,

                user_profile_pic_url: string.Empty,
                real_lat: GPS.Instance.latitude,
                real_lon: current_lon,
                real_alt: 1.6f,
                worldspace_lat: 0.0f,
                worldspace_lon: 0.0f,
                worldspace_alt: 0.0f,
                worldspace_rotation_x: 0.0f,
                worldspace_rotation_y: 0.0f,
                worldspace_rotation_z: 0.0f,
                object_comments_count: 0,
                object_likes_count: 0,
                object_followers_count: 0,
                object_views_count: 0,
                publish: publish,
                view_mode: General.ViewMode.ArMode,
                post: null,
                url_links_enabled: true,
                auto_focus_on_spawn: false);

        // Resets the post type so the next post defaults to text.
        Instance.current_post_type = "text";
    }



    /// <summary>
    /// Requests the posts near the current GPS position; GetPosts builds the new ones.
    /// </summary>
    public async Task GetPostsFromServer()
    {
        await RestAPI.Instance.GetPosts();
    }

    /// <summary>
    /// Awaits the RestAPI.Instance send, then awaits the confirmation popup, so the popup opens
    /// only after the send call has returned.
    /// </summary>
    public async Task SendPostToServer(PostObjectData post_object)
    {
        var restapi = new RestAPI();
        RequestObject responseObject = await RestAPI.Instance.SendPostToServer(post_object: post_object);
        await MainNavigation.Instance.OpenInfoPopUpAsync("Post Created! Please look around");
    }

    /// <summary>
    /// Spawns one server post as a local PostObject, or returns null when a post with the same slug
    /// is already in the world or spawning throws. The duplicate check runs only outside window
    /// mode, so window mode can spawn the same slug more than once.
    /// </summary>
    public async Task<PostObject> CreatePostsFromServer(
        PostObjectData post_object_data,
        string post_source = "PostFromServ_",
        General.ViewMode view_mode = General.ViewMode.ArMode)
    {

        
        // Pauses about 10 ms before scanning existing posts.
        await new WaitForSeconds(0.01f);
        bool post_already_exists = false;

        //only for ARMODE Check if the posts exists
        if (view_mode != General.ViewMode.WindowMode)
        {
            // Assigns the list reference, so scene_posts and posts_in_world become the same list
            // from here on.
            Instance.scene_posts = Instance.posts_in_world;



            List<GameObject> current_posts = new List<GameObject>(Instance.scene_posts);
            foreach (GameObject post in current_posts)
            {



                // Slug equality is the only duplicate test. The loop runs over the whole copy even
                // after a match.
                if (post != null && post.GetComponent<PostObject>().object_slug == post_object_data.slug)
                {

                    post_already_exists = true;
                }
                if (post == null)
                {
                    try
                    {
                        Destroy(post);

                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }




        if (post_already_exists == false)
        {
            try
            {
                // Whether to show the popup and busy indicator depends on the global
                // General.Instance.view_mode, not on the view_mode parameter.
                if (General.Instance.view_mode == General.ViewMode.ArMode || General.Instance.view_mode == General.ViewMode.MapMode)
                {
                    // The popup task is discarded, so spawning doesn't wait for it.
                    _ = MainNavigation.Instance.OpenInfoPopUpAsync("New Post!", false, 3f, MainNavigation.InfoPopUpPriority.Low);
                    MainNavigation.Instance.SetBusyTrue("new posts loading", MainNavigation.ActivityIndicatorPosition.TopCenter);

                }


                // Stays null unless the user, profile and profile_image links are all present.
                string user_profile_pic_url = null;
                if (post_object_data.user != null)
                {
                    if (post_object_data.user.profile != null)
                    {
                        if (post_object_data.user.profile.profile_image != null)
                        {

                            user_profile_pic_url = post_object_data.user.profile.profile_image.image;

                        }
                        else
                        {
                            user_profile_pic_url = null;
                        }
                    }


                }

                // Null when the post has no user, "unknown" when a user is present without a
                // username.
                string username = null;
                if (post_object_data.user != null)
                {
                    if (post_object_data.user.username != null)
                    {
                        username = post_object_data.user.username;
                    }
                    else
                    {
                        username = "unknown";
                    }

                }


                // The object name is post_source plus the slug, e.g. slug "abc" gives
                // "PostFromServ_abc". The profile picture URL also fills object_photo_url. publish
                // false makes CreatePost spawn the post instead of sending it.
                PostObject post = Instance.CreatePost(
                    object_user: username,
                    post_object_name: post_source + post_object_data.slug,
                    object_name: post_source + post_object_data.slug,
                    object_title: post_object_data.title,
                    object_text: post_object_data.text,
                    object_description: post_object_data.description,
                    object_slug: post_object_data.slug,
                    object_photo_url: user_profile_pic_url,
                    object_caption: string.Empty,
                    object_video_url: string.Empty,
                    post_type: post_object_data.post_type,

                    user_profile_pic_url: user_profile_pic_url,
                    real_lat: (float)post_object_data.lat,
                    real_lon: (float)post_object_data.lon,
                    real_alt: (float)post_object_data.alt,
                    worldspace_lat: 0.0f,
                    worldspace_lon: 0.0f,
                    worldspace_alt: 0.0f,
                    worldspace_rotation_x: 0.0f,
                    worldspace_rotation_y: 0.0f,
                    worldspace_rotation_z: 0.0f,
                    object_comments_count: post_object_data.comments_count,
                    object_likes_count: post_object_data.likes_count,
                    object_followers_count: post_object_data.followers_count,
                    object_views_count: post_object_data.view_count,
                    publish: false,
                    view_mode: view_mode,

                    post_images: post_object_data.post_images,
                    post_videos: post_object_data.post_videos,
                    post: post_object_data,
                    url_links_enabled: post_object_data.url_links_enabled,
                    auto_focus_on_spawn: post_object_data.auto_focused_on_spawn);


                // Runs on success even in window mode, where the indicator was not switched on.
                MainNavigation.Instance.SetBusyFalse(false);

                return post;



            }
            catch (Exception ex)
            {
                // The indicator switched on above is cleared on failure as well.
                MainNavigation.Instance.SetBusyFalse(false);
                Debug.LogException(ex);
            }



        }
        return null;


    }

    /// <summary>
    /// Creates the posts one after another, awaiting each before the next. A null results list
    /// throws.
    /// </summary>
    public async Task CreatePostsFromServer(
        PostListSearchData post_list_search_data)
    {
        // Each post is awaited before the next starts, so the 10 ms pause and the duplicate check
        // run one post at a time.
        List<PostObjectData> post_objects = post_list_search_data.results;
        foreach (PostObjectData post_object_data in post_objects)
        {
            var post = await Instance.CreatePostsFromServer(post_object_data: post_object_data);
        }
    }



    /// <summary>
    /// Either sends a new post (publish true, returns null) or spawns a PostPlaceholder clone
    /// filled from the arguments (publish false, returns its PostObject). Only the spawn path uses
    /// the name, slug, counts, worldspace values, view_mode, post and the image and video lists.
    /// </summary>
    public PostObject CreatePost(
        string object_user = "object_user",
        string post_object_name = "",
        string object_name = "",
        string object_title = "",
        string object_text = "",
        string object_description = "",
        string object_slug = "",
        string object_photo_url = "",
        string object_caption = "",
        string object_video_url = "",
        string post_type = "",

        string user_profile_pic_url = "",
        double real_lat = 0.0f,
        double real_lon = 0.0f,
        double real_alt = 0.0f,
        float worldspace_lat = 0.0f,
        float worldspace_lon = 0.0f,
        float worldspace_alt = 0.0f,
        float worldspace_rotation_x = 0.0f,
        float worldspace_rotation_y = 0.0f,
        float worldspace_rotation_z = 0.0f,
        int object_comments_count = 0,
        int object_likes_count = 0,
        int object_followers_count = 0,
        int object_views_count = 0,
        bool publish = true,
        General.ViewMode view_mode = General.ViewMode.ArMode,
        List<PostImageDataObject> post_images = null,
        List<PostVideoDataObject> post_videos = null,
        PostObjectData post=null,
        bool url_links_enabled = true,
        bool auto_focus_on_spawn = false)
    {

        if (publish == true)
        {
            PostObjectData post_object_data = new PostObjectData();
            if (string.IsNullOrEmpty(object_title))
            {
                try
                {
                    // Empty titles fall back to object_user plus "s' post", e.g. "object_user"
                    // gives "object_users' post". This form differs from the one CreateNewPost
                    // builds.
                    object_title = object_user + "s' post";
                }
                catch (Exception ex)
                {
                    object_title = "post";
                }
            }
            post_object_data.title = object_title;
            post_object_data.object_type = "Post";
            post_object_data.post_type = post_type;
            post_object_data.description = object_description;
            post_object_data.text = object_text;
            post_object_data.image_url = object_photo_url;
            post_object_data.video_url = object_video_url;
            post_object_data.lon = real_lon;
            post_object_data.lat = real_lat;
            post_object_data.alt = real_alt;
            post_object_data.image_files = new List<string>();
            post_object_data.video_files = new List<string>();
            // Posts sent from here are never flagged to auto-focus on spawn.
            post_object_data.auto_focused_on_spawn = false;
            // An entry with both keys adds one image and one video. Each lookup goes back through
            // pending_media_files at that entry's index.
            foreach (var dic in pending_media_files)
            {


                if (dic.ContainsKey("image"))
                {


                    post_object_data.image_files.Add(Instance.pending_media_files[pending_media_files.IndexOf(dic)]["image"]);
                }
                if (dic.ContainsKey("video"))
                {
                    post_object_data.video_files.Add(Instance.pending_media_files[pending_media_files.IndexOf(dic)]["video"]);
                }

                

          
            }

            // The send isn't awaited. The file lists are already copied into post_object_data, so
            // clearing pending_media_files right after doesn't change what is sent.
            SendPostToServer(post_object: post_object_data).WrapErrors();


            ClearPendingMediaFiles();
            return null;










        }
        else
        {

            // Spawn path: the clone is tracked and parented under General.Instance.World only
            // outside window mode. Window-mode posts are left outside posts_in_world and out of
            // every batch pass.
            NewPostObject = Instantiate(PostTemplateObject);
            if (view_mode != General.ViewMode.WindowMode)
            {
                posts_in_world.Add(NewPostObject);
                NewPostObject.transform.SetParent(General.Instance.World.transform);
            }

            NewPostObject.name = post_object_name;
            NewPostObject.tag = "Post";
            // Assumes the template carries a PostObject; the field assignments below need it.
            postScript = NewPostObject.GetComponent<PostObject>();


            postScript.object_user = object_user;
            postScript.object_name = object_name;
            postScript.object_title = object_title;
            postScript.object_text = object_text;
            postScript.object_description = object_description;
            postScript.object_slug = object_slug;
            postScript.object_photo_url = object_photo_url;
            postScript.object_caption = object_caption;
            postScript.object_video_url = object_video_url;
            postScript.user_profile_pic_url = user_profile_pic_url;
            postScript.post_type = post_type;
            postScript.real_lat = real_lat;
            postScript.real_lon = real_lon;
            postScript.real_alt = real_alt;
            postScript.worldspace_lat = worldspace_lat;
            postScript.worldspace_lon = worldspace_lon;
            postScript.worldspace_alt = worldspace_alt;
            postScript.post_videos = post_videos;
            postScript.post_images = post_images;
            postScript.object_comments_count = object_comments_count;
            postScript.object_followers_count = object_followers_count;
            postScript.object_likes_count = object_likes_count;
            postScript.object_views_count = object_views_count;
            postScript.auto_focused_on_spawn = auto_focus_on_spawn;

            

            // The display helpers read the values just copied into postScript, so they must run
            // after the assignments.
            SetupPostContentText();
            SetupPostCommentsDisplay();
            SetupPostLikesDisplay();
            SetupPostFollowersDisplay();
            SetupPostViewsDisplay();
            // Images are set up before the first OnContentClicked, and videos between it and
            // SetUpPost. OnContentClicked runs again after SetUpPost.
            SetUpPostImages(post_images);
            postScript.OnContentClicked();
            SetUpPostVideo(post_videos);
            postScript.SetUpPost(
                view_mode: view_mode,
                post: post
                );
            postScript.OnContentClicked();
            // A post takes focus on spawn only if it asks for it and no post is focused yet. It
            // only sets toggle_focus_bool, leaving any change to PostObject.
            if (postScript.auto_focused_on_spawn == true && focused_posts.Count < 1)
            {

                postScript.toggle_focus_bool = true;
            }




            return postScript;
        }



    }




    /// <summary>
    /// Resets the preview picture, stops the preview video and empties pending_media_files. Each
    /// step has its own try, so a failure in one doesn't skip the rest.
    /// </summary>
    public void ClearPendingMediaFiles()
    {
        try
        {
            GeneralUtilities.Instance.SetImageFromUrl("file://" + Application.dataPath + "/SampleImages/TemplatePostPic.jpg", CreatePostPicContainer).WrapErrors();
        }
        catch (Exception ex)
        {

        }
        try
        {
            var video_player = CreatePostVideoContainer.GetComponent<VideoPlayer>();
            video_player.Stop();

        }
        catch (Exception ex)
        {
        }
        try
        {
            Instance.pending_media_files.Clear();
        }
        catch (Exception ex)
        {

        }
    }

    void SetupPostContentText()
    {

        // No try here, unlike the other display helpers, so a missing text object throws to
        // CreatePost's caller.
        postScript.ContentTextObject.text = postScript.object_text;

    }
    void SetupPostCommentsDisplay()
    {
        try
        {

            // Shows the count with a label, e.g. 3 becomes "3 Comments". Any failure leaves the
            // button text unchanged.
            postScript.CommentsButtonText.text = postScript.object_comments_count.ToString() + " Comments";
        }
        catch (Exception ex)
        {
        }
    }
    void SetupPostLikesDisplay()
    {
        try
        {

            postScript.LikesButtonText.text = postScript.object_likes_count.ToString() + " Likes";
        }
        catch (Exception ex)
        {
        }

    }
    void SetupPostFollowersDisplay()
    {
        try
        {

            postScript.FollowersButtonText.text = postScript.object_followers_count.ToString() + " Followers";
        }
        catch (Exception ex)
        {
        }

    }

    void SetupPostViewsDisplay()
    {
        try
        {

            postScript.ViewsButtonText.text = postScript.object_views_count.ToString() + " Views";
        }
        catch (Exception ex)
        {
        }

    }
    void SetUpPostImages(List<PostImageDataObject> post_images)
    {

        // Reads the list through postScript, which CreatePost set to this same list. A null list
        // throws here, outside the try, and the exception reaches the caller.
        if (postScript.post_images.Count > 0)
        {
            try
            {
                if (postScript.ImageContentObjectContainer != null)
                {

                    var counter = 0;
                    foreach (var post_image in post_images)
                    {
                        try
                        {


                            counter += 1;
                            // Every image is loaded into the same ImageContentImageObject, so they
                            // share one image target.
                            GeneralUtilities.Instance.SetImageFromUrl(post_image.image, postScript.ImageContentImageObject).WrapErrors();

                        }
                        catch
                        {
                        }
                    }

                }
            }
            catch
            {
            }


        }

    }

    void SetUpPostVideo(List<PostVideoDataObject> post_videos)
    {



        // As with images, a null video list throws at this check, before the try.
        if (postScript.post_videos.Count > 0)
        {
            try
            {
                if (postScript.VideoContentObjectContainer != null)
                {

                    var counter = 0;
                    foreach (var post_video in post_videos)
                    {
                        try
                        {


                            counter += 1;
                            var video_player = postScript.VideoContentVideoObject.GetComponent<VideoPlayer>();
                            // The URL is set on the same player for each video.
                            // LoadPostVideoFromUrl sets it again and plays only when General's
                            // video-loading flag is on, so with the flag off the URL is still
                            // assigned but nothing plays.
                            video_player.url = post_video.video;
                            LoadPostVideoFromUrl(post_video.video, postScript.VideoContentVideoObject);

                        }
                        catch
                        {
                        }
                    }

                }
            }
            catch
            {
            }

        }

    }

    /// <summary>
    /// GetComponentInChildren&lt;Transform&gt;() returns the object's own Transform, and
    /// enumerating it visits direct children only. If several children share the name, the last one
    /// wins; with no match the result is null.
    /// </summary>
    private static GameObject FindChildWithName(string find_transform, GameObject referenced_gameobject)
    {
        GameObject child = null;
        foreach (Transform child_transform in referenced_gameobject.GetComponentInChildren<Transform>())
        {
            if (child_transform.name == find_transform)
            {
                child = child_transform.gameObject;
            }
        }
        return child;
    }

    void LoadPostVideoFromUrl(string url, GameObject video_container)
    {
        // Does nothing unless General.Instance.enable_load_post_video_from_url is true. A
        // container without a VideoPlayer throws at GetComponent, outside the try.
        if (General.Instance.enable_load_post_video_from_url == true)
        {
            var player = video_container.GetComponent<VideoPlayer>();
            try
            {
                player.url = url;
                player.Play();
            }
            catch (Exception ex)
            {
                // Errors from setting the URL or playing are caught here and only their message is
                // read.
                var get_message = ex.Message;
            }
        }
    }

    public void SetAutoFetchTrue()
    {
        auto_fetch_posts = true;
    }
    public void SetAutoFetchFalse()
    {
        auto_fetch_posts = false;
    }

    /// <summary>
    /// Destroys each post but leaves the list entries in place. Unity then reports them as null,
    /// which the other loops skip.
    /// </summary>
    public void ClearPosts()
    {
        foreach (GameObject post in scene_posts)
        {
            if (post != null)
            {

                Destroy(post);
            }

        }


    }

    /// <summary>
    /// Marks posts flagged auto-focused on spawn as active and colours them so. Every other post is
    /// marked inactive. Each post waits wait_time first, so the pass spreads over frames.
    /// </summary>
    public async Task DeactivateActivePosts()
    {
        List<GameObject> current_posts = new List<GameObject>(Instance.posts_in_world);
        var wait = new WaitForSeconds(wait_time);
        foreach (GameObject post in current_posts)
        {
            await wait;
            if(post != null)
            {
                var post_object = post.GetComponent<PostObject>();
                if (post_object.auto_focused_on_spawn == true)
                {
                    post_object.is_active_post = true;
                    post_object.SetActivePostColor();
                }
                else
                {
                    post_object.is_active_post = false;
                    post_object.SetInactivePostColor();
                }
                   

            }
        }
    }

    /// <summary>
    /// Hides every post except the focused ones and those flagged as auto-focused on spawn.
    /// </summary>
    public async Task DisableInActivePosts()
    {
        // Works on a copy, so posts added to posts_in_world during the awaits are left for the
        // next pass.
        List<GameObject> current_posts = new List<GameObject>(Instance.posts_in_world);
        var wait = new WaitForSeconds(wait_time);
        foreach (GameObject post in current_posts)
        {
            await wait;
            if (post != null)
            {
                var post_object = post.GetComponent<PostObject>();
                if (post_object.auto_focused_on_spawn == true || post_object.is_focused == true)
                {
                    post.SetActive(true);
                }
                else
                {
                    post.SetActive(false);
                }


            }
        }
    }

    /// <summary>
    /// Shows every tracked post and resets it to the inactive state and colour, pausing wait_time
    /// before each.
    /// </summary>
    public async Task EnableAllPosts()
    {
        List<GameObject> current_posts = new List<GameObject>(Instance.posts_in_world);
        var wait = new WaitForSeconds(wait_time);
        foreach (GameObject post in current_posts)
        {
            await wait;
            if (post != null)
            {
                post.SetActive(true);
                var post_object = post.GetComponent<PostObject>();

                    post_object.is_active_post = false;
                    post_object.SetInactivePostColor();


            }
        }
    }

    /// <summary>
    /// Hides every tracked post one by one. CheckPostViewsEnabled calls it whenever no post view is
    /// open.
    /// </summary>
    public async Task DisableAllPosts()
    {
        List<GameObject> current_posts = new List<GameObject>(Instance.posts_in_world);
        var wait = new WaitForSeconds(wait_time);
        foreach (GameObject post in current_posts)
        {
            await wait;
            if (post != null)
            {
                post.SetActive(false);



            }
        }
    }

    // Check for open post views
    public async Task CheckPostViewsEnabled()
    {
        // Checks every 0.25 s whether any panel in post_views is active. If none is, it awaits a
        // full DisableAllPosts pass before the next check. With 20 posts a cycle takes about 0.25
        // + 20 × 0.02 = 0.65 s. A throw, such as a destroyed panel in the list, skips that cycle
        // and the loop keeps going.
        var wait = new WaitForSeconds(0.25f);
        while (true)
        {
            await wait;
            try
            {
                var active_popup = false;
                foreach (GameObject post_view in Instance.post_views)
                {
                    if (post_view.activeSelf)
                    {
                        active_popup = true;
                    }
                }
                if (active_popup == false)
                {
                    await DisableAllPosts();
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
    /// <summary>
    /// After an initial 0.25 s delay, counts the posts in scene_posts whose content video is
    /// playing every 0.25 s while General.Instance.check_active_post_videos is on. It stores the
    /// total in active_videos_count.
    /// </summary>
    async Task CheckActivePostVideos()
    {
        var wait = new WaitForSeconds(0.25f);

        await wait;
        while (true)
        {
            await wait;
            if (General.Instance.check_active_post_videos == true)
            {
                try
                {
                    var playing_videos_count = 0;
                    // Copies the list so spawning or clearing posts during the loop doesn't change
                    // what is being counted.
                    List<GameObject> current_posts = new List<GameObject>(PostCreate.Instance.scene_posts);
                    foreach (GameObject post in current_posts)
                    {
                        if (post != null)
                        {
                            if (post.GetComponent<PostObject>().ContentVideoObject.isPlaying)
                            {
                                playing_videos_count += 1;
                            }
                        }
                    }
                    // Assigned only after a full pass; if any post throws, the count keeps its
                    // previous value until a pass completes.
                    active_videos_count = playing_videos_count;

                   
                }
                catch (Exception ex)
                {
                }
            }
        }
    }

}
