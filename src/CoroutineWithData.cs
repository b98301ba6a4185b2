using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs an enumerator as a Unity coroutine and keeps the last value it yielded in result, so
/// callers can yield on coroutine and then read result.
/// </summary>
public class CoroutineWithData
{
    public Coroutine coroutine { get; private set; }
    public object result;
    private IEnumerator target;
    public CoroutineWithData(MonoBehaviour owner, IEnumerator target)
    {
        this.target = target;
        // The coroutine starts at once and is tied to owner's lifetime.
        this.coroutine = owner.StartCoroutine(Run());
    }

    private IEnumerator Run()
    {
        while (target.MoveNext())
        {
            // After the run ends, result holds the final yielded value, which may be null or not a
            // RequestObject.
            result = target.Current;

            /* We Only want to skip non-RequestObject yields for now */
            Type returned = result != null ? result.GetType() : null;
            Type to_match = typeof(RequestObject);
            // Only the exact type matches, so subclasses are also stepped past in the same frame
            // without Unity waiting on them.
            if(returned == to_match)
                yield return result;
        }
    }
}






/* This class will be used as the return object of coroutines/tasks that return Text-Based request data with response json or response gameobjects. */
public class RequestObject
{
    public string url = String.Empty;
    public string string_data = String.Empty;
    public string request_method = "POST";
    public string content_type = "application/json";
    public string response_data_json;
    public object response_data_object;
    public string request_status;


    /* these entries are for multipart form post requests */
    public Dictionary<string, Dictionary<string, string>> files;
    public System.Collections.Specialized.NameValueCollection form_fields; 
    public bool require_auth; // if true, authentication header will attached to the request



}
