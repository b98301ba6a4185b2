/*
 * Drives the app's screen switching and shared UI overlays from one persistent MonoBehaviour
 * reached through the static Instance. Main screens and create-post sub-screens are GameObjects
 * kept in two lists and switched by name, so only windows with the requested name stay active. The
 * To... methods wrap that switch with top and bottom menu visibility and data loads. The AR and
 * map handlers swap which camera, canvases and post placement are live across the PostCreate,
 * ARCamera, Map and General singletons. A counter lets nested busy requests share one activity
 * indicator, and the async helpers wait 0.1 s, show a window or popup, and can poll until it
 * closes.
 */
using PostObjects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

public class MainNavigation : MonoBehaviour
{
    public GameObject InfoPopup;
    public GameObject InfoImageCameraOrGalleryPopup;
    public GameObject InfoVideoCameraOrGalleryPopup;
    public GameObject TopMenu;
    public GameObject BottomMenu;
    public GameObject InfoPopupText;
    /// <summary>
    /// Set to true when the info popup is opened by OpenInfoPopUpAsync.
    /// </summary>
    public bool InfoPopupOpen = false;
    public GameObject CreatePostView;
    /// <summary>
    /// Callback stored by MainWindowNavigator and run once by CloseUpdateView; any later navigation
    /// call overwrites it, null included.
    /// </summary>
    NextWindow next_window;
    /// <summary>
    /// Sub-windows of the create-post view, matched against the name passed to PostWindowNavigator.
    /// </summary>
    public List<GameObject> CreatePostViewNavigationWindows;
    public GameObject MainView;
    /// <summary>
    /// Main screens, matched by GameObject name in MainWindowNavigator and
    /// MainWindowNavigatorCloseWindow.
    /// </summary>
    public List<GameObject> MainViewNavigationWindows;

    public GameObject eulawebviewToggle;
    public GameObject eulawebviewnext;

    public GameObject BusyActivityIndicator;
    /// <summary>
    /// Count of outstanding SetBusyTrue calls; the indicator hides only when SetBusyFalse brings it
    /// back to zero or below.
    /// </summary>
    public int busy_activity_queue = 0;
    public UnityEngine.UI.Text busy_activity_text;
    public RectTransform BusyActivityIndicatorRect;

    public Canvas WorldCanvas;
    public Canvas Canvas;

    public string pelrilin_store_url = "https://store.shop.example/";
    public enum ActivityIndicatorPosition
    {
        Centered,
        TopCenter,
    }

    public delegate void NextWindow();

    public static MainNavigation Instance { get; set; }

    /// <summary>
    /// Instance is assigned here in Start, so it stays null until this component's Start has run;
    /// DontDestroyOnLoad keeps the object and its references alive across scene loads.
    /// </summary>
    private void Start()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
    private void Update()
    {

    }
    
    /// <summary>
    /// Toggles the create-post view by its current activeSelf, hiding or showing world posts along
    /// with it.
    /// </summary>
    public void OnCreatePostToggleClicked()
    {
        if (CreatePostView.activeSelf)
        {
            _CreatePostViewDisable();
        }
        else
        {
            _CreatePostViewEnable();
        }
    }
    
    private void _CreatePostViewEnable()
    {
        // Posts are disabled before the view is shown, and _CreatePostViewDisable re-enables them
        // when it closes; both tasks are started without being awaited.
        PostCreate.Instance.DisableAllPosts().WrapErrors();
        CreatePostView.SetActive(true);
    }
    
    private void _CreatePostViewDisable()
    {
        PostCreate.Instance.EnableAllPosts().WrapErrors();
        CreatePostView.SetActive(false);
    }

    public void OnPostItClicked()
    {
        // Uses the PostCreate component on this same GameObject rather than PostCreate.Instance,
        // so that component must sit beside this one. Because the toggle runs afterwards, an open
        // create view is closed and a closed one is opened.
        gameObject.GetComponent<PostCreate>().CreateNewPost(true);
        OnCreatePostToggleClicked();            
    }

    public void OnTextPostClicked()
    {
        PostCreate.Instance.ClearPendingMediaFiles();
        PostWindowNavigator("ContentViewText");
        PostCreate.Instance.current_post_type = "text";
    }

