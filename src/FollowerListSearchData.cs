/*
 * Wraps a list of FollowObjectData entries with a count and Links.
 */
using System.Collections.Generic;

public class FollowerListSearchData
{
    public Links links { get; set; }
    public int count { get; set; }
    public List<FollowObjectData> results { get; set; }
}
