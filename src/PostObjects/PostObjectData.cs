/*
 * Holds one post's data as settable properties: author, type strings, text, media URLs and file
 * lists, a lon/lat/alt position, nested image and video entries, counters and flags such as
 * is_followed_by_you. The nested lists reuse PostImageDataObject and PostVideoDataObject, and
 * PostListSearchData carries these objects in its results list.
 */
using People;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PostObjects
{
    [Serializable]
    public class PostObjectData
    {
        public string title { get; set; }
        public User user { get; set; }
        public string object_type { get; set; }
        public string post_type { get; set; }
        /// <summary>
        /// A plain DateTime, unlike the DateTimeOffset dates on the nested image and video entries,
        /// so no offset is stored with it.
        /// </summary>
        public DateTime date { get; set; }
        public string description { get; set; }
        public string slug { get; set; }
        public string text { get; set; }
        public string image_url { get; set; }
        public string video_url { get; set; }
        public double lon { get; set; }
        public double lat { get; set; }
        public double alt { get; set; }
        public List<string> video_files { get; set; }
        public List<string> image_files { get; set; }
        public List<PostImageDataObject> post_images { get; set; }
        public List<PostVideoDataObject> post_videos { get; set; }
        public int comments_count { get; set; }
        public int likes_count { get; set; }
        public int followers_count { get; set; }
        public int view_count { get; set; }
        public bool is_followed_by_you { get; set; }
        public bool is_blocked_by_you { get; set; }
        public bool is_flagged_by_you { get; set; }
        public bool url_links_enabled { get; set; }
        public bool auto_focused_on_spawn { get; set; }
    }
}
