/*
 * Runs the account flow: the login and register forms read their input fields and send them
 * through RestAPI, and a login that returns a token goes on to UserSignedIn, which the Facebook
 * login also calls. UserSignedIn sets UserLoggedIn and shows the posts, but sets AppActivated only
 * after the version check passes. Start runs the dev login one frame after this object starts.
 * UpdateProfilePic polls every 0.2 seconds, first for the camera-or-gallery popup to close and
 * then for AddMedia's static fields to hold the picked file, before uploading it and showing the
 * new picture.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeneralUtilitiesNS;
using UnityEngine;
using UnityEngine.UI;

namespace UserObjects
{
    /// <summary>
    /// The account screens: the login and register forms, what follows a sign-in (the version
    /// check that activates the app and the notification page), and the Me screen's profile
    /// picture.
    /// </summary>
    public class User : MonoBehaviour
    {
        public static User Instance { get; set; }

        /// <summary>
        /// UpdateProfilePic reads this account's username and overwrites its profile, so it must be
        /// set before that runs.
        /// </summary>
        public People.User user;
        /// <summary>
        /// Set at the start of UserSignedIn, before the version check, so it stays true even when
        /// the app is sent to the please-update view.
        /// </summary>
        public bool UserLoggedIn;
        /// <summary>
        /// Stays false after a failed version check; a null reply from the check counts as passing
        /// and sets it.
        /// </summary>
        public bool AppActivated;

        // Login form
        public GameObject UserLoginUserNameEmailContainer;
        public GameObject UserLoginUserPasswordContainer;

        // Register form
        public GameObject UserRegisterUserNameContainer;
        public GameObject UserRegisterFirstNameContainer;
        public GameObject UserRegisterLastNameContainer;
        public GameObject UserRegisterEmailContainer;
        public GameObject UserRegisterPasswordContainer;
        public GameObject UserRegisterPasswordRepeatContainer;

        // Me screen
        public GameObject MeProfilePicContainer;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            StartCoroutine(StartDevLogin());
        }

        /// <summary>
        /// Waits one frame, so that RestAPI has set its Instance in its own Start.
        /// </summary>
        private IEnumerator StartDevLogin()
        {
            yield return null;
            yield return RestAPI.Instance.DevLogin();
        }

        /// <summary>
        /// The name field takes an e-mail or a username.
        /// </summary>
        public void UserLogin()
        {
            _UserLogin().WrapErrors();
        }

        private async Task _UserLogin()
        {
            string name_or_email = UserLoginUserNameEmailContainer.GetComponent<InputField>().text;

            UserLoginObject user_login_object = new UserLoginObject();
            if (name_or_email.Contains("@"))
            {
                user_login_object.email = name_or_email;
            }
            else
            {
                user_login_object.username = name_or_email;
            }
            user_login_object.password = UserLoginUserPasswordContainer.GetComponent<InputField>().text;

            UserLoginObject user_login = await RestAPI.Instance.UserLogin(user_login_object);

            // A reply without a token is treated as a failed login; this method then does nothing
            // more.
            if (user_login != null && !string.IsNullOrEmpty(user_login.token))
            {
                await UserSignedIn();
            }
        }

        /// <summary>
        /// Shows the posts, then checks the app's version: an outdated app goes to the
        /// please-update view and stays unactivated. A pending notification page not yet seen is
        /// opened, and its message view stays until closed.
        /// </summary>
        public async Task UserSignedIn()
        {
            UserLoggedIn = true;
            MainNavigation.Instance.ToViewPostsView();

            VersionCheckObject version_check = await RestAPI.Instance.CheckAppVersion();
            // The early return skips AppActivated and the notification page.
            if (version_check != null && version_check.update_required)
            {
                MainNavigation.Instance.ToPleaseUpdateView(true);
                return;
            }
            AppActivated = true;

            UserNotificationPageObject notification_page = await RestAPI.Instance.GetUserNotificationPage();
            // All three must hold: a reply came back, a page is pending, and it has not been seen.
            if (notification_page != null && notification_page.has_pending_notification_page && !notification_page.notification_seen)
            {
                Application.OpenURL(notification_page.notification_page_url);
                // The URL is opened first, then this awaits the message view.
                await MainNavigation.Instance.ToPelrilinMessageViewAsync(true, true);
            }
        }

        public void UserRegister()
        {
            _UserRegister().WrapErrors();
        }

        private async Task _UserRegister()
        {
            RegistrationObject registration = new RegistrationObject();
            registration.username = UserRegisterUserNameContainer.GetComponent<InputField>().text;
            registration.first_name = UserRegisterFirstNameContainer.GetComponent<InputField>().text;
            registration.last_name = UserRegisterLastNameContainer.GetComponent<InputField>().text;
            registration.email = UserRegisterEmailContainer.GetComponent<InputField>().text;
            registration.password1 = UserRegisterPasswordContainer.GetComponent<InputField>().text;
            registration.password2 = UserRegisterPasswordRepeatContainer.GetComponent<InputField>().text;

            ResponseObject response = await RestAPI.Instance.SignUp(registration);

            if (response == null)
            {
                MainNavigation.Instance.OpenInfoPopUp("sign up failed, please try again.", false);
                return;
            }

            // The detail on success, otherwise one line per field that the server refused.
            List<string> messages = new List<string>();
            // For example, a reply with no detail and username ["taken"] gives the popup
            // "username: taken".
            if (!string.IsNullOrEmpty(response.detail))
            {
                messages.Add(response.detail);
            }
            Dictionary<string, List<string>> field_errors = new Dictionary<string, List<string>>()
            {
                { "username", response.username },
                { "first name", response.first_name },
                { "last name", response.last_name },
                { "e-mail", response.email },
                { "password", response.password1 },
                { "password repeat", response.password2 },
                { "error", response.non_field_errors },
            };
            // A field whose list is null is left out. The list's items are joined with spaces, and
            // one line is added for each field.
            foreach (KeyValuePair<string, List<string>> field in field_errors)
            {
                if (field.Value != null)
                {
                    messages.Add(field.Key + ": " + string.Join(" ", field.Value));
                }
            }
            MainNavigation.Instance.OpenInfoPopUp(string.Join("\n", messages), false);
        }

        public void OnUpdateProfilePicClicked()
        {
            UpdateProfilePic().WrapErrors();
        }

        /// <summary>
        /// The image is picked through the camera-or-gallery popup, as for an image post; closing
        /// the popup without a choice changes nothing.
        /// </summary>
        public async Task UpdateProfilePic()
        {
            MainNavigation.Instance.OpenInfoImageCameraOrGalleryPopup();
            WaitForSeconds wait = new WaitForSeconds(0.2f);
            // The popup's buttons set AddMedia.media_choice and close it, which ends this loop.
            while (MainNavigation.Instance.InfoImageCameraOrGalleryPopup.activeSelf)
            {
                await wait;
            }

            // AddMediaRequest resets the choice to None each time it is used, so None here means
            // the popup closed without a choice.
            if (AddMedia.media_choice == AddMedia.GetMedia.None)
            {
                return;
            }

            // Its return value is null; the file arrives later in AddMedia.pending_media_file.
            AddMedia.Instance.AddMediaRequest(media: AddMedia.media_choice);
            // This waits until the pick callback fills pending_media_file and clears
            // processing_media_file.
            while (AddMedia.pending_media_file == null && AddMedia.processing_media_file == true)
            {
                await wait;
            }
            Dictionary<string, string> media_file = AddMedia.pending_media_file;
            // It is cleared so that a later reader does not take this file again. A cancelled pick
            // leaves an empty dictionary, which the key check below rejects.
            AddMedia.pending_media_file = null;
            if (!media_file.ContainsKey("image"))
            {
                return;
            }

            ProfilePicObject pic_object = new ProfilePicObject();
            pic_object.title = user.username;
            pic_object.image = media_file["image"];

            People.User updated_user = await RestAPI.Instance.UserUpdateProfilePic(pic_object);
            // Only the profile is taken from the reply; the rest of the local user is kept.
            user.profile = updated_user.profile;
            await GeneralUtilities.Instance.SetImageFromUrl(user.profile.profile_image.image, MeProfilePicContainer);
        }
    }
}