    /// <summary>
    /// Closes the opposite (video) chooser popup, starts picking an image, and shows the image
    /// content window. StartCoroutine runs AddImageToPost up to its first yield before the
    /// following lines, so current_post_type only becomes "image" after that first step.
    /// </summary>
    public void OnImagePostClicked()
    {
        PostCreate.Instance.ClearPendingMediaFiles();

        CloseInfoVideoCameraOrGalleryPopup();
        StartCoroutine(PostCreate.Instance.AddImageToPost());
        PostWindowNavigator("ContentViewImage");
        PostCreate.Instance.current_post_type = "image";
    }

    public void OnVideoPostClicked()
    {
        // Same sequence as the image path, with the image chooser popup closed and the video
        // window shown.
        PostCreate.Instance.ClearPendingMediaFiles();

        CloseInfoImageCameraOrGalleryPopup();
        StartCoroutine(PostCreate.Instance.AddVideoToPost());
        PostWindowNavigator("ContentViewVideo");
        PostCreate.Instance.current_post_type = "video";
    }

    public void OnPostCreateMoreClicked()
    {

    }

    /// <summary>
    /// Switches to AR: the AR camera and its background camera render, the map camera, tiles and
    /// pointer are hidden, and General records the AR camera as active. Both canvases take the AR
    /// camera as their worldCamera, so world-space and camera-space UI render and raycast through
    /// it.
    /// </summary>
    public void OnARViewClicked()
    {
        PostCreate.Instance.DeactivateActivePosts().WrapErrors();
        _CreatePostViewDisable();
        PostCreate.Instance.EnableAllPosts().WrapErrors();
        ARCamera.Instance.ARCameraObjectCam.enabled = true;
        ARCamera.Instance.background_camera.GetComponent<Camera>().enabled = true;
        General.Instance.ActiveCamera = ARCamera.Instance.ARCameraObject;
        General.Instance.ActiveCameraCam = ARCamera.Instance.ARCameraObjectCam;
        General.Instance.view_mode = General.ViewMode.ArMode;
        Map.Instance.MapCameraCam.enabled = false;
        Map.Instance.tiles_container.SetActive(false);
        Map.Instance.PointerObject.SetActive(false);
        WorldCanvas.worldCamera = ARCamera.Instance.ARCameraObjectCam;
        Canvas.worldCamera = ARCamera.Instance.ARCameraObjectCam;
        // Direct children of World tagged "Post" are returned to their world placement, while
        // posts parented to the map camera are refitted to the camera view; children without the
        // tag are skipped.
        foreach (Transform post_item in General.Instance.World.transform)
        {
            if (post_item.tag == "Post")
            {
                post_item.gameObject.GetComponent<PostObject>().SetToOriginalWorldSpace();
            }
        }
        foreach (Transform post_item in Map.Instance.MapCamera.transform)
        {
            if (post_item.tag == "Post")
            {
                post_item.gameObject.GetComponent<PostObject>().SetToFitCameraView();
            }
        }
    }

    /// <summary>
    /// Reverse of OnARViewClicked: the map camera, tiles and pointer come back, the AR cameras
    /// stop, both canvases take the map camera, and the map is reloaded. Posts under World get
    /// their world placement, and posts parented to the AR camera are fitted to the view.
    /// </summary>
    public void OnMapViewClicked()
    {
        PostCreate.Instance.DeactivateActivePosts().WrapErrors();
        _CreatePostViewDisable();
        Map.Instance.MapCameraCam.enabled = true;
        ARCamera.Instance.ARCameraObjectCam.enabled = false;
        ARCamera.Instance.background_camera.GetComponent<Camera>().enabled = false;
        General.Instance.ActiveCamera = Map.Instance.MapCamera;
        General.Instance.ActiveCameraCam = Map.Instance.MapCameraCam;
        General.Instance.view_mode = General.ViewMode.MapMode;
        Map.Instance.tiles_container.SetActive(true);
        Map.Instance.PointerObject.SetActive(true);
        WorldCanvas.worldCamera = Map.Instance.MapCameraCam;
        Canvas.worldCamera = Map.Instance.MapCameraCam;
        PostCreate.Instance.EnableAllPosts().WrapErrors();
        Map.Instance.ReloadMap();
        SetWorldPostsToOriginalWorldSpace();
        SetWorldPostsToOriginalWorldSpace();
        foreach (Transform post_item in ARCamera.Instance.ARCameraObject.transform)
        {
            if (post_item.tag == "Post")
            {
                post_item.gameObject.GetComponent<PostObject>().SetToFitCameraView();
            }
        }
    }

