/*
 * One follow record holds who followed and when, with separate references for a followed post,
 * user or comment, any of which may be unset.
 */
using System;

public class FollowObjectData
{
    public string title { get; set; }
    public People.User from_user { get; set; }
    public string slug { get; set; }
    public string object_type { get; set; }
    public string target_object_type { get; set; }
    public DateTime date { get; set; }
    public PostObjects.PostObjectData followed_post { get; set; }
    public People.User followed_user { get; set; }
    public CommentObjectData followed_comment { get; set; }
}
