// Stand-in for UnityEngine.JsonUtility: reads and writes the public fields of an object as JSON, handing
// the work on to System.Text.Json.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static JsonSerializerOptions Options(object target)
        {
            DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(info =>
            {
                if (info.Kind != JsonTypeInfoKind.Object) return;
                for (int i = info.Properties.Count - 1; i >= 0; i--)
                {
                    if (!(info.Properties[i].AttributeProvider is FieldInfo)) info.Properties.RemoveAt(i);
                }
                if (target != null && info.Type == target.GetType()) info.CreateObject = () => target;
            });
            return new JsonSerializerOptions { IncludeFields = true, TypeInfoResolver = resolver };
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type) { return JsonSerializer.Deserialize(json, type, Options(null)); }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonSerializer.Deserialize(json, objectToOverwrite.GetType(), Options(objectToOverwrite));
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            JsonSerializerOptions options = Options(null);
            options.WriteIndented = prettyPrint;
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }
    }
}