    /// <summary>
    /// Each child of World is handled inside its own try, so a "Post"-tagged child without a
    /// PostObject is skipped and the rest of the loop still runs.
    /// </summary>
    private static void SetWorldPostsToOriginalWorldSpace()
    {
        foreach (Transform post_item in General.Instance.World.transform)
        {
            try
            {
                if (post_item.tag == "Post")
                {
                    post_item.gameObject.GetComponent<PostObject>().SetToOriginalWorldSpace();
                }
            }
            catch (Exception)
            {
                // object reference to PostObject not set
            }
        }
    }

    /// <summary>
    /// Activates every create-post sub-window whose name equals WindowName and deactivates all the
    /// others. The return value is always null, so callers cannot use it to reach the window.
    /// </summary>
    public GameObject PostWindowNavigator(string WindowName)
    {
        WindowStates window_states = new();
        List<GameObject> dull_windows = new();
        foreach (GameObject window in CreatePostViewNavigationWindows)
        {
            if (window.name != WindowName)
            {
                window.SetActive(false);
                dull_windows.Add(window);
            }
            else if (window.name == WindowName)
            {
                GameObject target_window = window;
                window.SetActive(true);
            }

        }
        return null;
    }
    
    public void ToLoginView()
    {
        MainWindowNavigator("LoginView");
        TopMenu.SetActive(false);
        BottomMenu.SetActive(false);
    }

    public void ToRegisterView()
    {
        MainWindowNavigator("RegisterView");
        TopMenu.SetActive(false);
        BottomMenu.SetActive(false);
    }
    
    /// <summary>
    /// view_mode is set to AR at once, before the async profile fetch, so code reading
    /// General.Instance.view_mode sees AR even while the request is pending.
    /// </summary>
    public void ToCreatePostView()
    {
        General.Instance.view_mode = General.ViewMode.ArMode;
        _ToCreatePostViewAsync().WrapErrors();
    }

    public async Task _ToCreatePostViewAsync()
    {
        // restart camera in case native plugin functions were being used.
        // this ensures camera pointer is in the correct position
        ARCamera.Instance.RestartCamera();
        try
        {
            // Requests the current user's record by username and loads its profile image into the
            // create-post avatar container. Any exception thrown here, from the request or a
            // missing profile or image, is swallowed.
            string profile_image_url =
                (await RestAPI.Instance.GetUser(UserObjects.User.Instance.user.username)).profile.profile_image.image;
            GeneralUtilitiesNS.GeneralUtilities.Instance.SetImageFromUrl(
                profile_image_url,
                PostCreate.Instance.CreatePostUserProfilePicContainer).WrapErrors();
        }
        catch (Exception)
        {
            // profile picture is optional here
        }
        // ToViewPostsView restarts the camera again, enables all posts and shows both menus.
        // _CreatePostViewEnable then disables the posts and opens the create view, so the create
        // view and disabled posts are what this sequence leaves in place.
        ToViewPostsView();
        _CreatePostViewEnable();
    }

    public void ToMeView()
    {
        MainWindowNavigator("MeView");
        TopMenu.SetActive(false);
    }
    
    /// <summary>
    /// The menus are hidden and the EULA window is shown at once; ToEULAViewAsync repeats the same
    /// steps after a 0.1 s wait.
    /// </summary>
    public void ToEULAView()
    {
        ToEULAViewAsync().WrapErrors();
        TopMenu.SetActive(false);
        BottomMenu.SetActive(false);
        MainWindowNavigator("EULAView");
    }
    
    /// <summary>
    /// Hides the toggle and next-button objects of the EULA screen before showing it, so the screen
    /// can be reached from inside the app without them. Menus are left as they are.
    /// </summary>
    public void ToEULAViewInApp()
    {
        eulawebviewToggle.SetActive(false);
        eulawebviewnext.SetActive(false);

        MainWindowNavigator("EULAView");
    }

    public async Task ToEULAViewAsync()
    {
        await new WaitForSeconds(0.1f);
        MainWindowNavigator("EULAView");
        TopMenu.SetActive(false);
        BottomMenu.SetActive(false);
    }

    public void ToContactUsView()
    {
        MainWindowNavigator("ContactUsView");
        TopMenu.SetActive(false);
    }

