/*
 * Component that stores a reference to a GameObject carrying text and exposes a public
 * MakeURLClickable method.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Video;
using Debug = UnityEngine.Debug;
using Image = UnityEngine.UI.Image;
using Object = System.Object;

namespace GeneralUtilitiesNS
{
    public class ClickableHyperTextLink : MonoBehaviour
    {
        public GameObject ObjectContainingText;


        public void MakeURLClickable()
        {
        }
    }
}
