/*
 * Plain property holders for one image entry and one video entry of a post, each with a title, a
 * date, a slug, a numeric user id, a media value and a URL. The URL properties carry explicit
 * Newtonsoft JSON names.
 */
using Newtonsoft.Json;
using System;

namespace PostObjects
{
    // image
    public class PostImageDataObject
    {
        public string title { get; set; }
        /// <summary>
        /// DateTimeOffset keeps the time zone offset, unlike the DateTime date on PostObjectData.
        /// </summary>
        public DateTimeOffset date { get; set; }
        public string slug { get; set; }
        public long user { get; set; }
        public string image { get; set; }
        [JsonProperty("image_url")]
        public string image_url { get; set; }
    }

    // Video
    public class PostVideoDataObject
    {
        public string title { get; set; }
        public DateTimeOffset date { get; set; }
        public string slug { get; set; }
        public long user { get; set; }
        public string video { get; set; }
        [JsonProperty("video_url")]
        public string video_url { get; set; }
    }

}
