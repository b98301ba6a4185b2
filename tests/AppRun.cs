using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Example;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServerReplacement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One run of the app as the start builds it, against a fresh server replacement started
    /// in-process, driven through the start's commands.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        private static readonly HttpClient http = new HttpClient();

        public readonly RestServer server;
        public readonly Commands commands;

        public AppRun(string min_app_version = "1.0.0", int page_size = 10, string notification_page_url = null, bool dev_login = false)
        {
            server = RestServer.Start(RestServer.FreePort(), min_app_version, page_size);
            server.notification_page_url = notification_page_url;
            Host.Init();
            Devices.persistent_data_path = Directory.CreateTempSubdirectory("app-test-").FullName;
            commands = new Commands(Scene.Build(server.BaseUrl, dev_login));
            Host.RunFrame();
        }

        /// <summary>
        /// Runs the commands in order; returns what they showed, and fails on a command that
        /// could not run.
        /// </summary>
        public string Do(params string[] lines)
        {
            StringBuilder shown = new StringBuilder();
            foreach (string line in lines)
            {
                string output = commands.Run(line);
                Assert.False(output.StartsWith("cannot ") || output.StartsWith("unknown command"), output);
                shown.AppendLine(output);
            }
            return shown.ToString();
        }

        public bool WaitFor(Func<bool> condition, float seconds = 15f)
        {
            return Host.RunUntil(condition, seconds);
        }

        /// <summary>
        /// Holds a list's content at y, as a finger on the scroll view does, until condition holds,
        /// then lets it go back to the top. The scene's ScrollContentObjectFix puts the content back
        /// at the top in the list's first three seconds; a held finger outlasts that.
        /// </summary>
        public bool Drag(RectTransform content, float y, Func<bool> condition)
        {
            bool met = WaitFor(() =>
            {
                content.localPosition = new Vector3(0f, y, 0f);
                return condition();
            });
            content.localPosition = Vector3.zero;
            return met;
        }

        public GameObject Find(string path)
        {
            return commands.Find(path);
        }

        public T Find<T>(string path) where T : Component
        {
            return commands.Find(path).GetComponent<T>();
        }

        public string Popup()
        {
            return Find<Text>("InfoPopupText").text;
        }

        public bool WaitForPopup(string text, float seconds = 15f)
        {
            return WaitFor(() => Popup().Contains(text), seconds);
        }

        /// <summary>
        /// Registers through the register form, then signs in through the login form, and
        /// waits until the app is activated.
        /// </summary>
        public void SignUpAndLogIn(string username, string password = "secret-pass-1")
        {
            Do("click MainNavigation ToRegisterView",
               "type RegisterView/UserName " + username,
               "type RegisterView/FirstName " + username,
               "type RegisterView/LastName Tester",
               "type RegisterView/Email " + username + "@example.com",
               "type RegisterView/Password " + password,
               "type RegisterView/PasswordRepeat " + password,
               "click User UserRegister");
            Assert.True(WaitForPopup("Verification e-mail sent."));
            Do("click MainNavigation ToLoginView",
               "type LoginView/UserNameEmail " + username,
               "type LoginView/Password " + password,
               "click User UserLogin");
            Assert.True(WaitFor(() => UserObjects.User.Instance.AppActivated));
        }

        /// <summary>
        /// Another person's call straight to the server: returns the reply's JSON.
        /// </summary>
        public JToken Api(string token, string method, string path, object body = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), server.BaseUrl + path);
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Token", token);
            }
            request.Content = new StringContent(JsonConvert.SerializeObject(body ?? new object()), Encoding.UTF8, "application/json");
            if (method == "GET")
            {
                request.Content = null;
            }
            HttpResponseMessage response = http.Send(request);
            return JToken.Parse(new StreamReader(response.Content.ReadAsStream()).ReadToEnd());
        }

        /// <summary>
        /// Registers another person on the server and returns the session token.
        /// </summary>
        public string OtherUser(string username)
        {
            string password = "other-pass-1";
            Api(null, "POST", "/rest-auth/registration/", new { username, first_name = username, last_name = "Other", email = username + "@example.com", password1 = password, password2 = password });
            return (string)Api(null, "POST", "/rest-auth/login/", new { username, password })["token"];
        }

        /// <summary>
        /// Another person's post at that place; returns its slug.
        /// </summary>
        public string OtherPost(string token, string title, double lat, double lon)
        {
            return (string)Api(token, "POST", "/api/posts/post_create/", new { title, text = title + " text", description = "", post_type = "text", lat, lon, alt = 1.6 })["slug"];
        }

        public void Dispose()
        {
            server.Stop();
        }
    }
}
