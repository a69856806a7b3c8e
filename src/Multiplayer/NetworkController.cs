using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;
using LitJson;

public delegate void NetworkCallback(JsonData jsonResult);

public class NetworkController
{
    // The HexWar server's address, from the HEXWAR_SERVER_URL environment variable
    public static readonly string serverUrl = Environment.GetEnvironmentVariable("HEXWAR_SERVER_URL") ?? "http://127.0.0.1:8080/";

    /// <summary>
    /// One client is shared by every request, because a new HttpClient per call would open new
    /// connections each time.
    /// </summary>
    private static readonly HttpClient httpClient = new HttpClient();

    // Posts the form to the server path and hands the reply to the callback; run it as a coroutine
    public static IEnumerator Send(string path, WWWForm form, NetworkCallback callback)
    {
        // Every request carries the session id and key from NetworkData, so they must be set
        // before any call that needs a login.
        form.AddField("id", NetworkData.id);
        form.AddField("key", NetworkData.key);
        form.AddField("clientid", HWMultiplayerManager.clientId);
        form.AddField("clientversion", HWMultiplayerManager.clientVersion);

        // Each frame waits for the reply as long as a frame lasts, so frames keep pace with the clock meanwhile
        Task<string> request = Post(serverUrl.TrimEnd('/') + "/" + path, form.fields);
        while (!((IAsyncResult)request).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(Time.unscaledDeltaTime)))
        {
            yield return null;
        }

        JsonData jsonResult;
        if (request.IsFaulted || request.IsCanceled)
        {
            // HttpClient reports its timeout as a cancelled task, hence the separate wording for
            // IsCanceled.
            jsonResult = Error("Could not reach the server: " + (request.IsCanceled ? "the request timed out" : request.Exception.GetBaseException().Message));
        }
        else
        {
            try
            {
                // Post does not check the status code, so an error page is parsed like any other
                // body; text that is not JSON becomes an error reply instead of an exception
                // inside the coroutine.
                jsonResult = JsonMapper.ToObject(request.Result);
            }
            catch (JsonException)
            {
                jsonResult = Error("The server's reply could not be read");
            }
        }

        // The callback runs exactly once, on success or failure, on the coroutine's thread.
        callback(jsonResult);
    }

    private static async Task<string> Post(string url, List<KeyValuePair<string, string>> fields)
    {
        // ConfigureAwait(false) lets the continuation run off Unity's main thread; that is fine
        // because it touches no Unity API, and Send reads the result back on the main thread.
        using (FormUrlEncodedContent content = new FormUrlEncodedContent(fields))
        using (HttpResponseMessage response = await httpClient.PostAsync(url, content).ConfigureAwait(false))
        {
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// This builds the same success 0 / error shape as a server reply, so callers test one field
    /// either way.
    /// </summary>
    private static JsonData Error(string error)
    {
        Dictionary<string, object> reply = new Dictionary<string, object>();
        reply["success"] = 0;
        reply["error"] = error;
        return JsonMapper.ToObject(JsonSerializer.Serialize(reply));
    }
}
