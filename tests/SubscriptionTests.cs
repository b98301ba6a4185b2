/*
 * Each test starts the app through AppRun, opens the subscription view and presses its purchase
 * button. The static StoreStandIn.answer_paid flag decides how the store answers. The tests then
 * check the popup text, whether the view is still open and which product the server holds for the
 * user. The paid case also checks the logged app event, the AppData flag and the saved
 * app_data.json. The disclaimer test builds its second scene by hand so the platform can be set
 * before the scene starts.
 */
using System.IO;
using System.Linq;
using AppDataNS;
using Example;
using Newtonsoft.Json.Linq;
using ServerReplacement;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    public class SubscriptionTests
    {
        /// <summary>
        /// Signs in and opens the subscription view from the Me screen.
        /// </summary>
        private static GameObject OpenSubscriptionView(AppRun run, string username)
        {
            // AppActivated is awaited before the navigation clicks, and the view is returned as a
            // live object so callers can later check whether the purchase closed it.
            AccountTests.LogIn(run, username);
            Assert.True(run.WaitFor(() => UserObjects.User.Instance.AppActivated));
            run.Do("click MainNavigation ToMeView", "click MainNavigation ToSubscriptionSelectView");
            GameObject view = run.Find("SubscriptionSelectView");
            Assert.True(run.WaitFor(() => view.activeSelf));
            return view;
        }

        [Fact]
        public void Subscribe_StoreAnswersUnpaid_ShowsFailureReason()
        {
            using AppRun run = new AppRun();
            GameObject view = OpenSubscriptionView(run, "alice");
            run.Do("click SubscriptionSelectView/PurchaseButton PurchaseProduct");

            // No answer is set here, so the purchase is declined: the popup names the product ID
            // and the reason, the view stays open and the server stores no subscription.
            Assert.True(run.WaitForPopup("product ID: pelrilinatom001   failure reason: PaymentDeclined"));
            Assert.True(view.activeSelf);
            Assert.Null(run.server.SubscriptionOf("alice"));
        }

        [Fact]
        public void Subscribe_StoreAnswersPaid_RegistersSavesAndClosesView()
        {
            using AppRun run = new AppRun();
            using LogCapture log = new LogCapture();
            GameObject view = OpenSubscriptionView(run, "bob");
            // The flag is static and set before the click, so the store's answer is ready when the
            // purchase request reaches it.
            StoreStandIn.answer_paid = true;
            run.Do("click SubscriptionSelectView/PurchaseButton PurchaseProduct");

            Assert.True(run.WaitForPopup("Congrats! You now have an ATOM Subscription!"));
            string saved = Path.Combine(Devices.persistent_data_path, "app_data.json");
            // Success is checked in four places: the logged app event, the server record, the
            // in-memory flag and the JSON file on disk.
            Assert.True(run.WaitFor(() => log.lines.Contains("app event: new_atom_subscription 1")));
            Assert.Equal("pelrilinatom001", run.server.SubscriptionOf("bob"));
            Assert.True(AppData.app_data.is_atom_subscriber);
            // What a restart reads.
            Assert.True((bool)JObject.Parse(File.ReadAllText(saved))["is_atom_subscriber"]);
            Assert.False(view.activeSelf);
            Assert.True(run.WaitFor(() => run.Find("MeView").activeSelf));
        }

        [Fact]
        public void Subscribe_UnknownProduct_ShowsUnrecognizedProductId()
        {
            using AppRun run = new AppRun();
            GameObject view = OpenSubscriptionView(run, "carol");
            // The store is set to pay, so a rejection here can only come from the product ID check
            // and not from the payment.
            run.Find<IAPButton>("SubscriptionSelectView/PurchaseButton").productId = "otherproduct";
            StoreStandIn.answer_paid = true;
            run.Do("click SubscriptionSelectView/PurchaseButton PurchaseProduct");

            Assert.True(run.WaitForPopup("Unrecognized productId \"otherproduct\""));
            Assert.True(view.activeSelf);
            Assert.Null(run.server.SubscriptionOf("carol"));
        }

        [Fact]
        public void Disclaimer_FollowsPlatform()
        {
            using (AppRun run = new AppRun())
            {
                Assert.True(run.Find("SubscriptionSelectView/GoogleDisclaimerText").activeSelf);
                Assert.False(run.Find("SubscriptionSelectView/AppleDisclaimerText").activeSelf);
            }

            // The platform must be set before the scene wakes, which AppRun does not allow.
            RestServer server = RestServer.Start(RestServer.FreePort());
            try
            {
                Host.Init();
                // The platform is set after Host.Init and before Scene.Build, and one frame runs
                // so the scene's scripts act on it before the asserts.
                Devices.platform = RuntimePlatform.IPhonePlayer;
                Commands commands = new Commands(Scene.Build(server.BaseUrl));
                Host.RunFrame();
                Assert.True(commands.Find("SubscriptionSelectView/AppleDisclaimerText").activeSelf);
                Assert.False(commands.Find("SubscriptionSelectView/GoogleDisclaimerText").activeSelf);
            }
            finally
            {
                // The server is stopped in finally, so a failed assert does not leave it running.
                server.Stop();
            }
        }
    }
}
