using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// The Facebook SDK's part of the app: app events, and the login and connect buttons, which hand
/// the Facebook access token to the server.
/// </summary>
public class FacebookScript : MonoBehaviour
{
    void Awake()
    {
        if (!FB.IsInitialized)
        {
            FB.Init(FB.ActivateApp);
        }
        else
        {
            FB.ActivateApp();
        }
    }

    /// <summary>
    /// An event that cannot be logged is dropped; it never stops the caller.
    /// </summary>
    public static void LogAppEvent(string event_name, float value)
    {
        try
        {
            FB.LogAppEvent(event_name, value);
        }
        catch (Exception ex)
        {
        }
    }

    public void OnFacebookLoginClicked()
    {
        FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email" }, result => FacebookLoginCallback(result, false).WrapErrors());
    }

    /// <summary>
    /// Links the Facebook account to the account signed in now.
    /// </summary>
    public void OnFacebookConnectClicked()
    {
        FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email" }, result => FacebookLoginCallback(result, true).WrapErrors());
    }

    private async Task FacebookLoginCallback(ILoginResult result, bool connect_to_existing_account)
    {
        if (result.Cancelled || !string.IsNullOrEmpty(result.Error) || result.AccessToken == null)
        {
            MainNavigation.Instance.OpenInfoPopUp("Facebook login cancelled.", false);
            return;
        }

        UserObjects.UserLoginObject user_login = await RestAPI.Instance.FacebookAuthenticate(result.AccessToken.TokenString, connect_to_existing_account);

        if (user_login != null)
        {
            if (connect_to_existing_account)
            {
                MainNavigation.Instance.OpenInfoPopUp("Facebook account connected.", false);
            }
            else
            {
                await UserObjects.User.Instance.UserSignedIn();
            }
        }
    }
}
