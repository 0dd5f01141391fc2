using System.Text.Json;

namespace Chasm.Reporting
{
    /// <summary>
    /// Turns the report objects NetSystem sends into JSON text. Their public fields are written,
    /// as well as their public properties.
    /// </summary>
    public static class SmallSerializer
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static string SerializeObject(object value)
        {
            return JsonSerializer.Serialize(value, value.GetType(), Options);
        }
    }
}
