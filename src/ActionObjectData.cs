using System;
using System.Collections.Generic;

/// <summary>
/// A feed entry pairs an action object with a target, each in three typed slots; action_object_type
/// and target_object_type tell which slot to read.
/// </summary>
public class ActionObjectData
{
    public string title { get; set; }
    public People.User from_user { get; set; }
    public string slug { get; set; }
    public string verb { get; set; }
    public string object_type { get; set; }
    public string action_object_type { get; set; }
    public string target_object_type { get; set; }
    public DateTime date { get; set; }
    public PostObjects.PostObjectData action_post { get; set; }
    public People.User action_user { get; set; }
    public CommentObjectData action_comment { get; set; }
    public PostObjects.PostObjectData target_post { get; set; }
    public People.User target_user { get; set; }
    public CommentObjectData target_comment { get; set; }
    /// <summary>
    /// What the action is about: its kind ("post") and id (the post's slug).
    /// </summary>
    public (string, string id) subject { get; set; }
    /// <summary>
    /// The action's own URL; its part after "/cursor=" tells one action from another.
    /// </summary>
    public string video_url { get; set; }
}

/// <summary>
/// Feed page; count totals all pages, while results holds only this one.
/// </summary>
public class ActionListSearchData
{
    public Links links { get; set; }
    public int count { get; set; }
    public List<ActionObjectData> results { get; set; }
}
