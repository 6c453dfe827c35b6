/*
 * Shared enums and delegate shapes for JSON reading and writing; each exporter, factory and
 * importer delegate comes as an untyped internal form and a typed public generic form.
 */
using System;

namespace LitJson
{
    internal enum Condition
    {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }

    internal delegate void ExporterFunc(object obj, JsonWriter writer);
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

    internal delegate object FactoryFunc();
    public delegate T FactoryFunc<T>();

    internal delegate object ImporterFunc(object input);
    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

    /// <summary>
    /// Serializing and Deserializing together (3) ignore a member in both directions; Never is 0,
    /// the default.
    /// </summary>
    [Flags]
    public enum JsonIgnoreWhen
    {
        Never = 0,
        Serializing = 1,
        Deserializing = 2
    }

    public enum JsonType
    {
        None,
        Object,
        Array,
        String,
        Natural,
        Real,
        Boolean
    }

    public delegate IJsonWrapper WrapperFactory();
}
