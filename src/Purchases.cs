using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Purchasing;
using Facebook.Unity;
using AppDataNS;

public class SubscriptionObjectData {
    public string product_id = string.Empty;
}

public class Purchases: MonoBehaviour
{
	public GameObject SubscriptionSelectView;

	// Early Access Globals
	public GameObject AppleDisclaimerText;
	public GameObject GoogleDisclaimerText;

	void Start()
	{		
		SetupSubscriptionPurchaseDisclaimer();
	}

	void Update()
	{

	}

	// Atom Subscription Success/Fail 
	public void OnAtomSubscriptionSuccess(Product product){ AwaitExtensions.WrapErrors(_OnAtomSubscriptionSuccess(product)); }
	private async Task _OnAtomSubscriptionSuccess(Product product){
		// A null product does nothing.
		if (product != null)
			{
				var product_id_received = product.definition.id;
				switch (product_id_received) {
				case "pelrilinatom001":
					
					/* this is the parameter object for the Atom Subscription Post Request */
					SubscriptionObjectData sodata = new SubscriptionObjectData ();
					sodata.product_id = product.definition.id;
					// Registration is not awaited, so the popup, the local flag and the save
					// proceed whatever the request returns.
					AwaitExtensions.WrapErrors(RestAPI.Instance.RegisterAtomSubscription(sodata));

					await MainNavigation.Instance.OpenInfoPopUpAsync("Congrats! You now have an ATOM Subscription!");

					// This runs only after the popup task completes.
					MainNavigation.Instance.MainWindowNavigatorCloseWindow("SubscriptionSelectView");

					/* finally we mark the users is as a subscriber locally in this build */
					AppData.app_data.is_atom_subscriber = true;
					await AppData.Save();

					/* log the FB events that the user is signing up for the subscription */
					FacebookScript.LogAppEvent("new_atom_subscription", 1);
					break;

				default:
					// Unknown products only show a message and leave the subscriber state
					// unchanged.
					await MainNavigation.Instance.OpenInfoPopUpAsync(String.Format("Unrecognized productId \"{0}\"", product.definition.id));
					break;

					}
			}
	}
	public void OnAtomSubscriptionFail(Product product,PurchaseFailureReason failer_reason){ AwaitExtensions.WrapErrors(_OnAtomSubscriptionFail(product, failer_reason)); }
	private async Task _OnAtomSubscriptionFail(Product product,PurchaseFailureReason failer_reason){

		await new WaitForSeconds(0.1f); // this seems to be a quick fix to the bug that the info pop up now disappears after one frame
		// A null product shows no popup after the delay.
		if (product != null)
				await MainNavigation.Instance.OpenInfoPopUpAsync("product ID: " + product.definition.id + "   failure reason: " + failer_reason.ToString());

	}

	// Basic Select
	public void OnBasicSubscriptionSelect(){ AwaitExtensions.WrapErrors(_OnBasicSubscriptionSelect()); }
	public async Task _OnBasicSubscriptionSelect(){

		await MainNavigation.Instance.OpenInfoPopUpAsync("You chose a basic account. You can sign up anytime for an ATOM account in your ME page.");

		MainNavigation.Instance.MainWindowNavigatorCloseWindow("SubscriptionSelectView");
	}



	void OnEnable(){

		SetupSubscriptionPurchaseDisclaimer();
	}


	/// <summary>
	/// Called from both Start and OnEnable. It only ever activates text. Any platform other than
	/// Android or iOS, including the editor, gets the Google text.
	/// </summary>
	void SetupSubscriptionPurchaseDisclaimer(){
		if (Application.platform == RuntimePlatform.Android) {
			GoogleDisclaimerText.SetActive (true);
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			AppleDisclaimerText.SetActive (true);
		} else {
			GoogleDisclaimerText.SetActive (true);
		}
	}



}
