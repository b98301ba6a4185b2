/*
 * LikeListSearchData wraps LikeObjectData entries, each recording who liked what and when, with a
 * count and a Links value.
 */
using System;
using System.Collections.Generic;

public class LikeObjectData
{
    public string title { get; set; }
    public People.User from_user { get; set; }
    public string slug { get; set; }
    public string object_type { get; set; }
    public string target_object_type { get; set; }
    public DateTime date { get; set; }
    /// <summary>
    /// The liked post and comment are held as int values, not object references.
    /// </summary>
    public int liked_post { get; set; }
    public int liked_comment { get; set; }
    public int replies { get; set; }
    public int likes { get; set; }
}

public class LikeListSearchData
{
    public Links links { get; set; }
    public int count { get; set; }
    public List<LikeObjectData> results { get; set; }
}
