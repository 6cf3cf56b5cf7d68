using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;

/// <summary>
/// Keeps an amount exactly as BTCPay sent it, quoted or bare.
///
/// Parsing it early would fold a scientific or out-of-range number into an
/// <em>invalid</em> amount and report that the answer could not be read, when in fact
/// the invoice was read just fine. A reading that is not digits is rejected later.
/// </summary>
internal sealed class BtcPayAmountTextConverter : JsonConverter<string?>
{
    /// <summary>
    /// A number keeps its raw text, so 1.5e3 stays "1.5e3". A JSON null yields null without
    /// reaching this method, because the serializer does not pass null to reference-type converters
    /// by default.
    /// </summary>
    public override string? Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options) => reader.TokenType switch
    {
        JsonTokenType.String => reader.GetString(),
        JsonTokenType.Number => Encoding.UTF8.GetString(reader.ValueSpan),
        _ => throw new JsonException("An amount must be a string or a number.")
    };

    /// <summary>
    /// Values are always written quoted, so an amount read as a bare number is written back as a
    /// string.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
        => writer.WriteStringValue(value);
}
