// Replacement of the app's REST server (and map image server) for local runs and tests: an
// HttpListener on 127.0.0.1, the routing, auth, paging and the JSON shapes of the app's data classes.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

namespace ServerReplacement
{
    public class Reply
    {
        public int status = 200;
        public string content_type = "application/json";
        public byte[] data;
    }

    /// <summary>
    /// One request as the handlers see it. user is the account of a valid token, else null.
    /// </summary>
    public class Call
    {
        public string method, path, body_error;
        public NameValueCollection query;
        public Match match;
        public Account user;
        public RequestBody body;

        public string Group(string name)
        {
            return Uri.UnescapeDataString(match.Groups[name].Value);
        }
    }

    public partial class RestServer
    {
        enum Auth { None, Required, Optional }

        class Route
        {
            public string method;
            public Regex pattern;
            public Auth auth;
            public Func<Call, Reply> handler;
        }

        public int Port { get; private set; }
        public string BaseUrl { get; private set; }
        public string min_app_version;
        public int page_size;
        public string notification_page_url;
        public bool log_requests;

        HttpListener listener;
        Thread listen_thread;
        List<Route> routes = new List<Route>();

        // All state below is read and written under this one lock.
        readonly object gate = new object();
        int last_id;
        List<Account> accounts = new List<Account>();
        Dictionary<string, Account> tokens = new Dictionary<string, Account>();
        List<Post> posts = new List<Post>();
        List<Comment> comments = new List<Comment>();
        List<Relation> relations = new List<Relation>();
        List<FeedAction> actions = new List<FeedAction>();
        List<AppEvent> app_events = new List<AppEvent>();
        Dictionary<string, Media> media_by_path = new Dictionary<string, Media>();
        Dictionary<string, byte[]> map_images = new Dictionary<string, byte[]>();

        /// <summary>
        /// Starts serving http://127.0.0.1:{port}/ (port 0 picks a free one). Lists are paged by
        /// page_size; app_version_check compares against min_app_version.
        /// </summary>
        public static RestServer Start(int port, string min_app_version = "1.0.0", int page_size = 10)
        {
            RestServer server = new RestServer();
            server.Port = port == 0 ? FreePort() : port;
            server.BaseUrl = "http://127.0.0.1:" + server.Port;
            server.min_app_version = min_app_version;
            server.page_size = Math.Max(1, page_size);
            server.AddRoutes();
            server.listener = new HttpListener();
            server.listener.Prefixes.Add(server.BaseUrl + "/");
            server.listener.Start();
            server.listen_thread = new Thread(server.Listen) { IsBackground = true, Name = "rest server" };
            server.listen_thread.Start();
            return server;
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Stop()
        {
            listener.Close();
            listen_thread.Join(2000);
        }

        /// <summary>
        /// Read-only looks at the state, for tests: the app events received so far, and the
        /// product of an account's subscription (null when it has none).
        /// </summary>
        public AppEvent[] AppEvents()
        {
            lock (gate)
                return app_events.ToArray();
        }

        public string SubscriptionOf(string username)
        {
            lock (gate)
                return FindUser(username)?.subscription_product;
        }

        void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                Call call = new Call { method = context.Request.HttpMethod.ToUpperInvariant(), path = context.Request.Url.AbsolutePath, query = context.Request.QueryString };
                // Parsed outside the lock, so a large upload does not hold up other requests.
                try
                {
                    call.body = RequestBody.Parse(context.Request.ContentType, body.ToArray());
                }
                catch (FormatException e)
                {
                    call.body_error = e.Message;
                }
                lock (gate)
                {
                    reply = Dispatch(call, context.Request.Headers["Authorization"]);
                }
            }
            catch (Exception e)
            {
                reply = Detail(500, "server error: " + e.Message);
            }
            try
            {
                if (log_requests)
                    Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.PathAndQuery, reply.status);
                context.Response.StatusCode = reply.status;
                context.Response.ContentType = reply.content_type;
                context.Response.ContentLength64 = reply.data.Length;
                context.Response.OutputStream.Write(reply.data, 0, reply.data.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        Reply Dispatch(Call call, string authorization)
        {
            int width, height;
            // A map image request gets a blank light-grey PNG of the asked size, made once per
            // size and kept in map_images, where the map image server this replaces would send a
            // drawn map.
            if (call.method == "GET" && MapImage.TryParseSize(call.path, out width, out height))
                return MapPng(width, height);
            Media media;
            if (call.method == "GET" && media_by_path.TryGetValue(call.path, out media))
                return new Reply { content_type = media.content_type, data = media.data };

            string path = call.path.EndsWith("/") ? call.path : call.path + "/";
            bool method_mismatch = false;
            foreach (Route route in routes)
            {
                Match match = route.pattern.Match(path);
                if (!match.Success)
                    continue;
                if (route.method != call.method)
                {
                    method_mismatch = true;
                    continue;
                }
                call.match = match;
                // "Authorization: Token <key>"; a request that sends one must send a valid one.
                bool token_sent = !string.IsNullOrEmpty(authorization) && route.auth != Auth.None;
                if (token_sent && authorization.StartsWith("Token ", StringComparison.OrdinalIgnoreCase))
                    tokens.TryGetValue(authorization.Substring(6).Trim(), out call.user);
                if (call.user == null && (token_sent || route.auth == Auth.Required))
                    return Detail(401, token_sent ? "Invalid token." : "Authentication credentials were not provided.");
                return call.body_error != null ? Detail(400, call.body_error) : route.handler(call);
            }
            return method_mismatch ? Detail(405, "Method \"" + call.method + "\" not allowed.") : Detail(404, "Not found.");
        }

        void AddRoute(string method, string pattern, Auth auth, Func<Call, Reply> handler)
        {
            routes.Add(new Route { method = method, pattern = new Regex("^" + pattern + "$"), auth = auth, handler = handler });
        }

        Reply MapPng(int width, int height)
        {
            string key = width + "x" + height;
            if (!map_images.ContainsKey(key))
                map_images[key] = MapImage.BlankPng(width, height);
            return new Reply { content_type = "image/png", data = map_images[key] };
        }

        // ---- replies ----

        static Reply Json(int status, object body)
        {
            return new Reply { status = status, data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)) };
        }

