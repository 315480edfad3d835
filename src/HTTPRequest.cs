/*
 * Sends one GET or POST with the engine's WWW, inside a coroutine started on the shared coroutine
 * engine. It then stores either the body or the error on the request and fires the matching event
 * with it. Set IsPost, Bytes and the handlers before calling Perform.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// One HTTP request, performed through the engine's WWW. The reply reaches OnSuccess or OnError
/// on the main thread.
/// </summary>
public class HTTPRequest
{
    public string Url;
    public bool IsPost;
    public byte[] Bytes;
    public string ResponseBody;
    public string Error;

    public event HTTPRequestHandler OnSuccess;
    public event HTTPRequestHandler OnError;

    public HTTPRequest(string url)
    {
        Url = url;
    }

    public void Perform()
    {
        ServiceLocator.CoroutineEngine.StartCoroutine(PerformRoutine());
    }

    private IEnumerator PerformRoutine()
    {
        // A POST with no Bytes sends an empty array as its data.
        WWW www = IsPost ? new WWW(Url, Bytes ?? new byte[0]) : new WWW(Url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            // Error and ResponseBody are both reset, so only one of them is set after the reply.
            Error = www.error;
            ResponseBody = null;
            if (OnError != null)
            {
                OnError(this);
            }
        }
        else
        {
            Error = null;
            ResponseBody = www.text;
            if (OnSuccess != null)
            {
                OnSuccess(this);
            }
        }
    }
}
