/*
 * UI entry for one user in a post's likes. SetUpLike fills in the username, follower count and
 * profile picture from the like data and colours the follow, block and flag buttons. Each button
 * click sends a create or remove request through RestAPI.Instance, chosen by the current flag on
 * like_data.from_user. It passes this component along so the matching Callback method can recolour
 * the button with the returned state. Green means the relation is active and grey means it is not.
 */
using System.Net.Http;
using System.Web;
using System;
using Newtonsoft.Json;
using PostObjects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using GeneralUtilitiesNS;

public class LikedByObject : MonoBehaviour
{
    public PostObject parent_post;

    public GameObject like_object;

    public RawImage like_profile_pic;

    public TMP_Text LikeUserUserNameText;
    public TMP_Text LikeUserFollowersText;
    public RawImage LikeBackGroundImage;

    public LikeObjectData like_data;
    
    public GameObject FollowUserButton;
    public GameObject BlockUserButton;
    public GameObject FlagUserButton;

    public string like_slug = string.Empty;

    public Color LikeBackgroundColor = new Color(100, 22, 200);

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Each part runs in its own try block, so a missing profile, image or flag does not stop the
    /// remaining buttons from being coloured; the outer block guards the name and follower text.
    /// The profile image load is started without await, so the picture can appear after this method
    /// returns.
    /// </summary>
    public void SetUpLike(LikeObjectData like_data)
    {
        try
        {
            this.like_data = like_data;
            LikeUserUserNameText.text = like_data.from_user.username;
            LikeUserFollowersText.text = $"{like_data.from_user.followers_count.ToString()} Followers";
            
            try
            {
                // Skips loading when there is no profile image or its URL is empty, which leaves
                // like_profile_pic unchanged.
                if (like_data.from_user.profile.profile_image != null)
                {
                    if (!string.IsNullOrEmpty(like_data.from_user.profile.profile_image.image))
                    {
                        string url = like_data.from_user.profile.profile_image.image;
                        AwaitExtensions.WrapErrors(  GeneralUtilities.Instance.SetImageFromUrl(url, null, like_profile_pic));
                    }
                }
            }
            catch (Exception e)
            {
            }
            
            try
            {
	            if (like_data.from_user.is_followed_by_you)
	            {
		            this._SetFollowedByUserStatus(true);
	            }
	            else
	            {
		            this._SetFollowedByUserStatus(false);
	            }
            }
            catch (Exception e)
            {
            }
            
            try
            {
	            if (like_data.from_user.is_blocked_by_you)
	            {
		            this._SetUserBlockedByUserStatus(true);
	            }
	            else
	            {
		            this._SetUserBlockedByUserStatus(false);
	            }
            }
            catch (Exception e)
            {
            }
            
            try
            {
	            if (like_data.from_user.is_flagged_by_you)
	            {
		            this._SetUserFlaggedByUserStatus(true);
	            }
	            else
	            {
		            this._SetUserFlaggedByUserStatus(false);
	            }
            }
            catch (Exception e)
            {
            }
            
        }
        catch (Exception e)
        {
        }
    }
    
    /// <summary>
    /// Chooses by the stored flag: a user not yet followed gets CreateUserFollow, a followed user
    /// gets UserUnFollow. The button colour changes only when FollowUserToggleClickedCallback is
    /// called, not here.
    /// </summary>
    public void OnFollowUserToggleClicked()
    {
	    if (!like_data.from_user.is_followed_by_you)
	    {
		    //User is not yet followed, so follow user
		    AwaitExtensions.WrapErrors( RestAPI.Instance.CreateUserFollow(like_data.from_user, this));
	    }
	    else
	    {
		    //User is already followed so unfollow user
		    AwaitExtensions.WrapErrors( RestAPI.Instance.UserUnFollow(like_data.from_user, this));
	    }
    }

    /// <summary>
    /// Receives the state after the follow request and recolours the button; it does not write to
    /// like_data itself.
    /// </summary>
    public void FollowUserToggleClickedCallback(bool is_followed_by_you)
    {
	    _SetFollowedByUserStatus(is_followed_by_you);
    }
    
    /// <summary>
    /// Green for followed, grey otherwise; the button needs an Image component.
    /// </summary>
    private void _SetFollowedByUserStatus(bool status)
    {
	    if (status)
	    {
		    FollowUserButton.GetComponent<Image>().color = Color.green;
	    }
	    else
	    {
		    FollowUserButton.GetComponent<Image>().color = Color.grey;
	    }
    }
    
    /// <summary>
    /// Same pattern as following: CreateUserBlock when not blocked, UserUnBlock when blocked;
    /// recolouring waits for BlockUserToggleClickedCallback.
    /// </summary>
    public void OnBlockUserToggleClicked()
    {
	    if (!like_data.from_user.is_blocked_by_you)
	    {
		    //block user
		    AwaitExtensions.WrapErrors( RestAPI.Instance.CreateUserBlock(like_data.from_user, this));
	    }
	    else
	    {
		    //unblock user
		    AwaitExtensions.WrapErrors( RestAPI.Instance.UserUnBlock(like_data.from_user, this));
	    }
    }
    
    public void BlockUserToggleClickedCallback(bool is_blocked_by_you)
    {
	   _SetUserBlockedByUserStatus(is_blocked_by_you);
    }
    
    private void _SetUserBlockedByUserStatus(bool status)
    {
	    if (status)
	    {
		    BlockUserButton.GetComponent<Image>().color = Color.green;
	    }
	    else
	    {
		    BlockUserButton.GetComponent<Image>().color = Color.grey;
	    }
    }
    
    /// <summary>
    /// Same pattern for flags: CreateUserFlag when not flagged, UserUnFlag when flagged;
    /// FlagUserToggleClickedCallback recolours the button.
    /// </summary>
    public void OnFlagUserToggleClicked()
    {
	    if (!like_data.from_user.is_flagged_by_you)
	    {
		    //user is not flagged, create a flag
		    AwaitExtensions.WrapErrors( RestAPI.Instance.CreateUserFlag(like_data.from_user, this));
	    }
	    else
	    {
		    //user is already flagged, delete flag
		    AwaitExtensions.WrapErrors( RestAPI.Instance.UserUnFlag(like_data.from_user, this));
	    }
    }

    public void FlagUserToggleClickedCallback(bool is_flagged_by_you)
    {
	    _SetUserFlaggedByUserStatus(is_flagged_by_you);
    }
    
    private void _SetUserFlaggedByUserStatus(bool status)
    {
	    if (status)
	    {
		    FlagUserButton.GetComponent<Image>().color = Color.green;
	    }
	    else
	    {
		    FlagUserButton.GetComponent<Image>().color = Color.grey;
	    }
    }
}