    public void ToViewPostsView()
    {
        ARCamera.Instance.RestartCamera();
        PostCreate.Instance.EnableAllPosts().WrapErrors();
        MainWindowNavigator("ViewPostsView");
        TopMenu.SetActive(true);
        BottomMenu.SetActive(true);
    }

    /// <summary>
    /// The follower, following, blocking, posts and feed screens each switch window first and then
    /// start the matching WVSocial load with two null arguments, without awaiting it.
    /// </summary>
    public void ToMyFollowersView()
    {
        MainWindowNavigator("MyFollowersView");
        WVSocial.Instance.LoadUserFollowers(null, null).WrapErrors();
    }

    public void ToImFollowingView()
    {
        MainWindowNavigator("ImFollowingView");
        WVSocial.Instance.LoadUserFollowing(null, null).WrapErrors();
    }

    public void ToImBlockingView()
    {
        MainWindowNavigator("ImBlockingView");
        WVSocial.Instance.LoadUserBlocking(null, null).WrapErrors();
    }

    public void ToMyPostsView()
    {
        MainWindowNavigator("MyPostsView");
        WVSocial.Instance.LoadUserPosts(null, null).WrapErrors();
    }

    public void ToMyFeedView()
    {
        MainWindowNavigator("MyFeedView");
        WVSocial.Instance.LoadUserFeed(null, null).WrapErrors();
    }

    public void ToMeViewFirstLogin()
    {
        MainWindowNavigator("MeViewFirstLogin");
        TopMenu.SetActive(false);
        BottomMenu.SetActive(false);
    }

    public void ToPasswordResetView()
    {
        MainWindowNavigator("PasswordResetView");
    }

    public void ShopPelrilinStore()
    {
        // Logs the visit both as an app event and through RestAPI before handing the store
        // address, with a utm_source query added, to the system browser.
        FacebookScript.LogAppEvent("visited_pelrilin_store_from_app", 1.0f);
        RestAPI.Instance.LogAppActivity("store_visit").WrapErrors();
        // The query string is appended directly, so pelrilin_store_url must not already contain a
        // "?".
        Application.OpenURL(pelrilin_store_url + "?utm_source=pelrilin_app");
    }

    /// <summary>
    /// Opens the subscription screen with to_me_view forced true. With the default wait_for_exit,
    /// the user lands on MeView once the screen is closed; if wait_for_exit is false, to_me_view
    /// has no effect.
    /// </summary>
    public void ToSubscriptionSelectView(bool wait_for_exit = true)
    {
        bool to_me_view = true;
        ToSubscriptionSelectViewAsync(wait_for_exit, to_me_view).WrapErrors();
    }

    /// <summary>
    /// After a 0.1 s delay the window is shown; with wait_for_exit the method checks activeSelf
    /// every 0.1 s, reusing one WaitForSeconds instance, until something else deactivates the
    /// window.
    /// </summary>
    public async Task ToSubscriptionSelectViewAsync(bool wait_for_exit = false, bool to_me_view = false)
    {
        await new WaitForSeconds(0.1f);
        GameObject subscription_view = MainWindowNavigator("SubscriptionSelectView");
        if (wait_for_exit) 
        { 
            WaitForSeconds wait_for_seconds = new WaitForSeconds(0.1f);
            while (subscription_view.activeSelf) 
            { 
                await wait_for_seconds;
            }
            if (to_me_view)
            {
                ToMeView();
            }
        }
    }
    
    /// <summary>
    /// Same show-then-poll pattern as the subscription screen, closed through
    /// ClosePelrilinMessageView.
    /// </summary>
    public async Task ToPelrilinMessageViewAsync(bool wait_for_exit = false, bool to_me_view = false)
    {
        await new WaitForSeconds(0.1f);
        GameObject pelrilin_message_view = MainWindowNavigator("PelrilinMessageView");
        if (wait_for_exit)
        {
            WaitForSeconds wait_for_seconds = new WaitForSeconds(0.1f);
            while (pelrilin_message_view.activeSelf)
            {
                await wait_for_seconds;
            }
            if (to_me_view)
            {
                ToMeView();
            }
        }
    }
    public void ClosePelrilinMessageView()
    {
        MainWindowNavigatorCloseWindow("PelrilinMessageView");
    }

    public void ToTutorialView()
    {
        MainWindowNavigator("TutorialView");
        TopMenu.SetActive(false);
    }

