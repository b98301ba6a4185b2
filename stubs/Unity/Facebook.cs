// Stand-in for the Facebook SDK for Unity (init, app events and login), for local runs and tests.
// App events are printed; a login answers with the access token the run gave in
// Devices.facebook_token, or as cancelled when there is none.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public AccessToken(string tokenString)
        {
            TokenString = tokenString;
        }

        public string TokenString { get; private set; }
    }

    internal sealed class LoginResult : ILoginResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        internal static void Reset()
        {
            IsInitialized = false;
        }

        /// <summary>Initializes at once; onInitComplete runs next frame.</summary>
        public static void Init(Action onInitComplete = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) FrameLoop.NextFrame(onInitComplete);
        }

        public static void ActivateApp() { }

        /// <summary>Prints "app event: name value".</summary>
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string value = valueToSum.HasValue ? " " + valueToSum.Value.ToString(CultureInfo.InvariantCulture) : "";
            Host.Write("app event: " + logEvent + value);
        }

        /// <summary>Answers next frame: signed in with Devices.facebook_token, or cancelled without one.</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            FrameLoop.NextFrame(() =>
            {
                string token = Devices.facebook_token;
                LoginResult result = new LoginResult();
                if (string.IsNullOrEmpty(token))
                {
                    result.Cancelled = true;
                }
                else
                {
                    result.AccessToken = new AccessToken(token);
                }
                callback?.Invoke(result);
            });
        }
    }
}
