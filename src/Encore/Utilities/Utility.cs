/*
 * Two helpers: one gives an enum value's display text, the other counts any sequence by walking
 * it.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Encore.Utilities
{
    public static class Utility
    {
        /// <summary>
        /// The value's [Description] text, else its name.
        /// </summary>
        public static string ConvertEnumToString(Enum value)
        {
            // A value that matches no named member, such as an undefined number, finds no field,
            // so its ToString text is returned.
            var field = value.GetType().GetField(value.ToString());
            var description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description == null ? value.ToString() : description.Description;
        }

        public static int Count(IEnumerable items)
        {
            int count = 0;
            // Each call costs one full enumeration of the sequence.
            foreach (var item in items)
            {
                count++;
            }
            return count;
        }
    }
}
