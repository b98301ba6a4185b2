/*
 * Shows one comment with reply, like, block and flag buttons, and passes the author to the
 * inherited SetUpFollower. SetUpComment fills the text and button colors from a CommentObjectData,
 * which then stays the record of block and flag state. Each button handler sends a request through
 * RestAPI.Instance, and the matching callback writes the result back and recolors the button, so
 * the next click on that button picks the opposite request. Reply selection is a single shared
 * slot on WVSocial.Instance, not a per-comment flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CommentObject : FollowerObject
{
    public GameObject comment_object;
    public TMP_Text CommentObjectText;
    public RawImage comment_profile_pic; // RawImage, not Image
    public GameObject ReplyToCommentButton;
    public GameObject LikeCommentButton;
    public GameObject CommentLikesButton;
    public TMP_Text UserFollowersText;
    public Text CommentLikesText;
    public CommentObjectData comment_data;
    public GameObject BlockCommentButton;
    public GameObject UnBlockCommentButton;
    public GameObject FlagCommentButton;
    public GameObject UnFlagCommentButton;

    public string comment_text = string.Empty;
    public string comment_slug = string.Empty;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// A null comment_data throws at the first line, which is outside every try. Later failures are
    /// caught section by section, so a bad text field does not stop the block and flag buttons from
    /// being set.
    /// </summary>
    public void SetUpComment(CommentObjectData comment_data)
    {
        this.user = comment_data.from_user;

        // Set up follower
        SetUpFollower(user);

        try
        {
            this.comment_data = comment_data;

            // comment data              
            try
            {
                comment_slug = comment_data.slug;

                // A reply is shown as "@", the parent author, " :" and the text; for example,
                // parent author u1 and text hi give "@u1 :hi". If the parent's username is empty,
                // the text keeps its previous value.
                if (comment_data.parent_comment != null)
                {
                    if (!string.IsNullOrEmpty(comment_data.parent_comment.from_user.username))
                    {
                        CommentObjectText.text = string.Format("@{0} :{1}",
                                                    comment_data.parent_comment.from_user.username,
                                                    comment_data.text);
                    }
                }
                else
                {
                    CommentObjectText.text = comment_data.text;
                }

            }
            catch (Exception)
            {
                // If reading the parent fails, for example because from_user is null, the plain
                // text is shown instead.
                CommentObjectText.text = comment_data.text;
            }

            try
            {
                if (comment_data.is_blocked_by_you)
                    _SetCommentBlockedByUserStatus(true);
                else
                    _SetCommentBlockedByUserStatus(false);
            }
            catch (Exception)
            {

            }

            // flag status
            try
            {
                if (comment_data.is_flagged_by_you)
                    _SetCommentFlaggedByUserStatus(true);
                else
                    _SetCommentFlaggedByUserStatus(false);
            }
            catch (Exception)
            {
            }

        }
        catch (Exception)
        {
        }
    }

    public void ToggleReply()
    {
        // The first click stores this comment as the reply target and turns its button green. A
        // click on any comment while a target is set only clears that target, so selecting a
        // different comment takes a second click.
        if (WVSocial.Instance.CommentToReplyTo == null)
        {
            WVSocial.Instance.CommentToReplyTo = this;
            ReplyToCommentButton.GetComponent<Image>().color = Color.green;
        }
        else
        {
            // The cleared target's button turns grey, whichever comment was clicked.
            WVSocial.Instance.CommentToReplyTo.ReplyToCommentButton.GetComponent<Image>().color = Color.gray;
            WVSocial.Instance.CommentToReplyTo = null;
        }
    }

    public void OnLikeCommentToggleClicked()
    {
        // The button turns green only when the callback runs, and no method in this class turns it
        // back.
        RestAPI.Instance.CreateCommentLike(parent_post, this).WrapErrors();
    }

    public void LikeCommentToggleClickedCallback()
    {
        LikeCommentButton.GetComponent<Image>().color = Color.green;
    }

    public void OnBlockCommentToggleClicked()
    {
        // Chooses block or unblock from comment_data, which the callback keeps up to date.
        if (!comment_data.is_blocked_by_you)
        {
            RestAPI.Instance.CreateCommentBlock(parent_post,
                                                        this,
                                                        this).WrapErrors();
        }
        else
        {
            RestAPI.Instance.CommentUnBlock(parent_post,
                                                        this,
                                                        this).WrapErrors();
        }
    }

    public void BlockCommentToggleClickedCallback(bool is_blocked_by_you)
    {
        comment_data.is_blocked_by_you = is_blocked_by_you;
        _SetCommentBlockedByUserStatus(is_blocked_by_you);
    }

    /// <summary>
    /// Green marks a blocked comment and grey an unblocked one; the flag button uses the same
    /// colors.
    /// </summary>
    void _SetCommentBlockedByUserStatus(bool status)
    {
        if (status)
            BlockCommentButton.GetComponent<Image>().color = Color.green;
        else
            BlockCommentButton.GetComponent<Image>().color = Color.grey;
    }

    public void OnFlagCommentToggleClicked()
    {
        // Flag state is read from the comment data, and the callback updates it.
        if (!comment_data.is_flagged_by_you)
        {
            RestAPI.Instance.CreateCommentFlag(parent_post,
                                                        this,
                                                        this).WrapErrors();
        }
        else
        {
            RestAPI.Instance.CommentUnFlag(parent_post,
                                                    this,
                                                    this).WrapErrors();
        }
    }

    public void FlagCommentToggleClickedCallback(bool is_flagged_by_you)
    {
        comment_data.is_flagged_by_you = is_flagged_by_you;
        _SetCommentFlaggedByUserStatus(is_flagged_by_you);
    }

    void _SetCommentFlaggedByUserStatus(bool status)
    {
        if (status)
            FlagCommentButton.GetComponent<Image>().color = Color.green;
        else
            FlagCommentButton.GetComponent<Image>().color = Color.grey;
    }

}
