/*
 * Checks MainNavigation's window switching, info popup, busy indicator and waiting views, together
 * with three helpers: CoroutineWithData, WindowStates and ScrollContentObjectFix. Most tests
 * invoke navigation methods by name through run.Do clicks. They then read which
 * MainViewNavigationWindows are active and whether the top and bottom menus show. The tasks
 * returned by the async navigation methods are polled with WaitFor, to check that they stay
 * pending until their window or popup closes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class NavigationTests
    {
        private static string[] ShownWindows()
        {
            // Names of the active main windows, in MainViewNavigationWindows order; tests compare
            // this with a one-element array to assert that exactly one window shows.
            return MainNavigation.Instance.MainViewNavigationWindows.Where(w => w.activeSelf).Select(w => w.name).ToArray();
        }

        private static void AssertMenus(bool top, bool bottom)
        {
            Assert.Equal(top, MainNavigation.Instance.TopMenu.activeSelf);
            Assert.Equal(bottom, MainNavigation.Instance.BottomMenu.activeSelf);
        }

        [Fact]
        public void ToViews_ShowTheirWindowAlone_WithTheMenusTheySet()
        {
            using AppRun run = new AppRun();
            run.SignUpAndLogIn("olga");
            // Each tuple gives a navigation method, the only window it must leave shown, and
            // whether the top and bottom menus are active after it.
            foreach ((string method, string window, bool top, bool bottom) in new[] {
                ("ToLoginView", "LoginView", false, false), ("ToRegisterView", "RegisterView", false, false),
                ("ToMeView", "MeView", false, true), ("ToContactUsView", "ContactUsView", false, true),
                ("ToTutorialView", "TutorialView", false, true), ("ToMeViewFirstLogin", "MeViewFirstLogin", false, false),
                ("ToPasswordResetView", "PasswordResetView", true, true), ("ToMyFollowersView", "MyFollowersView", true, true),
                ("ToImFollowingView", "ImFollowingView", true, true), ("ToImBlockingView", "ImBlockingView", true, true),
                ("ToMyPostsView", "MyPostsView", true, true), ("ToMyFeedView", "MyFeedView", true, true) })
            {
                // Going to ViewPostsView before each method gives every case the same starting
                // window, whatever the previous case left open.
                run.Do("click MainNavigation ToViewPostsView", "click MainNavigation " + method);
                Assert.Equal(new[] { window }, ShownWindows());
                AssertMenus(top, bottom);
            }

            // Create post does not replace the window: ViewPostsView stays the one main window,
            // while CreatePostView becomes active after a delay, hence the five-second WaitFor.
            run.Do("click MainNavigation ToCreatePostView");
            Assert.True(run.WaitFor(() => MainNavigation.Instance.CreatePostView.activeSelf, 5));
            Assert.Equal(new[] { "ViewPostsView" }, ShownWindows());
            AssertMenus(true, true);
        }

        [Fact]
        public void InfoPopup_TimerCloses_LowPriorityDroppedWhileShown_WaitForExitEndsOnClose()
        {
            using AppRun run = new AppRun();
            MainNavigation navigation = MainNavigation.Instance;
            // The app opens a GPS popup by itself at start; the test uses it as the popup already
            // shown.
            Assert.True(run.WaitForPopup("please enable GPS."));
            // A low-priority popup requested while another is shown is dropped: 0.3 seconds later
            // the shown text has not changed.
            navigation.OpenInfoPopUpAsync("low", false, 0f, MainNavigation.InfoPopUpPriority.Low).WrapErrors();
            run.Do("wait 0.3");
            Assert.Equal("please enable GPS.", run.Popup());

            // A duration of 0.5 closes the popup on its own, and the returned task completes once
            // it closes, within two seconds here.
            Task timed = navigation.OpenInfoPopUpAsync("timed", false, 0.5f);
            Assert.True(run.WaitForPopup("timed"));
            Assert.True(run.WaitFor(() => timed.IsCompleted, 2));
            Assert.False(navigation.InfoPopup.activeSelf);

            // With the wait flag set, the task stays pending until CloseInfoPopUp is clicked;
            // Popup then returns an empty string.
            Task waiting = navigation.OpenInfoPopUpAsync("wait", true);
            Assert.True(run.WaitForPopup("wait"));
            run.Do("wait 0.3");
            Assert.False(waiting.IsCompleted);
            run.Do("click MainNavigation CloseInfoPopUp");
            Assert.True(run.WaitFor(() => waiting.IsCompleted, 1));
            Assert.Equal("", run.Popup());
        }

        [Fact]
        public void BusyIndicator_HidesOnlyWhenEveryCallerIsDone()
        {
            using AppRun run = new AppRun();
            MainNavigation navigation = MainNavigation.Instance;
            GameObject busy = navigation.BusyActivityIndicator;
            // The map's first load shows the indicator too.
            Assert.True(run.WaitFor(() => navigation.busy_activity_queue == 0 && Map.Instance.MasterTile.GetComponent<Renderer>().material.mainTexture != null));

            // Two callers raise busy_activity_queue to 2, and the second call's text argument
            // replaces the shown message.
            run.Do("click MainNavigation SetBusyTrue", "click MainNavigation SetBusyTrue saving");
            Assert.Equal("saving", navigation.busy_activity_text.text);
            // One caller is still counted, so the indicator stays visible.
            run.Do("click MainNavigation SetBusyFalse");
            Assert.True(busy.activeSelf);
            // The first call drops the count to 0 and hides the indicator; the extra call leaves
            // it at 0, not -1.
            run.Do("click MainNavigation SetBusyFalse", "click MainNavigation SetBusyFalse");
            Assert.False(busy.activeSelf);
            Assert.Equal(0, navigation.busy_activity_queue);

            run.Do("click MainNavigation SetBusyTrue");
            Assert.True(busy.activeSelf);
            // A call without text brings back the default message.
            Assert.Equal("please wait...", navigation.busy_activity_text.text);
            // SetBusyFalse with true hides the indicator and clears the count at once, even with
            // two callers counted.
            run.Do("click MainNavigation SetBusyTrue", "click MainNavigation SetBusyFalse true");
            Assert.False(busy.activeSelf);
            Assert.Equal(0, navigation.busy_activity_queue);
        }

        [Fact]
        public void WaitingViews_WaitForExit_ThenGoOn()
        {
            using AppRun run = new AppRun();
            run.Do("click MainNavigation ToViewPostsView", "click MainNavigation ToSubscriptionSelectView");
            Assert.True(run.WaitFor(() => ShownWindows().SequenceEqual(new[] { "SubscriptionSelectView" }), 2));
            // Choosing the basic subscription ends the subscription view's wait and moves on to
            // MeView, with a popup naming the account type.
            run.Do("wait 0.3", "click Purchases OnBasicSubscriptionSelect");
            Assert.True(run.WaitFor(() => ShownWindows().SequenceEqual(new[] { "MeView" }), 3));
            Assert.Contains("basic account", run.Popup());

            // ToUpdateView with true waits for its window; closing it returns to MeView at once.
            run.Do("click MainNavigation ToUpdateView true");
            Assert.True(run.WaitFor(() => ShownWindows().SequenceEqual(new[] { "UpdateView" }), 2));
            run.Do("click MainNavigation CloseUpdateView");
            Assert.Equal(new[] { "MeView" }, ShownWindows());

            run.Do("click MainNavigation ToViewPostsView");
            // Called directly so its task can be watched: it stays pending while PleaseUpdateView
            // is open, and both menus remain shown meanwhile.
            Task please_update = MainNavigation.Instance.ToPleaseUpdateViewAsync(true);
            Assert.True(run.WaitFor(() => ShownWindows().SequenceEqual(new[] { "PleaseUpdateView" }), 2));
            run.Do("wait 0.3");
            Assert.False(please_update.IsCompleted);
            AssertMenus(true, true);
            run.Do("click MainNavigation MainWindowNavigatorCloseWindow PleaseUpdateView");
            Assert.True(run.WaitFor(() => please_update.IsCompleted, 1));
            // Closing the window through MainWindowNavigatorCloseWindow completes the task and
            // leaves both menus hidden.
            AssertMenus(false, false);
        }

        [Fact]
        public void Eula_OutOfAppWithItsControls_InAppWithoutThemAndMenusKept()
        {
            using AppRun run = new AppRun();
            MainNavigation navigation = MainNavigation.Instance;
            run.Do("click MainNavigation ToEULAView", "wait 0.3");
            Assert.Equal(new[] { "EULAView" }, ShownWindows());
            // Opened by ToEULAView, the EULA shows its toggle and next controls and no menus.
            Assert.True(navigation.eulawebviewToggle.activeSelf && navigation.eulawebviewnext.activeSelf);
            AssertMenus(false, false);

            // Opened in-app from ViewPostsView, the EULA hides both controls and keeps both menus.
            run.Do("click MainNavigation ToViewPostsView", "click MainNavigation ToEULAViewInApp");
            Assert.Equal(new[] { "EULAView" }, ShownWindows());
            Assert.False(navigation.eulawebviewToggle.activeSelf || navigation.eulawebviewnext.activeSelf);
            AssertMenus(true, true);
        }

        /// <summary>
        /// Yields a string, then a RequestObject, then an int, recording in done which steps have
        /// run, so the test can see where CoroutineWithData pauses.
        /// </summary>
        private static IEnumerator Steps(List<string> done)
        {
            done.Add("a");
            yield return "a";
            yield return new RequestObject { url = "first" };
            done.Add("b");
            yield return 7;
        }

        [Fact]
        public void CoroutineWithData_PausesOnlyAtRequests_AndKeepsTheLastValue()
        {
            using AppRun run = new AppRun();
            List<string> done = new List<string>();
            // Construction runs the enumerator at once up to the RequestObject, since the string
            // does not pause it; so result is already the request and only "a" is recorded.
            CoroutineWithData routine = new CoroutineWithData(MainNavigation.Instance, Steps(done));
            Assert.Equal("first", ((RequestObject)routine.result).url);
            Assert.Equal(new[] { "a" }, done);
            // After a short wait the routine resumes, records "b", and result keeps the last
            // yielded value, 7.
            run.Do("wait 0.1");
            Assert.Equal(7, routine.result);
            Assert.Equal(new[] { "a", "b" }, done);
        }

        [Fact]
        public void WindowStates_ShowsOneHidesTheRest_RecordsOnlyWhenNotNavigated()
        {
            using AppRun run = new AppRun();
            GameObject login = run.Find("LoginView"), me = run.Find("MeView"), tutorial = run.Find("TutorialView");
            WindowStates states = new WindowStates();
            // Showing MeView hides both listed windows and, with the flag false, records them as
            // one state entry.
            states.SetCurrentWindow(new List<GameObject> { login, tutorial }, me, false);
            Assert.True(me.activeSelf);
            Assert.False(login.activeSelf || tutorial.activeSelf);
            Assert.Equal(new[] { login, tutorial }, states.WindowStateList.Single().DeActivatedWindows);

            // With the flag true the windows still switch, but no second entry is added.
            states.SetCurrentWindow(new List<GameObject> { me }, login, true);
            Assert.True(login.activeSelf);
            Assert.False(me.activeSelf);
            Assert.Single(states.WindowStateList);
        }

        [Fact]
        public void ScrollContentObjectFix_PinsContentToTheCorner()
        {
            using AppRun run = new AppRun();
            GameObject content = run.Find("LoginView");
            content.transform.localPosition = new Vector3(5f, 6f, 7f);
            // Once added, the component sets x and y to zero and keeps z, turning (5, 6, 7) into
            // (0, 0, 7).
            content.AddComponent<ScrollContentObjectFix>();
            run.Do("wait 0.1");
            Assert.Equal(new Vector3(0f, 0f, 7f), content.transform.localPosition);
            content.transform.localPosition = new Vector3(3f, 3f, 2f);
            // A later move is corrected again within 1.5 seconds, so the component keeps pinning
            // the content rather than acting only once.
            Assert.True(run.WaitFor(() => content.transform.localPosition == new Vector3(0f, 0f, 2f), 1.5f));
        }
    }
}