    /// <summary>
    /// The menus are hidden here immediately and again by the async part, both after its delay and
    /// after any wait for the window to close.
    /// </summary>
    public void ToPleaseUpdateView(bool wait_for_exit = false)
    {
        ToPleaseUpdateViewAsync(wait_for_exit).WrapErrors();
        TopMenu.SetActive(false);
        BottomMenu.SetActive(false);
    }

    public async Task ToPleaseUpdateViewAsync(bool wait_for_exit = false)
    {
        await new WaitForSeconds(0.1f);
        GameObject please_update_view = MainWindowNavigator("PleaseUpdateView");
        if (wait_for_exit)
        {
            WaitForSeconds wait_for_seconds = new WaitForSeconds(0.1f);
            while (please_update_view.activeSelf)
            {
                await wait_for_seconds;
            }
        }
        TopMenu.SetActive(false);
        BottomMenu.SetActive(false);
    }

    /// <summary>
    /// Closes "UpdateView" and then runs the stored callback once, clearing it so a second close
    /// does nothing more. For example, ToUpdateView stores ToMeView, and closing the update screen
    /// moves to MeView.
    /// </summary>
    public void CloseUpdateView()
    {
        MainWindowNavigatorCloseWindow("UpdateView");
        if (next_window != null)
        {
            next_window.Invoke();
            next_window = null;
        }
    }
    
    public void ToUpdateView(bool wait_for_exit = false)
    {
        // next_window is set here and passed on, and MainWindowNavigator stores it into the field
        // again when the window opens after the 0.1 s delay.
        next_window = ToMeView;
        ToUpdateViewAsync(wait_for_exit, next_window).WrapErrors();
    }

    public async Task ToUpdateViewAsync(bool wait_for_exit = false, NextWindow next_window=null)
    {
        await new WaitForSeconds(0.1f);
        GameObject update_view = MainWindowNavigator("UpdateView", next_window);
        if (wait_for_exit)
        {
            WaitForSeconds wait_for_seconds = new WaitForSeconds(0.1f);
            while (update_view.activeSelf)
            {
                await wait_for_seconds;
            }
        }
    }

    /// <summary>
    /// Replaces the pending callback with next_window, null included, then activates windows named
    /// WindowName and deactivates all others. It returns the last matching window, or null if no
    /// name matches; menus are not touched.
    /// </summary>
    public GameObject MainWindowNavigator(string WindowName, NextWindow next_window = null)
    {     
        this.next_window = next_window;
        WindowStates window_states = new();
        List<GameObject> dull_windows = new();
        GameObject target_window = null;
        foreach (GameObject window in MainViewNavigationWindows)
        {
            if (window.name != WindowName)
            {
                window.SetActive(false);
                dull_windows.Add(window);
            }
            if (window.name == WindowName)
            {           
                target_window = window;
                window.SetActive(true);
            }
        }
        return target_window;
    }

    /// <summary>
    /// Only deactivates windows with the given name and leaves all other windows and the pending
    /// callback unchanged; returns the last match, or null.
    /// </summary>
    public GameObject MainWindowNavigatorCloseWindow(string WindowName)
    {
        WindowStates window_states = new();
        List<GameObject> dull_windows = new();
        GameObject target_window = null;
        foreach (GameObject window in MainViewNavigationWindows)
        {
            if (window.name == WindowName)
            {
                target_window = window;
                window.SetActive(false);
            }
        }
        return target_window;
    }
    
    /// <summary>
    /// Each call adds one to the counter even when an exception stops the rest of the method. A
    /// null message shows the default text. Centered pins the indicator to the middle of its
    /// parent; TopCenter anchors and pivots it at the top middle and moves it 240 units down.
    /// </summary>
    public void SetBusyTrue(
        string message = null, 
        ActivityIndicatorPosition position = ActivityIndicatorPosition.Centered)
    {
        try
        {
            busy_activity_queue++;

            if (message == null)
            {
                busy_activity_text.text = "please wait...";
            }
            else
            {
                busy_activity_text.text = message;
            }

            if (position == ActivityIndicatorPosition.Centered)
            {
                BusyActivityIndicatorRect.anchorMin =  new Vector2(0.5f, 0.5f);
                BusyActivityIndicatorRect.anchorMax =  new Vector2(0.5f, 0.5f);
                BusyActivityIndicatorRect.pivot =  new Vector2(0.5f, 0.5f);
                BusyActivityIndicatorRect.anchoredPosition =  new Vector2(0.0f, 0.0f);
                BusyActivityIndicator.SetActive(true);
            }
            if (position == ActivityIndicatorPosition.TopCenter)
            {
                BusyActivityIndicatorRect.anchorMin = new Vector2(0.5f, 1.0f);
                BusyActivityIndicatorRect.anchorMax = new Vector2(0.5f, 1.0f);
                BusyActivityIndicatorRect.pivot = new Vector2(0.5f, 1.0f);
                BusyActivityIndicatorRect.anchoredPosition = new Vector2(0.0f, -240.0f);
                BusyActivityIndicator.SetActive(true);
            }
        }
        catch (Exception e)
        {
            // if anything breaks, do nothing
        }     
    }
    