        static Reply Detail(int status, string detail)
        {
            return Json(status, new { detail });
        }

        /// <summary>
        /// An error list per field, e.g. {"text": ["This field may not be blank."]}.
        /// </summary>
        static Reply FieldError(string field, string message)
        {
            return Json(400, new Dictionary<string, string[]> { { field, new[] { message } } });
        }

        /// <summary>
        /// One page of items, page=N in the query (from 1). With links_shape the reply is
        /// {links:{next,previous}, results}, else {next, previous, results}; next and
        /// previous are absolute URLs of the same list, or null at the ends.
        /// </summary>
        Reply Page<T>(Call call, IEnumerable<T> items, Func<T, object> to_json, bool links_shape)
        {
            List<T> all = items.ToList();
            int page = 1;
            string page_text = call.query["page"];
            int pages = Math.Max(1, (all.Count + page_size - 1) / page_size);
            if (page_text != null && (!int.TryParse(page_text, out page) || page < 1 || page > pages))
                return Detail(404, "Invalid page.");
            List<object> results = all.Skip((page - 1) * page_size).Take(page_size).Select(to_json).ToList();
            string next = page < pages ? PageUrl(call, page + 1) : null;
            string previous = page > 1 ? PageUrl(call, page - 1) : null;
            if (links_shape)
                return Json(200, new { links = new { next, previous }, results });
            return Json(200, new { next, previous, results });
        }

        string PageUrl(Call call, int page)
        {
            IEnumerable<string> parts = call.query.AllKeys.Where(key => key != null && key != "page")
                .Select(key => Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(call.query[key]));
            return BaseUrl + call.path + "?" + string.Join("&", parts.Concat(new[] { "page=" + page }));
        }

        /// <summary>
        /// Newest first unless the query asks ordering=date.
        /// </summary>
        static IEnumerable<T> ByDate<T>(Call call, IEnumerable<T> items, Func<T, DateTime> date, Func<T, int> id)
        {
            if (call.query["ordering"] == "date")
                return items.OrderBy(date).ThenBy(id);
            return items.OrderByDescending(date).ThenByDescending(id);
        }

        // ---- lookups ----

        Account FindUser(string username)
        {
            return accounts.FirstOrDefault(a => a.username == username);
        }

        Post FindPost(string slug)
        {
            return posts.FirstOrDefault(p => p.slug == slug && !p.deleted);
        }

        Relation FindRelation(string kind, Account from, object target)
        {
            return relations.FirstOrDefault(r => r.kind == kind && r.from == from && r.target == target && from != null);
        }

        bool Has(string kind, Account from, object target)
        {
            return FindRelation(kind, from, target) != null;
        }

