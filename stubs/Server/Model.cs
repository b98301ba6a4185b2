// Replacement of the app's REST server for local runs and tests: the in-memory records it keeps.
using System;
using System.Collections.Generic;

namespace ServerReplacement
{
    public class Account
    {
        public int id;
        public string username, email = string.Empty;
        public string password_salt, password_hash; // no password for an account made by a Facebook login
        public string token;                        // one per account, made at its first sign-in
        public string facebook_token;               // the access token standing for its Facebook account
        public Media picture;
        public string subscription_product;
        public bool notification_seen;
    }

    public class Media
    {
        public int id;
        public string kind, url, content_type; // kind: "image" or "video"; url: absolute
        public byte[] data;
    }

    public class Post
    {
        public int id, view_count;
        public string slug, title, post_type, description, text;
        public Account user;
        public double lat, lon, alt;
        public bool url_links_enabled, auto_focused_on_spawn, deleted;
        public DateTime date;
        public List<Media> images = new List<Media>(), videos = new List<Media>();
    }

    public class Comment
    {
        public int id;
        public string slug, text;
        public Account user;
        public Post post;
        public Comment parent; // null for a top-level comment
        public DateTime date;
    }

    /// <summary>
    /// A like, follow, block or flag from one account to an Account, Post or Comment.
    /// </summary>
    public class Relation
    {
        public int id;
        public string kind; // "like", "follow", "block", "flag"
        public Account from;
        public object target;
        public DateTime date;
    }

    /// <summary>
    /// A feed entry: "shared" when an account creates a post, "followed" when one follows a post.
    /// </summary>
    public class FeedAction
    {
        public int id;
        public string verb;
        public Account actor;
        public Post post;
        public DateTime date;
    }

    public class AppEvent
    {
        public string activity_type, app_serial;
        public Account user;
    }
}
