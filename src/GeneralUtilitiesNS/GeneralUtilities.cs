/*
 * Shared helpers reached through a static Instance that is set in Start. FindChildWithName looks
 * up a child by name anywhere in a hierarchy. SetImageFromUrl fetches an image from a URL or local
 * path and either puts it into RawImage components or returns it. A private pixel-by-pixel texture
 * copier invokes a callback when it finishes. Callers must wait until Start has run before using
 * Instance, because SetImageFromUrl is an instance method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace GeneralUtilitiesNS
{
    public class GeneralUtilities : MonoBehaviour
    {
        public static GeneralUtilities Instance { get; set; }
        public bool debug_enabled = true;

        // Start is called before the first frame update
        void Start()
        {
            GeneralUtilities.Instance = this;
        }

        // Update is called once per frame
        void Update()
        {
            
        }


        /// <summary>
        /// Searches the object itself and all descendants, including inactive ones, because
        /// GetComponentsInChildren includes the root. There is no early exit, so the last match in
        /// hierarchy order wins; null is returned when nothing matches.
        /// </summary>
        public static GameObject FindChildWithName(string find_transform, GameObject referenced_gameobject)
        {
            GameObject found_child = null;

            Transform[] all_transforms = referenced_gameobject.GetComponentsInChildren<Transform>(true);
    
            foreach (Transform child_transform in all_transforms)
            {
                if (child_transform.name == find_transform){
                    found_child = child_transform.gameObject;
                }
            }

            return found_child;
        }
        
         /// <summary>
         /// Returns a texture only when return_only is true; otherwise it assigns the texture to
         /// whichever containers are non-null and returns null. A null or empty url, a network or
         /// HTTP error, or any exception also yields null. For local_file, a missing file leaves
         /// the initial blank 1×1 texture, which is still assigned or returned.
         /// </summary>
         public async Task<Texture> SetImageFromUrl(string url, GameObject image_container = null, RawImage raw_image_container = null, bool return_only = false, bool local_file = false)
    {
        await new WaitForSeconds(0.1f);
        
        try
        {
            //check if file exists first

            if (!String.IsNullOrEmpty(url))
            {
                Texture2D texture = new Texture2D(1, 1);
                if (local_file)
                {
                    if (File.Exists(url))
                    {
                        byte[] byteArray = File.ReadAllBytes(url);
                        texture = new Texture2D(1, 1);
                        texture.LoadImage(byteArray);
                    }
                }
                else
                {
                    using UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);

                    await www.SendWebRequest();

                    if (www.isNetworkError || www.isHttpError)
                    {
                        return null;
                    }
                    else
                    {
                        texture = ((DownloadHandlerTexture)www.downloadHandler).texture;

                    }

                }
                try
                {
                    if (!return_only)
                    {
                        if (image_container != null)
                        {
                            // image_container must carry a RawImage component for this assignment.
                            image_container.GetComponent<RawImage>().texture = texture;
                        }

                        if (raw_image_container != null)
                        {
                            raw_image_container.texture = texture;
                        }
                    }
                    else
                    {
                        return texture;
                    }
                }
                catch (Exception e)
                {

                }
            }

            return null;
        }
        catch (Exception e)
        {
            return null;
        }
    
    }
         private IEnumerator downloadTexture()
         {
             const string url =
                 "http://eoimages.gsfc.nasa.gov/images/imagerecords/79000/79793/city_lights_africa_8k.jpg";

             WWW www = new WWW(url);

             yield return www;
         }

         /// <summary>
         /// Copies the source into a new texture of the same size and format, one pixel at a time;
         /// the source must be a Texture2D that GetPixel can read. The callback runs only after
         /// Apply has uploaded the copied pixels.
         /// </summary>
         private async Task copyTextureAsync(Texture raw_source, bool useMipMap = false, Action callBack = null, Texture m_myTexture_raw = null)
        {
            await new WaitForSeconds(0.02f);

            Texture2D original_texture = raw_source as Texture2D;
            int final_height = original_texture.height;
            int final_width = original_texture.width;

            Texture2D copied_texture = new Texture2D(final_width, final_height,
                original_texture.format, useMipMap); //heavy memory allocation

            for (int y = 0; y < final_height; y++)
            {
                for (int x = 0; x < final_width; x++)
                {
                    Color pix = original_texture.GetPixel(x, y);

                    copied_texture.SetPixel(x, y, pix);
                }
            }

            copied_texture.Apply(); //heavy memory alloc

            if (callBack != null)
            {
                callBack();
            }
        }

    private void finishedCopying()
    {

    }
    }
}
