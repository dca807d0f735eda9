/*
 * Static client for the check scan web API. Authenticate must run first, because it sets the
 * credential and server that every later GetClient call reads from static fields. Each call builds
 * a new HttpClient for one endpoint and wraps its payload in an ApiMessage, sent as a JSON body or
 * as a form field named data. Execute then calls after with an ApiResult on the continuation
 * thread, or error if the send faulted.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using JaltaZo.Models;

namespace JaltaZo.WebApi;

internal class CheckScanApi
{
    const string UrlAuth = "/CheckScanAPI/Authenticate";
    const string UrlBundles = "/CheckScanAPI/Bundles";
    const string UrlPatterns = "/CheckScanAPI/CheckPatterns";
    const string UrlAddPattern = "/CheckScanAPI/AddPattern";
    const string UrlUpload = "/CheckScanAPI/Upload";
    static string Authentication;
    static string Server;

    public static Task Authenticate(
        string host,
        string username,
        string password,
        Action<ApiResult<ApiMessage>> after)
    {
        // HTTP Basic credential: base64 of the UTF-8 text username:password.
        Authentication = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
        // The host setting is a subdomain label that the full server address is built around:
        // the ServerAddress setting, with {0} standing for it.
        Server = string.Format(Properties.Settings.Default.ServerAddress, host);

        // A transport failure still calls after, with an empty ApiResult whose Success is false,
        // so the caller has a single path to handle.
        return ExecuteJson(GetClient(UrlAuth), new ApiMessage(), after, e =>
        {
            after.Invoke(new ApiResult<ApiMessage>());
        });
    }

    public static Task GetBundles(
        Action<ApiResult<ApiMessage>> after,
        Action<Exception> error = null)
    {
        return ExecuteJson(GetClient(UrlBundles), new ApiMessage(), after, error);
    }

    public static Task GetPatterns(
        Action<List<string[]>> after,
        Action<Exception> error = null)
    {
        // On success the list of pattern pairs is unwrapped. On an HTTP failure the server's Data
        // text becomes the exception message, or the status's reason without a readable envelope.
        return ExecuteJson(GetClient(UrlPatterns), new ApiMessage(), r =>
        {
            if (r.Success)
            {
                after.Invoke(r.Data.ReadData<List<string[]>>());
            }
            else
            {
                error?.Invoke(new(r.Data?.Data ?? r.Message.ReasonPhrase));
            }
        }, error);
    }

    public static Task AddPattern(
        string name,
        string pattern,
        Action<ApiResult<ApiMessage>> after,
        Action<Exception> error = null)
    {
        HttpClient client = GetClient(UrlAddPattern);
        string value = JsonSerializer.Serialize(new string[]
        {
                name,
                pattern
        }, new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        });

        return ExecuteForm(client, new ApiMessage { Data = value }, after, error);
    }

    public static Task Upload(
        CheckScan scan,
        Action<ApiResult<ApiMessage>> after,
        Action<Exception> error = null)
    {
        // The scan is sent as a one-element JSON array, tagged with its bundle Id, which is 0 when
        // the upload dialog's create-new entry was picked.
        return ExecuteForm(
            GetClient(UrlUpload),
            new ApiMessage()
            {
                Id = scan.BundleId,
                Data = "[" + scan.ToJson() + "]"
            },
            after,
            e =>
            {
                error?.Invoke(e);
            });
    }

    private static Task ExecuteForm(
        HttpClient client,
        ApiMessage message,
        Action<ApiResult<ApiMessage>> after,
        Action<Exception> error)
    {
        List<KeyValuePair<string, string>> list = new()
        {
            new("data", message.ToJson())
        };

        var content = new FormUrlEncodedContent(list);

        return Execute(client, new HttpRequestMessage()
        {
            Method = HttpMethod.Post,
            Content = content
        }, after, error);
    }

    private static Task ExecuteJson(
        HttpClient client,
        ApiMessage message,
        Action<ApiResult<ApiMessage>> after,
        Action<Exception> error)
    {
        // No Method is set, so HttpRequestMessage's default GET carries the JSON body.
        return Execute(client, new HttpRequestMessage()
        {
            Content = System.Net.Http.Json.JsonContent.Create(message)
        }, after, error);
    }

    private static Task Execute(
        HttpClient client,
        HttpRequestMessage message,
        Action<ApiResult<ApiMessage>> after,
        Action<Exception> error)
    {
        return client.SendAsync(message)
            .ContinueWith((Task<HttpResponseMessage> t) =>
        {
            // A faulted send reports its AggregateException; a completed response with any status,
            // including 4xx or 5xx, goes to after.
            if (t.Exception != null)
            {
                error?.Invoke(t.Exception);

                return;
            }

            after.Invoke(new(t.Result));
        });
    }

    private static HttpClient GetClient(string endpoint = null)
    {
        var client = new HttpClient();

        if (endpoint != null)
        {
            client.BaseAddress = new Uri(Server + endpoint);
        }

        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Authentication);

        return client;
    }
}
