using UnityEngine;
using Xunit;

namespace Tests
{
    public class AccountTests
    {
        [Fact]
        public void Login_WithWrongPassword_ShowsIncorrectCredentials()
        {
            using AppRun run = new AppRun();
            run.Do("type LoginView/UserNameEmail nobody@example.com",
                   "type LoginView/Password wrong",
                   "click User UserLogin");
            Assert.True(run.WaitForPopup("incorrect e-mail or password"));
            Assert.False(UserObjects.User.Instance.UserLoggedIn);
        }

        [Fact]
        public void Login_WithUsername_OpensPostsViewAndActivatesApp()
        {
            using AppRun run = new AppRun();
            run.SignUpAndLogIn("alice");
            Assert.False(string.IsNullOrEmpty(RestAPI.Instance.session_token));
            Assert.True(run.Find("ViewPostsView").activeSelf);
            Assert.False(run.Find("LoginView").activeSelf);
        }
    }
}
