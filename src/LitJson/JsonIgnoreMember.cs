/*
 * Attribute, repeatable on a class or struct, that carries a set of member names; duplicate names
 * collapse in the HashSet.
 */
using System;
using System.Collections.Generic;

namespace LitJson
{
    [AttributeUsage (AttributeTargets.Class |
                     AttributeTargets.Struct,
                     AllowMultiple = true)]
    public class JsonIgnoreMember : Attribute
    {
        /// <summary>
        /// Casts the array so it reuses the collection constructor.
        /// </summary>
        public JsonIgnoreMember (params string[] members)
            : this ((ICollection<string>) members) { }

        public JsonIgnoreMember (ICollection<string> members)
        {
            Members = new HashSet<string> (members);
        }

        public HashSet<string> Members { get; private set; }
    }
}
