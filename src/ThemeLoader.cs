using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;
using UnityEngine.Networking;

/// <summary>
/// Holds a background texture and a profile picture outline set in the Inspector. None of the shown
/// methods read them.
/// </summary>
public class ThemeLoader : MonoBehaviour
{
    public Texture2D background;
    public Image profile_pic_outline;
    
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    
    void ChangeTheme()
    {
    }
}
