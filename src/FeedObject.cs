using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GeneralUtilitiesNS;

/// <summary>
/// One row of the feed: who did what to which post.
/// </summary>
public class FeedObject : MonoBehaviour
{
    public ActionObjectData action_data;

    public RawImage feed_profile_pic;
    public TMP_Text FeedUserNameText;
    public TMP_Text FeedActionText;

    /// <summary>
    /// false shows the user who acted (from_user); true shows the target user.
    /// </summary>
    public void SetUpFeed(ActionObjectData action_data, bool show_target_user)
    {
        this.action_data = action_data;
        People.User shown_user = show_target_user ? action_data.target_user : action_data.from_user;
        PostObjects.PostObjectData post = action_data.target_post ?? action_data.action_post;

        try
        {
            FeedUserNameText.text = shown_user.username;
            FeedActionText.text = string.Format("{0} {1} {2}", shown_user.username, action_data.verb, post.title);
        }
        catch (Exception e)
        {
        }

        try
        {
            if (!string.IsNullOrEmpty(shown_user.profile.profile_image.image))
            {
                AwaitExtensions.WrapErrors(GeneralUtilities.Instance.SetImageFromUrl(shown_user.profile.profile_image.image, null, feed_profile_pic));
            }
        }
        catch (Exception e)
        {
        }
    }
}