        int CountTo(string kind, object target)
        {
            return relations.Count(r => r.kind == kind && r.target == target);
        }

        static string Slugify(string text, int id)
        {
            string slug = Regex.Replace((text ?? string.Empty).ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
            slug = slug.Substring(0, Math.Min(30, slug.Length)).Trim('-');
            return (slug.Length > 0 ? slug + "-" : string.Empty) + id;
        }

        // ---- JSON of the app's data classes (the fields it reads), with the flags as viewer sees them ----

        /// <summary>
        /// People.User.
        /// </summary>
        object UserJson(Account a, Account viewer)
        {
            if (a == null)
                return null;
            object profile_image = a.picture == null ? null : new { image = a.picture.url };
            return new
            {
                username = a.username,
                followers_count = CountTo("follow", a),
                is_followed_by_you = Has("follow", viewer, a),
                is_blocked_by_you = Has("block", viewer, a),
                is_flagged_by_you = Has("flag", viewer, a),
                profile = new { profile_image },
            };
        }

        /// <summary>
        /// PostImageDataObject or PostVideoDataObject.
        /// </summary>
        static object MediaJson(Media m)
        {
            if (m.kind == "video")
                return new { video = m.url };
            return new { image = m.url };
        }

        /// <summary>
        /// PostObjectData.
        /// </summary>
        object PostJson(Post p, Account viewer)
        {
            if (p == null)
                return null;
            return new
            {
                title = p.title,
                user = UserJson(p.user, viewer),
                post_type = p.post_type,
                description = p.description,
                slug = p.slug,
                text = p.text,
                image_url = p.images.Count > 0 ? p.images[0].url : string.Empty,
                video_url = p.videos.Count > 0 ? p.videos[0].url : string.Empty,
                lon = p.lon,
                lat = p.lat,
                alt = p.alt,
                post_images = p.images.Select(MediaJson).ToList(),
                post_videos = p.videos.Select(MediaJson).ToList(),
                comments_count = comments.Count(c => c.post == p),
                likes_count = CountTo("like", p),
                followers_count = CountTo("follow", p),
                view_count = p.view_count,
                is_followed_by_you = Has("follow", viewer, p),
                is_blocked_by_you = Has("block", viewer, p),
                is_flagged_by_you = Has("flag", viewer, p),
                url_links_enabled = p.url_links_enabled,
                auto_focused_on_spawn = p.auto_focused_on_spawn,
            };
        }

        /// <summary>
        /// CommentObjectData; parent_comment nests the whole chain of parents.
        /// </summary>
        object CommentJson(Comment c, Account viewer)
        {
            if (c == null)
                return null;
            return new
            {
                from_user = UserJson(c.user, viewer),
                slug = c.slug,
                text = c.text,
                parent_comment = CommentJson(c.parent, viewer),
                is_blocked_by_you = Has("block", viewer, c),
                is_flagged_by_you = Has("flag", viewer, c),
            };
        }

        static string TargetName(object target)
        {
            Post post = target as Post;
            Comment comment = target as Comment;
            return post != null ? "post_" + post.slug : comment != null ? "comment_" + comment.slug : ((Account)target).username;
        }

        /// <summary>
        /// LikeObjectData, FollowObjectData or BlockObjectData (and the same shape for a flag).
        /// </summary>
        object RelationJson(Relation r, Account viewer)
        {
            Dictionary<string, object> json = new Dictionary<string, object>
            {
                { "from_user", UserJson(r.from, viewer) },
                { "slug", r.kind + "-" + r.id },
            };
            if (r.kind == "like")
                return json;
            string prefix = r.kind == "follow" ? "followed_" : r.kind == "block" ? "blocked_" : "flagged_";
            json[prefix + "user"] = UserJson(r.target as Account, viewer);
            return json;
        }

        /// <summary>
        /// ActionObjectData: subject is the value tuple ("post", slug) and video_url ends in
        /// "/cursor=<action id>", the key the app uses to show each action once.
        /// </summary>
        object ActionJson(FeedAction a, Account viewer)
        {
            bool shared = a.verb == "shared";
            return new
            {
                from_user = UserJson(a.actor, viewer),
                verb = a.verb,
                action_post = shared ? PostJson(a.post, viewer) : null,
                target_post = PostJson(a.post, viewer),
                target_user = UserJson(a.post.user, viewer),
                subject = new { Item1 = "post", Item2 = a.post.slug },
                video_url = BaseUrl + "/api/actions_list/cursor=" + a.id,
            };
        }
    }
}
