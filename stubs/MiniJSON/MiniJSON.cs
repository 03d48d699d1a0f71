// Stand-in for the MiniJSON script (JSON to Hashtable/ArrayList and back), handed on to System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class MiniJSON
{
    static readonly JsonSerializerOptions StringOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    // Objects become Hashtables, arrays ArrayLists, numbers doubles; text that is not JSON gives null.
    public static object JsonDecode(string json)
    {
        if (json == null) return null;
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
                return Convert(doc.RootElement);
        }
        catch (Exception)
        {
            return null;
        }
    }

    static object Convert(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                Hashtable table = new Hashtable();
                foreach (JsonProperty p in e.EnumerateObject()) table[p.Name] = Convert(p.Value);
                return table;
            case JsonValueKind.Array:
                ArrayList list = new ArrayList();
                foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item));
                return list;
            case JsonValueKind.String: return e.GetString();
            case JsonValueKind.Number: return e.GetDouble();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            default: return null;
        }
    }

    // Dictionaries, lists and arrays, strings, numbers (invariant culture) and bools; anything else as its text.
    public static string JsonEncode(object value)
    {
        StringBuilder sb = new StringBuilder();
        Write(sb, value);
        return sb.ToString();
    }

    static void Write(StringBuilder sb, object value)
    {
        if (value == null) { sb.Append("null"); return; }
        if (value is string) { WriteString(sb, (string)value); return; }
        if (value is bool) { sb.Append((bool)value ? "true" : "false"); return; }
        if (value is char) { WriteString(sb, value.ToString()); return; }
        if (value is IDictionary)
        {
            sb.Append('{');
            bool first = true;
            foreach (DictionaryEntry entry in (IDictionary)value)
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, System.Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                sb.Append(':');
                Write(sb, entry.Value);
            }
            sb.Append('}');
            return;
        }
        if (value is IEnumerable)
        {
            sb.Append('[');
            bool first = true;
            foreach (object item in (IEnumerable)value)
            {
                if (!first) sb.Append(',');
                first = false;
                Write(sb, item);
            }
            sb.Append(']');
            return;
        }
        if (value is float || value is double)
        {
            // JSON has no NaN or infinity; they are written as null so the rest stays readable.
            double d = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (double.IsNaN(d) || double.IsInfinity(d)) sb.Append("null");
            else if (value is float) sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            else sb.Append(d.ToString("R", CultureInfo.InvariantCulture));
            return;
        }
        if (value is Enum) { WriteString(sb, value.ToString()); return; }
        if (value is IConvertible && value.GetType().IsPrimitive || value is decimal)
        {
            sb.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture));
            return;
        }
        WriteString(sb, value.ToString());
    }

    static void WriteString(StringBuilder sb, string s)
    {
        sb.Append(JsonSerializer.Serialize(s, StringOptions));
    }
}
