/*
 * Wraps the app's REST server for Unity UI code. Start makes this component the shared Instance,
 * keeps it across scene loads, picks base_url and schedules a repeating post fetch. Most endpoint
 * methods fill a RequestObject with a URL under base_url, a JSON body, a method and an auth flag,
 * then pass it to MakeWebRequest or MakeWebRequest<T>; both go through _MakeWebRequest. That
 * method checks reachability, runs a server login check for auth requests, calls
 * MakeWebRequestProc and parses response_data_json into response_data_object. Most callers then
 * compare request_status with "SUCCESS" and, for toggles, match response text before calling back
 * into the Sender's UI object. session_token is the shared state: the login methods write it, and
 * GetUser and GetUserNotificationPage wait for it before they send anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AppDataNS;
using Newtonsoft.Json;
using PostObjects;
using UnityEngine;
using UserObjects;

public partial class RestAPI : MonoBehaviour
{
    /// <summary>
    /// Client for the app's REST server. Each endpoint method builds a RequestObject, sends it
    /// through _MakeWebRequest and updates UI objects on success. Almost all of them swallow
    /// exceptions and report failure as null or as their default value.
    /// </summary>
    public static RestAPI Instance
    {
        // Auto-property that starts as null. Start assigns it, so code that reads RestAPI.Instance
        // before this component's Start has run gets null. If two of these components start, the
        // later one replaces the earlier one.
        get;
        set;
    }

    /// <summary>
    /// Read by DevLogin. When true, that coroutine fills the login form with dev_email and
    /// dev_password and submits it through User.Instance.UserLogin.
    /// </summary>
    public bool dev_login = true;
    public string dev_username = "devuser01";
    /// <summary>
    /// Copied unchanged into the e-mail input of the login form by DevLogin, but only when
    /// dev_login is true.
    /// </summary>
    public string dev_email = "devuser01@socialapp.example";
    /// <summary>
    /// Copied into the password input by DevLogin together with dev_email. Both values are read
    /// after the coroutine's one-second wait, so changes made before then still take effect.
    /// </summary>
    public string dev_password = "DEV_PASSWORD_PLACEHOLDER";
    /// <summary>
    /// Empty until a login succeeds. UserLogin, FacebookAuthenticate and UserLoginDEPRECIATED write
    /// it. GetUser and GetUserNotificationPage poll once a second until it is non-empty, and
    /// LogAppActivity sets require_auth only when it holds a value. An empty token from the server
    /// overwrites an earlier valid one.
    /// </summary>
    public string session_token = string.Empty;
    /// <summary>
    /// Consulted once, in Start, to choose which server URL becomes base_url. Changing it later
    /// does not change base_url by itself.
    /// </summary>
    public bool use_dev_url;
    /// <summary>
    /// Prefix for nearly every endpoint path in this class, for example base_url +
    /// "/api/posts/post_create/". It is whatever the Inspector holds until Start copies in the dev
    /// or production URL.
    /// </summary>
    public string base_url;
    public string base_dev_server_url;
    public string base_server_url;
    public bool requestFinished;
    public bool requestErrorOccurred;
    public bool running_task;
    /// <summary>
    /// Fallback result for GetPosts: when the request does not report "SUCCESS", or when it throws,
    /// GetPosts returns this field instead of fresh data.
    /// </summary>
    public PostListSearchData post_list_search_data;
    public string returned_request_data;

    void Start()
    {
        // Set first, so any code that runs after Start can reach the client through
        // RestAPI.Instance.
        Instance = this;
        // Keeps this GameObject alive across scene loads, so Instance and session_token survive
        // scene changes.
        DontDestroyOnLoad(gameObject);

        // base_url is fixed here once per run. Endpoint methods build every URL from it, so it
        // must be chosen before any request is made.
        if (!this.use_dev_url)
        {
            base_url = base_server_url;
        }
        else
        {
            this.base_url = this.base_dev_server_url;
        }

        try
        {
            // The method is resolved by its name string, so renaming RepeatGetPostsFromServer
            // silently stops the polling. The first call comes 4 seconds after Start, then one
            // every 10 seconds, for example at 4, 14, 24 seconds.
            InvokeRepeating("RepeatGetPostsFromServer", 4f, 10f);
        }
        catch
        {

        }
    }

    /// <summary>
    /// Timer callback scheduled by Start. Nothing is fetched unless the global flag on General is
    /// on and the three conditions below all hold. Any exception, for example a singleton that does
    /// not exist yet, is swallowed so the timer keeps running.
    /// </summary>
    private void RepeatGetPostsFromServer()
    {
        if (General.Instance.repeat_get_posts_from_server)
        {
            try
            {
                // Auto-fetch must be enabled on PostCreate, the user must be logged in and the app
                // must be activated. If any one of these is false, this tick does nothing and the
                // next tick checks again.
                if (PostCreate.Instance.auto_fetch_posts && User.Instance.UserLoggedIn &&
                    User.Instance.AppActivated)
                {
                    // The fetch task is not awaited here. WrapErrors is applied to it, and the
                    // timer returns right away, so a slow fetch can still be running when the next
                    // tick fires.
                    PostCreate.Instance.GetPostsFromServer().WrapErrors();
                }
            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// Recomputes base_url from General.Instance.use_dev_url, not from this component's use_dev_url
    /// field. It reads both URLs through the static Instance rather than this.
    /// </summary>
    private void update()
    {
        if (!General.Instance.use_dev_url)
        {
            this.base_url = RestAPI.Instance.base_server_url;
        }
        else
        {
            this.base_url = RestAPI.Instance.base_dev_server_url;
        }
    }

    /// <summary>
    /// Coroutine for development sign-in. It waits one second before it touches the UI, then fills
    /// the login inputs and calls User.Instance.UserLogin. Any exception, such as a container
    /// without an InputField component, is swallowed.
    /// </summary>
    public IEnumerator DevLogin()
    {
        yield return new WaitForSeconds(1.0f);
        try
        {
            if (this.dev_login == true)
            {
                // GetComponent<InputField> on the container; the container must carry a legacy
                // UnityEngine.UI.InputField, or this throws into the empty catch.
                User.Instance.UserLoginUserNameEmailContainer.GetComponent<UnityEngine.UI.InputField>().text = this.dev_email;
                User.Instance.UserLoginUserPasswordContainer.GetComponent<UnityEngine.UI.InputField>().text = this.dev_password;
                User.Instance.UserLogin();
            }
        }
        catch
        {

        }
        // Ends the coroutine one frame after the login call has been issued.
        yield return null;
    }

    /// <summary>
    /// Older login path that uses WWW and a form body with "email" and "password" fields. It skips
    /// _MakeWebRequest entirely, so there is no reachability check and no login check. On success
    /// it sets only session_token, not User.Instance.user.
    /// </summary>
    public virtual IEnumerator UserLoginDEPRECIATED(UserLoginObject user_login_obj)
    {
        string url = base_url + "/rest-auth/login/";

        WWWForm form = new WWWForm();

        string email = user_login_obj.email;
        string password = user_login_obj.password;
        form.AddField("email", email);
        form.AddField("password", password);

        var www = new WWW(url, form);

        // Suspends the coroutine until the WWW request completes.
        yield return www;

        // A null error means the HTTP exchange succeeded. The body is then parsed as a
        // UserLoginObject, and its token replaces session_token even when that token is empty.
        if (www.error == null)
        {
            UserLoginObject user_response = JsonConvert.DeserializeObject<UserLoginObject>(www.text);
            this.session_token = user_response.token;
        }
    }

    /// <summary>
    /// Registers a new account with a POST that needs no auth. It returns the server's
    /// ResponseObject, or null when registration did not produce an accepted reply or when anything
    /// throws.
    /// </summary>
    public async Task<ResponseObject> SignUp(RegistrationObject registration_data)
    {
        ResponseObject response_obj = default(ResponseObject);

        try
        {
            string registration_string = JsonConvert.SerializeObject(registration_data);
            RequestObject signup_req = new RequestObject()
            {
                require_auth = false,
                url = string.Format("{0}/rest-auth/registration/", this.base_url),
                string_data = registration_string,
                request_method = "POST",
            };

            // MakeWebRequest returns null when the device is offline or the request throws. The
            // next line then throws NullReferenceException, and the catch leaves response_obj as
            // null.
            RequestObject signup_response = await this.MakeWebRequest<ResponseObject>(signup_req);

            // Any non-empty status is accepted here, not only "SUCCESS". The detail text below
            // decides the result.
            if (!string.IsNullOrEmpty(signup_response.request_status) == true)
            {
                ResponseObject signup_response_obj = signup_response.response_data_object as ResponseObject;

                string detail = signup_response_obj.detail;

                // A non-empty detail is accepted only when it contains the verification phrase.
                // For example, detail "Verification e-mail sent." returns the object, while detail
                // "A user is already registered" leaves null. An empty detail returns the object
                // as it is.
                if (!string.IsNullOrEmpty(detail) == true)
                {
                    if (detail.Contains("Verification e-mail sent"))
                    {
                        response_obj = signup_response_obj;
                    }
                }
                else
                {
                    response_obj = signup_response_obj;
                }
            }
            else
            {
                response_obj = null;
            }
        }
        catch (System.Exception e)
        {

        }
        return response_obj;
    }

    /// <summary>
    /// Logs in with e-mail and password. It stores the returned token in session_token and, when
    /// that token is non-empty, stores the user in User.Instance.user. It returns the response
    /// object, or null on bad credentials or failure. require_auth is left at the RequestObject
    /// default, so this request's behavior in _MakeWebRequest depends on that default.
    /// </summary>
    public async Task<UserLoginObject> UserLogin(UserLoginObject user_login_object)
    {
        UserLoginObject user_login_obj = default(UserLoginObject);
        try
        {
            string login_info_string = JsonConvert.SerializeObject(user_login_object);
            RequestObject user_login_req = new RequestObject()
            {
                url = string.Format("{0}/rest-auth/login/", this.base_url),
                string_data = login_info_string,
                request_method = "POST"
            };

            // Holds a fresh RequestObject so that, if MakeWebRequest throws, the status check
            // below reads this object's request_status instead of a variable that was never
            // assigned.
            RequestObject user_login_response = new RequestObject();

            try
            {
                // A null result, which means offline or a failed login check, makes the
                // request_status read below throw; the outer catch then returns null.
                user_login_response = await this.MakeWebRequest<UserLoginObject>(user_login_req);
            }
            catch (System.Exception ex)
            {

            }

            if (user_login_response.request_status != null)
            {
                UserLoginObject user_login_response_obj = user_login_response.response_data_object as UserLoginObject;

                // Only the first entry of non_field_errors is inspected, and it must contain this
                // exact server phrase. When it does, the user sees an "incorrect e-mail or
                // password" popup and the method returns null.
                if (user_login_response_obj.non_field_errors != null && user_login_response_obj.non_field_errors[0].Contains("Unable to log in with provided credentials."))
                {
                    MainNavigation.Instance.OpenInfoPopUp("incorrect e-mail or password", false);
                    user_login_obj = null;
                }
                else
                {
                    // Written before the emptiness check, so an empty token also clears any
                    // previous session_token.
                    this.session_token = user_login_response_obj.token;

                    // Both branches return the response object. Only a non-empty token also
                    // publishes the user to User.Instance, so callers should check the returned
                    // token, not just whether the result is null.
                    if (!string.IsNullOrEmpty(this.session_token))
                    {
                        User.Instance.user = user_login_response_obj.user;
                        user_login_obj = user_login_response_obj;
                    }
                    else
                    {
                        user_login_obj = user_login_response_obj;
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            user_login_obj = null;
        }
        return user_login_obj;
    }

    /// <summary>
    /// Exchanges a Facebook access token for a session. With connect_to_existing_account true it
    /// posts to the connect endpoint instead, and that request requires auth, so an existing
    /// session must pass the login check first. It returns a UserLoginObject that carries the
    /// username and token, or null.
    /// </summary>
    public async Task<UserLoginObject> FacebookAuthenticate(string user_facebook_token, bool connect_to_existing_account = false)
    {
        UserLoginObject user_login_obj = default(UserLoginObject);

        try
        {
            FaceBookTokenObject facebook_token_obj = new FaceBookTokenObject();
            facebook_token_obj.access_token = user_facebook_token;
            string facebook_information_string = JsonConvert.SerializeObject(facebook_token_obj);

            RequestObject facebook_request = new RequestObject();

            // Plain Facebook login needs no prior session. Connecting an account sets
            // require_auth, which makes _MakeWebRequest run the server login check before sending.
            if (!connect_to_existing_account)
            {
                facebook_request.url = string.Format("{0}/rest-auth/facebook/", this.base_url);
            }
            else
            {
                facebook_request.url = string.Format("{0}/rest-auth/facebook/connect/", this.base_url);
                facebook_request.require_auth = true;
            }


            facebook_request.string_data = facebook_information_string;
            facebook_request.request_method = "POST";

            RequestObject facebook_response = new RequestObject();

            try
            {
                // The response is parsed as FaceBookTokenResponseObject. Exceptions inside this
                // inner try are swallowed, and control continues to the SUCCESS check below with
                // whatever facebook_response holds.
                facebook_response = await this.MakeWebRequest<FaceBookTokenResponseObject>(facebook_request);

                FaceBookTokenResponseObject facebook_response_obj = new FaceBookTokenResponseObject();

                if (facebook_response.response_data_object is FaceBookTokenResponseObject)
                {
                    facebook_response_obj = facebook_response.response_data_object as FaceBookTokenResponseObject;

                    // Only the first entry of non_field_errors is matched against this phrase. A
                    // match shows a popup that explains the address already has an e-mail login,
                    // and returns null.
                    if (facebook_response_obj.non_field_errors != null && facebook_response_obj.non_field_errors[0].Contains("User is already registered with this e-mail"))
                    {
                        MainNavigation.Instance.OpenInfoPopUp("This e-mail address is taken. Maybe you already have an account...Maybe you are trying to login with Facebook but you signed up with an e-mail and password. Please login via your e-mail and password. If you need help, e-mail help@socialapp.example. In the future to connect your facebook account to your normal Pelrilin account go to ME - Connect Facebook ACCOUNT", false);
                        return null;
                    }

                    // A non-empty token builds a new UserLoginObject carrying only the username
                    // and token. That object becomes User.Instance.user's source and the return
                    // value.
                    if (!string.IsNullOrEmpty(facebook_response_obj.token))
                    {
                        UserLoginObject user_login_response_obj = new UserLoginObject();

                        // A new People.User is created and only username is copied over. Other
                        // user fields from the Facebook response are not carried into
                        // User.Instance.user.
                        user_login_response_obj.user = new People.User();
                        user_login_response_obj.user.username = facebook_response_obj.user.username;
                        user_login_response_obj.token = facebook_response_obj.token;

                        this.session_token = user_login_response_obj.token;

                        if (!string.IsNullOrEmpty(this.session_token))
                        {
                            User.Instance.user = user_login_response_obj.user;
                            return user_login_response_obj;
                        }

                        MainNavigation.Instance.OpenInfoPopUp("Facebook login error. Perhaps Sign Up/Login via E-mail Password", false);
                        return null;
                    }
                }
            }
            catch (System.Exception ex)
            {

            }

            // Reached when the typed response had no token or the inner block threw. It reads the
            // same response as a UserLoginObject. If response_data_object is not one, the as cast
            // gives null, reading token throws, and the outer catch returns null.
            if (facebook_response.request_status != null && facebook_response.request_status == "SUCCESS")
            {

                UserLoginObject user_login_response_obj = facebook_response.response_data_object as UserLoginObject;

                // As in UserLogin, the token overwrites session_token even when it is empty. Only
                // a non-empty one also sets User.Instance.user.
                this.session_token = user_login_response_obj.token;

                if (!string.IsNullOrEmpty(this.session_token))
                {
                    User.Instance.user = user_login_response_obj.user;
                    user_login_obj = user_login_response_obj;
                }
                else
                {
                    user_login_obj = user_login_response_obj;
                }
            }

        }
        catch (System.Exception e)
        {
            user_login_obj = null;
        }
        return user_login_obj;
    }

    /// <summary>
    /// Sends an app event record with the activity type, an optional note, the app serial and the
    /// platform's version string. The server reply is discarded, and app_activity_object is only
    /// ever assigned null, so callers get null whatever the server answers.
    /// </summary>
    public async Task<AppActivityObject> LogAppActivity(string activity_type, string note = null)
    {
        AppActivityObject app_activity_object = null;
        try
        {
            RequestObject app_activity_request = new RequestObject();

            // A 0.05-second WaitForSeconds is awaited before the record is built.
            await new WaitForSeconds(0.05f);

            AppActivityObject app_activity = new AppActivityObject();
            app_activity.activity_type = activity_type;
            app_activity.note = note;
            app_activity.app_serial = AppData.app_data.app_serial;
            // Only the iPhone player fills ios_app_version. Android and every other platform,
            // including the editor, report android_app_version.
            if (Application.platform == RuntimePlatform.Android)
            {
                app_activity.android_app_version = General.Instance.android_app_version;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer) // or IOS
            {
                app_activity.ios_app_version = General.Instance.ios_app_version;
            }
            else // default
            {
                app_activity.android_app_version = General.Instance.android_app_version;
            }
            string app_activity_string = JsonConvert.SerializeObject(app_activity);

            // The format string has no placeholder, so app_serial does not appear in the URL; it
            // travels only inside the JSON body.
            app_activity_request.url = string.Format(this.base_url + "/api/app_events/send_event", app_activity.app_serial);
            app_activity_request.string_data = app_activity_string;


            // Events sent before login go out without the login check in _MakeWebRequest. Once a
            // token exists, each event first costs one extra login-check request.
            if (string.IsNullOrEmpty(this.session_token))
            {
                app_activity_request.require_auth = false;
            }
            else
            {
                app_activity_request.require_auth = true;
            }


            // request_method is not set, so the RequestObject default method is used for this
            // request.
            RequestObject app_activity_confirmation = await this.MakeWebRequest(app_activity_request);
        }
        catch (System.Exception ex)
        {

        }

        return app_activity_object;
    }

    /// <summary>
    /// Posts the current platform's app version to the version-check endpoint, which needs no auth,
    /// so it works before login. It returns the parsed VersionCheckObject, or null on any other
    /// status, type or exception.
    /// </summary>
    public async Task<VersionCheckObject> CheckAppVersion()
    {
        VersionCheckObject version_check_object = default(VersionCheckObject);

        try
        {
            RequestObject version_check_request = new RequestObject();

            VersionObject version_object = new VersionObject();
            // Same platform rule as LogAppActivity: iPhone sends ios_app_version, and all other
            // platforms send android_app_version.
            if (Application.platform == RuntimePlatform.Android)
            {
                version_object.android_app_version = General.Instance.android_app_version;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer) // or IOS
            {
                version_object.ios_app_version = General.Instance.ios_app_version;
            }
            else // default
            {
                version_object.android_app_version = General.Instance.android_app_version;
            }
            string version_check_string = JsonConvert.SerializeObject(version_object);

            version_check_request.url = string.Format(this.base_url + "/api/appcheck/app_version_check/");
            version_check_request.string_data = version_check_string;
            version_check_request.require_auth = false;


            RequestObject version_check_confirmation = await this.MakeWebRequest<VersionCheckObject>(version_check_request);

            // A null confirmation (offline) throws on this read, and the catch returns null. The
            // result is set only when the status is "SUCCESS" and the parsed object has the
            // expected type.
            if (version_check_confirmation.request_status == "SUCCESS")
            {
                if (version_check_confirmation.response_data_object is VersionCheckObject)
                {
                    version_check_object = version_check_confirmation.response_data_object as VersionCheckObject;
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return version_check_object;
    }

    /// <summary>
    /// Fetches one user's profile by username. It blocks until a session token exists, then sends
    /// an authenticated GET. It returns the People.User on "SUCCESS", or null otherwise.
    /// </summary>
    public async Task<People.User> GetUser(string username)
    {
        People.User user = default(People.User);
        try
        {
            // One WaitForSeconds instance is reused for every pass of the loop. There is no
            // timeout: with no login, this task stays pending and checks once per second
            // indefinitely.
            WaitForSeconds wait_for_token = new WaitForSeconds(1f);
            while (string.IsNullOrEmpty(this.session_token))
            {
                await wait_for_token;
            }

            RequestObject user_request = new RequestObject();
            // username is inserted as-is into the path; for example "alice" gives base_url +
            // "/api/accounts/users/alice/".
            user_request.url = string.Format(this.base_url + "/api/accounts/users/{0}/", username);
            user_request.request_method = "GET";
            user_request.require_auth = true;
            RequestObject requested_user = await this.MakeWebRequest<People.User>(user_request);

            if (requested_user.request_status == "SUCCESS")
            {
                // A "SUCCESS" reply whose body did not parse into People.User yields null rather
                // than a partly filled object.
                if (requested_user.response_data_object is People.User)
                {
                    user = requested_user.response_data_object as People.User;
                }
                else
                {
                    user = null;
                }
            }
        }
        catch (System.Exception ex)
        {
            user = null;
        }

        return user;
    }


    /// <summary>
    /// Fetches the notification page for the logged-in user, waiting first for session_token in the
    /// same one-second polling loop as GetUser.
    /// </summary>
    public async Task<UserNotificationPageObject> GetUserNotificationPage()
    {
        UserNotificationPageObject notification_page_obj = default(UserNotificationPageObject);
        try
        {
            WaitForSeconds wait_for_token = new WaitForSeconds(1f);
            while (string.IsNullOrEmpty(this.session_token))
            {
                await wait_for_token;
            }

            RequestObject notification_page_request = new RequestObject();
            // User.Instance.user must already be set, as UserLogin does on a non-empty token. A
            // null user throws here, and the method returns null.
            string username = User.Instance.user.username;
            notification_page_request.url = string.Format(this.base_url + "/api/accounts/users/{0}/get_notification_page/", username);
            notification_page_request.request_method = "GET";
            notification_page_request.require_auth = true;
            RequestObject notification_page = await this.MakeWebRequest<UserNotificationPageObject>(notification_page_request);

            if (notification_page.request_status == "SUCCESS")
            {
                if (notification_page.response_data_object is UserNotificationPageObject)
                {
                    notification_page_obj = notification_page.response_data_object as UserNotificationPageObject;
                }
                else
                {
                    notification_page_obj = null;
                }
            }
        }
        catch (System.Exception ex)
        {
            notification_page_obj = null;
        }

        return notification_page_obj;
    }

    /// <summary>
    /// Posts a subscription record with auth required. The value returned is the request built
    /// here, not registration_response, so the server's reply is not passed back through this
    /// result.
    /// </summary>
    public async Task<RequestObject> RegisterAtomSubscription(SubscriptionObjectData subscription_object)
    {
        RequestObject registration_request = new RequestObject();
        try
        {
            string subscription_object_json = JsonConvert.SerializeObject(subscription_object);

            registration_request.url = string.Format(this.base_url + "/api/products/subscription_create/");
            registration_request.string_data = subscription_object_json;
            registration_request.require_auth = true;

            RequestObject registration_response = await this.MakeWebRequest(registration_request);
        }
        catch (System.Exception ex)
        {

        }

        return registration_request;
    }

    /// <summary>
    /// Creates a post: the post data goes as the JSON body, and its image and video paths go into
    /// request_object.files. On "SUCCESS", the server's copy of the post is handed to PostCreate so
    /// it appears in the session. The request object built here is returned.
    /// </summary>
    public async Task<RequestObject> SendPostToServer(PostObjectData post_object)
    {
        RequestObject post_object_req = new RequestObject();
        try
        {
            string post_object_json = JsonConvert.SerializeObject(post_object);

            post_object_req.url = string.Format(this.base_url + "/api/posts/post_create/");
            post_object_req.string_data = post_object_json;
            post_object_req.require_auth = true;

            // Files must be attached before the request is sent, because MakeWebRequest reads the
            // finished RequestObject. Both extractors iterate the post's file lists, so a null
            // image_files or video_files throws and the catch skips the upload.
            RestAPI.ExtractPostImagesToRequestObject(post_object, post_object_req);
            RestAPI.ExtractPostVideosToRequestObject(post_object, post_object_req);

            RequestObject post_confirmation = await this.MakeWebRequest<PostObjectData>(post_object_req);

            if (post_confirmation.request_status == "SUCCESS")
            {
                // The created post is placed with the "PostFromUserSession_" prefix in AR view
                // mode. This awaits the creation, so the returned task completes only after the
                // post object exists.
                await PostCreate.Instance.CreatePostsFromServer(post_confirmation.response_data_object as PostObjectData, "PostFromUserSession_", General.ViewMode.ArMode);
            }
        }
        catch (System.Exception ex)
        {
        }
        return post_object_req;
    }

    /// <summary>
    /// Deletes a post by its object_slug, for example slug "abc" gives ".../post_abc/delete/". The
    /// UI callback runs only when Sender's exact runtime type is PostObject. A null Sender, which
    /// is the default, makes GetType throw after the server call, so the delete is still sent but
    /// no callback fires.
    /// </summary>
    public async Task<RequestObject> DeletePost(PostObject post_object, System.Object Sender = null)
    {
        RequestObject post_object_req = new RequestObject();
        try
        {
            post_object_req.url = string.Format(this.base_url + "/api/posts/post/post_{0}/delete/", post_object.object_slug);
            post_object_req.string_data = string.Empty;
            post_object_req.require_auth = true;

            RequestObject post_delete_confirmation = await this.MakeWebRequest(post_object_req);

            if (post_delete_confirmation.request_status == "SUCCESS")
            {
                string delete_posts_from_server_message = post_delete_confirmation.response_data_json;
                // Success is decided by substring matches on the raw JSON text, not by parsed
                // fields. A reply containing "deleted ", "already deleted" or "not found" is
                // treated as removed.
                if (delete_posts_from_server_message.Contains("deleted ") || delete_posts_from_server_message.Contains("already deleted") || delete_posts_from_server_message.Contains("not found"))
                {
                    // The check is an exact type match, so a subclass of PostObject does not
                    // receive the callback.
                    if (Sender.GetType() == typeof(PostObjects.PostObject))
                    {
                        PostObjects.PostObject post_obj = Sender as PostObjects.PostObject;
                        post_obj.DeletePostClickedCallback(false);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
        }
        return post_object_req;
    }

    /// <summary>
    /// Uploads a new profile picture for the logged-in user and returns the server's People.User.
    /// Both status branches take the same cast, so a reply that does not parse as People.User gives
    /// null. An exception, including a null reply when offline, also gives null.
    /// </summary>
    public async Task<People.User> UserUpdateProfilePic(UserObjects.ProfilePicObject pic_object)
    {
        People.User user_object = new People.User();

        try
        {
            string pic_object_json = JsonConvert.SerializeObject(pic_object);

            RequestObject user_pic_req = new RequestObject();

            user_pic_req.url = string.Format(this.base_url + "/api/accounts/users/{0}/update_profile_pic/", UserObjects.User.Instance.user.username);
            user_pic_req.string_data = pic_object_json;
            user_pic_req.require_auth = true;

            // The single image path is wrapped in a list for the shared extractor, which stores it
            // under the "userimage" field.
            List<string> image_paths = new List<string>();
            image_paths.Add(pic_object.image);
            RestAPI.ExtractImagesToRequestObject(image_paths, user_pic_req);


            RequestObject user_response = await this.MakeWebRequest<People.User>(user_pic_req);

            if (user_response.request_status == "SUCCESS")
            {
                user_object = user_response.response_data_object as People.User;
            }
            else
            {
                user_object = user_response.response_data_object as People.User;
            }
        }
        catch (System.Exception ex)
        {
            user_object = null;
        }

        return user_object;
    }

    /// <summary>
    /// Builds the multipart file map for generic images: the outer key is the form field and the
    /// inner key is a generated file name. For one path "/tmp/me.png" the result is
    /// files["userimage"]["images01.png"] = "/tmp/me.png". An empty list leaves files untouched.
    /// </summary>
    private static void ExtractImagesToRequestObject(List<string> image_files, RequestObject request_object)
    {
        int image_count = 0;
        foreach (var image_file in image_files)
        {
            // The outer dictionary is created lazily, so a request without files keeps files as
            // whatever it was before.
            if (request_object.files == null)
            {
                request_object.files = new Dictionary<string, Dictionary<string, string>>();
            }
            request_object.files["userimage"] = new Dictionary<string, string>();
            image_count++;
            // "D2" pads the counter to at least two digits: 1 gives "01", 12 gives "12", 100 gives
            // "100". Path.GetExtension keeps the leading dot, and a path with no extension gives
            // an empty suffix.
            request_object.files["userimage"]["images" + image_count.ToString("D2") + Path.GetExtension(image_file)] = image_file;
        }
    }

    /// <summary>
    /// Adds every post image under the "post_images" field with numbered names. For a.jpg and b.png
    /// the inner map becomes {"post_images01.jpg": "a.jpg", "post_images02.png": "b.png"}.
    /// </summary>
    private static void ExtractPostImagesToRequestObject(PostObjectData post_object, RequestObject request_object)
    {
        int image_count = 0;
        foreach (var image_file in post_object.image_files)
        {
            if (request_object.files == null)
            {
                request_object.files = new Dictionary<string, Dictionary<string, string>>();
            }
            // TryAdd keeps an existing inner dictionary, so names from earlier iterations
            // accumulate instead of being replaced.
            request_object.files.TryAdd("post_images", new Dictionary<string, string>());
            image_count++;
            request_object.files["post_images"]["post_images" + image_count.ToString("D2") + Path.GetExtension(image_file)] = image_file;
        }
    }

    /// <summary>
    /// Same numbering scheme as the image extractor, under the "post_videos" field. For example,
    /// one clip "v.mp4" gives "post_videos01.mp4". It runs after the image extractor, so both
    /// fields can share one files map.
    /// </summary>
    private static void ExtractPostVideosToRequestObject(PostObjectData post_object, RequestObject request_object)
    {
        int video_count = 0;
        foreach (var video_file in post_object.video_files)
        {
            if (request_object.files == null)
            {
                request_object.files = new Dictionary<string, Dictionary<string, string>>();
            }
            request_object.files.TryAdd("post_videos", new Dictionary<string, string>());
            video_count++;
            request_object.files["post_videos"]["post_videos" + video_count.ToString("D2") + Path.GetExtension(video_file)] = video_file;
        }

        // The upload notice appears only when at least one video was attached. The popup task is
        // not awaited, and WrapErrors is applied to it.
        if (video_count > 0)
        {
            try
            {
                MainNavigation.Instance.OpenInfoPopUpAsync("uploading media. Post should appear soon.", false, 3f, MainNavigation.InfoPopUpPriority.Normal).WrapErrors();
            }
            catch (System.Exception ex)
            {

            }
        }


    }

    /// <summary>
    /// Loads a page of posts in one of two modes. With from_user false it asks for posts near the
    /// device's GPS position and hands them to PostCreate to be placed. With from_user true it
    /// lists the logged-in user's own posts, following next or previous page URLs when given. On
    /// failure it returns the cached post_list_search_data field.
    /// </summary>
    public async Task<PostListSearchData> GetPosts(bool from_user = false, string next = null, string previous = null)
    {
        PostListSearchData post_list_search_data = default(PostListSearchData);
        try
        {
            RequestObject post_request = new RequestObject();

            if (!from_user)
            {
                // Coordinates are written with eight decimals, for example longitude 12.5 becomes
                // "12.50000000", and both are appended as user_lon and user_lat query parameters.
                string user_longitude = GPS.Instance.longitude.ToString("0.00000000");
                string user_latitude = GPS.Instance.latitude.ToString("0.00000000");
                post_request.url = this.base_url + "/api/posts/post_list/?user_lon=" + user_longitude + "&user_lat=" + user_latitude;
            }
            else
            {
                // Paging URLs apply only in the from_user mode. next wins over previous, and the
                // server-supplied URL is used whole, without base_url. next and previous are
                // ignored for nearby posts.
                if (next != null)
                {
                    post_request.url = next;
                }
                else if (previous != null)
                {
                    post_request.url = previous;
                }
                else
                {
                    post_request.url = string.Format(this.base_url + "/api/accounts/users/{0}/posts/post_list/", User.Instance.user.username);
                }
            }

            post_request.request_method = "GET";

            post_request.require_auth = true;

            RequestObject posts = await this.MakeWebRequest<PostListSearchData>(post_request);


            if (posts.request_status == "SUCCESS")
            {
                // Only the nearby mode spawns posts through CreatePostsFromServer, and it finishes
                // that before returning. The user's own list is returned to the caller unchanged.
                if (!from_user)
                {
                    await PostCreate.Instance.CreatePostsFromServer(posts.response_data_object as PostListSearchData);
                    post_list_search_data = posts.response_data_object as PostListSearchData;
                }
                else
                {
                    post_list_search_data = posts.response_data_object as PostListSearchData;
                }
            }
            else
            {
                // A non-"SUCCESS" status or an exception returns the last list stored on the
                // component rather than null.
                post_list_search_data = this.post_list_search_data;
            }
        }
        catch (System.Exception ex)
        {
            post_list_search_data = this.post_list_search_data;
        }

        return post_list_search_data;
    }

    /// <summary>
    /// Returns its input with "yup" in front; "abc" gives "yupabc".
    /// </summary>
    public string TestTask(string testin)
    {
        return "yup" + testin;
    }

    /// <summary>
    /// Posts a comment on a post, or a reply when comment_to_reply_to is given, and refreshes the
    /// post's comments on success. The request object built here is returned.
    /// </summary>
    public async Task<RequestObject> CreatePostComment(PostObject post_object, CreateCommentObjectData comment_object, CommentObject comment_to_reply_to = null)
    {
        RequestObject post_comment_request = new RequestObject();
        try
        {
            string comment_object_json = JsonConvert.SerializeObject(comment_object);

            // A reply uses both slugs; post "p1" and comment "c9" give
            // ".../post_p1/comment/comment_c9/create_comment/". Without a parent comment, the
            // top-level endpoint is used.
            if (comment_to_reply_to != null)
            {
                post_comment_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/comment/comment_{1}/create_comment/", post_object.object_slug, comment_to_reply_to.comment_slug);
            }
            else
            {
                post_comment_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/create_comment/", post_object.object_slug);
            }
            post_comment_request.string_data = comment_object_json;
            post_comment_request.require_auth = true;

            RequestObject post_comment_confirmation = await this.MakeWebRequest(post_comment_request);

            if (post_comment_confirmation.request_status == "SUCCESS")
            {

                // The comment list refresh starts 1.5 seconds after the confirmation arrives, and
                // runs as a coroutine on this component.
                await new WaitForSeconds(1.5f);

                this.StartCoroutine(WVSocial.Instance.RefreshPostComments(post_object));
            }
        }
        catch (System.Exception ex)
        {

        }

        return post_comment_request;
    }
    /// <summary>
    /// Sends a like for the post. On "SUCCESS" it toggles the like state on post_object itself, not
    /// on a Sender, and it reads no reply text.
    /// </summary>
    public async Task<RequestObject> CreatePostLike(PostObject post_object)
    {

        RequestObject post_like_request = new RequestObject();
        try
        {
            post_like_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/create_like/", post_object.object_slug);
            post_like_request.string_data = string.Empty;
            post_like_request.require_auth = true;

            RequestObject post_like_confirmation = await this.MakeWebRequest(post_like_request);

            if (post_like_confirmation.request_status == "SUCCESS")
            {
                post_object.LikePostToggleClickedCallback();
            }
        }
        catch (System.Exception ex)
        {

        }

        return post_like_request;
    }
    /// <summary>
    /// Follows a post. The follow toggle is set on only when the reply text contains "now
    /// following" or "already following" and Sender's exact type is PostObject. A null Sender
    /// throws after the request and is swallowed.
    /// </summary>
    public async Task<RequestObject> CreatePostFollow(PostObject post_object, System.Object Sender = null)
    {

        RequestObject post_follow_request = new RequestObject();
        try
        {
            post_follow_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/follow/", post_object.object_slug);
            post_follow_request.string_data = string.Empty;
            post_follow_request.require_auth = true;

            RequestObject post_follow_confirmation = await this.MakeWebRequest(post_follow_request);

            if (post_follow_confirmation.request_status == "SUCCESS")
            {
                if ((post_follow_confirmation.response_data_json.Contains("now following")) || post_follow_confirmation.response_data_json.Contains("already following"))
                {
                    bool is_selected = true;
                    if (Sender.GetType() == typeof(PostObjects.PostObject))
                    {
                        PostObjects.PostObject post_object_o = Sender as PostObjects.PostObject;
                        post_object_o.FollowPostToggleClickedCallback(is_selected);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return post_follow_request;
    }

    /// <summary>
    /// Unfollows a post and sets the follow toggle off when the reply contains one of the unfollow
    /// phrases. As with the follow call, Sender must be exactly a PostObject for the callback to
    /// run.
    /// </summary>
    public async Task<RequestObject> PostUnFollow(PostObject post_object, System.Object Sender = null)
    {

        RequestObject post_follow_request = new RequestObject();
        try
        {
            post_follow_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/unfollow/", post_object.object_slug);
            post_follow_request.string_data = string.Empty;
            post_follow_request.require_auth = true;

            RequestObject post_follow_confirmation = await this.MakeWebRequest(post_follow_request);

            if (post_follow_confirmation.request_status == "SUCCESS")
            {
                if ((post_follow_confirmation.response_data_json.Contains("not following")) || post_follow_confirmation.response_data_json.Contains("already not following") || post_follow_confirmation.response_data_json.Contains("unfollowed"))
                {
                    bool is_selected = false;
                    if (Sender.GetType() == typeof(PostObjects.PostObject))
                    {
                        PostObjects.PostObject post_object_o = Sender as PostObjects.PostObject;
                        post_object_o.FollowPostToggleClickedCallback(is_selected);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return post_follow_request;
    }

    /// <summary>
    /// Follows a user. On a "now following" or "already following" reply it sets the follow toggle
    /// on the sending UI element. The exact runtime type of Sender picks the callback:
    /// CommentObject, FollowerObject, LikedByObject or PostObject. Any other type gets no callback,
    /// and a null Sender throws into the catch.
    /// </summary>
    public async Task<RequestObject> CreateUserFollow(People.User user_object, System.Object Sender = null)
    {

        RequestObject user_follow_request = new RequestObject();
        try
        {
            // The username goes into the path as-is, for example "bob" gives
            // ".../users/bob/follow/".
            user_follow_request.url = string.Format(this.base_url + "/api/accounts/users/{0}/follow/", user_object.username);
            user_follow_request.string_data = string.Empty;
            user_follow_request.require_auth = true;

            RequestObject user_follow_confirmation = await this.MakeWebRequest(user_follow_request);

            if (user_follow_confirmation.request_status == "SUCCESS")
            {
                if ((user_follow_confirmation.response_data_json.Contains("now following")) || user_follow_confirmation.response_data_json.Contains("already following"))
                {
                    bool is_selected = true;
                    if (Sender.GetType() == typeof(CommentObject))
                    {
                        CommentObject comment_object = Sender as CommentObject;
                        comment_object.FollowUserToggleClickedCallback(is_selected);
                    }
                    else if (Sender.GetType() == typeof(FollowerObject))
                    {
                        FollowerObject follower_object = Sender as FollowerObject;
                        follower_object.FollowUserToggleClickedCallback(is_selected);
                    }
                    else if (Sender.GetType() == typeof(LikedByObject))
                    {
                        LikedByObject liked_by_object = Sender as LikedByObject;
                        liked_by_object.FollowUserToggleClickedCallback(is_selected);
                    }
                    else if (Sender.GetType() == typeof(PostObjects.PostObject))
                    {
                        PostObjects.PostObject post_object = Sender as PostObjects.PostObject;
                        post_object.FollowUserToggleClickedCallback(is_selected);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return user_follow_request;
    }

    /// <summary>
    /// Unfollows a user. Unlike CreateUserFollow, any "SUCCESS" reply switches the toggle off
    /// without inspecting the reply text. The same four exact Sender types are dispatched.
    /// </summary>
    public async Task<RequestObject> UserUnFollow(People.User user_object, System.Object Sender = null)
    {

        RequestObject user_follow_request = new RequestObject();
        try
        {
            user_follow_request.url = string.Format(this.base_url + "/api/accounts/users/{0}/unfollow/", user_object.username);
            user_follow_request.string_data = string.Empty;
            user_follow_request.require_auth = true;

            RequestObject user_follow_confirmation = await this.MakeWebRequest(user_follow_request);

            if (user_follow_confirmation.request_status == "SUCCESS")
            {
                bool is_selected = false;
                if (Sender.GetType() == typeof(CommentObject))
                {
                    CommentObject comment_object = Sender as CommentObject;
                    comment_object.FollowUserToggleClickedCallback(is_selected);
                }
                else if (Sender.GetType() == typeof(FollowerObject))
                {
                    FollowerObject follower_object = Sender as FollowerObject;
                    follower_object.FollowUserToggleClickedCallback(is_selected);
                }
                else if (Sender.GetType() == typeof(LikedByObject))
                {
                    LikedByObject liked_by_object = Sender as LikedByObject;
                    liked_by_object.FollowUserToggleClickedCallback(is_selected);
                }
                else if (Sender.GetType() == typeof(PostObjects.PostObject))
                {
                    PostObjects.PostObject post_object = Sender as PostObjects.PostObject;
                    post_object.FollowUserToggleClickedCallback(is_selected);
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return user_follow_request;
    }


    /// <summary>
    /// Blocks a user. The block toggle on the sender is set on only when the reply contains "now
    /// blocking" or "already blocking". Dispatch uses the same four exact Sender types as the
    /// follow calls.
    /// </summary>
    public async Task<RequestObject> CreateUserBlock(People.User user_object, System.Object Sender = null)
    {

        RequestObject user_block_request = new RequestObject();
        try
        {
            user_block_request.url = string.Format(this.base_url + "/api/accounts/users/{0}/block/", user_object.username);
            user_block_request.string_data = string.Empty;
            user_block_request.require_auth = true;

            RequestObject user_block_confirmation = await this.MakeWebRequest(user_block_request);

            if (user_block_confirmation.request_status == "SUCCESS")
            {
                if ((user_block_confirmation.response_data_json.Contains("now blocking")) || user_block_confirmation.response_data_json.Contains("already blocking"))
                {
                    bool is_selected = true;
                    if (Sender.GetType() == typeof(CommentObject))
                    {
                        CommentObject comment_object = Sender as CommentObject;
                        comment_object.BlockUserToggleClickedCallback(is_selected);
                    }
                    else if (Sender.GetType() == typeof(FollowerObject))
                    {
                        FollowerObject follower_object = Sender as FollowerObject;
                        follower_object.BlockUserToggleClickedCallback(is_selected);
                    }
                    else if (Sender.GetType() == typeof(LikedByObject))
                    {
                        LikedByObject liked_by_object = Sender as LikedByObject;
                        liked_by_object.BlockUserToggleClickedCallback(is_selected);
                    }
                    else if (Sender.GetType() == typeof(PostObjects.PostObject))
                    {
                        PostObjects.PostObject post_object = Sender as PostObjects.PostObject;
                        post_object.BlockUserToggleClickedCallback(is_selected);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return user_block_request;
    }

    /// <summary>
    /// Unblocks a user. Any "SUCCESS" reply turns the block toggle off on the matching sender type,
    /// with no check of the reply text.
    /// </summary>
    public async Task<RequestObject> UserUnBlock(People.User user_object, System.Object Sender = null)
    {

        RequestObject user_block_request = new RequestObject();
        try
        {
            user_block_request.url = string.Format(this.base_url + "/api/accounts/users/{0}/unblock/", user_object.username);
            user_block_request.string_data = string.Empty;
            user_block_request.require_auth = true;

            RequestObject user_block_confirmation = await this.MakeWebRequest(user_block_request);

            if (user_block_confirmation.request_status == "SUCCESS")
            {
                bool is_selected = false;
                if (Sender.GetType() == typeof(CommentObject))
                {
                    CommentObject comment_object = Sender as CommentObject;
                    comment_object.BlockUserToggleClickedCallback(is_selected);
                }
                else if (Sender.GetType() == typeof(FollowerObject))
                {
                    FollowerObject follower_object = Sender as FollowerObject;
                    follower_object.BlockUserToggleClickedCallback(is_selected);
                }
                else if (Sender.GetType() == typeof(LikedByObject))
                {
                    LikedByObject liked_by_object = Sender as LikedByObject;
                    liked_by_object.BlockUserToggleClickedCallback(is_selected);
                }
                else if (Sender.GetType() == typeof(PostObjects.PostObject))
                {
                    PostObjects.PostObject post_object = Sender as PostObjects.PostObject;
                    post_object.BlockUserToggleClickedCallback(is_selected);
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return user_block_request;
    }
    /// <summary>
    /// Flags a user. The flag toggle turns on only for a reply containing "now flagging" or
    /// "already flagging", and only on a sender whose exact type is one of the four UI types.
    /// </summary>
    public async Task<RequestObject> CreateUserFlag(People.User user_object, System.Object Sender = null)
    {

        RequestObject user_flag_request = new RequestObject();
        try
        {
            user_flag_request.url = string.Format(this.base_url + "/api/accounts/users/{0}/flag/", user_object.username);
            user_flag_request.string_data = string.Empty;
            user_flag_request.require_auth = true;

            RequestObject user_flag_confirmation = await this.MakeWebRequest(user_flag_request);

            if (user_flag_confirmation.request_status == "SUCCESS")
            {
                if ((user_flag_confirmation.response_data_json.Contains("now flagging")) || user_flag_confirmation.response_data_json.Contains("already flagging"))
                {
                    bool is_selected = true;
                    if (Sender.GetType() == typeof(CommentObject))
                    {
                        CommentObject comment_object = Sender as CommentObject;
                        comment_object.FlagUserToggleClickedCallback(is_selected);
                    }
                    else if (Sender.GetType() == typeof(FollowerObject))
                    {
                        FollowerObject follower_object = Sender as FollowerObject;
                        follower_object.FlagUserToggleClickedCallback(is_selected);
                    }
                    else if (Sender.GetType() == typeof(LikedByObject))
                    {
                        LikedByObject liked_by_object = Sender as LikedByObject;
                        liked_by_object.FlagUserToggleClickedCallback(is_selected);
                    }
                    else if (Sender.GetType() == typeof(PostObjects.PostObject))
                    {
                        PostObjects.PostObject post_object = Sender as PostObjects.PostObject;
                        post_object.FlagUserToggleClickedCallback(is_selected);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return user_flag_request;
    }

    /// <summary>
    /// Unflags a user. Any "SUCCESS" reply turns the flag toggle off on the sender, without reading
    /// the reply text.
    /// </summary>
    public async Task<RequestObject> UserUnFlag(People.User user_object, System.Object Sender = null)
    {

        RequestObject user_flag_request = new RequestObject();
        try
        {
            user_flag_request.url = string.Format(this.base_url + "/api/accounts/users/{0}/unflag/", user_object.username);
            user_flag_request.string_data = string.Empty;
            user_flag_request.require_auth = true;

            RequestObject user_flag_confirmation = await this.MakeWebRequest(user_flag_request);

            if (user_flag_confirmation.request_status == "SUCCESS")
            {
                bool is_selected = false;
                if (Sender.GetType() == typeof(CommentObject))
                {
                    CommentObject comment_object = Sender as CommentObject;
                    comment_object.FlagUserToggleClickedCallback(is_selected);
                }
                else if (Sender.GetType() == typeof(FollowerObject))
                {
                    FollowerObject follower_object = Sender as FollowerObject;
                    follower_object.FlagUserToggleClickedCallback(is_selected);
                }
                else if (Sender.GetType() == typeof(LikedByObject))
                {
                    LikedByObject liked_by_object = Sender as LikedByObject;
                    liked_by_object.FlagUserToggleClickedCallback(is_selected);
                }
                else if (Sender.GetType() == typeof(PostObjects.PostObject))
                {
                    PostObjects.PostObject post_object = Sender as PostObjects.PostObject;
                    post_object.FlagUserToggleClickedCallback(is_selected);
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return user_flag_request;
    }

    /// <summary>
    /// Flags a post by slug. The post's flag toggle turns on only on a "now flagging" or "already
    /// flagging" reply, and only when Sender is exactly a PostObject.
    /// </summary>
    public async Task<RequestObject> CreatePostFlag(PostObject post_object, System.Object Sender = null)
    {

        RequestObject post_flag_request = new RequestObject();
        try
        {
            post_flag_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/flag/", post_object.object_slug);
            post_flag_request.string_data = string.Empty;
            post_flag_request.require_auth = true;

            RequestObject post_flag_confirmation = await this.MakeWebRequest(post_flag_request);

            if (post_flag_confirmation.request_status == "SUCCESS")
            {
                if ((post_flag_confirmation.response_data_json.Contains("now flagging")) || post_flag_confirmation.response_data_json.Contains("already flagging"))
                {
                    bool is_selected = true;
                    if (Sender.GetType() == typeof(PostObjects.PostObject))
                    {
                        PostObjects.PostObject post_object_o = Sender as PostObjects.PostObject;
                        post_object_o.FlagPostToggleClickedCallback(is_selected);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return post_flag_request;
    }

    /// <summary>
    /// Unflags a post. Any "SUCCESS" reply turns the flag toggle off on a PostObject sender.
    /// </summary>
    public async Task<RequestObject> PostUnFlag(PostObject post_object, System.Object Sender = null)
    {

        RequestObject post_flag_request = new RequestObject();
        try
        {
            post_flag_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/unflag/", post_object.object_slug);
            post_flag_request.string_data = string.Empty;
            post_flag_request.require_auth = true;

            RequestObject post_flag_confirmation = await this.MakeWebRequest(post_flag_request);

            if (post_flag_confirmation.request_status == "SUCCESS")
            {
                if (Sender.GetType() == typeof(PostObjects.PostObject))
                {
                    bool is_selected = false;
                    PostObjects.PostObject post_object_o = Sender as PostObjects.PostObject;
                    post_object_o.FlagPostToggleClickedCallback(is_selected);
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return post_flag_request;
    }
    /// <summary>
    /// Blocks a post by slug. It needs a "now blocking" or "already blocking" reply and an exact
    /// PostObject Sender before the block toggle turns on.
    /// </summary>
    public async Task<RequestObject> CreatePostBlock(PostObject post_object, System.Object Sender = null)
    {

        RequestObject post_block_request = new RequestObject();
        try
        {
            post_block_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/block/", post_object.object_slug);
            post_block_request.string_data = string.Empty;
            post_block_request.require_auth = true;

            RequestObject post_block_confirmation = await this.MakeWebRequest(post_block_request);

            if (post_block_confirmation.request_status == "SUCCESS")
            {
                if ((post_block_confirmation.response_data_json.Contains("now blocking")) || post_block_confirmation.response_data_json.Contains("already blocking"))
                {
                    bool is_selected = true;
                    if (Sender.GetType() == typeof(PostObjects.PostObject))
                    {
                        PostObjects.PostObject post_object_o = Sender as PostObjects.PostObject;
                        post_object_o.BlockPostToggleClickedCallback(is_selected);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return post_block_request;
    }

    /// <summary>
    /// Unblocks a post. The block toggle turns off on any "SUCCESS" reply when Sender is exactly a
    /// PostObject.
    /// </summary>
    public async Task<RequestObject> PostUnBlock(PostObject post_object, System.Object Sender = null)
    {

        RequestObject post_block_request = new RequestObject();
        try
        {
            post_block_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/unblock/", post_object.object_slug);
            post_block_request.string_data = string.Empty;
            post_block_request.require_auth = true;

            RequestObject post_block_confirmation = await this.MakeWebRequest(post_block_request);

            if (post_block_confirmation.request_status == "SUCCESS")
            {
                if (Sender.GetType() == typeof(PostObjects.PostObject))
                {
                    bool is_selected = false;
                    PostObjects.PostObject post_object_o = Sender as PostObjects.PostObject;
                    post_object_o.BlockPostToggleClickedCallback(is_selected);
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return post_block_request;
    }
    /// <summary>
    /// Blocks a single comment, addressed by both the post slug and the comment slug. Only an exact
    /// CommentObject sender has its block toggle set, and only after a "now blocking" or "already
    /// blocking" reply.
    /// </summary>
    public async Task<RequestObject> CreateCommentBlock(PostObject post_object, CommentObject comment_to_block, System.Object Sender = null)
    {

        RequestObject comment_block_request = new RequestObject();
        try
        {
            comment_block_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/comment/comment_{1}/block/", post_object.object_slug, comment_to_block.comment_slug);
            comment_block_request.string_data = string.Empty;
            comment_block_request.require_auth = true;

            RequestObject comment_block_confirmation = await this.MakeWebRequest(comment_block_request);

            if (comment_block_confirmation.request_status == "SUCCESS")
            {
                if ((comment_block_confirmation.response_data_json.Contains("now blocking")) || comment_block_confirmation.response_data_json.Contains("already blocking"))
                {
                    bool is_selected = true;
                    if (Sender.GetType() == typeof(CommentObject))
                    {
                        CommentObject comment_object = Sender as CommentObject;
                        comment_object.BlockCommentToggleClickedCallback(is_selected);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return comment_block_request;
    }

    /// <summary>
    /// Unblocks a comment. Any "SUCCESS" reply turns the comment's block toggle off when Sender is
    /// exactly a CommentObject.
    /// </summary>
    public async Task<RequestObject> CommentUnBlock(PostObject post_object, CommentObject comment_to_unblock, System.Object Sender = null)
    {

        RequestObject comment_block_request = new RequestObject();
        try
        {
            comment_block_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/comment/comment_{1}/unblock/", post_object.object_slug, comment_to_unblock.comment_slug);
            comment_block_request.string_data = string.Empty;
            comment_block_request.require_auth = true;

            RequestObject comment_block_confirmation = await this.MakeWebRequest(comment_block_request);

            if (comment_block_confirmation.request_status == "SUCCESS")
            {
                if (Sender.GetType() == typeof(CommentObject))
                {
                    bool is_selected = false;
                    CommentObject comment_object = Sender as CommentObject;
                    comment_object.BlockCommentToggleClickedCallback(is_selected);
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return comment_block_request;
    }
    /// <summary>
    /// Flags a comment. The flag toggle turns on only for a "now flagging" or "already flagging"
    /// reply, on an exact CommentObject sender.
    /// </summary>
    public async Task<RequestObject> CreateCommentFlag(PostObject post_object, CommentObject comment_to_flag, System.Object Sender = null)
    {

        RequestObject comment_flag_request = new RequestObject();
        try
        {
            comment_flag_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/comment/comment_{1}/flag/", post_object.object_slug, comment_to_flag.comment_slug);
            comment_flag_request.string_data = string.Empty;
            comment_flag_request.require_auth = true;

            RequestObject comment_flag_confirmation = await this.MakeWebRequest(comment_flag_request);

            if (comment_flag_confirmation.request_status == "SUCCESS")
            {
                if ((comment_flag_confirmation.response_data_json.Contains("now flagging")) || comment_flag_confirmation.response_data_json.Contains("already flagging"))
                {
                    bool is_selected = true;
                    if (Sender.GetType() == typeof(CommentObject))
                    {
                        CommentObject comment_object = Sender as CommentObject;
                        comment_object.FlagCommentToggleClickedCallback(is_selected);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return comment_flag_request;
    }

    /// <summary>
    /// Unflags a comment. The toggle turns off on any "SUCCESS" reply for an exact CommentObject
    /// sender.
    /// </summary>
    public async Task<RequestObject> CommentUnFlag(PostObject post_object, CommentObject comment_to_unflag, System.Object Sender = null)
    {

        RequestObject comment_flag_request = new RequestObject();
        try
        {
            comment_flag_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/comment/comment_{1}/unflag/", post_object.object_slug, comment_to_unflag.comment_slug);
            comment_flag_request.string_data = string.Empty;
            comment_flag_request.require_auth = true;

            RequestObject comment_flag_confirmation = await this.MakeWebRequest(comment_flag_request);

            if (comment_flag_confirmation.request_status == "SUCCESS")
            {
                if (Sender.GetType() == typeof(CommentObject))
                {
                    bool is_selected = false;
                    CommentObject comment_object = Sender as CommentObject;
                    comment_object.FlagCommentToggleClickedCallback(is_selected);
                }
            }
        }
        catch (System.Exception ex)
        {

        }

        return comment_flag_request;
    }

    /// <summary>
    /// Likes a comment. On "SUCCESS" the like toggle on comment_to_like itself flips, with no
    /// Sender and no text check.
    /// </summary>
    public async Task<RequestObject> CreateCommentLike(PostObject post_object, CommentObject comment_to_like)
    {

        RequestObject post_comment_like_request = new RequestObject();
        try
        {
            post_comment_like_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/comment/comment_{1}/create_like/", post_object.object_slug, comment_to_like.comment_slug);
            post_comment_like_request.string_data = string.Empty;
            post_comment_like_request.require_auth = true;

            RequestObject comment_like_confirmation = await this.MakeWebRequest(post_comment_like_request);

            if (comment_like_confirmation.request_status == "SUCCESS")
            {
                comment_to_like.LikeCommentToggleClickedCallback();
            }
        }
        catch (System.Exception ex)
        {

        }

        return post_comment_like_request;
    }





    /// <summary>
    /// Fetches one page of a post's comments and returns the parsed page, or null on a
    /// non-"SUCCESS" status or an exception. Paging works as in GetPosts: next wins over previous,
    /// and the server URL is used whole.
    /// </summary>
    public async Task<CommentListSearchData> GetPostComments(PostObject post_object, string url_override = null, string next = null, string previous = null)
    {
        CommentListSearchData comment_list_response_object = default(CommentListSearchData);
        try
        {

            RequestObject post_comment_request = new RequestObject();

            if (next != null)
            {
                post_comment_request.url = next;
            }
            else if (previous != null)
            {
                post_comment_request.url = previous;
            }
            else
            {
                // The first page asks the server with the query ordering=-date.
                post_comment_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/comments/?ordering=-date", post_object.object_slug);
            }




            post_comment_request.request_method = "GET";

            post_comment_request.require_auth = true;

            RequestObject post_comments = await this.MakeWebRequest<CommentListSearchData>(post_comment_request);

            if (post_comments.request_status == "SUCCESS")
            {
                comment_list_response_object = post_comments.response_data_object as CommentListSearchData;
            }
        }
        catch (System.Exception ex)
        {
            comment_list_response_object = null;
        }

        return comment_list_response_object;
    }

    /// <summary>
    /// Fetches one page of a post's likes. It uses the same next, previous and first-page selection
    /// as GetPostComments, and returns null when the request fails.
    /// </summary>
    public async Task<LikeListSearchData> GetPostLikes(PostObject post_object, string url_override = null, string next = null, string previous = null)
    {
        LikeListSearchData like_list_response_object = default(LikeListSearchData);
        try
        {
            RequestObject like_list_request = new RequestObject();

            if (next != null)
            {
                like_list_request.url = next;
            }
            else if (previous != null)
            {
                like_list_request.url = previous;
            }
            else
            {
                like_list_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/likes/?ordering=-date", post_object.object_slug);

            }

            like_list_request.request_method = "GET";

            like_list_request.require_auth = true;

            RequestObject like_list = await this.MakeWebRequest<LikeListSearchData>(like_list_request);

            if (like_list.request_status == "SUCCESS")
            {
                like_list_response_object = like_list.response_data_object as LikeListSearchData;
            }
        }
        catch (System.Exception ex)
        {
            like_list_response_object = null;
        }

        return like_list_response_object;
    }

    /// <summary>
    /// Fetches one page of a post's followers, parsed as FollowerListSearchData. It returns null on
    /// failure.
    /// </summary>
    public async Task<FollowerListSearchData> GetPostFollowers(PostObject post_object, string url_override = null, string next = null, string previous = null)
    {
        FollowerListSearchData follower_list_response_object = default(FollowerListSearchData);
        try
        {
            RequestObject follower_list_request = new RequestObject();

            if (next != null)
            {
                follower_list_request.url = next;
            }
            else if (previous != null)
            {
                follower_list_request.url = previous;
            }
            else
            {
                follower_list_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/followers/?ordering=-date", post_object.object_slug);
            }

            follower_list_request.request_method = "GET";

            follower_list_request.require_auth = true;

            RequestObject follower_list = await this.MakeWebRequest<FollowerListSearchData>(follower_list_request);

            if (follower_list.request_status == "SUCCESS")
            {
                follower_list_response_object = follower_list.response_data_object as FollowerListSearchData;
            }
        }
        catch (System.Exception ex)
        {
            follower_list_response_object = null;
        }

        return follower_list_response_object;
    }

    /// <summary>
    /// Fetches one page of a user's followers, addressed by username. It uses the same paging and
    /// null-on-failure rules as the post lists.
    /// </summary>
    public async Task<FollowerListSearchData> GetUserFollowers(People.User user_object, string url_override = null, string next = null, string previous = null)
    {
        FollowerListSearchData follower_list_response_object = default(FollowerListSearchData);
        try
        {
            RequestObject follower_list_request = new RequestObject();

            if (next != null)
            {
                follower_list_request.url = next;
            }
            else if (previous != null)
            {
                follower_list_request.url = previous;
            }
            else
            {
                follower_list_request.url = string.Format(this.base_url + "/api/accounts/users/{0}/followers/?ordering=-date", user_object.username);
            }

            follower_list_request.request_method = "GET";

            follower_list_request.require_auth = true;

            RequestObject follower_list = await this.MakeWebRequest<FollowerListSearchData>(follower_list_request);

            if (follower_list.request_status == "SUCCESS")
            {
                follower_list_response_object = follower_list.response_data_object as FollowerListSearchData;
            }
        }
        catch (System.Exception ex)
        {
            follower_list_response_object = null;
        }

        return follower_list_response_object;
    }

    /// <summary>
    /// Fetches the users that user_object follows. The result reuses FollowerListSearchData as its
    /// shape.
    /// </summary>
    public async Task<FollowerListSearchData> GetUserFollowing(People.User user_object, string url_override = null, string next = null, string previous = null)
    {
        FollowerListSearchData follower_list_response_object = default(FollowerListSearchData);
        try
        {
            RequestObject following_list_request = new RequestObject();

            if (next != null)
            {
                following_list_request.url = next;
            }
            else if (previous != null)
            {
                following_list_request.url = previous;
            }
            else
            {
                following_list_request.url = string.Format(this.base_url + "/api/accounts/users/{0}/following/?ordering=-date", user_object.username);
            }

            following_list_request.request_method = "GET";

            following_list_request.require_auth = true;

            RequestObject following_list = await this.MakeWebRequest<FollowerListSearchData>(following_list_request);

            if (following_list.request_status == "SUCCESS")
            {
                follower_list_response_object = following_list.response_data_object as FollowerListSearchData;
            }
        }
        catch (System.Exception ex)
        {
            follower_list_response_object = null;
        }

        return follower_list_response_object;
    }

    /// <summary>
    /// Fetches one page of the users that user_object is blocking. It returns null when the request
    /// fails.
    /// </summary>
    public async Task<BlockingListSearchData> GetUserBlocking(People.User user_object, string url_override = null, string next = null, string previous = null)
    {
        BlockingListSearchData blocking_list_response_object = default(BlockingListSearchData);
        try
        {
            RequestObject blocking_list_request = new RequestObject();

            if (next != null)
            {
                blocking_list_request.url = next;
            }
            else if (previous != null)
            {
                blocking_list_request.url = previous;
            }
            else
            {
                blocking_list_request.url = string.Format(this.base_url + "/api/accounts/users/{0}/blocking/?ordering=-date", user_object.username);
            }

            blocking_list_request.request_method = "GET";

            blocking_list_request.require_auth = true;

            RequestObject blocking_list = await this.MakeWebRequest<BlockingListSearchData>(blocking_list_request);

            if (blocking_list.request_status == "SUCCESS")
            {
                blocking_list_response_object = blocking_list.response_data_object as BlockingListSearchData;
            }
        }
        catch (System.Exception ex)
        {
            blocking_list_response_object = null;
        }

        return blocking_list_response_object;
    }

    /// <summary>
    /// Fetches the activity feed for a user. The first page filters the actions list by from_user
    /// and turns on the action, target and user_actor flags; later pages follow server-supplied
    /// URLs.
    /// </summary>
    public async Task<ActionListSearchData> GetUserFeed(People.User user_object, string url_override = null, string next = null, string previous = null)
    {
        ActionListSearchData action_list_response_object = default(ActionListSearchData);
        try
        {
            RequestObject action_request = new RequestObject();

            if (next != null)
            {
                action_request.url = next;
            }
            else if (previous != null)
            {
                action_request.url = previous;
            }
            else
            {
                string user_name = user_object.username;
                // Username "bob" gives base_url +
                // "/api/actions_list/?action=true&from_user=bob&target=true&user_actor=true".
                action_request.url = string.Format(this.base_url + "/api/actions_list/?action=true&from_user={0}&target=true&user_actor=true", user_name);
            }



            action_request.request_method = "GET";

            action_request.require_auth = true;

            RequestObject action_list = await this.MakeWebRequest<ActionListSearchData>(action_request);

            if (action_list.request_status == "SUCCESS")
            {
                action_list_response_object = action_list.response_data_object as ActionListSearchData;
            }
        }
        catch (System.Exception ex)
        {
            action_list_response_object = null;
        }

        return action_list_response_object;
    }


    /// <summary>
    /// Untyped entry point. It passes deserialize_type false, so response_data_object holds
    /// Newtonsoft's untyped parse of the reply, for example a JObject for a JSON object, and
    /// callers read response_data_json for text checks.
    /// </summary>
    public async Task<RequestObject> MakeWebRequest(RequestObject request_object, Action<string> action = null)
    {
        request_object = await this._MakeWebRequest<RequestObject>(request_object, null, false);

        return request_object;
    }

    /// <summary>
    /// Typed entry point. The reply JSON is parsed into T, and callers test response_data_object
    /// with "is T" or "as T".
    /// </summary>
    public async Task<RequestObject> MakeWebRequest<T>(RequestObject request_object, Action<string> action = null)
    {
        request_object = await this._MakeWebRequest<T>(request_object, null, true);

        return request_object;
    }


    /// <summary>
    /// Central request path. It returns null when the device is unreachable, when an auth request
    /// fails the login check, or when anything throws, so callers that read request_status on the
    /// result throw into their own catch. On success it returns the RequestObject produced by
    /// MakeWebRequestProc, with response_data_object filled.
    /// </summary>
    private async Task<RequestObject> _MakeWebRequest<T>(RequestObject request_object, Action<string> action = null, bool deserialize_type = false)
    {
        try
        {
            // Checked first, so an offline device returns null at once and never runs the login
            // check or the request.
            bool internet_enabled = RestAPI.InternetEnabledCheck();

            if (internet_enabled)
            {
                bool login_passed = true;

                // The network steps below run after awaiting WaitForBackgroundThread.
                // WaitForUpdate is awaited again before either branch returns or shows UI.
                await new WaitForBackgroundThread();

                // Auth requests cost one extra server round trip: a like, for example, sends the
                // login check first and then the like itself.
                if (request_object.require_auth == true)
                {
                    // ConfigureAwait(false) means the code after this await does not resume on a
                    // captured synchronization context.
                    await Task.Run(async () =>
                    {
                        login_passed = await this.UserLoginCheck(login_passed);
                    }).ConfigureAwait(false);
                }

                if (login_passed)
                {
                    await Task.Run(async () =>
                    {
                        // The lambda assigns the captured request_object, so the result of
                        // MakeWebRequestProc replaces the caller's object for the parse below and
                        // for the return value.
                        request_object = await this.MakeWebRequestProc(request_object);

                        if (deserialize_type)
                        {
                            // A body that does not fit T makes DeserializeObject throw. That throw
                            // propagates out of Task.Run to the outer catch, and the whole call
                            // returns null.
                            request_object.response_data_object = JsonConvert.DeserializeObject<T>(request_object.response_data_json);
                        }
                        else
                        {
                            request_object.response_data_object = JsonConvert.DeserializeObject(request_object.response_data_json);
                        }

                    }).ConfigureAwait(false);

                    await new WaitForUpdate();
                    return request_object;
                }
                else
                {
                    // A failed login check returns null after a popup that is opened once
                    // WaitForUpdate completes. Exceptions from the popup itself are swallowed so
                    // the null still returns.
                    await new WaitForUpdate();
                    try
                    {
                        MainNavigation.Instance.OpenInfoPopUp("please enable internet.", false);
                    }
                    catch (System.Exception ex)
                    {

                    }
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        catch (System.Exception e)
        {
            return null;
        }
    }

    /// <summary>
    /// This sends through MakeWebRequestProc rather than _MakeWebRequest, so the check cannot
    /// trigger another login check. The incoming login_passed value is always replaced.
    /// </summary>
    private async Task<bool> UserLoginCheck(bool login_passed, bool prompt_user = false)
    {
        RequestObject user_login_check = new RequestObject();

        user_login_check.string_data = string.Empty;
        user_login_check.require_auth = true;
        // A GET with an empty body against the login-check endpoint.
        user_login_check.request_method = "GET";
        user_login_check.url = string.Format(this.base_url + "/api/accounts/user_login_check/", "");
        RequestObject user_login_check_confirmation = await MakeWebRequestProc(user_login_check);

        // The session counts as valid whenever the raw response text contains "user_logged_in".
        // Nothing is parsed, so the check depends on that exact spelling from the server. A null
        // body throws here, and _MakeWebRequest then returns null.
        if (user_login_check_confirmation.response_data_json.Contains("user_logged_in"))
        {
            login_passed = true;
        }
        else
        {
            login_passed = false;
        }

        return login_passed;
    }

    /// <summary>
    /// Reports whether Application.internetReachability is anything other than NotReachable. A
    /// carrier or local-network connection both count, so true does not mean the server itself can
    /// be reached.
    /// </summary>
    private static bool InternetEnabledCheck()
    {
        bool internet_enabled = false;
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            internet_enabled = false;
        }
        else
        {
            internet_enabled = true;
        }
        return internet_enabled;
    }
}
