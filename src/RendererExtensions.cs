/*
 * Tests how much of a UI rectangle is on screen: the private counter projects its four world
 * corners through the camera and counts those inside the screen rectangle, and the two public
 * checks compare that count with four or zero.
 */
using UnityEngine;
using UnityEngine.UI;

public static class RendererExtensions
{
    private static int CountCornersVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        Rect screenBounds = new Rect(0f, 0f, Screen.width, Screen.height);
        Vector3[] objectCorners = new Vector3[4]; //Min size 4 for .GetWorldCorners 
        rectTransform.GetWorldCorners(objectCorners);

        int visibleCorners = 0;

        for (int i = 0; i < objectCorners.Length; i++) 
        {
            Vector3 tempScreenPoint = camera.WorldToScreenPoint(objectCorners[i]);
            // Contains tests only x and y, so the projected depth in z plays no part.
            if (screenBounds.Contains(tempScreenPoint))
            {
                visibleCorners++;
            }
        }

        return visibleCorners;
    }

    public static bool IsFullyVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        // A rectangle with three corners on screen gives false here but true from IsVisibleFrom.
        return CountCornersVisibleFrom(rectTransform, camera) == 4; //true if all 4 corners are visible
    }

    public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        return CountCornersVisibleFrom(rectTransform, camera) > 0; //true if at least 1 corners is visible
    }
}
