/*
 * Blocking records: BlockingListSearchData wraps BlockObjectData entries with a count and a Links
 * value, and each entry may reference a blocked post, user or comment.
 */
using System;
using System.Collections.Generic;

public class BlockingListSearchData
{
    public Links links { get; set; }
    public int count { get; set; }
    public List<BlockObjectData> results { get; set; }
}

public class BlockObjectData
{
    public string title { get; set; }
    public People.User from_user { get; set; }
    public string slug { get; set; }
    public string object_type { get; set; }
    public string target_object_type { get; set; }
    public DateTime date { get; set; }
    /// <summary>
    /// Each kind of blocked item has its own reference, and nothing here requires exactly one to be
    /// set.
    /// </summary>
    public PostObjects.PostObjectData blocked_post { get; set; }
    public People.User blocked_user { get; set; }
    public CommentObjectData blocked_comment { get; set; }
}
