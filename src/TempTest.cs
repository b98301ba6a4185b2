using UnityEngine;
using UnityEngine.SocialPlatforms;
using Facebook.Unity;
/// <summary>
/// Empty component: Start and Update do nothing.
/// </summary>
public class TempTest : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        
    }
}
