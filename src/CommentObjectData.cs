/*
 * Comment data: CommentObjectData is one comment, CommentListSearchData wraps a list of them with
 * a count and a Links value, and CreateCommentObjectData carries only text.
 */
using System;
using System.Collections.Generic;

public class CommentObjectData
{
    public string title { get; set; }
    public string url { get; set; }
    public People.User from_user { get; set; }
    public string slug { get; set; }
    public string object_type { get; set; }
    public string target_object_type { get; set; }
    public string text { get; set; }
    public DateTime date { get; set; }
    public int commented_post { get; set; }
    /// <summary>
    /// This has the same type as the enclosing class, so one comment can point to another and form
    /// a chain.
    /// </summary>
    public CommentObjectData parent_comment { get; set; }
    public bool is_blocked_by_you { get; set; }
    public bool is_flagged_by_you { get; set; }
    public int replies { get; set; }
    public int likes_count { get; set; }
}

public class CommentListSearchData
{
    public Links links { get; set; }
    public int count { get; set; }
    public List<CommentObjectData> results { get; set; }
}

public class CreateCommentObjectData
{
    /// <summary>
    /// This is a public field, unlike the properties used by the other classes here.
    /// </summary>
    public string text;
}
