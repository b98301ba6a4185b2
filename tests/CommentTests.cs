/*
 * The tests cover a post's comment list, its likes and followers lists, and the toggles on a
 * comment row. Each test first seeds posts, comments, likes and follows as other users through
 * direct Api calls. It then signs in through Here and waits for the post object the server sent,
 * named PostFromServ_ plus the slug. Paging and pull-to-refresh are driven by Drag on a
 * container's RectTransform. Results are read from the row components in the containers and, where
 * it matters, checked against the server's stored flags.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PostObjects;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CommentTests
    {
        /// <summary>
        /// The route puts a post_ prefix before the slug; the new comment's slug comes from the
        /// reply.
        /// </summary>
        private static string Comment(AppRun run, string token, string slug, string text)
        {
            return (string)run.Api(token, "POST", "/api/posts/post/post_" + slug + "/create_comment/", new { text })["slug"];
        }

        /// <summary>
        /// Reads rows in child order, which is their top-to-bottom order; every child must carry a
        /// CommentObject.
        /// </summary>
        private static List<string> Shown(PostObject post)
        {
            List<string> texts = new List<string>();
            foreach (Transform row in post.CommentsContainer.transform)
            {
                texts.Add(row.GetComponent<CommentObject>().CommentObjectText.text);
            }
            return texts;
        }

        /// <summary>
        /// Same as Shown for like and follower rows; every child must carry a FollowerObject.
        /// </summary>
        private static List<string> Rows(GameObject container)
        {
            List<string> names = new List<string>();
            foreach (Transform row in container.transform)
            {
                names.Add(row.GetComponent<FollowerObject>().FollowerUserUserNameText.text);
            }
            return names;
        }

        [Fact]
        public void Comments_NewestFirst_PagedRefreshedAddedAndReplied()
        {
            using AppRun run = new AppRun();
            string bob = run.OtherUser("bob");
            string slug = Here.OtherPost(run, bob, "walk");
            // Twelve comments, c1 to c12, are two more than AppRun's default page size of 10, so
            // the list needs a second page.
            for (int i = 1; i <= 12; i++)
            {
                Comment(run, bob, slug, "c" + i);
            }
            Here.SignIn(run);
            PostObject post = Here.WaitForPost(run, "PostFromServ_" + slug);

            run.Do("click " + post.name + " OnPostCommentsNavClicked");
            Assert.True(run.WaitFor(() => Shown(post).Count == 10));
            // Range(3, 10) yields 3 to 12, reversed to c12 down to c3: the ten newest, newest
            // first, with c1 and c2 left for the next page.
            Assert.Equal(Enumerable.Range(3, 10).Reverse().Select(i => "c" + i), Shown(post));

            // Scrolled past 0.8 of the list, the next page comes below.
            RectTransform content = post.CommentsContainer.GetComponent<RectTransform>();
            // For a content height of 1000, the content is held at y = 800 until both older
            // comments have arrived.
            Assert.True(run.Drag(content, 0.8f * content.sizeDelta.y, () => Shown(post).Count == 12));
            Assert.Equal(new[] { "c2", "c1" }, Shown(post).Skip(10));

            // Pulled down and let go, the list shows what came meanwhile on top.
            Comment(run, run.OtherUser("carol"), slug, "fresh");
            // A negative y pulls the list down; 13 rows means only the new comment was added, with
            // nothing doubled.
            Assert.True(run.Drag(content, -20f, () => Shown(post).Count == 13));
            Assert.Equal("fresh", Shown(post)[0]);

            // The signed-in user's own comment has to appear at the top.
            run.Do("type " + post.name + "/CommentInput mine", "click " + post.name + " OnCreatePostCommentClicked");
            Assert.True(run.WaitFor(() => Shown(post)[0] == "mine"));

            // A reply names the comment's author; the reply toggle is used up by it.
            run.Do("click " + post.name + "/CommentRow(Clone) ToggleReply",
                   "type " + post.name + "/CommentInput sure",
                   "click " + post.name + " OnCreatePostCommentClicked");
            // Sending the reply clears CommentToReplyTo, so the next comment is not a reply.
            Assert.Null(WVSocial.Instance.CommentToReplyTo);
            Assert.True(run.WaitFor(() => Shown(post)[0] == "@alice :sure"));
            // 15 is the 12 seeded comments plus fresh, mine and the reply.
            Assert.Equal(15, Shown(post).Count);
        }

        [Fact]
        public void CommentToggles_EachFlipsItsOwnState_AndAuthorsApart()
        {
            using AppRun run = new AppRun();
            string bob = run.OtherUser("bob");
            string slug = Here.OtherPost(run, bob, "walk");
            // A single comment, so the CommentRow(Clone) path and GetComponentInChildren both find
            // the same row.
            string comment_slug = Comment(run, bob, slug, "hello");
            Here.SignIn(run);
            PostObject post = Here.WaitForPost(run, "PostFromServ_" + slug);
            run.Do("click " + post.name + " OnPostCommentsNavClicked");
            Assert.True(run.WaitFor(() => post.CommentsContainer.transform.childCount == 1));
            CommentObject row = post.CommentsContainer.GetComponentInChildren<CommentObject>();
            string click = "click " + post.name + "/CommentRow(Clone) ";
            // Fetches the comment anew on each call with the app's token, so the is_*_by_you
            // fields describe the signed-in user.
            System.Func<JToken> stored = () => run.Api(RestAPI.Instance.session_token, "GET", "/api/posts/post/post_" + slug + "/comment/comment_" + comment_slug + "/");

            // The three comment toggles are clicked one after another with no wait between them;
            // the colours are waited on afterwards.
            run.Do(click + "OnLikeCommentToggleClicked", click + "OnBlockCommentToggleClicked", click + "OnFlagCommentToggleClicked");
            Assert.True(run.WaitFor(() => Here.IsGreen(row.LikeCommentButton) && Here.IsGreen(row.BlockCommentButton) && Here.IsGreen(row.FlagCommentButton)));
            Assert.True((bool)stored()["is_blocked_by_you"] && (bool)stored()["is_flagged_by_you"]);
            // Flagging the comment leaves its author unflagged.
            Assert.True(Here.IsGrey(row.FlagUserButton));
            Assert.False((bool)stored()["from_user"]["is_flagged_by_you"]);

            // The second click on block and flag turns them off again, while the three author
            // toggles are turned on.
            run.Do(click + "OnBlockCommentToggleClicked", click + "OnFlagCommentToggleClicked",
                   click + "OnFollowUserToggleClicked", click + "OnBlockUserToggleClicked", click + "OnFlagUserToggleClicked");
            Assert.True(run.WaitFor(() => Here.IsGrey(row.BlockCommentButton) && Here.IsGrey(row.FlagCommentButton)
                && Here.IsGreen(row.FollowUserButton) && Here.IsGreen(row.BlockUserButton) && Here.IsGreen(row.FlagUserButton)));
            JToken now = stored();
            Assert.False((bool)now["is_blocked_by_you"] || (bool)now["is_flagged_by_you"]);
            Assert.True((bool)now["from_user"]["is_followed_by_you"] && (bool)now["from_user"]["is_blocked_by_you"] && (bool)now["from_user"]["is_flagged_by_you"]);

            // The third round turns the author toggles off again; on the server only the follow
            // flag is read back.
            run.Do(click + "OnFollowUserToggleClicked", click + "OnBlockUserToggleClicked", click + "OnFlagUserToggleClicked");
            Assert.True(run.WaitFor(() => Here.IsGrey(row.FollowUserButton) && Here.IsGrey(row.BlockUserButton) && Here.IsGrey(row.FlagUserButton)));
            Assert.False((bool)stored()["from_user"]["is_followed_by_you"]);
        }

        [Fact]
        public void LikesAndFollowers_OneRowPerUser_KeptOnReopenAndRefresh()
        {
            using AppRun run = new AppRun();
            string bob = run.OtherUser("bob");
            string slug = Here.OtherPost(run, bob, "walk");
            // carol and dave each like and follow; bob then likes his own post without following
            // it.
            foreach (string name in new[] { "carol", "dave" })
            {
                string token = run.OtherUser(name);
                run.Api(token, "POST", "/api/posts/post/post_" + slug + "/create_like/");
                run.Api(token, "POST", "/api/posts/post/post_" + slug + "/follow/");
            }
            run.Api(bob, "POST", "/api/posts/post/post_" + slug + "/create_like/");
            Here.SignIn(run);
            PostObject post = Here.WaitForPost(run, "PostFromServ_" + slug);

            run.Do("click " + post.name + " OnPostLikesClicked");
            Assert.True(run.WaitFor(() => Rows(post.LikesContainer).Count == 3));
            // Likes are listed newest first, so bob, who liked last, comes first.
            Assert.Equal(new[] { "bob", "dave", "carol" }, Rows(post.LikesContainer));
            // Closing and reopening, then waiting half a second, must keep exactly one row per
            // user.
            run.Do("click " + post.name + " OnPostLikesClicked", "wait 0.5");
            Assert.Equal(new[] { "bob", "dave", "carol" }, Rows(post.LikesContainer));
            run.Api(run.OtherUser("erin"), "POST", "/api/posts/post/post_" + slug + "/create_like/");
            // Pulling down fetches erin's later like and puts it on top.
            Assert.True(run.Drag(post.LikesContainer.GetComponent<RectTransform>(), -20f, () => Rows(post.LikesContainer).Count == 4));
            Assert.Equal(new[] { "erin", "bob", "dave", "carol" }, Rows(post.LikesContainer));

            run.Do("click " + post.name + " OnPostFollowersClicked");
            // Only carol and dave follow, so bob's like gives him no follower row.
            Assert.True(run.WaitFor(() => Rows(post.FollowersContainer).Count == 2));
            run.Do("click " + post.name + " OnPostFollowersClicked", "wait 0.5");
            Assert.Equal(new[] { "dave", "carol" }, Rows(post.FollowersContainer));
        }
    }
}
