/*
 * Bundle listed by the server; Text shows "Id: Type" for a real bundle and only Type for the Id 0
 * placeholder.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace JaltaZo.WebApi;

[DataContract]
public class Bundle
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("type")]
    public string Type { get; set; }

    public string Text => Id != 0 ? $"{Id}: {Type}" : Type;

    public override string ToString() => Text;
}
