using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;

/// <summary>
/// Reads an amount sent either as a JSON number or a string and returns its text.
/// </summary>
internal sealed class BtcPayAmountTextConverter : JsonConverter<string?>
{
    public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Integers are tried first so whole amounts keep their exact digits; other numbers go
        // through double, where digits past double precision are lost.
        return reader.TokenType switch
        {
            JsonTokenType.Null => null,
            JsonTokenType.Number when reader.TryGetInt64(out var longValue) => longValue.ToString(CultureInfo.InvariantCulture),
            JsonTokenType.Number when reader.TryGetDouble(out var doubleValue) => doubleValue.ToString(CultureInfo.InvariantCulture),
            JsonTokenType.String => reader.GetString(),
            _ => reader.GetString(),
        };
    }

    /// <summary>
    /// Amounts are always written back as JSON strings.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
    {
        if (value is null) writer.WriteNullValue();
        else writer.WriteStringValue(value);
    }
}
