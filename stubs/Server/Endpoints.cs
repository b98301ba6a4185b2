// Replacement of the app's REST server for local runs and tests: the endpoints, written from the
// app's calls in src/RestAPI.cs (URLs, bodies, and the reply texts and shapes it looks for).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ServerReplacement
{
    public partial class RestServer
    {
        const string user_part = "/api/accounts/users/(?<u>[^/]+)/";
        const string post_part = "/api/posts/post/post_(?<p>[^/]+)/";
        const string comment_part = post_part + "comment/comment_(?<c>[^/]+)/";
        const string relation_verbs = "(?<verb>create_like|follow|unfollow|block|unblock|flag|unflag)";

        void AddRoutes()
        {
            AddRoute("POST", "/rest-auth/registration/", Auth.None, Register);
            AddRoute("POST", "/rest-auth/login/", Auth.None, Login);
            AddRoute("POST", "/rest-auth/facebook/", Auth.None, FacebookLogin);
            AddRoute("POST", "/rest-auth/facebook/connect/", Auth.Required, FacebookConnect);
            AddRoute("GET", "/api/accounts/user_login_check/", Auth.Required, call => Json(200, new { detail = "user_logged_in", username = call.user.username }));
            AddRoute("GET", user_part, Auth.Required, GetUser);
            AddRoute("GET", user_part + "get_notification_page/", Auth.Required, NotificationPage);
            AddRoute("POST", user_part + "update_profile_pic/", Auth.Required, UpdateProfilePic);
            AddRoute("GET", user_part + "posts/post_list/", Auth.Required, UserPosts);
            AddRoute("POST", user_part + "(?<verb>follow|unfollow|block|unblock|flag|unflag)/", Auth.Required, UserRelation);
            AddRoute("GET", user_part + "(?<list>followers|following|blocking)/", Auth.Required, UserList);
            AddRoute("POST", "/api/app_events/send_event/", Auth.Optional, SendEvent);
            AddRoute("POST", "/api/appcheck/app_version_check/", Auth.None, VersionCheck);
            AddRoute("POST", "/api/products/subscription_create/", Auth.Required, SubscriptionCreate);
            AddRoute("GET", "/api/posts/post_list/", Auth.Required, NearPosts);
            AddRoute("POST", "/api/posts/post_create/", Auth.Required, CreatePost);
            AddRoute("GET", post_part, Auth.Required, GetPost);
            AddRoute("POST", post_part + "delete/", Auth.Required, DeletePost);
            AddRoute("POST", post_part + relation_verbs + "/", Auth.Required, PostRelation);
            AddRoute("POST", post_part + "create_comment/", Auth.Required, CreateComment);
            AddRoute("GET", post_part + "(?<list>comments|likes|followers)/", Auth.Required, PostList);
            AddRoute("GET", comment_part, Auth.Required, GetComment);
            AddRoute("POST", comment_part + relation_verbs + "/", Auth.Required, CommentRelation);
            AddRoute("POST", comment_part + "create_comment/", Auth.Required, CreateComment);
            AddRoute("GET", "/api/actions_list/", Auth.Required, Feed);
        }

        // ---- accounts ----

        Reply Register(Call call)
        {
            string username = call.body.GetString("username") ?? string.Empty;
            string email = (call.body.GetString("email") ?? string.Empty).Trim();
            string password1 = call.body.GetString("password1") ?? string.Empty;
            string password2 = call.body.GetString("password2") ?? string.Empty;
            Dictionary<string, string[]> errors = new Dictionary<string, string[]>();
            Action<string, string> error = (field, message) => errors[field] = new[] { message };

            if (username.Length == 0)
                error("username", "This field may not be blank.");
            else if (!Regex.IsMatch(username, @"^[\w.@+-]{1,150}$"))
                error("username", "Enter a valid username. This value may contain only letters, numbers, and @/./+/-/_ characters.");
            else if (accounts.Any(a => string.Equals(a.username, username, StringComparison.OrdinalIgnoreCase)))
                error("username", "A user with that username already exists.");

            if (email.Length == 0)
                error("email", "This field may not be blank.");
            else if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                error("email", "Enter a valid email address.");
            else if (accounts.Any(a => string.Equals(a.email, email, StringComparison.OrdinalIgnoreCase)))
                error("email", "A user is already registered with this e-mail address.");

            if (password1.Length == 0)
                error("password1", "This field may not be blank.");
            else if (password1.Length < 8)
                error("password1", "This password is too short. It must contain at least 8 characters.");
            if (password2.Length == 0)
                error("password2", "This field may not be blank.");
            else if (password1 != password2)
                error("password2", "The two password fields didn't match.");

            if (errors.Count > 0)
                return Json(400, errors);
            Account account = new Account { id = ++last_id, username = username, email = email, password_salt = NewKey(8) };
            account.password_hash = Hash(account.password_salt, password1);
            accounts.Add(account);
            // No mail goes out: the account can sign in at once.
            return Detail(201, "Verification e-mail sent.");
        }

        /// <summary>
        /// The JSON body of UserLogin; the name typed may be the username or the e-mail, in either
        /// field.
        /// </summary>
        Reply Login(Call call)
        {
            string password = call.body.GetString("password") ?? string.Empty;
            List<string> names = new List<string> { call.body.GetString("email"), call.body.GetString("username") };
            names.RemoveAll(string.IsNullOrWhiteSpace);
            if (names.Count == 0 || password.Length == 0)
                return Json(400, new { non_field_errors = new[] { "Must include \"username\" or \"email\" and \"password\"." } });
            Account account = accounts.FirstOrDefault(a => a.password_hash != null &&
                names.Any(n => n.Trim() == a.username || string.Equals(n.Trim(), a.email, StringComparison.OrdinalIgnoreCase)) &&
                Hash(a.password_salt, password) == a.password_hash);
            if (account == null)
                return Json(400, new { non_field_errors = new[] { "Unable to log in with provided credentials." } });
            return Json(200, new { token = TokenOf(account), user = UserJson(account, account) });
        }

        Reply FacebookLogin(Call call)
        {
            string access_token = call.body.GetString("access_token");
            if (string.IsNullOrWhiteSpace(access_token))
                return Json(400, new { non_field_errors = new[] { "An access_token is required." } });
            // The token string itself stands for the Facebook user here, and Facebook is never
            // asked about it. Any non-blank token signs in, and the same person under a fresh
            // token gets a new account. A real Facebook login must ask Facebook's Graph API who
            // owns the token.
            Account account = accounts.FirstOrDefault(a => a.facebook_token == access_token);
            if (account == null)
            {
                account = new Account { id = ++last_id, facebook_token = access_token };
                account.username = "facebook_user_" + account.id;
                accounts.Add(account);
            }
            return FacebookReply(account);
        }

        Reply FacebookConnect(Call call)
        {
            string access_token = call.body.GetString("access_token");
            if (string.IsNullOrWhiteSpace(access_token))
                return Json(400, new { non_field_errors = new[] { "An access_token is required." } });
            Account owner = accounts.FirstOrDefault(a => a.facebook_token == access_token);
            if (owner != null && owner != call.user)
                return Json(400, new { non_field_errors = new[] { "The social account is already connected to a different account." } });
            call.user.facebook_token = access_token;
            return FacebookReply(call.user);
        }

        Reply FacebookReply(Account account)
        {
            return Json(200, new
            {
                token = TokenOf(account),
                user = new { username = account.username },
            });
        }

        string TokenOf(Account account)
        {
            if (account.token == null)
            {
                account.token = NewKey(20);
                tokens[account.token] = account;
            }
            return account.token;
        }

        static string NewKey(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }

        static string Hash(string salt, string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + password)));
        }

        Reply GetUser(Call call)
        {
            Account account = FindUser(call.Group("u"));
            return account == null ? Detail(404, "Not found.") : Json(200, UserJson(account, call.user));
        }

        Reply NotificationPage(Call call)
        {
            Account account = FindUser(call.Group("u"));
            if (account == null)
                return Detail(404, "Not found.");
            if (account != call.user)
                return Detail(403, "You do not have permission to perform this action.");
            // The page given by --notification-page is pending for every account; the first
            // answer to an account marks it seen.
            bool seen = account.notification_seen;
            account.notification_seen = true;
            return Json(200, new { username = account.username, has_pending_notification_page = notification_page_url != null, notification_page_url = notification_page_url, notification_seen = seen });
        }

        Reply UpdateProfilePic(Call call)
        {
            Account account = FindUser(call.Group("u"));
            if (account == null)
                return Detail(404, "Not found.");
            if (account != call.user)
                return Detail(403, "You do not have permission to perform this action.");
            UploadedFile file = call.body.files.FirstOrDefault(f => f.field_name == "userimage") ?? call.body.files.FirstOrDefault();
            if (file == null)
                return FieldError("image", "No file was submitted.");
            account.picture = StoreMedia(file, "image", "profile_images");
            return Json(200, UserJson(account, account));
        }

        Reply UserRelation(Call call)
        {
            Account target = FindUser(call.Group("u"));
            if (target == null)
                return Detail(404, "Not found.");
            if (target == call.user)
                return Detail(400, "cannot " + call.Group("verb") + " yourself");
            return ApplyVerb(call.user, call.Group("verb"), target);
        }

        Reply UserList(Call call)
        {
            Account account = FindUser(call.Group("u"));
            if (account == null)
                return Detail(404, "Not found.");
            string list = call.Group("list");
            if (list == "blocking" && account != call.user)
                return Detail(403, "You do not have permission to perform this action.");
            // followers: follows of this user; following and blocking: this user's follows and blocks of users.
            IEnumerable<Relation> found = list == "followers" ? relations.Where(r => r.kind == "follow" && r.target == account)
                : relations.Where(r => r.kind == (list == "following" ? "follow" : "block") && r.from == account && r.target is Account);
            return Page(call, ByDate(call, found, r => r.date, r => r.id), r => RelationJson(r, call.user), true);
        }

        // ---- app ----

        Reply SendEvent(Call call)
        {
            string activity_type = call.body.GetString("activity_type");
            if (string.IsNullOrWhiteSpace(activity_type))
                return FieldError("activity_type", "This field may not be blank.");
            string app_serial = call.body.GetString("app_serial");
            app_events.Add(new AppEvent { activity_type = activity_type, app_serial = app_serial, user = call.user });
            return Json(201, new { detail = "event received" });
        }

        Reply VersionCheck(Call call)
        {
            string android = call.body.GetString("android_app_version");
            string ios = call.body.GetString("ios_app_version");
            string version = !string.IsNullOrWhiteSpace(android) ? android : ios;
            if (string.IsNullOrWhiteSpace(version))
                return Detail(400, "no app version sent");
            bool update_required = CompareVersions(version, min_app_version) < 0;
            return Json(200, new { update_required });
        }

        /// <summary>
        /// Compares dotted versions number by number ("1.10" is after "1.9"; missing parts are 0).
        /// </summary>
        public static int CompareVersions(string a, string b)
        {
            int[] x = VersionNumbers(a);
            int[] y = VersionNumbers(b);
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                int difference = (i < x.Length ? x[i] : 0).CompareTo(i < y.Length ? y[i] : 0);
                if (difference != 0)
                    return difference;
            }
            return 0;
        }

        static int[] VersionNumbers(string version)
        {
            int number;
            return (version ?? string.Empty).Trim().Split('.').Select(part => int.TryParse(Regex.Match(part, @"^\d+").Value, out number) ? number : 0).ToArray();
        }

        Reply SubscriptionCreate(Call call)
        {
            string product_id = call.body.GetString("product_id");
            if (string.IsNullOrWhiteSpace(product_id))
                return FieldError("product_id", "This field may not be blank.");
            call.user.subscription_product = product_id;
            return Json(201, new { product_id });
        }

        // ---- posts ----

        Reply NearPosts(Call call)
        {
            double lat, lon;
            if (!double.TryParse(call.query["user_lat"], NumberStyles.Float, CultureInfo.InvariantCulture, out lat) ||
                !double.TryParse(call.query["user_lon"], NumberStyles.Float, CultureInfo.InvariantCulture, out lon))
                return Detail(400, "user_lat and user_lon are required numbers");
            IEnumerable<Post> near = posts.Where(p => !p.deleted).OrderBy(p => DistanceMeters(lat, lon, p.lat, p.lon)).ThenByDescending(p => p.id);
            return Page(call, near, p => PostJson(p, call.user), false);
        }

        static double DistanceMeters(double lat1, double lon1, double lat2, double lon2)
        {
            double to_radians = Math.PI / 180;
            double d_lat = (lat2 - lat1) * to_radians;
            double d_lon = (lon2 - lon1) * to_radians;
            double h = Math.Sin(d_lat / 2) * Math.Sin(d_lat / 2) +
                       Math.Cos(lat1 * to_radians) * Math.Cos(lat2 * to_radians) * Math.Sin(d_lon / 2) * Math.Sin(d_lon / 2);
            return 2 * 6371000 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        Reply UserPosts(Call call)
        {
            Account account = FindUser(call.Group("u"));
            if (account == null)
                return Detail(404, "Not found.");
            IEnumerable<Post> list = posts.Where(p => p.user == account && !p.deleted).OrderByDescending(p => p.date).ThenByDescending(p => p.id);
            return Page(call, list, p => PostJson(p, call.user), false);
        }

        /// <summary>
        /// JSON body, or multipart with the JSON in a "data" part and files under "post_images" and
        /// "post_videos". The reply is the created post.
        /// </summary>
        Reply CreatePost(Call call)
        {
            RequestBody body = call.body;
            double lat = body.GetDouble("lat");
            double lon = body.GetDouble("lon");
            if (Math.Abs(lat) > 90 || Math.Abs(lon) > 180)
                return Detail(400, "lat must be within [-90, 90] and lon within [-180, 180]");
            Post post = new Post { id = ++last_id, user = call.user, lat = lat, lon = lon, alt = body.GetDouble("alt"), date = DateTime.UtcNow };
            post.title = body.GetString("title") ?? string.Empty;
            post.description = body.GetString("description") ?? string.Empty;
            post.text = body.GetString("text") ?? string.Empty;
            post.url_links_enabled = body.GetBool("url_links_enabled", true);
            post.auto_focused_on_spawn = body.GetBool("auto_focused_on_spawn", false);
            post.slug = Slugify(post.title, post.id);
            foreach (UploadedFile file in body.files)
            {
                bool video = (file.field_name ?? string.Empty).StartsWith("post_video") ||
                             (file.field_name != "post_images" && (file.content_type ?? string.Empty).StartsWith("video/"));
                (video ? post.videos : post.images).Add(StoreMedia(file, video ? "video" : "image", video ? "post_videos" : "post_images"));
            }
            string post_type = body.GetString("post_type");
            post.post_type = !string.IsNullOrWhiteSpace(post_type) ? post_type : post.videos.Count > 0 ? "video" : post.images.Count > 0 ? "image" : "text";
            posts.Add(post);
            actions.Add(new FeedAction { id = ++last_id, verb = "shared", actor = call.user, post = post, date = post.date });
            return Json(201, PostJson(post, call.user));
        }

        /// <summary>
        /// Keeps an uploaded file and serves it back at /media/{folder}/{id}/{file name}.
        /// </summary>
        Media StoreMedia(UploadedFile file, string kind, string folder)
        {
            Media media = new Media { id = ++last_id, kind = kind, data = file.data };
            string name = Regex.Replace(file.file_name ?? string.Empty, @"[^A-Za-z0-9._-]", "_").TrimStart('.');
            name = name.Length > 0 ? name : kind;
            string path = "/media/" + folder + "/" + media.id + "/" + name;
            media.url = BaseUrl + path;
            media.content_type = ContentTypeOf(name, file.content_type);
            media_by_path[path] = media;
            return media;
        }

        static string ContentTypeOf(string file_name, string sent_type)
        {
            switch (System.IO.Path.GetExtension(file_name).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".mp4": return "video/mp4";
                case ".mov": return "video/quicktime";
                case ".webm": return "video/webm";
            }
            return string.IsNullOrEmpty(sent_type) ? "application/octet-stream" : sent_type;
        }

        Reply GetPost(Call call)
        {
            Post post = FindPost(call.Group("p"));
            if (post == null)
                return Detail(404, "not found");
            post.view_count++;
            return Json(200, PostJson(post, call.user));
        }

        Reply DeletePost(Call call)
        {
            string slug = call.Group("p");
            Post post = posts.FirstOrDefault(p => p.slug == slug);
            if (post == null)
                return Detail(404, "not found");
            if (post.user != call.user)
                return Detail(403, "only its author can delete post_" + slug);
            if (post.deleted)
                return Detail(200, "already deleted post_" + slug);
            post.deleted = true;
            return Detail(200, "deleted post_" + slug);
        }

        Reply PostRelation(Call call)
        {
            Post post = FindPost(call.Group("p"));
            return post == null ? Detail(404, "not found") : ApplyVerb(call.user, call.Group("verb"), post);
        }

        Reply PostList(Call call)
        {
            Post post = FindPost(call.Group("p"));
            if (post == null)
                return Detail(404, "not found");
            string list = call.Group("list");
            if (list == "comments")
                return Page(call, ByDate(call, comments.Where(c => c.post == post), c => c.date, c => c.id), c => CommentJson(c, call.user), true);
            string kind = list == "likes" ? "like" : "follow";
            return Page(call, ByDate(call, relations.Where(r => r.kind == kind && r.target == post), r => r.date, r => r.id), r => RelationJson(r, call.user), true);
        }

        // ---- comments ----

        Comment FindComment(Call call)
        {
            Post post = FindPost(call.Group("p"));
            string slug = call.Group("c");
            return comments.FirstOrDefault(c => c.post == post && post != null && c.slug == slug);
        }

        /// <summary>
        /// Top-level on the post, or (under comment_{slug}/) a reply to that comment.
        /// </summary>
        Reply CreateComment(Call call)
        {
            bool reply = call.match.Groups["c"].Success;
            Comment parent = reply ? FindComment(call) : null;
            Post post = FindPost(call.Group("p"));
            if (post == null || (reply && parent == null))
                return Detail(404, "not found");
            string text = call.body.GetString("text");
            if (string.IsNullOrWhiteSpace(text))
                return FieldError("text", "This field may not be blank.");
            Comment comment = new Comment { id = ++last_id, user = call.user, post = post, parent = parent, text = text, date = DateTime.UtcNow };
            comment.slug = Slugify(text, comment.id);
            comments.Add(comment);
            return Json(201, CommentJson(comment, call.user));
        }

        Reply GetComment(Call call)
        {
            Comment comment = FindComment(call);
            return comment == null ? Detail(404, "not found") : Json(200, CommentJson(comment, call.user));
        }

        Reply CommentRelation(Call call)
        {
            Comment comment = FindComment(call);
            return comment == null ? Detail(404, "not found") : ApplyVerb(call.user, call.Group("verb"), comment);
        }

        /// <summary>
        /// create_like, follow, block and flag add the relation ("liked", "now following", "now
        /// blocking", "now flagging", or "already ..." when it exists); unfollow, unblock and unflag
        /// remove it ("unfollowed", "unblocked", "unflagged", or "already not ...").
        /// </summary>
        Reply ApplyVerb(Account from, string verb, object target)
        {
            bool add = !verb.StartsWith("un");
            string kind = verb == "create_like" ? "like" : add ? verb : verb.Substring(2);
            string name = TargetName(target);
            Relation existing = FindRelation(kind, from, target);
            string doing = kind == "like" ? "liking" : kind == "flag" ? "flagging" : kind + "ing";
            if (add)
            {
                if (existing != null)
                    return Detail(200, (kind == "like" ? "already liked " : "already " + doing + " ") + name);
                Relation relation = new Relation { id = ++last_id, kind = kind, from = from, target = target, date = DateTime.UtcNow };
                relations.Add(relation);
                if (kind == "follow" && target is Post)
                    actions.Add(new FeedAction { id = ++last_id, verb = "followed", actor = from, post = (Post)target, date = relation.date });
                return Detail(201, (kind == "like" ? "liked " : "now " + doing + " ") + name);
            }
            if (existing == null)
                return Detail(200, "already not " + doing + " " + name);
            relations.Remove(existing);
            return Detail(200, (kind == "flag" ? "unflagged " : verb + "ed ") + name);
        }

        // ---- feed ----

        /// <summary>
        /// The signed-in user's feed, newest first: actions by him and by the users he follows, and
        /// actions on his posts. Actions on deleted posts are left out.
        /// </summary>
        Reply Feed(Call call)
        {
            Account viewer = call.user;
            IEnumerable<FeedAction> feed = actions.Where(a => !a.post.deleted &&
                (a.actor == viewer || a.post.user == viewer || Has("follow", viewer, a.actor)))
                .OrderByDescending(a => a.date).ThenByDescending(a => a.id);
            return Page(call, feed, a => ActionJson(a, viewer), true);
        }
    }
}
