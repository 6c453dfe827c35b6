/*
 * Marker attribute for fields and properties; it carries no data.
 */
using System;

namespace LitJson
{
    [AttributeUsage(AttributeTargets.Property
        | AttributeTargets.Field)]
    public class JsonInclude : Attribute
    {

        public JsonInclude()
        {
        }
    }
}
