/*
 * Loads social lists from RestAPI and turns each page of results into rows cloned from template
 * objects. The lists are a post's comments, likes and followers, and the signed-in user's
 * followers, followed users, blocked users, feed actions and own posts. Each Load method awaits
 * one page and stores it with its result count in a field. Most of them clear the container when
 * no next link is given and append when one is. Start launches five endless polling loops that
 * watch the scroll position of the user's lists: they load the next page near the bottom and
 * reload when the content is pulled down past the top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using PostObjects;

/// <summary>
/// Other code reaches this component through the static Instance. The polling loops read the paging
/// fields written by the Load methods. If such a field or its links is still null, reading next
/// throws and the loop's catch skips the load.
/// </summary>
public class WVSocial : MonoBehaviour
{
    
    /// <summary>
    /// Cloned once per new comment in LoadPostComments. The clone's CommentObject is used without a
    /// null check, so a template lacking it throws and only that comment is skipped.
    /// </summary>
    public GameObject CommentTemplateObject;
    public RawImage CommentObjectUserPic;
    /// <summary>
    /// When set at the time CreatePostComment runs, the new comment is sent as a reply to this row
    /// and the row's ToggleReply is called.
    /// </summary>
    public CommentObject CommentToReplyTo;
    
    /// <summary>
    /// Cloned only by LoadPostLikes_Old; LoadPostLikes builds like rows from FollowerTemplateObject
    /// instead.
    /// </summary>
    public GameObject LikeTemplateObject;
    public RawImage LikeObjectUserPic;
    
    /// <summary>
    /// Shared row template for post likes, post followers, user followers, followed users and
    /// blocked users; each clone needs a FollowerObject component.
    /// </summary>
    public GameObject FollowerTemplateObject;
    public RawImage FollowerObjectUserPic;
    
    /// <summary>
    /// Replaced by a new User carrying only the signed-in username on every LoadUserFollowers,
    /// LoadUserFollowing and LoadUserBlocking call, then passed to the matching RestAPI request.
    /// </summary>
    public People.User user_object;
    /// <summary>
    /// Last page of the user's followers; its links.next is the URL the followers polling loop
    /// loads when the list nears its end.
    /// </summary>
    public FollowerListSearchData follower_list_search_data;
    /// <summary>
    /// Result count of the last loaded page only, not a running total across pages.
    /// </summary>
    public int followers_page_results_count;
    public GameObject FollowersContainer;
    /// <summary>
    /// Scroll content of the followers list; its localPosition.y and sizeDelta.y drive both paging
    /// and pull-to-refresh in RefreshUserFollowersPositionCheck.
    /// </summary>
    public RectTransform UserFollowersContainerContentRect;
    
    public FollowerListSearchData following_list_search_data;
    public int following_page_results_count;
    public GameObject UserFollowingContainer;
    public RectTransform UserFollowingContainerContentRect;
    
    public BlockingListSearchData blocking_list_search_data;
    public int blocking_page_results_count;
    public GameObject UserBlockingContainer;
    public RectTransform UserBlockingContainerContentRect;
    
    public GameObject PostTemplateObject;
    
    /// <summary>
    /// Assigned in Start, so it is null until this component's Start has run; if several instances
    /// exist, the last one to start wins.
    /// </summary>
    public static WVSocial Instance;
    
    /// <summary>
    /// Last page of feed actions; links.next drives feed paging.
    /// </summary>
    public ActionListSearchData action_list_search_data;
    public int action_page_results_count;
    
    public GameObject UserFeedContainer;
    public RectTransform UserFeedContainerContentRect;
    public GameObject FeedTemplateObject;

    /// <summary>
    /// Last page of the user's posts; unlike the other lists, paging reads its next field directly
    /// rather than links.next.
    /// </summary>
    public PostListSearchData post_list_search_data;
    public int my_posts_page_results_count;

    public GameObject UserPostsContainer;
    public RectTransform UserPostsContainerContentRect;


    // Start is called before the first frame update
    void Start()
    {
        // Set before the loops start, because the loops and the Load methods reach templates
        // through WVSocial.Instance.
        Instance = this;
        
        // Each PositionCheck task loops with while (true) and has no exit, so it polls for as long
        // as it keeps being resumed.
        RefreshUserFollowersPositionCheck().WrapErrors();

        try
        {
            RefreshUserPostsPositionCheck().WrapErrors();
        }
        catch (Exception ex)
        {
        }

        try
        {
            RefreshUserFeedPositionCheck().WrapErrors();
        }
        catch (Exception ex)
        {
        }

        try
        {
            RefreshUserBlockingPositionCheck().WrapErrors();
        }
        catch (Exception ex)
        {
        }

        try
        {
            RefreshUserFollowingPositionCheck().WrapErrors();
        }
        catch (Exception ex)
        {
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
    
    /// <summary>
    /// Adds one page of comments to the post's container without clearing it first. A comment
    /// whose slug already matches a shown CommentObject is skipped, so reloading the same page adds
    /// no duplicates. The duplicate scan walks every child for each result, so the cost grows with
    /// page size times shown rows.
    /// </summary>
    public async Task LoadPostComments(PostObjects.PostObject post_object, string next = null, string previous = null)
    {
        // A failing request is not caught here: it propagates to the caller and leaves the post's
        // stored page and rows unchanged.
        CommentListSearchData comment_search_data = await RestAPI.Instance.GetPostComments(post_object, null, next, previous);

        // Replaces the post's previous page data, so the post keeps the paging links of the latest
        // page fetched.
        post_object.comment_list_search_data = comment_search_data;
        post_object.comments_page_results_count = comment_search_data.results.Count;
        
        foreach (CommentObjectData comment in comment_search_data.results)
        {
            // The outer try wraps the duplicate scan, so a failure there skips only this comment
            // and the loop goes on with the rest of the page.
            try
            {
                bool comment_already_exists = false;

                foreach (Transform child in post_object.CommentsContainer.transform)
                {
                    if (child.gameObject.GetComponent<CommentObject>())
                    {
                        string comment_slug = child.gameObject.GetComponent<CommentObject>().comment_slug;

                        // There is no break on a match; the scan still visits every child, but the
                        // flag only ever turns true.
                        if (comment_slug == comment.slug)
                        {
                            comment_already_exists = true;
                        }
                    }
                }
                
                if (!comment_already_exists)
                {
                    try
                    {
                        GameObject CommentGameObject = Instantiate(WVSocial.Instance.CommentTemplateObject) as GameObject;
                        // Passing false keeps the template's local position, rotation and scale
                        // relative to the new parent, which layout groups expect, instead of
                        // keeping its world placement.
                        CommentGameObject.transform.SetParent(post_object.CommentsContainer.transform, false);
                        // The first page (a refresh) holds the newest comments: a new one goes
                        // above the rows already shown, at its place on the page.
                        if (next == null)
                        {
                            // Example: with a first page [c0, c1, c2] where only c1 is new, c1 is
                            // placed at sibling index 1, after c0's row and before older rows.
                            CommentGameObject.transform.SetSiblingIndex(comment_search_data.results.IndexOf(comment));
                        }

                        CommentObject CommentObject_Object = CommentGameObject.GetComponent<CommentObject>();

                        // The post link is assigned before SetUpComment runs, so it is already in
                        // place during setup.
                        CommentObject_Object.parent_post = post_object;

                        CommentObject_Object.SetUpComment(comment);
                    }
                    catch (Exception wtf)
                    {
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// Builds the request body from the post's comment input text and hands it to RestAPI along
    /// with any reply target, then yields one frame and ends.
    /// </summary>
    public IEnumerator CreatePostComment(PostObjects.PostObject post_object)
    {
        CreateCommentObjectData comment_object = new CreateCommentObjectData();
        comment_object.text = post_object.CommentTextInputField.text;

        CommentObject comment_to_reply_to = null;

        // Only when a reply target is set is it copied and toggled; otherwise null goes to RestAPI
        // and the comment is posted at top level.
        if (CommentToReplyTo != null)
        {
            comment_to_reply_to = CommentToReplyTo;
            CommentToReplyTo.ToggleReply();
        }

        RestAPI.Instance.CreatePostComment(post_object, comment_object, comment_to_reply_to).AsIEnumerator();

        yield return null;
    }

    /// <summary>
    /// Calls LoadPostComments with no paging links, so the first page is fetched and merged into
    /// the rows already shown, none being cleared. The task is not awaited, so the coroutine
    /// finishes after one frame while the load runs on, and its errors are not observed here.
    /// </summary>
    public IEnumerator RefreshPostComments(PostObjects.PostObject post_object)
    {
        LoadPostComments(post_object);

        yield return null;
    }
    
    /// <summary>
    /// Appends like rows built from LikeTemplateObject and skips a like whose slug matches a shown
    /// LikedByObject. It never clears the container, even on the first page.
    /// </summary>
    public async Task LoadPostLikes_Old(PostObjects.PostObject post_object, string next = null, string previous = null)
    {
        LikeListSearchData like_search_data = await RestAPI.Instance.GetPostLikes(post_object, null, next, previous);

        post_object.like_list_search_data = like_search_data;
        post_object.likes_page_results_count = like_search_data.results.Count;
        
        foreach (LikeObjectData like in like_search_data.results)
        {
            try
            {
                bool like_already_exists = false;

                foreach (Transform child in post_object.LikesContainer.transform)
                {
                    if (child.gameObject.GetComponent<LikedByObject>())
                    {
                        string like_slug = child.gameObject.GetComponent<LikedByObject>().like_slug;

                        if (like_slug == like.slug)
                        {
                            like_already_exists = true;
                        }
                    }
                }
                
                if (!like_already_exists)
                {
                    try
                    {
                        GameObject LikedByGameObject = Instantiate(WVSocial.Instance.LikeTemplateObject) as GameObject;
                        LikedByGameObject.transform.SetParent(post_object.LikesContainer.transform, false);

                        LikedByObject LikedByObject_Object = LikedByGameObject.GetComponent<LikedByObject>();

                        LikedByObject_Object.parent_post = post_object;

                        LikedByObject_Object.SetUpLike(like);
                    }
                    catch (Exception wtf)
                    {
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// Starts LoadPostLikes, the version that builds follower-style rows, without awaiting it, then
    /// yields one frame.
    /// </summary>
    public IEnumerator RefreshPostLikes_Old(PostObjects.PostObject post_object)
    {
        LoadPostLikes(post_object);

        yield return null;
    }

    /// <summary>
    /// Shows who liked the post as follower rows. With no next link the container is emptied first,
    /// so the first page rebuilds the list. With a next link the page is appended, skipping any
    /// like whose from_user.username already has a row. Example: two likes on one page from the
    /// same username give a single row.
    /// </summary>
    public async Task LoadPostLikes(PostObjects.PostObject post_object, string next = null, string previous = null)
    {
        LikeListSearchData like_search_data = await RestAPI.Instance.GetPostLikes(post_object, null, next, previous);

        post_object.like_list_search_data = like_search_data;
        post_object.likes_page_results_count = like_search_data.results.Count;

        if (next == null)
        {
            foreach (Transform child in post_object.LikesContainer.transform)
            {
                // Destroy takes effect at the end of the frame; the rows are detached below, so
                // the duplicate scan does not see them.
                GameObject.Destroy(child.gameObject);
            }
            // After detaching, the container has zero children, so the first page is built into an
            // empty list and sibling order starts from the new results.
            post_object.LikesContainer.transform.DetachChildren();
        }

        foreach (LikeObjectData like in like_search_data.results)
        {
            try
            {
                bool like_already_exists = false;

                foreach (Transform child in post_object.LikesContainer.transform)
                {
                    // Children without a FollowerObject are ignored by the duplicate check.
                    if (child.gameObject.GetComponent<FollowerObject>())
                    {
                        string user_username = child.gameObject.GetComponent<FollowerObject>().follower_data.from_user.username;

                        if (user_username == like.from_user.username)
                        {
                            like_already_exists = true;
                        }
                    }
                }

                if (!like_already_exists)
                {
                    try
                    {
                        GameObject FollowerGameObject = Instantiate(WVSocial.Instance.FollowerTemplateObject) as GameObject;
                        FollowerGameObject.transform.SetParent(post_object.LikesContainer.transform, false);

                        FollowerObject FollowerObject_Object = FollowerGameObject.GetComponent<FollowerObject>();

                        FollowerObject_Object.parent_post = post_object;

                        // Only the liking user is passed, unlike LoadPostFollowers, which passes
                        // the whole follow record with a false flag.
                        FollowerObject_Object.SetUpFollower(like.from_user);
                    }
                    catch (Exception wtf)
                    {
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// Starts LoadPostLikes with no next link, which clears and rebuilds the likes list; it is not
    /// awaited and the coroutine ends after one frame.
    /// </summary>
    public IEnumerator RefreshPostLikes(PostObjects.PostObject post_object)
    {
        LoadPostLikes(post_object);

        yield return null;
    }
    
    
    /// <summary>
    /// Shows the post's followers as follower rows. It follows the same clear-on-first-page,
    /// append-and-skip-duplicate-username pattern as LoadPostLikes, but keeps the full follow
    /// record for each row.
    /// </summary>
    public async Task LoadPostFollowers(PostObjects.PostObject post_object, string next = null, string previous = null)
    {
        FollowerListSearchData follower_list_search_data = await RestAPI.Instance.GetPostFollowers(post_object, null, next, previous);
        
        post_object.follower_list_search_data = follower_list_search_data;
        post_object.followers_page_results_count = follower_list_search_data.results.Count;

        if (next == null)
        {
            foreach (Transform child in post_object.FollowersContainer.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
            // Detaching right after the deferred Destroy calls empties the container at once, so
            // the duplicate scan below sees only rows added from this page.
            post_object.FollowersContainer.transform.DetachChildren();
        }

        foreach (FollowObjectData follower in follower_list_search_data.results)
        {
            try
            {
                bool follower_already_exists = false;

                foreach (Transform child in post_object.FollowersContainer.transform)
                {
                    if (child.gameObject.GetComponent<FollowerObject>())
                    {
                        string user_username = child.gameObject.GetComponent<FollowerObject>().follower_data.from_user.username;

                        if (user_username == follower.from_user.username)
                        {
                            follower_already_exists = true;
                        }
                    }
                }

                if (!follower_already_exists)
                {
                    try
                    {
                        GameObject FollowerGameObject = Instantiate(WVSocial.Instance.FollowerTemplateObject) as GameObject;
                        FollowerGameObject.transform.SetParent(post_object.FollowersContainer.transform, false);

                        FollowerObject FollowerObject_Object = FollowerGameObject.GetComponent<FollowerObject>();

                        FollowerObject_Object.parent_post = post_object;

                        // The whole FollowObjectData is passed, with false as the second argument.
                        FollowerObject_Object.SetUpFollower(follower, false);
                    }
                    catch (Exception wtf)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// Reloads the first page of post followers without awaiting the task; the coroutine yields
    /// once and ends.
    /// </summary>
    public IEnumerator RefreshPostFollowers(PostObjects.PostObject post_object)
    {
        LoadPostFollowers(post_object);

        yield return null;
    }
    
    
    
    /// <summary>
    /// Loads one page of the signed-in user's followers. Unlike the post lists, there is no
    /// duplicate check: every result becomes a new row. The whole body sits in a try, so a failed
    /// request leaves the stored page and the existing rows unchanged.
    /// </summary>
    public async Task LoadUserFollowers(string next = null, string previous = null)
    {
        try
        {
            user_object = new People.User();
            user_object.username = UserObjects.User.Instance.user.username;

            FollowerListSearchData new_follower_list_search_data = await RestAPI.Instance.GetUserFollowers(user_object, null, next, previous);

            follower_list_search_data = new_follower_list_search_data;
            followers_page_results_count = new_follower_list_search_data.results.Count;

            // Destroy is deferred to the end of the frame and children are not detached here. The
            // old rows therefore stay in the container alongside the new ones until that frame
            // ends.
            if (next == null)
            {
                foreach (Transform child in FollowersContainer.transform)
                {
                    GameObject.Destroy(child.gameObject);
                }
            }

            foreach (FollowObjectData follower in follower_list_search_data.results)
            {
                try
                {
                    try
                    {
                        GameObject FollowerGameObject = GameObject.Instantiate(WVSocial.Instance.FollowerTemplateObject) as GameObject;
                        FollowerGameObject.transform.SetParent(FollowersContainer.transform, false);

                        FollowerObject FollowerObject_Object = FollowerGameObject.GetComponent<FollowerObject>();

                        FollowerObject_Object.SetUpFollower(follower, false);
                    }
                    catch (Exception wtf)
                    {
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        catch (Exception load_error)
        {
        }
    }
    
    /// <summary>
    /// Starts a first-page reload of the user's followers and yields one frame without waiting for
    /// the load to finish.
    /// </summary>
    public IEnumerator RefreshUserFollowers()
    {
        LoadUserFollowers();

        yield return null;
    }
    
    /// <summary>
    /// Polls the followers list. When its content has scrolled to at least 80% of its height, it
    /// awaits the next page. When the content is pulled more than 10 units below the top, it starts
    /// a reload and waits for the content to settle back. It runs only while check_follower_ui is
    /// set and the container is active.
    /// </summary>
    private async Task RefreshUserFollowersPositionCheck()
    {
        // The same WaitForSeconds instance is reused for every pass instead of being allocated
        // each time.
        WaitForSeconds check_interval = new WaitForSeconds(0.2f);

        while (true)
        {
            await check_interval;

            if (General.Instance.check_follower_ui && FollowersContainer.activeInHierarchy)
            {
                float y_position = UserFollowersContainerContentRect.localPosition.y;
                float y_size = UserFollowersContainerContentRect.sizeDelta.y;

                // Example: content 1000 units tall scrolled to y = 850 gives 0.85, which triggers
                // the next page. If sizeDelta.y is 0, float division gives Infinity for a positive
                // y, which also passes the test, and NaN for y = 0, which does not.
                float progress_ratio = y_position / y_size;

                if (progress_ratio >= 0.8f)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(follower_list_search_data.links.next))
                        {
                            string forward_url = follower_list_search_data.links.next;

                            // The load is awaited, so this loop cannot start a second page load
                            // for this list while one is still running.
                            await WVSocial.Instance.LoadUserFollowers(forward_url);
                        }
                    }
                    catch(Exception ex)
                    {
                    }

                    await new WaitForSeconds(0.1f);
                }

                // A y below -10 means the content has been dragged down past the top edge, which
                // is treated as a pull-to-refresh.
                if (UserFollowersContainerContentRect.localPosition.y < -10f)
                {
                    // StartCoroutine returns at once and the load inside it is not awaited, so the
                    // wait below only tracks the scroll position.
                    StartCoroutine(WVSocial.Instance.RefreshUserFollowers());

                    WaitForSeconds wait_time = new WaitForSeconds(1f);

                    // Re-checks once per second until the content is back within 2 units of the
                    // top, then waits one more second. This keeps a single pull from starting
                    // several reloads.
                    while (UserFollowersContainerContentRect.localPosition.y < -2f)
                    {
                        await wait_time;
                    }

                    await wait_time;
                }
            }

            // Together with the wait at the top of the loop, each idle pass takes about 0.4
            // seconds.
            await new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Loads followed users, then fetches each followed_user one by one before building rows, so one
    /// request per result runs before anything is shown. If a lookup fails, the unfilled user is
    /// kept.
    /// </summary>
    public async Task LoadUserFollowing(string next = null, string previous = null)
    {
        // Built from the signed-in user's username only; a null current user makes this line
        // throw, and the exception reaches the caller.
        user_object = new People.User();
        user_object.username = UserObjects.User.Instance.user.username;
        
        // Only the next link is forwarded to the request.
        FollowerListSearchData new_following_list_search_data = await RestAPI.Instance.GetUserFollowing(user_object, null, next);
        
        following_list_search_data = new_following_list_search_data;
        following_page_results_count = new_following_list_search_data.results.Count;
        
        // Iterates over a copy made by ToList. The loop writes each item's followed_user, not the
        // list itself.
        foreach (FollowObjectData follower in following_list_search_data.results.ToList())
        {
            try
            {
                // Lookups run one after another, so a page of N results makes N sequential
                // requests. A null followed_user throws here, and the catch keeps the unfilled
                // record.
                People.User user_search = await RestAPI.Instance.GetUser(follower.followed_user.username);
                
                follower.followed_user = user_search;
            }
            catch (Exception ex)
            {
            }
        }

        // Clearing happens only after all lookups finish, so the old rows stay visible while the
        // user records are being fetched.
        if (next == null)
        {
            foreach (Transform child in UserFollowingContainer.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        foreach (FollowObjectData follower in following_list_search_data.results)
        {
            try
            {
                try
                {
                    GameObject FollowerGameObject = GameObject.Instantiate(WVSocial.Instance.FollowerTemplateObject) as GameObject;
                    FollowerGameObject.transform.SetParent(UserFollowingContainer.transform, false);
                    
                    FollowerObject FollowerObject_Object = FollowerGameObject.GetComponent<FollowerObject>();
                    
                    // Rows for followed users pass true as the second argument, where the
                    // followers list passes false.
                    FollowerObject_Object.SetUpFollower(follower, true);
                }
                catch (Exception wtf)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
    
    /// <summary>
    /// Reloads the first page of followed users, lookups included, without awaiting it; the
    /// coroutine yields once and ends.
    /// </summary>
    public IEnumerator RefreshUserFollowing()
    {
        LoadUserFollowing();

        yield return null;
    }
    
    /// <summary>
    /// Same scroll paging and pull-to-refresh as the followers loop, but it is gated only by the
    /// following container being active.
    /// </summary>
    private async Task RefreshUserFollowingPositionCheck()
    {
        WaitForSeconds check_interval = new WaitForSeconds(0.2f);

        while (true)
        {
            await check_interval;

            if (UserFollowingContainer.activeInHierarchy)
            {
                float y_position = UserFollowingContainerContentRect.localPosition.y;
                float y_size = UserFollowingContainerContentRect.sizeDelta.y;

                float progress_ratio = y_position / y_size;

                if (progress_ratio >= 0.8f)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(following_list_search_data.links.next))
                        {
                            string forward_url = following_list_search_data.links.next;

                            await WVSocial.Instance.LoadUserFollowing(forward_url);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    await new WaitForSeconds(0.1f);
                }

                if (UserFollowingContainerContentRect.localPosition.y < -10f)
                {
                    StartCoroutine(WVSocial.Instance.RefreshUserFollowing());

                    WaitForSeconds wait_time = new WaitForSeconds(1f);

                    while (UserFollowingContainerContentRect.localPosition.y < -2f)
                    {
                        await wait_time;
                    }

                    await wait_time;
                }
            }

            await new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Loads one page of users the signed-in user blocks. Each blocked_user is replaced by a fresh
    /// lookup, one request at a time, before any rows are built. On the first page the container is
    /// cleared, and every result becomes a follower-style row with no duplicate check.
    /// </summary>
    public async Task LoadUserBlocking(string next = null, string previous = null)
    {
        user_object = new People.User();
        user_object.username = UserObjects.User.Instance.user.username;
        
        BlockingListSearchData new_blocking_list_search_data = await RestAPI.Instance.GetUserBlocking(user_object, null, next);
        
        blocking_list_search_data = new_blocking_list_search_data;
        blocking_page_results_count = new_blocking_list_search_data.results.Count;

        // ToList gives a snapshot to iterate; each entry's blocked_user is overwritten, but the
        // list itself is not changed.
        foreach (BlockObjectData block in blocking_list_search_data.results.ToList())
        {
            try
            {
                People.User user_search = await RestAPI.Instance.GetUser(block.blocked_user.username);

                block.blocked_user = user_search;
            }
            catch (Exception ex)
            {
            }
        }

        // As in LoadUserFollowing, clearing waits until the lookups are done, and the Destroy
        // calls take effect at the end of the frame.
        if (next == null)
        {
            foreach (Transform child in UserBlockingContainer.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        foreach (BlockObjectData block in blocking_list_search_data.results)
        {
            try
            {
                try
                {
                    GameObject FollowerGameObject = GameObject.Instantiate(WVSocial.Instance.FollowerTemplateObject) as GameObject;
                    FollowerGameObject.transform.SetParent(UserBlockingContainer.transform, false);
                    
                    FollowerObject FollowerObject_Object = FollowerGameObject.GetComponent<FollowerObject>();
                    
                    // The BlockObjectData itself is passed to SetUpFollower, with true as the
                    // second argument.
                    FollowerObject_Object.SetUpFollower(block, true);
                }
                catch (Exception wtf)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
    
    public IEnumerator RefreshUserBlocking()
    {
        LoadUserBlocking();

        yield return null;
    }
    
    /// <summary>
    /// Paging and pull-to-refresh for the blocking list, identical in timing and thresholds to the
    /// following loop.
    /// </summary>
    private async Task RefreshUserBlockingPositionCheck()
    {
        WaitForSeconds check_interval = new WaitForSeconds(0.2f);

        while (true)
        {
            await check_interval;

            if (UserBlockingContainer.activeInHierarchy)
            {
                float y_position = UserBlockingContainerContentRect.localPosition.y;
                float y_size = UserBlockingContainerContentRect.sizeDelta.y;

                float progress_ratio = y_position / y_size;

                if (progress_ratio >= 0.8f)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(blocking_list_search_data.links.next))
                        {
                            string forward_url = blocking_list_search_data.links.next;

                            await WVSocial.Instance.LoadUserBlocking(forward_url);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    await new WaitForSeconds(0.1f);
                }

                if (UserBlockingContainerContentRect.localPosition.y < -10f)
                {
                    StartCoroutine(WVSocial.Instance.RefreshUserBlocking());

                    WaitForSeconds wait_time = new WaitForSeconds(1f);

                    while (UserBlockingContainerContentRect.localPosition.y < -2f)
                    {
                        await wait_time;
                    }

                    await wait_time;
                }
            }

            await new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Loads one page of feed actions and shows only "shared" and "followed" actions whose subject
    /// is a post, keyed by a trimmed video_url. The feed container is never cleared: reloading the
    /// first page appends only actions whose trimmed URL is not already shown.
    /// </summary>
    public async Task LoadUserFeed(string next = null, string previous = null)
    {
        ActionListSearchData new_action_list_search_data = await RestAPI.Instance.GetUserFeed(UserObjects.User.Instance.user, null, next);

        action_list_search_data = new_action_list_search_data;
        action_page_results_count = new_action_list_search_data.results.Count;

        // Iterates a snapshot, since each action's video_url is rewritten in place during the
        // loop.
        foreach (ActionObjectData action in action_list_search_data.results.ToList())
        {
            // Any other verb falls through the switch and produces no row.
            switch (action.verb)
            {
                case "shared":                    
                    // Only post subjects are shown. The fetched post is not used afterwards.
                    if (action.subject.Item1 == "post")
                    {
                        // This await sits outside the try, so a failing GetPost ends LoadUserFeed,
                        // and the remaining actions on the page are not processed.
                        PostObjects.PostObject post_object = await RestAPI.Instance.GetPost(action.subject.id);
                        
                        try
                        {
                            // Keeps the text after the last "/cursor=". For example,
                            // "a/cursor=xyz" gives "xyz". A URL without the marker is kept whole.
                            int cursor_start_index = action.video_url.Contains("/cursor=") ? action.video_url.LastIndexOf("/cursor=") + 8 : 0;
                            action.video_url = action.video_url.Substring(cursor_start_index);
                            int cursor_end_index = action.video_url.Length;
                            action.video_url = action.video_url.Substring(0, cursor_end_index);
                            
                            // A URL that ends right after the marker trims to an empty string, as
                            // in "a/cursor=" giving "", and is skipped. A null video_url throws at
                            // Contains instead and is dropped by the outer catch.
                            if (!string.IsNullOrEmpty(action.video_url))
                            {
                                try
                                {
                                    // Duplicates are found by comparing the trimmed URL with
                                    // action_data.video_url on each shown FeedObject row.
                                    bool action_already_exists = false;
                                    
                                    foreach (Transform child in UserFeedContainer.transform)
                                    {
                                        if (child.gameObject.GetComponent<FeedObject>())
                                        {
                                            string action_video_url = child.gameObject.GetComponent<FeedObject>().action_data.video_url;

                                            if (action_video_url == action.video_url)
                                            {
                                                action_already_exists = true;
                                            }
                                        }
                                    }
                                    
                                    if (!action_already_exists)
                                    {
                                        GameObject FeedGameObject = GameObject.Instantiate(WVSocial.Instance.FeedTemplateObject) as GameObject;
                                        FeedGameObject.transform.SetParent(UserFeedContainer.transform, false);
                                        
                                        FeedObject FeedObject_Object = FeedGameObject.GetComponent<FeedObject>();
                                        
                                        FeedObject_Object.SetUpFeed(action, false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                        catch (Exception wtf)
                        {
                                        
                        }
                    }
                    break;
                    
                // Handled the same way as "shared": the URL is trimmed, empty results are skipped,
                // duplicates are checked, and a row is built with false.
                case "followed":                    
                    if (action.subject.Item1 == "post")
                    {
                        PostObjects.PostObject post_object = await RestAPI.Instance.GetPost(action.subject.id);
                        
                        try
                        {
                            int cursor_start_index = action.video_url.Contains("/cursor=") ? action.video_url.LastIndexOf("/cursor=") + 8 : 0;
                            action.video_url = action.video_url.Substring(cursor_start_index);
                            int cursor_end_index = action.video_url.Length;
                            action.video_url = action.video_url.Substring(0, cursor_end_index);
                            
                            if (!string.IsNullOrEmpty(action.video_url))
                            {
                                try
                                {
                                    bool action_already_exists = false;
                                    
                                    foreach (Transform child in UserFeedContainer.transform)
                                    {
                                        if (child.gameObject.GetComponent<FeedObject>())
                                        {
                                            string action_video_url = child.gameObject.GetComponent<FeedObject>().action_data.video_url;
                                            
                                            if (action_video_url == action.video_url)
                                            {
                                                action_already_exists = true;
                                            }
                                        }
                                    }
                                    
                                    if (!action_already_exists)
                                    {
                                        GameObject FeedGameObject = GameObject.Instantiate(WVSocial.Instance.FeedTemplateObject) as GameObject;
                                        FeedGameObject.transform.SetParent(UserFeedContainer.transform, false);
                                        
                                        FeedObject FeedObject_Object = FeedGameObject.GetComponent<FeedObject>();
                                        
                                        FeedObject_Object.SetUpFeed(action, false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                        catch (Exception wtf)
                        {
                                        
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Starts a first-page feed load without awaiting it. Because the feed is never cleared, only
    /// actions not already shown are added.
    /// </summary>
    public IEnumerator RefreshUserFeed()
    {
        LoadUserFeed();

        yield return null;
    }
    
    /// <summary>
    /// Paging and pull-to-refresh for the feed, with the same thresholds as the other lists; the
    /// gate is only the feed container being active.
    /// </summary>
    private async Task RefreshUserFeedPositionCheck()
    {
        WaitForSeconds check_interval = new WaitForSeconds(0.2f);

        while (true)
        {
            await check_interval;

            if (UserFeedContainer.activeInHierarchy)
            {
                float y_position = UserFeedContainerContentRect.localPosition.y;
                float y_size = UserFeedContainerContentRect.sizeDelta.y;

                float progress_ratio = y_position / y_size;

                if (progress_ratio >= 0.8f)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(action_list_search_data.links.next))
                        {
                            string forward_url = action_list_search_data.links.next;

                            await WVSocial.Instance.LoadUserFeed(forward_url);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    await new WaitForSeconds(0.1f);
                }

                if (UserFeedContainerContentRect.localPosition.y < -10f)
                {
                    StartCoroutine(WVSocial.Instance.RefreshUserFeed());

                    WaitForSeconds wait_time = new WaitForSeconds(1f);

                    while (UserFeedContainerContentRect.localPosition.y < -2f)
                    {
                        await wait_time;
                    }

                    await wait_time;
                }
            }

            await new WaitForSeconds(0.2f);
        }
    }

        
    /// <summary>
    /// Loads one page of the user's own posts through GetPosts with true and the next link. On the
    /// first page the container is cleared; every result then becomes a new post row with no
    /// duplicate check.
    /// </summary>
    public async Task LoadUserPosts(string next = null, string previous = null)
    {
        PostListSearchData new_post_list_search_data = await RestAPI.Instance.GetPosts(true, next);

        post_list_search_data = new_post_list_search_data;
        my_posts_page_results_count = new_post_list_search_data.results.Count;
        
        if (next == null)
        {
            foreach (Transform child in UserPostsContainer.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        foreach (PostObjectData post in post_list_search_data.results)
        {
            try
            {
                try
                {
                    GameObject PostGameObject = GameObject.Instantiate(WVSocial.Instance.PostTemplateObject) as GameObject;
                    PostGameObject.transform.SetParent(UserPostsContainer.transform, false);
                    
                    PostObject PostObject_Object = PostGameObject.GetComponent<PostObject>();
                    // Title, text, description, slug and type are copied onto the row before
                    // SetUpPost runs, so they are already set during setup.
                    PostObject_Object.object_title = post.title;
                    PostObject_Object.object_text = post.text;
                    PostObject_Object.object_description = post.description;
                    PostObject_Object.object_slug = post.slug;
                    PostObject_Object.post_type = post.post_type;
                    
                    PostObject_Object.SetUpPost(General.ViewMode.WindowMode, post);
                }
                catch (Exception wtf)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// Unlike the other Refresh methods, this returns the load task, so callers can await the
    /// first-page reload.
    /// </summary>
    public async Task RefreshUserPosts()
    {
        await LoadUserPosts();
    }
    
    /// <summary>
    /// Paging and pull-to-refresh for the user's posts. The refresh here is awaited, so the settle
    /// wait begins only after the first page has been reloaded.
    /// </summary>
    private async Task RefreshUserPostsPositionCheck()
    {
        WaitForSeconds check_interval = new WaitForSeconds(0.2f);

        while (true)
        {
            await check_interval;

            if (UserPostsContainer.activeInHierarchy)
            {
                float y_position = UserPostsContainerContentRect.localPosition.y;
                float y_size = UserPostsContainerContentRect.sizeDelta.y;

                float progress_ratio = y_position / y_size;

                if (progress_ratio >= 0.8f)
                {
                    try
                    {
                        // Posts paging reads next on the list data itself; the other lists read
                        // links.next.
                        if (!string.IsNullOrEmpty(post_list_search_data.next))
                        {
                            string forward_url = post_list_search_data.next;
                    
                            await WVSocial.Instance.LoadUserPosts(forward_url);
                        }
                    }
                    catch(Exception ex)
                    {
                    }

                    await new WaitForSeconds(0.1f);
                }

                if (UserPostsContainerContentRect.localPosition.y < -10f)
                {
                    // Awaiting means this loop does nothing else until the reload finishes or
                    // throws; an exception here is not caught inside the loop.
                    await WVSocial.Instance.RefreshUserPosts();

                    WaitForSeconds wait_time = new WaitForSeconds(1f);

                    while (UserPostsContainerContentRect.localPosition.y < -2f)
                    {
                        await wait_time;
                    }

                    await wait_time;
                }
            }

            await new WaitForSeconds(0.2f);
        }
    }
}
