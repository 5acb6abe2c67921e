// Stand-in for the CZcomp library, which cannot be had here: only the attributes that
// Log_DataNet2 puts on its enum fields.
using System;

namespace CZcomp
{
    /// <summary>
    /// The readable label of an enum field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        private string _value;

        public StringValueAttribute(string value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// The short label of an enum field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ShortStringValueAttribute : Attribute
    {
        private string _value;

        public ShortStringValueAttribute(string value)
        {
            _value = value;
        }
    }
}