    /// <summary>
    /// Example: two SetBusyTrue calls make the counter 2; the first SetBusyFalse leaves 1 and the
    /// indicator stays; the second reaches 0 and hides it. An extra call would reach -1 and is
    /// clamped back to 0, and force_close hides the indicator and resets the counter however many
    /// calls remain.
    /// </summary>
    public void SetBusyFalse(bool force_close = false)
    {
        try
        {
            busy_activity_queue--;
            if (busy_activity_queue <= 0 || force_close)
            {
                busy_activity_queue = 0;
                BusyActivityIndicator.SetActive(false);
            }
        }
        catch (Exception e)
        {
            // if anything breaks, do nothing
        }
    }

    public enum InfoPopUpPriority
    {
        Low,
        Normal,
        High,
    }
    
    public void OpenInfoPopUp(string message, bool wait_for_exit = false)
    {
        OpenInfoPopUpAsync(message, wait_for_exit).WrapErrors();
    }

    /// <summary>
    /// A Low priority message is dropped when the popup is already active; any other priority
    /// replaces the current text. After a 0.1 s delay the popup is shown. A nonzero timer closes it
    /// after that many seconds, and only then does any wait_for_exit polling start, every 0.1 s on
    /// activeInHierarchy.
    /// </summary>
    public async Task OpenInfoPopUpAsync(
        string message, bool wait_for_exit = false, float timer = 0.0f, InfoPopUpPriority priority = InfoPopUpPriority.Normal)
    {
        bool show_popup = true;
        if (priority == InfoPopUpPriority.Low & InfoPopup.activeSelf == true)
            { show_popup = false; }
        if (show_popup)
        {
            await new WaitForSeconds(0.1f);
            InfoPopup.SetActive(true);
            // The text is cleared first and then set, so the Text component is assigned the empty
            // string before the new message.
            InfoPopupText.GetComponent<UnityEngine.UI.Text>().text = string.Empty;
            InfoPopupText.GetComponent<UnityEngine.UI.Text>().text = message;
            InfoPopupOpen = true;

            if (Math.Abs(timer) > 0.0f)
            {
                await new WaitForSeconds(timer);
                CloseInfoPopUp();
            }

            if (wait_for_exit)
            {
                WaitForSeconds wait_for_seconds = new WaitForSeconds(0.1f);
                while (InfoPopup.activeInHierarchy)
                {
                    await wait_for_seconds;
                }
            }
        }
    }
    
    /// <summary>
    /// Clears the text before hiding, so reopening never shows stale text before OpenInfoPopUpAsync
    /// writes the new message.
    /// </summary>
    public void CloseInfoPopUp()
    {
        InfoPopupText.GetComponent<UnityEngine.UI.Text>().text = string.Empty;
        InfoPopup.SetActive(false);
    }

    /// <summary>
    /// The message argument is not used; the method only shows the chooser popup.
    /// </summary>
    public void OpenInfoImageCameraOrGalleryPopup( string message = "" )
    {
        InfoImageCameraOrGalleryPopup.SetActive(true);
    }

    public void CloseInfoImageCameraOrGalleryPopup()
    {
        InfoImageCameraOrGalleryPopup.SetActive(false);
    }

    public void OpenInfoVideoCameraOrGalleryPopup(string message = "")
    {
        InfoVideoCameraOrGalleryPopup.SetActive(true);
    }

    public void CloseInfoVideoCameraOrGalleryPopup()
    {
        InfoVideoCameraOrGalleryPopup.SetActive(false);
    }
}
