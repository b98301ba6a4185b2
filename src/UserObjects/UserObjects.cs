/*
 * Plain data classes whose snake_case properties name the fields of account requests and replies:
 * registration, login, Facebook token exchange, profile pictures and notification-page state. They
 * hold only auto-properties and no logic. Error-bearing classes pair per-field string lists, such
 * as password1, with non_field_errors for messages tied to no single field.
 */
using System;
using System.Collections.Generic;
using People;

namespace UserObjects
{
    /// <summary>
    /// Each list holds zero or more messages for its field; a list that is never set stays null.
    /// </summary>
    public class ResponseObject
    {
        public String detail { get; set; }
        public List<string> email { get; set; }
        public List<string> username { get; set; }
        public List<string> first_name { get; set; }
        public List<string> last_name { get; set; }
        public List<string> password1 { get; set; }
        public List<string> password2 { get; set; }
        public List<string> non_field_errors { get; set; }
    }

    public class RegistrationObject
    {
        public String username { get; set; }
        public String first_name { get; set; }
        public String last_name { get; set; }
        public String email { get; set; }
        public String password1 { get; set; }
        public String password2 { get; set; }
    }

    public class ProfilePicObject
    {
        public String title { get; set; }
        public String image { get; set; }
    }
    
    public class UserLoginObject
    {
        public String username { get; set; }
        public String password { get; set; }
        public String email { get; set; }
        /// <summary>
        /// Credentials, a token and a nested People.User share one class; fields that are never set
        /// stay null.
        /// </summary>
        public People.User user { get; set; }
        public String token { get; set; }
        public List<string> non_field_errors { get; set; }
    }

    public class UserObject
    {
        public int pk { get; set; }
        public String username { get; set; }
        public String email { get; set; }
        public String first_name { get; set; }
        public String last_name { get; set; }
    }

    public class FaceBookTokenObject
    {
        public String access_token { get; set; }
    }

    public class FaceBookTokenResponseObject
    {
        public String token { get; set; }
        /// <summary>
        /// Unlike UserLoginObject, the user here is the local UserObject, keyed by the integer pk.
        /// </summary>
        public UserObject user { get; set; }
        public List<string> non_field_errors { get; set; }
    }
    
    public class UserNotificationPageObject
    {
        public String username { get; set; }
        public bool has_pending_notification_page { get; set; }
        public String notification_page_url { get; set; }
        public bool notification_seen { get; set; }
    }
}
