using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks an image or a video from the camera or the gallery. The two camera-or-gallery popups set
/// media_choice and close; the caller then asks AddMediaRequest, and the picked file arrives in
/// pending_media_file under "image" or "video" (no key when the pick is cancelled) while
/// processing_media_file is cleared.
/// </summary>
public class AddMedia : MonoBehaviour
{
    public enum GetMedia
    {
        None,
        ImageFromCamera,
        ImageFromGallery,
        VideoFromCamera,
        VideoFromGallery
    }

    public static AddMedia Instance { get; set; }

    public static GetMedia media_choice = GetMedia.None;
    public static Dictionary<string, string> pending_media_file;
    public static bool processing_media_file;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Returns null: the file arrives later in pending_media_file. The choice is used up, so the
    /// next popup starts from None.
    /// </summary>
    public Dictionary<string, string> AddMediaRequest(GetMedia media)
    {
        bool video = media == GetMedia.VideoFromCamera || media == GetMedia.VideoFromGallery;
        bool from_camera = media == GetMedia.ImageFromCamera || media == GetMedia.VideoFromCamera;

        pending_media_file = null;
        processing_media_file = true;
        media_choice = GetMedia.None;

        MediaPicker.Pick(video, from_camera, path =>
        {
            // A cancelled pick answers an empty entry: PostCreate lists every answer with the
            // post's media and reads each entry's keys.
            pending_media_file = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(path))
            {
                pending_media_file[video ? "video" : "image"] = path;
            }
            processing_media_file = false;
        });

        return pending_media_file;
    }

    public void OnImageFromCameraClicked()
    {
        media_choice = GetMedia.ImageFromCamera;
        MainNavigation.Instance.CloseInfoImageCameraOrGalleryPopup();
    }

    public void OnImageFromGalleryClicked()
    {
        media_choice = GetMedia.ImageFromGallery;
        MainNavigation.Instance.CloseInfoImageCameraOrGalleryPopup();
    }

    public void OnVideoFromCameraClicked()
    {
        media_choice = GetMedia.VideoFromCamera;
        MainNavigation.Instance.CloseInfoVideoCameraOrGalleryPopup();
    }

    public void OnVideoFromGalleryClicked()
    {
        media_choice = GetMedia.VideoFromGallery;
        MainNavigation.Instance.CloseInfoVideoCameraOrGalleryPopup();
    }
}
