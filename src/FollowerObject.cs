using System;
using PostObjects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GeneralUtilitiesNS;

/// <summary>
/// One row of a follower-style list (my followers, I'm following, I'm blocking, a post's likes and
/// followers), with follow, block and flag toggles for the shown user. PostObject and CommentObject
/// build on it for their author.
/// </summary>
public class FollowerObject : MonoBehaviour
{
    public PostObject parent_post;

    public People.User user;

    public FollowObjectData follower_data;

    public RawImage follower_profile_pic;

    public TMP_Text FollowerUserUserNameText;
    public TMP_Text FollowerUserFollowersText;

    public GameObject FollowUserButton;
    public GameObject BlockUserButton;
    public GameObject FlagUserButton;

    /// <summary>
    /// Shows the user alone; follower_data is filled with that user as from_user, so the duplicate
    /// scans of the lists can read it.
    /// </summary>
    public void SetUpFollower(People.User user)
    {
        this.user = user;
        follower_data = new FollowObjectData();
        follower_data.from_user = user;

        try
        {
            FollowerUserUserNameText.text = user.username;
            FollowerUserFollowersText.text = $"{user.followers_count.ToString()} Followers";
        }
        catch (Exception e)
        {
        }

        try
        {
            if (!string.IsNullOrEmpty(user.profile.profile_image.image))
            {
                AwaitExtensions.WrapErrors(GeneralUtilities.Instance.SetImageFromUrl(user.profile.profile_image.image, null, follower_profile_pic));
            }
        }
        catch (Exception e)
        {
        }

        try { _SetFollowedByUserStatus(user.is_followed_by_you); } catch (Exception e) { }
        try { _SetUserBlockedByUserStatus(user.is_blocked_by_you); } catch (Exception e) { }
        try { _SetUserFlaggedByUserStatus(user.is_flagged_by_you); } catch (Exception e) { }
    }

    /// <summary>
    /// false shows the follower (from_user); true shows the followed user, as the following list
    /// does.
    /// </summary>
    public void SetUpFollower(FollowObjectData follower_data, bool show_followed_user)
    {
        SetUpFollower(show_followed_user ? follower_data.followed_user : follower_data.from_user);
        this.follower_data = follower_data;
    }

    /// <summary>
    /// false shows the blocker (from_user); true shows the blocked user, as the blocking list does.
    /// </summary>
    public void SetUpFollower(BlockObjectData block_data, bool show_blocked_user)
    {
        SetUpFollower(show_blocked_user ? block_data.blocked_user : block_data.from_user);
    }

    public void OnFollowUserToggleClicked()
    {
        if (!user.is_followed_by_you)
        {
            AwaitExtensions.WrapErrors(RestAPI.Instance.CreateUserFollow(user, this));
        }
        else
        {
            AwaitExtensions.WrapErrors(RestAPI.Instance.UserUnFollow(user, this));
        }
    }

    public void FollowUserToggleClickedCallback(bool is_followed_by_you)
    {
        user.is_followed_by_you = is_followed_by_you;
        _SetFollowedByUserStatus(is_followed_by_you);
    }

    private void _SetFollowedByUserStatus(bool status)
    {
        FollowUserButton.GetComponent<Image>().color = status ? Color.green : Color.grey;
    }

    public void OnBlockUserToggleClicked()
    {
        if (!user.is_blocked_by_you)
        {
            AwaitExtensions.WrapErrors(RestAPI.Instance.CreateUserBlock(user, this));
        }
        else
        {
            AwaitExtensions.WrapErrors(RestAPI.Instance.UserUnBlock(user, this));
        }
    }

    public void BlockUserToggleClickedCallback(bool is_blocked_by_you)
    {
        user.is_blocked_by_you = is_blocked_by_you;
        _SetUserBlockedByUserStatus(is_blocked_by_you);
    }

    private void _SetUserBlockedByUserStatus(bool status)
    {
        BlockUserButton.GetComponent<Image>().color = status ? Color.green : Color.grey;
    }

    public void OnFlagUserToggleClicked()
    {
        if (!user.is_flagged_by_you)
        {
            AwaitExtensions.WrapErrors(RestAPI.Instance.CreateUserFlag(user, this));
        }
        else
        {
            AwaitExtensions.WrapErrors(RestAPI.Instance.UserUnFlag(user, this));
        }
    }

    public void FlagUserToggleClickedCallback(bool is_flagged_by_you)
    {
        user.is_flagged_by_you = is_flagged_by_you;
        _SetUserFlaggedByUserStatus(is_flagged_by_you);
    }

    private void _SetUserFlaggedByUserStatus(bool status)
    {
        FlagUserButton.GetComponent<Image>().color = status ? Color.green : Color.grey;
    }
}
