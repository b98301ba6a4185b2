/*
 * Sets the attached RectTransform's local x and y to zero, keeping its z, in Start. It then sets
 * them to zero again after each of three one-second waits, so any offset applied by then is reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class ScrollContentObjectFix : MonoBehaviour
{
    private RectTransform contentRect;
    // Start is called before the first frame update
    private void Start()
    {
        this.contentRect = base.gameObject.GetComponent<RectTransform>();
        this.contentRect.localPosition = new Vector3(0f, 0f, this.contentRect.localPosition.z);
        base.StartCoroutine(this.fixRectPosition());
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public IEnumerator fixRectPosition()
    {
        // There are three passes, each waiting a second before resetting, so the last reset
        // happens about three seconds after Start.
        var x = 3;
        var wait = new WaitForSeconds(1);
        while (x > 0)
        {
            x--;
            yield return wait;
            this.contentRect.localPosition = new Vector3(0f, 0f, this.contentRect.localPosition.z);
        }
        yield return null;
    }
}
