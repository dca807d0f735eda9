/*
 * Wraps an HTTP response: the constructor reads the body synchronously and deserializes it into T,
 * while DeserializeJson returns default instead of throwing on malformed or empty JSON.
 */
using System.Net.Http;
using System.Text.Json;

namespace JaltaZo.WebApi;

internal class ApiResult<T>
{
    public HttpResponseMessage Message;
    public bool Success;
    public T Data;

    public ApiResult()
    {
    }

    public ApiResult(HttpResponseMessage message)
    {
        Message = message;
        Success = message.IsSuccessStatusCode;
        Data = DeserializeJson(message.Content.ReadAsStringAsync().Result);
    }

    public static T DeserializeJson(string json)
    {
        try
        {
            return JsonSerializer.Deserialize<T>(json);
        }
        catch
        {
            return default;
        }
    }
}
