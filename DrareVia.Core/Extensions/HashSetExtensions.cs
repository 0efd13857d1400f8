/*
 * Adds or removes a value so that the set's membership matches the option flag: true ensures it is
 * present, false ensures it is absent. Calling it again with the same flag changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrareVia.Core.Extensions
{
    public static class HashSetExtensions
    {
        public static void ToggleValue<T>(this HashSet<T> hashSet, T value, bool option)
        {
            bool hashSetContainsValue = hashSet.Contains(value);

            if (option)
            {
                if (!hashSetContainsValue)
                {
                    hashSet.Add(value);
                }
            }
            else
            {
                if (hashSetContainsValue)
                {
                    hashSet.Remove(value);
                }
            }
        }
    }
}
