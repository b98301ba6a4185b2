using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the current GPS values every frame; needs GPS.Instance set, otherwise Update throws each
/// frame.
/// </summary>
public class GPSDebugText : MonoBehaviour
{
    public Text Latitude;
    public Text Longitude;
    public Text Altitude;
    
    public Text MediaFiles;
    public Text VideoFiles;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // ToString uses the current culture, so the decimal separator can differ by device.
        Latitude.text ="Lat:" + GPS.Instance.latitude.ToString();
        Longitude.text = "Lon:" + GPS.Instance.longitude.ToString();
        Altitude.text = "Alt:" + GPS.Instance.altitude.ToString();
    }
}
