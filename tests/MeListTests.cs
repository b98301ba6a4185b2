/*
 * Drives the app through an AppRun to check the signed-in user's five lists: followers, followed
 * users, blocked users, own posts and the activity feed. Each test seeds server data through
 * run.Api, using either other users' tokens or the signed-in user's own. It then opens a list with
 * a MainNavigation click and waits until the container holds the expected number of rows. Finally
 * it reads each row's joined text or its button colours. Rows and ButtonColor turn scene objects
 * into plain strings, so assertions compare simple values. Paging and pull-down reload run with a
 * page size of two, so a third item needs a second fetch.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MeListTests
    {
        /// <summary>
        /// Scene paths of each list's row container, relative to its view; they are const so the
        /// theory below can pass them as InlineData.
        /// </summary>
        const string followers = "MyFollowersView/FollowersContainer";
        const string following = "ImFollowingView/FollowingContainer";
        const string blocking = "ImBlockingView/BlockingContainer";
        const string posts = "MyPostsView/PostsContainer";
        const string feed = "MyFeedView/FeedContainer";

        /// <summary>
        /// The texts of each row of the list, joined, one string a row.
        /// </summary>
        private static List<string> Rows(AppRun run, string container)
        {
            // Enumerating a Transform yields its direct children, so each row gives one string:
            // the texts of every TMP_Text under it, inactive ones included, joined by spaces in
            // hierarchy order, such as a username followed by "1 Followers".
            return run.Find(container).transform.Cast<Transform>()
                .Select(row => string.Join(" ", row.GetComponentsInChildren<TMP_Text>(true).Select(text => text.text))).ToList();
        }

        /// <summary>
        /// Names the Image colour of a button inside a row, so failed assertions read "green" or
        /// "grey"; any other colour falls back to Color.ToString.
        /// </summary>
        private static string ButtonColor(AppRun run, string row, string button)
        {
            // The followers test has two rows with the same clone name and relies on this path
            // reaching the top row, whose user it then checks on the server.
            Color color = run.Find<Image>(row + "/" + button).color;
            return color == Color.green ? "green" : color == Color.grey ? "grey" : color.ToString();
        }

        /// <summary>
        /// Signs in as alice; returns her session token, for the calls she makes from another device.
        /// </summary>
        private static string SignedIn(AppRun run)
        {
            // Read right after SignUpAndLogIn, while RestAPI.Instance holds the new user's
            // session; tests pass it to run.Api to act as that user outside the UI.
            run.SignUpAndLogIn("alice");
            return RestAPI.Instance.session_token;
        }

        [Fact]
        public void MyFollowers_ShowsEachFollower_WithTogglesThatFollowTheServerAndUndo()
        {
            using AppRun run = new AppRun();
            // Two other users follow the signed-in user; the third one, created below, follows
            // nobody and must not appear in the list.
            string me = SignedIn(run);
            foreach (string name in new[] { "bob", "carol" })
            {
                run.Api(run.OtherUser(name), "POST", "/api/accounts/users/alice/follow/");
            }
            run.OtherUser("dave");

            run.Do("click MainNavigation ToMyFollowersView");
            Assert.True(run.WaitFor(() => Rows(run, followers).Count == 2));
            // Newest follower first: the user who followed last is the top row.
            Assert.StartsWith("carol", Rows(run, followers)[0]);
            Assert.StartsWith("bob", Rows(run, followers)[1]);

            string row = followers + "/FollowerRow(Clone)";
            string[] buttons = { "FollowUserButton", "BlockUserButton", "FlagUserButton" };
            // Every toggle of the top row starts grey, because that follower is not yet followed,
            // blocked or flagged by the signed-in user.
            Assert.All(buttons, button => Assert.Equal("grey", ButtonColor(run, row, button)));
            run.Do("click " + row + " OnFollowUserToggleClicked", "click " + row + " OnBlockUserToggleClicked", "click " + row + " OnFlagUserToggleClicked");
            // The colours change only once the server has answered, so the test polls with WaitFor
            // rather than asserting at once.
            Assert.True(run.WaitFor(() => buttons.All(button => ButtonColor(run, row, button) == "green")));
            // Read with the signed-in user's token, so the is_..._by_you flags describe that
            // user's view of the follower.
            Newtonsoft.Json.Linq.JToken carol = run.Api(me, "GET", "/api/accounts/users/carol/");
            Assert.True((bool)carol["is_followed_by_you"] && (bool)carol["is_blocked_by_you"] && (bool)carol["is_flagged_by_you"]);

            // A second click on each toggle undoes its action, both in the row's colours and on
            // the server.
            run.Do("click " + row + " OnFollowUserToggleClicked", "click " + row + " OnBlockUserToggleClicked", "click " + row + " OnFlagUserToggleClicked");
            Assert.True(run.WaitFor(() => buttons.All(button => ButtonColor(run, row, button) == "grey")));
            carol = run.Api(me, "GET", "/api/accounts/users/carol/");
            Assert.False((bool)carol["is_followed_by_you"] || (bool)carol["is_blocked_by_you"] || (bool)carol["is_flagged_by_you"]);
        }

        [Fact]
        public void ImFollowing_ShowsEachFollowedUser_FetchedInFull()
        {
            using AppRun run = new AppRun();
            string me = SignedIn(run);
            // The extra follows give the followed users different follower counts: one user gets
            // two followers and the other gets one.
            string carol = run.OtherUser("carol");
            run.OtherUser("bob");
            run.Api(me, "POST", "/api/accounts/users/bob/follow/");
            run.Api(me, "POST", "/api/accounts/users/carol/follow/");
            run.Api(carol, "POST", "/api/accounts/users/bob/follow/");
            run.Api(carol, "POST", "/api/accounts/users/alice/follow/");

            run.Do("click MainNavigation ToImFollowingView");
            Assert.True(run.WaitFor(() => Rows(run, following).Count == 2));
            // Rows list the most recently followed user first, each with its own follower count:
            // the user followed second has 1, and the user followed first has 2, counting the
            // signed-in user and the third user.
            Assert.Equal(new[] { "carol 1 Followers", "bob 2 Followers" }, Rows(run, following));
            // Every row in this list is a followed user, so each FollowerObject must carry
            // is_followed_by_you and show a green follow button.
            Assert.All(run.Find(following).GetComponentsInChildren<FollowerObject>(), row =>
            {
                Assert.True(row.user.is_followed_by_you);
                Assert.Equal(Color.green, row.FollowUserButton.GetComponent<Image>().color);
            });
        }

        [Fact]
        public void ImBlocking_ShowsEachBlockedUser_WithTheRowsBlockButtonGreen()
        {
            using AppRun run = new AppRun();
            string me = SignedIn(run);
            run.OtherUser("bob");
            // Blocking does not follow, so the blocked user's row shows 0 followers.
            run.Api(me, "POST", "/api/accounts/users/bob/block/");

            run.Do("click MainNavigation ToImBlockingView");
            Assert.True(run.WaitFor(() => Rows(run, blocking).Count == 1));
            Assert.Equal("bob 0 Followers", Rows(run, blocking)[0]);
            string row = blocking + "/FollowerRow(Clone)";
            // Only the row count was waited for; the block button must already be green when that
            // row appears.
            Assert.Equal("green", ButtonColor(run, row, "BlockUserButton"));
        }

        [Fact]
        public void MyPosts_ShowsEachOwnPost_WithTitleAndText_InWindowMode()
        {
            using AppRun run = new AppRun();
            string me = SignedIn(run);
            // Two own posts at different places and one post by another user; only the two own
            // posts may show.
            run.OtherPost(me, "first walk", 52.52, 13.405);
            run.OtherPost(me, "second walk", 48.85, 2.35);
            run.OtherPost(run.OtherUser("bob"), "bob walk", 52.52, 13.405);

            run.Do("click MainNavigation ToMyPostsView");
            Assert.True(run.WaitFor(() => Rows(run, posts).Count == 2));
            PostObjects.PostObject[] rows = run.Find(posts).GetComponentsInChildren<PostObjects.PostObject>();
            // Own posts are listed newest first; each text is its title plus " text", as OtherPost
            // creates it.
            Assert.Equal(new[] { "second walk", "first walk" }, rows.Select(row => row.TitleObject.text));
            Assert.Equal(new[] { "second walk text", "first walk text" }, rows.Select(row => row.ContentTextObject.text));
            Assert.All(rows, row =>
            {
                // Rows in this list are in window mode: their EventTrigger is off and they sit
                // flat at z 0, not placed in the world.
                Assert.Equal(General.ViewMode.WindowMode, row.view_mode);
                Assert.False(row.GetComponent<EventTrigger>().enabled);
                Assert.Equal(0f, row.transform.localPosition.z);
            });
        }

        [Fact]
        public void MyFeed_ShowsEachSharedOrFollowedAction_OnceAcrossRefreshes()
        {
            using AppRun run = new AppRun();
            string me = SignedIn(run);
            string bob = run.OtherUser("bob");
            string walk = run.OtherPost(bob, "walk", 52.52, 13.405);
            // Following the author and then the author's post puts both the author's share and the
            // signed-in user's follow into the feed.
            run.Api(me, "POST", "/api/accounts/users/bob/follow/");
            run.Api(me, "POST", "/api/posts/post/post_" + walk + "/follow/");
            run.OtherPost(me, "run", 52.52, 13.405);
            // Not in alice's feed: carol is not followed and acts on no post of alice.
            run.OtherPost(run.OtherUser("carol"), "swim", 52.52, 13.405);

            run.Do("click MainNavigation ToMyFeedView");
            // Each row's texts give the acting user twice, then the verb and the post title; the
            // newest action comes first, so the own post made last leads.
            string[] expected = { "alice alice shared run", "alice alice followed walk", "bob bob shared walk" };
            Assert.True(run.WaitFor(() => Rows(run, feed).Count == 3));
            Assert.Equal(expected, Rows(run, feed));

            // A second opening adds only the new action, after the rows already shown.
            run.OtherPost(bob, "ride", 52.52, 13.405);
            run.Do("click MainNavigation ToMyFeedView");
            Assert.True(run.WaitFor(() => Rows(run, feed).Count == 4));
            // Host.Run lets a second of app time pass, so any duplicated rows from the second load
            // would already be present at the final check.
            Host.Run(1f);
            // The new action is appended after the three rows already shown, and none of those
            // three appears twice.
            Assert.Equal(expected.Append("bob bob shared ride"), Rows(run, feed));
        }

        /// <summary>
        /// Three of each for alice: followers, followed and blocked users, and own posts (so three
        /// shared actions in her feed); then the list pages to the third, and a pull-down after a
        /// fourth of each reloads its first page (the feed keeps its rows and adds the new one).
        /// </summary>
        [Theory]
        [InlineData("ToMyFollowersView", followers, 2)]
        [InlineData("ToImFollowingView", following, 2)]
        [InlineData("ToImBlockingView", blocking, 2)]
        [InlineData("ToMyPostsView", posts, 2)]
        [InlineData("ToMyFeedView", feed, 4)]
        public void EachList_PagesAtEightyPercent_AndReloadsOnPullDown(string view, string container, int rows_after_pull)
        {
            using AppRun run = new AppRun(page_size: 2);
            string me = SignedIn(run);
            // One call per index: a new user follows the signed-in user, who follows and blocks
            // that user and makes one own post; so each list, the feed included, gains one item.
            System.Action<int> add_one_of_each = i =>
            {
                run.Api(run.OtherUser("user" + i), "POST", "/api/accounts/users/alice/follow/");
                run.Api(me, "POST", "/api/accounts/users/user" + i + "/follow/");
                run.Api(me, "POST", "/api/accounts/users/user" + i + "/block/");
                run.OtherPost(me, "post" + i, 52.52, 13.405);
            };
            for (int i = 1; i <= 3; i++)
            {
                add_one_of_each(i);
            }
            run.Do("click MainNavigation " + view);
            // With page_size 2, the first fetch shows only two of the three items.
            Assert.True(run.WaitFor(() => Rows(run, container).Count == 2));
            // Dragging the container up by 800 scrolls past the paging point, and the next page
            // brings the third item.
            Assert.True(run.Drag(run.Find<RectTransform>(container), 800f, () => Rows(run, container).Count == 3));
            // The fourth item is added only after paging, so only a reload can bring it in.
            add_one_of_each(4);

            // People lists show the new user's name, while posts and feed rows show the new post's
            // title.
            string added = container == posts || container == feed ? "post4" : "user4";
            // A small downward drag is the pull-down. Lists other than the feed reload to a first
            // page of two rows, which holds the newest item.
            Assert.True(run.Drag(run.Find<RectTransform>(container), -20f, () => Rows(run, container).Count == rows_after_pull && Rows(run, container).Any(row => row.Contains(added))));
        }

        [Fact]
        public void HiddenList_DoesNotPage_WhileAnotherListIsShown()
        {
            using AppRun run = new AppRun(page_size: 2);
            string me = SignedIn(run);
            for (int i = 1; i <= 3; i++)
            {
                run.OtherUser("user" + i);
                run.Api(me, "POST", "/api/accounts/users/user" + i + "/follow/");
                run.Api(me, "POST", "/api/accounts/users/user" + i + "/block/");
            }
            // Each list loads its first page of two while it is the shown view.
            run.Do("click MainNavigation ToImFollowingView");
            Assert.True(run.WaitFor(() => Rows(run, following).Count == 2));
            run.Do("click MainNavigation ToImBlockingView");
            Assert.True(run.WaitFor(() => Rows(run, blocking).Count == 2));

            run.Do("click MainNavigation ToMyFollowersView");
            // With the followers view shown, the two hidden containers are placed where a shown
            // list would page (up by 800) or reload (down by 20).
            run.Find<RectTransform>(following).localPosition = new Vector3(0f, 800f, 0f);
            run.Find<RectTransform>(blocking).localPosition = new Vector3(0f, -20f, 0f);
            // The unblock changes the server's blocked list, so a reload of the hidden list would
            // be visible.
            run.Api(me, "POST", "/api/accounts/users/user3/unblock/");
            Host.Run(1f);
            // No second page was fetched for the hidden following list.
            Assert.Equal(2, Rows(run, following).Count);
            // The blocked list still shows the unblocked user, so it did not reload while hidden.
            Assert.Equal(new[] { "user3 1 Followers", "user2 1 Followers" }, Rows(run, blocking));
        }
    }
}
