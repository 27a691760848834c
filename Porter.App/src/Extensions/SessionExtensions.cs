/*
 * Stores objects in the session as JSON strings through Newtonsoft.Json and reads them back. A
 * missing key returns default(T), so a read must use the same key and type as the write.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Porter.App.Extensions
{
    public static class SessionExtensions
    {
        public static void SetObjectAsJson(this ISession session, string key, object value)
        {
            session.SetString(key, JsonConvert.SerializeObject(value));
        }

        public static T? GetObjectFromJson<T>(this ISession session, string key)
        {
            var value = session.GetString(key);
            return value == null ? default(T) : JsonConvert.DeserializeObject<T>(value);
        }
    }
}
