/*
 * Message envelope exchanged with the check scan web API and serialized with System.Text.Json. The
 * payload travels as a JSON string in Data and is decoded on demand by ReadData.
 */
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JaltaZo.WebApi;

[DataContract]
public class ApiMessage
{
    [JsonPropertyName("version")]
    public int Version { get; set; } = 1;

    [JsonPropertyName("id")]
    public int Id { get; set; }

    /// <summary>
    /// Starts at 1, so HasError reports an error unless the server sends 0.
    /// </summary>
    [JsonPropertyName("error")]
    public int Error { get; set; } = 1;

    [JsonPropertyName("data")]
    public string Data { get; set; } = "";

    [JsonPropertyName("flag")]
    public bool Flag { get; set; }

    public T ReadData<T>()
    {
        return ApiResult<T>.DeserializeJson(Data);
    }

    public bool HasError()
    {
        return Error != 0;
    }

    public string ToJson()
    {
        return JsonSerializer.Serialize<ApiMessage>(this);
    }
}
