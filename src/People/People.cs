/*
 * Defines plain classes shaped like a user record, with each User nesting a Profile that nests a
 * ProfileImage, alongside a Unity component whose Start and Update bodies are empty.
 */
namespace People
{
    using UIComponents;
    using UnityEngine;
    using UnityEngine.Networking;

    #region People_JSON
    public class ProfileImage 
    {
        public string title { get; set; }
        public string image { get; set; }
    }

    public class Profile 
    {
        /// <summary>
        /// The image is reached as user.profile.profile_image.image, with each level a separate
        /// object.
        /// </summary>
        public ProfileImage profile_image { get; set; }
    }

    public class User 
    {
        public int id { get; set; }
        public string username { get; set; }
        public string user_detail_url { get; set; }
        public int followers_count { get; set; }
        public bool is_following_you { get; set; }
        public bool is_followed_by_you { get; set; }
        public bool is_blocked_by_you { get; set; }
        public bool is_flagged_by_you { get; set; }
        public Profile profile { get; set; }
    }
    #endregion

    public class People : MonoBehaviour
    {
        void Start()
        {

        }

        void Update()
        {

        }
    }
}
