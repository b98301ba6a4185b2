/*
 * Each test starts a fresh AppRun: an in-process server, a scene built against it and one frame
 * already run. The test drives the UI through command strings ("type", "click", "media",
 * "facebook-token") and waits on Host frames for popup text, active views or the UserObjects.User
 * singleton. It then checks the server directly through Api calls made without the app. LogIn
 * registers the account on the server first and then types the same credentials, so callers do
 * their own waiting. Tests share static singletons such as RestAPI.Instance, which is why the
 * assembly runs them one at a time.
 */
using System;
using System.IO;
using System.Linq;
using AppDataNS;
using ServerReplacement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class AccountTests
    {
        [Fact]
        public void Login_WithWrongPassword_ShowsIncorrectCredentials()
        {
            using AppRun run = new AppRun();
            // Do fails the test at once on a command that could not run, so a wrong view path or
            // method name fails here rather than as a popup timeout.
            run.Do("type LoginView/UserNameEmail nobody@example.com",
                   "type LoginView/Password wrong",
                   "click User UserLogin");
            // WaitForPopup checks whether InfoPopupText contains the text and polls for up to 15
            // seconds, so the server's wording only has to include this phrase.
            Assert.True(run.WaitForPopup("incorrect e-mail or password"));
            Assert.False(UserObjects.User.Instance.UserLoggedIn);
        }

        [Fact]
        public void Login_WithUsername_OpensPostsViewAndActivatesApp()
        {
            using AppRun run = new AppRun();
            // SignUpAndLogIn already waits for AppActivated, so the checks below need no waits of
            // their own.
            run.SignUpAndLogIn("alice");
            Assert.False(string.IsNullOrEmpty(RestAPI.Instance.session_token));
            Assert.True(run.Find("ViewPostsView").activeSelf);
            Assert.False(run.Find("LoginView").activeSelf);
        }

        /// <summary>
        /// Registers the account on the server, then signs in through the login form without
        /// waiting for what follows.
        /// </summary>
        internal static void LogIn(AppRun run, string username)
        {
            // Registers with the fixed password other-pass-1 and drops the returned token. The
            // form below must type that same password, and it types the username, not the e-mail,
            // into UserNameEmail.
            run.OtherUser(username);
            run.Do("type LoginView/UserNameEmail " + username,
                   "type LoginView/Password other-pass-1",
                   "click User UserLogin");
        }

        [Fact]
        public void SignUp_ShowsFieldErrorsThenVerificationSent()
        {
            using AppRun run = new AppRun();
            // The repeat password differs on purpose, so the first register click must come back
            // with the field error rather than an account.
            run.Do("click MainNavigation ToRegisterView",
                   "type RegisterView/UserName carol",
                   "type RegisterView/FirstName Carol",
                   "type RegisterView/LastName Doe",
                   "type RegisterView/Email carol@example.com",
                   "type RegisterView/Password secret-pass-1",
                   "type RegisterView/PasswordRepeat secret-pass-2",
                   "click User UserRegister");
            Assert.True(run.WaitForPopup("password repeat: The two password fields didn't match."));

            // Only the repeat field is retyped; the other inputs keep the text typed above.
            run.Do("type RegisterView/PasswordRepeat secret-pass-1", "click User UserRegister");
            Assert.True(run.WaitForPopup("Verification e-mail sent."));
            // A direct login by e-mail shows that the account exists on the server under the
            // username typed in the form.
            Assert.Equal("carol", (string)run.Api(null, "POST", "/rest-auth/login/", new { email = "carol@example.com", password = "secret-pass-1" })["user"]["username"]);
        }

        [Fact]
        public void DevLogin_WhenSet_FillsFormWithDevCredentialsAndLogsIn()
        {
            using AppRun run = new AppRun(dev_login: true);
            RestAPI rest_api = run.Find<RestAPI>("RestAPI");
            // The dev account is registered only after AppRun's constructor has run its first
            // frame, so the scene's own login must still get through within the 15-second wait.
            run.Api(null, "POST", "/rest-auth/registration/", new { username = rest_api.dev_username, first_name = "Dev", last_name = "User", email = rest_api.dev_email, password1 = rest_api.dev_password, password2 = rest_api.dev_password });

            Assert.True(run.WaitFor(() => UserObjects.User.Instance.AppActivated));
            // The dev e-mail, not the dev username, is what lands in the login field.
            Assert.Equal(rest_api.dev_email, run.Find<InputField>("LoginView/UserNameEmail").text);
            Assert.Equal(rest_api.dev_username, UserObjects.User.Instance.user.username);
            Assert.True(run.Find("ViewPostsView").activeSelf);
        }

        [Fact]
        public void DevLogin_WhenUnset_TypesNothing()
        {
            using AppRun run = new AppRun();
            InputField name = run.Find<InputField>("LoginView/UserNameEmail");
            // WaitFor returns false only if the field stays empty for the full 2 seconds, so this
            // asserts that nothing is typed in that time.
            Assert.False(run.WaitFor(() => !string.IsNullOrEmpty(name.text), 2f));
            Assert.True(string.IsNullOrEmpty(run.Find<InputField>("LoginView/Password").text));
            Assert.False(UserObjects.User.Instance.UserLoggedIn);
        }

        [Fact]
        public void AfterSignIn_OutdatedApp_GoesToPleaseUpdateViewUnactivated()
        {
            using AppRun run = new AppRun(min_app_version: "9.0.0");
            LogIn(run, "dave");
            Assert.True(run.WaitFor(() => run.Find("PleaseUpdateView").activeSelf));
            Assert.True(UserObjects.User.Instance.UserLoggedIn);
            Assert.False(UserObjects.User.Instance.AppActivated);
            Assert.False(run.Find("TopMenu").activeSelf);
        }

        [Fact]
        public void AfterSignIn_PendingNotificationPage_OpensAndStaysUntilClosedThenMeView()
        {
            using AppRun run = new AppRun(notification_page_url: "https://example.com/news");
            LogIn(run, "erin");
            GameObject message_view = run.Find("PelrilinMessageView");
            Assert.True(run.WaitFor(() => message_view.activeSelf));
            Assert.True(UserObjects.User.Instance.AppActivated);
            Assert.Equal(new[] { "https://example.com/news" }, Devices.opened_urls);
            // A false result after 0.5 seconds shows that the message view does not close by
            // itself.
            Assert.False(run.WaitFor(() => !message_view.activeSelf, 0.5f));

            run.Do("click MainNavigation ClosePelrilinMessageView");
            Assert.True(run.WaitFor(() => run.Find("MeView").activeSelf));
            Assert.False(message_view.activeSelf);
        }

        [Fact]
        public void Facebook_Login_SignsInWithTheToken()
        {
            using AppRun run = new AppRun();
            // The token command supplies the token that the login handler then sends.
            run.Do("facebook-token fb-token-1", "click FacebookScript OnFacebookLoginClicked");
            Assert.True(run.WaitFor(() => UserObjects.User.Instance.AppActivated));
            Assert.True(run.Find("ViewPostsView").activeSelf);
            // The app's own session token gives back, on the server, the same username that the
            // app holds.
            string username = (string)run.Api(RestAPI.Instance.session_token, "GET", "/api/accounts/user_login_check/")["username"];
            Assert.Equal(username, UserObjects.User.Instance.user.username);
        }

        [Fact]
        public void Facebook_Connect_LinksTheTokenToTheSignedInAccount()
        {
            using AppRun run = new AppRun();
            LogIn(run, "frank");
            Assert.True(run.WaitFor(() => UserObjects.User.Instance.AppActivated));
            run.Do("facebook-token fb-token-2", "click FacebookScript OnFacebookConnectClicked");
            Assert.True(run.WaitForPopup("Facebook account connected."));
            // A later login with the same token resolves to frank, which shows the token was
            // linked to the signed-in account.
            Assert.Equal("frank", (string)run.Api(null, "POST", "/rest-auth/facebook/", new { access_token = "fb-token-2" })["user"]["username"]);
        }

        [Fact]
        public void Facebook_LoginWithoutToken_IsCancelledAndSaysSo()
        {
            using AppRun run = new AppRun();
            // With no token set, the login ends as cancelled, and neither a login nor a session
            // token follows.
            run.Do("click FacebookScript OnFacebookLoginClicked");
            Assert.True(run.WaitForPopup("Facebook login cancelled."));
            Assert.False(UserObjects.User.Instance.UserLoggedIn);
            Assert.True(string.IsNullOrEmpty(RestAPI.Instance.session_token));
        }

        [Fact]
        public void ProfilePic_PickedFromGallery_IsUploadedAndShownOnMeScreen()
        {
            using AppRun run = new AppRun();
            LogIn(run, "grace");
            Assert.True(run.WaitFor(() => UserObjects.User.Instance.AppActivated));
            // A real 3 x 2 PNG.
            string picture = Path.Combine(Devices.persistent_data_path, "picture.png");
            // Devices.persistent_data_path is a fresh temporary folder for each AppRun, so the
            // file cannot clash between tests.
            File.WriteAllBytes(picture, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAIAAAASFvFNAAAAEElEQVR4nGP4z8AAQQxwFgBB0gX7h/C5SAAAAABJRU5ErkJggg=="));

            // The "media" command sets the file the gallery pick returns; the click then opens the
            // camera-or-gallery popup.
            run.Do("click MainNavigation ToMeView", "media " + picture, "click User OnUpdateProfilePicClicked");
            Assert.True(run.WaitFor(() => run.Find("ImageCameraOrGalleryPopup").activeSelf));
            run.Do("click AddMedia OnImageFromGalleryClicked");

            RawImage shown = run.Find<RawImage>("MeView/ProfilePic");
            // The texture is set only after the pick has been handled, so the wait polls until it
            // is non-null before its size is read.
            Assert.True(run.WaitFor(() => shown.texture != null));
            Assert.Equal((3, 2), (shown.texture.width, shown.texture.height));
            // The image URL stored on the server must equal the one kept in the app's user
            // profile.
            string url = (string)run.Api(RestAPI.Instance.session_token, "GET", "/api/accounts/users/grace/")["profile"]["profile_image"]["image"];
            Assert.Equal(url, UserObjects.User.Instance.user.profile.profile_image.image);
        }

        [Fact]
        public void StoreVisit_OpensStoreAndSendsActivityWithAppSerial()
        {
            using AppRun run = new AppRun();
            using LogCapture log = new LogCapture();
            // This runs with no one signed in, so the event must carry the app serial and a null
            // user.
            run.Do("click MainNavigation ShopPelrilinStore");

            // Waiting for exactly one event also shows that the click sends no duplicate.
            Assert.True(run.WaitFor(() => run.server.AppEvents().Length == 1));
            AppEvent sent = run.server.AppEvents()[0];
            Assert.Equal("store_visit", sent.activity_type);
            Assert.Equal(AppData.app_data.app_serial, sent.app_serial);
            Assert.False(string.IsNullOrEmpty(sent.app_serial));
            Assert.Null(sent.user);
            // The store URL is opened with a utm_source query appended.
            Assert.Equal(new[] { run.Find<MainNavigation>("MainNavigation").pelrilin_store_url + "?utm_source=pelrilin_app" }, Devices.opened_urls);
            Assert.Contains("app event: visited_pelrilin_store_from_app 1", log.lines);
        }

        [Fact]
        public void StoreVisit_SignedIn_SendsActivityAsTheAccount()
        {
            using AppRun run = new AppRun();
            LogIn(run, "heidi");
            Assert.True(run.WaitFor(() => UserObjects.User.Instance.AppActivated));
            run.Do("click MainNavigation ShopPelrilinStore");
            Assert.True(run.WaitFor(() => run.server.AppEvents().Length == 1));
            // The ?. gives null when the event has no user, so a missing user fails the equality
            // instead of throwing.
            Assert.Equal("heidi", run.server.AppEvents()[0].user?.username);
        }
    }

    /// <summary>
    /// Collects what the app writes (log lines, app events, opened URLs) until disposed.
    /// </summary>
    internal sealed class LogCapture : IDisposable
    {
        /// <summary>
        /// A concurrent queue, so lines can be added from whatever thread calls Host.log while the
        /// test reads them.
        /// </summary>
        public readonly System.Collections.Concurrent.ConcurrentQueue<string> lines = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public LogCapture()
        {
            // Each line is also echoed to the console, so test output still shows it.
            Host.log = line => { lines.Enqueue(line); Console.WriteLine(line); };
        }

        public void Dispose()
        {
            // Puts back plain console output, not whatever Host.log held before this capture was
            // built.
            Host.log = Console.WriteLine;
        }
    }
}
