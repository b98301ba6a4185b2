/*
 * Exercises posts in the AR world: nearby posts fetched from the server, text, image and video
 * posts created in the app, post and author actions, a post's windows, focus mode and links in
 * post text. Here holds the shared setup: a GPS fix at fixed coordinates, sign-in, and lookups
 * over PostCreate.Instance.posts_in_world. In that list, server posts are named PostFromServ_ plus
 * their slug, while own posts are found by title. Tests check both the scene objects and the post
 * as the server keeps it, read through Stored. Media files are written to the system temp folder
 * and handed to the picker with the media command.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PostObjects;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What the post and comment tests share: a signed-in user at one place, and the posts around.
    /// </summary>
    internal static class Here
    {
        /// <summary>
        /// Coordinates of the fix given in SignIn; OtherPost places posts 0.0001 degrees further in
        /// both latitude and longitude.
        /// </summary>
        public const double lat = 52.52, lon = 13.405;

        /// <summary>
        /// Gives the fix, signs in, waits for the GPS reading and closes the sign-up popup (the
        /// "New Post!" popup does not show over another one).
        /// </summary>
        public static void SignIn(AppRun run, string username = "alice")
        {
            // The first two numbers must match lat and lon, because tests compare stored and shown
            // places with those constants.
            run.Do("location 52.52 13.405 30");
            run.SignUpAndLogIn(username);
            // A latitude of 0 means GPS has no reading yet.
            Assert.True(run.WaitFor(() => GPS.Instance.latitude != 0));
            run.Do("click MainNavigation CloseInfoPopUp");
        }

        /// <summary>
        /// Another person's post about ten metres away; returns its slug.
        /// </summary>
        public static string OtherPost(AppRun run, string token, string title)
        {
            return run.OtherPost(token, title, lat + 0.0001, lon + 0.0001);
        }

        public static List<GameObject> Posts(string name)
        {
            // Entries that compare equal to null, such as destroyed objects, are skipped; names
            // are compared whole, so callers pass the prefix and slug together.
            return PostCreate.Instance.posts_in_world.Where(p => p != null && p.name == name).ToList();
        }

        public static PostObject WaitForPost(AppRun run, string name)
        {
            // If WaitFor times out, the assertion message names the missing post; otherwise the
            // first match is returned.
            Assert.True(run.WaitFor(() => Posts(name).Count > 0), "no post " + name);
            return Posts(name)[0].GetComponent<PostObject>();
        }

        /// <summary>
        /// The user's own post, found by title once the server has answered.
        /// </summary>
        public static PostObject WaitForOwnPost(AppRun run, string title)
        {
            PostObject found = null;
            // The condition assigns found, so the match from the successful poll is returned
            // without a second search; matching is by object_title, not by object name.
            Assert.True(run.WaitFor(() => (found = PostCreate.Instance.posts_in_world.Where(p => p != null)
                .Select(p => p.GetComponent<PostObject>()).FirstOrDefault(p => p.object_title == title)) != null));
            return found;
        }

        /// <summary>
        /// Exact colour checks for action buttons: green once an action is on, grey while it is
        /// off.
        /// </summary>
        public static bool IsGreen(GameObject button)
        {
            return button.GetComponent<Image>().color == Color.green;
        }

        public static bool IsGrey(GameObject button)
        {
            return button.GetComponent<Image>().color == Color.grey;
        }
    }

    public class PostTests
    {
        /// <summary>
        /// A 37x21 PNG: the stand-in texture reads the size from the header.
        /// </summary>
        private static string Png()
        {
            // Each call rewrites the same temp path with the same bytes, so repeated calls share
            // one file.
            string path = Path.Combine(Path.GetTempPath(), "post-test.png");
            File.WriteAllBytes(path, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 37, 0, 0, 0, 21, 8, 2, 0, 0, 0, 0, 0, 0, 0 });
            return path;
        }

        /// <summary>
        /// The start of an MP4 file (its ftyp box), as a picked video.
        /// </summary>
        private static string Clip()
        {
            // Like Png, this rewrites one fixed temp file on every call.
            string path = Path.Combine(Path.GetTempPath(), "post-test-clip.mp4");
            File.WriteAllBytes(path, new byte[] { 0, 0, 0, 24, 0x66, 0x74, 0x79, 0x70, 0x6D, 0x70, 0x34, 0x32 });
            return path;
        }

        private static JToken Stored(AppRun run, string slug)
        {
            // Read with the signed-in user's token, so the is_..._by_you flags and likes describe
            // that user's view of the post.
            return run.Api(RestAPI.Instance.session_token, "GET", "/api/posts/post/post_" + slug + "/");
        }

        [Fact]
        public void NearbyPosts_RepeatingFetch_SpawnsEachOnceAtItsGpsPlace()
        {
            using AppRun run = new AppRun();
            // The other post exists before sign-in, so the first fetch after the GPS fix finds it.
            string bob = run.OtherUser("bob");
            string slug = Here.OtherPost(run, bob, "walk");
            Here.SignIn(run);

            PostObject post = Here.WaitForPost(run, "PostFromServ_" + slug);
            Assert.True(run.WaitForPopup("New Post!"));
            // Fetched posts hang under the World transform.
            Assert.Same(General.Instance.World.transform, post.transform.parent);
            Assert.Equal(Here.lat + 0.0001, post.real_lat, 4);
            Dictionary<string, float> place = GPS.Instance.ConvertRealToWorld(post.real_lon, post.real_alt, post.real_lat);
            // Their local position equals what ConvertRealToWorld gives for the post's longitude,
            // altitude and latitude, in that argument order, with the world x, y and z taken from
            // the returned keys.
            Assert.Equal(new Vector3(place["worldspace_lon"], place["worldspace_alt"], place["worldspace_lat"]), post.transform.localPosition);
            // The show command returns the post's texts as one string, and each expected fragment
            // is checked separately.
            string shown = run.Do("show PostFromServ_" + slug);
            foreach (string text in new[] { "Title text=\"walk\"", "ContentText text=\"walk text\"", "UserName text=\"bob\"", "\"0 Comments\"", "\"0 Likes\"", "\"0 Followers\"" })
            {
                Assert.Contains(text, shown);
            }

            // The next fetch, ten seconds on, brings a new post and leaves the first one single.
            string later = Here.OtherPost(run, bob, "later");
            Here.WaitForPost(run, "PostFromServ_" + later);
            // The second fetch must not add the first post again.
            Assert.Single(Here.Posts("PostFromServ_" + slug));
        }

        [Fact]
        public void TextPost_PostIt_StoredAtGpsPlaceAndShownOnce()
        {
            using AppRun run = new AppRun();
            Here.SignIn(run);
            // The create toggle opens CreatePostView, and the type commands fill title,
            // description and text before PostIt sends it.
            run.Do("click MainNavigation OnCreatePostToggleClicked",
                   "type CreatePostView/TitleInput hello",
                   "type CreatePostView/DescriptionInput about it",
                   "type CreatePostView/ContentTextInput first post",
                   "click MainNavigation OnPostItClicked");

            Assert.True(run.WaitForPopup("Post Created! Please look around"));
            PostObject post = Here.WaitForOwnPost(run, "hello");
            // Own posts carry the PostFromUserSession_ prefix rather than PostFromServ_, which is
            // why they are looked up by title.
            Assert.StartsWith("PostFromUserSession_", post.name);
            Assert.Equal("first post", post.ContentTextObject.text);
            // The create view closes after posting.
            Assert.False(run.Find("CreatePostView").activeSelf);
            JToken stored = Stored(run, post.object_slug);
            Assert.Equal("about it", (string)stored["description"]);
            // The stored place matches the GPS fix to four decimal places.
            Assert.Equal(Here.lat, (double)stored["lat"], 4);
            Assert.Equal(Here.lon, (double)stored["lon"], 4);
        }

        [Fact]
        public void TextPost_WithoutTitle_IsNamedAfterUser()
        {
            using AppRun run = new AppRun();
            Here.SignIn(run, "carol");
            run.Do("click MainNavigation OnCreatePostToggleClicked",
                   "type CreatePostView/ContentTextInput untitled",
                   "click MainNavigation OnPostItClicked");

            // With no title typed, the post is titled with the username plus "'s post", both in
            // the scene and on the server.
            PostObject post = Here.WaitForOwnPost(run, "carol's post");
            Assert.Equal("carol's post", (string)Stored(run, post.object_slug)["title"]);
        }

        [Fact]
        public void ImagePost_FromGallery_PreviewedUploadedAndShown()
        {
            using AppRun run = new AppRun();
            Here.SignIn(run);
            // The image button opens the camera-or-gallery popup.
            run.Do("click MainNavigation OnCreatePostToggleClicked", "click MainNavigation OnImagePostClicked");
            Assert.True(run.Find("ImageCameraOrGalleryPopup").activeSelf);
            // The media command sets the file the picker will return, given relative to the
            // working directory.
            run.Do("media " + Path.GetRelativePath(Directory.GetCurrentDirectory(), Png()), "click AddMedia OnImageFromGalleryClicked");

            RawImage preview = run.Find<RawImage>("CreatePostPic");
            // The preview shows the picked image once it has loaded, recognised by its width of
            // 37.
            Assert.True(run.WaitFor(() => preview.texture != null && preview.texture.width == 37));
            run.Do("type CreatePostView/TitleInput picture", "click MainNavigation OnPostItClicked");

            PostObject post = Here.WaitForOwnPost(run, "picture");
            Assert.Equal("image", post.post_type);
            // An image URL under the test server's /media/ path shows the file was uploaded, and
            // the post then loads it back at 37 by 21.
            Assert.StartsWith(run.server.BaseUrl + "/media/", post.post_images.Single().image);
            Assert.True(run.WaitFor(() => post.ContentImageObject.texture != null && post.ContentImageObject.texture.width == 37));
            Assert.Equal(21, post.ContentImageObject.texture.height);
            Assert.True(post.ImageContentObjectContainer.activeSelf);

            // Every picked file of a post is uploaded, two images and two videos alike.
            string clip = Clip();
            // Files are put straight into pending_media_files, one single-entry dictionary per
            // file keyed by its kind, without going through the picker.
            PostCreate.Instance.pending_media_files.AddRange(new[] { "image", "image", "video", "video" }
                .Select(kind => new Dictionary<string, string> { { kind, kind == "image" ? Png() : clip } }));
            run.Do("click MainNavigation OnCreatePostToggleClicked", "type CreatePostView/TitleInput album", "click MainNavigation OnPostItClicked");
            PostObject album = Here.WaitForOwnPost(run, "album");
            // All four files are uploaded: two land in post_images and two in post_videos.
            Assert.Equal(2, album.post_images.Count);
            Assert.Equal(2, album.post_videos.Count);
        }

        [Fact]
        public void ImagePost_PopupClosedWithoutChoiceOrPickerCancelled_AddsNothing()
        {
            using AppRun run = new AppRun();
            Here.SignIn(run);
            run.Do("click MainNavigation OnCreatePostToggleClicked", "click MainNavigation OnImagePostClicked",
                   "click MainNavigation CloseInfoImageCameraOrGalleryPopup", "wait 0.5");
            Assert.Empty(PostCreate.Instance.pending_media_files);

            // A choice whose picker returns no file still lets the post go.
            run.Do("click MainNavigation OnImagePostClicked", "click AddMedia OnImageFromCameraClicked", "wait 1.5",
                   "type CreatePostView/TitleInput bare", "click MainNavigation OnPostItClicked");
            PostObject post = Here.WaitForOwnPost(run, "bare");
            // The camera returned no file, so the post goes out with no image.
            Assert.Empty(post.post_images);
        }

        [Fact]
        public void VideoPost_FromGallery_UploadedShownAndPlayedPausedStopped()
        {
            using AppRun run = new AppRun();
            string clip = Clip();
            Here.SignIn(run);
            run.Do("click MainNavigation OnCreatePostToggleClicked", "click MainNavigation OnVideoPostClicked",
                   "media " + clip, "click AddMedia OnVideoFromGalleryClicked");
            UnityEngine.Video.VideoPlayer preview = run.Find<UnityEngine.Video.VideoPlayer>("CreatePostVideo");
            // The preview player takes the picked file's path as its URL.
            Assert.True(run.WaitFor(() => preview.url == clip));
            run.Do("type CreatePostView/TitleInput clip", "click MainNavigation OnPostItClicked");

            PostObject post = Here.WaitForOwnPost(run, "clip");
            Assert.Equal("video", post.post_type);
            // The post plays the uploaded copy under /media/, the same URL the server stores for
            // its single video.
            Assert.StartsWith(run.server.BaseUrl + "/media/", post.ContentVideoObject.url);
            Assert.Equal(post.post_videos.Single().video, post.ContentVideoObject.url);
            Assert.True(post.video_play_button.activeSelf && post.VideoContentObjectContainer.activeSelf);

            // Plays on its own while seen; the user's pause keeps it paused until played again.
            Assert.True(run.WaitFor(() => post.ContentVideoObject.isPlaying));
            // The 0.6-second wait gives automatic play time to act; the video must still be paused
            // afterwards.
            run.Do("click " + post.name + " VideoPause", "wait 0.6");
            Assert.True(post.ContentVideoObject.isPaused);
            run.Do("click " + post.name + " VideoPlay");
            Assert.True(post.ContentVideoObject.isPlaying);
            run.Do("click " + post.name + " VideoStop", "wait 0.6");
            // Stop leaves the player neither playing nor paused.
            Assert.False(post.ContentVideoObject.isPlaying || post.ContentVideoObject.isPaused);
        }

        [Fact]
        public void PostActions_TurnGreenAsServerAnswers_SecondClickUndoes_DeleteOnlyOwn()
        {
            using AppRun run = new AppRun();
            string bob = run.OtherUser("bob");
            string slug = Here.OtherPost(run, bob, "walk");
            Here.SignIn(run);
            PostObject post = Here.WaitForPost(run, "PostFromServ_" + slug);
            // Another user's post offers no delete button.
            Assert.False(post.DeletePostButton.activeSelf);
            // The toggles and buttons are in matching order: follow, block and flag for the post,
            // then the same three for its author.
            string[] toggles = { "OnFollowPostToggleClicked", "OnBlockPostToggleClicked", "OnFlagPostToggleClicked",
                                 "OnFollowUserToggleClicked", "OnBlockUserToggleClicked", "OnFlagUserToggleClicked" };
            GameObject[] buttons = { post.FollowPostButton, post.BlockPostButton, post.FlagPostButton,
                                     post.FollowUserButton, post.BlockUserButton, post.FlagUserButton };

            // Like is clicked apart from the six toggles and is not undone later.
            run.Do("click " + post.name + " OnLikePostToggleClicked");
            run.Do(toggles.Select(t => "click " + post.name + " " + t).ToArray());
            Assert.True(run.WaitFor(() => Here.IsGreen(post.LikeButton) && buttons.All(Here.IsGreen)));
            JToken stored = Stored(run, slug);
            // The server agrees: every post flag and author flag is set, and the post has one
            // like.
            Assert.True((bool)stored["is_followed_by_you"] && (bool)stored["is_blocked_by_you"] && (bool)stored["is_flagged_by_you"]);
            Assert.Equal(1, (int)stored["likes_count"]);
            Assert.True((bool)stored["user"]["is_followed_by_you"] && (bool)stored["user"]["is_blocked_by_you"] && (bool)stored["user"]["is_flagged_by_you"]);

            // A new post of the followed author is not followed itself.
            PostObject next = Here.WaitForPost(run, "PostFromServ_" + Here.OtherPost(run, bob, "next"));
            // The author stays followed, so the new post's author button is green while its post
            // button is grey.
            Assert.True(Here.IsGrey(next.FollowPostButton) && Here.IsGreen(next.FollowUserButton));

            // Clicking each toggle a second time turns all six grey and clears every flag on the
            // server.
            run.Do(toggles.Select(t => "click " + post.name + " " + t).ToArray());
            Assert.True(run.WaitFor(() => buttons.All(Here.IsGrey)));
            stored = Stored(run, slug);
            Assert.False((bool)stored["is_followed_by_you"] || (bool)stored["is_blocked_by_you"] || (bool)stored["is_flagged_by_you"]);
            Assert.False((bool)stored["user"]["is_followed_by_you"] || (bool)stored["user"]["is_blocked_by_you"] || (bool)stored["user"]["is_flagged_by_you"]);

            // Only the user's own post offers delete, and deleting it takes it away.
            run.Do("click MainNavigation OnCreatePostToggleClicked", "type CreatePostView/TitleInput mine", "click MainNavigation OnPostItClicked");
            PostObject own = Here.WaitForOwnPost(run, "mine");
            string own_slug = own.object_slug;
            Assert.True(own.DeletePostButton.activeSelf);
            run.Do("click " + own.name + " OnDeletePostButtonClicked");
            // Deleting destroys the post's object, so the Unity reference compares equal to null,
            // and the server then answers "not found".
            Assert.True(run.WaitFor(() => own == null));
            Assert.Equal("not found", (string)Stored(run, own_slug)["detail"]);
        }

        [Fact]
        public void PostWindows_OpenByName_FocusBringsPostBeforeCameraAndBack()
        {
            using AppRun run = new AppRun();
            string bob = run.OtherUser("bob");
            string slug = Here.OtherPost(run, bob, "walk");
            string other_slug = Here.OtherPost(run, bob, "other");
            Here.SignIn(run);
            PostObject post = Here.WaitForPost(run, "PostFromServ_" + slug);
            GameObject other = Here.WaitForPost(run, "PostFromServ_" + other_slug).gameObject;
            // Each pair gives a post method and the one navigation window it must leave shown.
            string[][] windows = {
                new[] { "OnPostCommentsNavClicked", "CommentsView" }, new[] { "OnPostLikesClicked", "LikesView" },
                new[] { "OnPostFollowersClicked", "FollowersView" }, new[] { "OnMoreNavClicked", "MoreView" },
                new[] { "OnUserNameClicked", "UserDetailView" }, new[] { "OnContentClicked", "ContentViewText" } };
            foreach (string[] window in windows)
            {
                run.Do("click " + post.name + " " + window[0]);
                Assert.Equal(new[] { window[1] }, post.NavigationWindows.Where(w => w.activeSelf).Select(w => w.name));
            }

            Vector3 place = post.transform.localPosition;
            Vector3 scale = post.transform.localScale;
            run.Do("click " + post.name + " ToggleFocus");
            // Focus moves the post under the active camera.
            Assert.Same(General.Instance.ActiveCamera.transform, post.transform.parent);
            run.Do("wait 0.5");
            // Half a second later, other posts are hidden, this one stays shown, and its control
            // panel is fully visible.
            Assert.False(other.activeSelf);
            Assert.True(post.gameObject.activeSelf);
            Assert.Equal(1f, post.PostControlPanelCanvasGroup.alpha);

            run.Do("click " + post.name + " ToggleFocus");
            // Focusing again returns the post to World with its earlier position and scale, shows
            // other posts again and fades the panel to 0.
            Assert.Same(General.Instance.World.transform, post.transform.parent);
            Assert.Equal(place, post.transform.localPosition);
            Assert.Equal(scale, post.transform.localScale);
            Assert.True(run.WaitFor(() => other.activeSelf));
            Assert.Equal(0f, post.PostControlPanelCanvasGroup.alpha);
        }

        [Fact]
        public void PostText_LinkBecomesClickable_OpensItsUrlOnlyOverTheLink()
        {
            using AppRun run = new AppRun();
            string bob = run.OtherUser("bob");
            string slug = (string)run.Api(bob, "POST", "/api/posts/post_create/", new { title = "linked", text = "see https://example.org/x now", post_type = "text", lat = Here.lat + 0.0001, lon = Here.lon, alt = 1.6 })["slug"];
            string repeated = (string)run.Api(bob, "POST", "/api/posts/post_create/", new { title = "repeated", text = "a https://example.org/x b https://example.org/x/y c https://example.org/x", post_type = "text", lat = Here.lat - 0.0001, lon = Here.lon, alt = 1.6 })["slug"];
            Here.SignIn(run);
            PostObject post = Here.WaitForPost(run, "PostFromServ_" + slug);
            // The URL becomes a TMP link tag only after the post is shown, hence the WaitFor.
            Assert.True(run.WaitFor(() => post.ContentTextObject.text.Contains("<link=\"https://example.org/x\">")));

            // A repeated URL, and one that starts another, each become one link at each place.
            PostObject other = Here.WaitForPost(run, "PostFromServ_" + repeated);
            // Each URL is wrapped in a link tag carrying the URL, with the visible text coloured
            // blue.
            string Link(string url) => "<link=\"" + url + "\"><color=blue>" + url + "</color></link>";
            Assert.True(run.WaitFor(() => other.ContentTextObject.text.Contains("<link")));
            Assert.Equal("a " + Link("https://example.org/x") + " b " + Link("https://example.org/x/y") + " c " + Link("https://example.org/x"), other.ContentTextObject.text);

            // Character i of the text without tags lies at x in [i, i+1) from the rect's left edge;
            // the pointer goes where the AR camera shows that place.
            Vector3[] corners = new Vector3[4];
            post.ContentTextObject.rectTransform.GetWorldCorners(corners);
            float width = post.ContentTextObject.rectTransform.rect.width;
            string[] pointers = new[] { 1.5f, 10.5f }.Select(x => corners[0] + (corners[3] - corners[0]) * (x / width) + (corners[1] - corners[0]) * 0.5f)
                .Select(place => General.Instance.ActiveCameraCam.WorldToScreenPoint(place))
                .Select(screen => string.Format(CultureInfo.InvariantCulture, "pointer {0} {1}", screen.x, screen.y)).ToArray();
            run.Do(pointers[0], "click " + post.name + "/ContentText OnPointerClick");
            // A click over plain text opens nothing.
            Assert.Empty(Devices.opened_urls);
            run.Do(pointers[1], "click " + post.name + "/ContentText OnPointerClick");
            // A click over the link opens its URL once.
            Assert.Equal(new[] { "https://example.org/x" }, Devices.opened_urls);
        }
    }
}
