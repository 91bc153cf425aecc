// Stand-in for Xamarin.Essentials SecureStorage (not served here): the device's keystore. Its values are kept in a
// file of their own that the head names, apart from the app's Properties.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        public static string StorageFile;

        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(Read().TryGetValue(key, out string value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            var values = Read();
            values[key] = value;
            // Values are written as plain JSON here, while Xamarin.Essentials encrypts them with
            // the platform keystore.
            File.WriteAllText(StorageFile, JsonConvert.SerializeObject(values));
            return Task.CompletedTask;
        }

        static Dictionary<string, string> Read()
        {
            return StorageFile != null && File.Exists(StorageFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(StorageFile))
                : new Dictionary<string, string>();
        }
    }
}
