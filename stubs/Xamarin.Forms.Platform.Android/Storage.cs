// Stand-in for Xamarin.Forms' Android system resources and Application.Properties storage. The
// properties are kept in properties.json in the app's data folder (Host.DataFolder); numbers come
// back as int, long or double, the way they were stored.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Returns an empty dictionary, unlike Xamarin.Forms on Android, which fills it with the
        /// platform's text styles such as the title and body styles.
        /// </summary>
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    class PropertiesDeserializer : IDeserializer
    {
        static string FilePath => Path.Combine(Host.DataFolder, "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = new Dictionary<string, object>();
            if (File.Exists(FilePath))
            {
                foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)))
                {
                    properties[pair.Key] = ToValue(pair.Value);
                }
            }
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Host.DataFolder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(properties));
            return Task.CompletedTask;
        }

        static object ToValue(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String:
                    return value.GetString();
                case JsonValueKind.Number:
                    if (value.TryGetInt32(out var i))
                    {
                        return i;
                    }
                    return value.TryGetInt64(out var l) ? l : (object)value.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                // Nulls, arrays and objects all come back as null here, so only strings, numbers
                // and booleans survive a save and load.
                default:
                    return null;
            }
        }
    }
}
