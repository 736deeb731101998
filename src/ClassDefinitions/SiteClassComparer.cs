/*
 * Orders SiteClass objects by Name, ignoring case under the current culture. An object of another
 * type throws InvalidCastException, and a null one throws NullReferenceException.
 */
using System;
using System.Collections;

namespace ClassDefinitions
{
    /// <summary>
    /// Orders sites by name.
    /// </summary>
    public class SiteClassComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return string.Compare(((SiteClass)x).Name, ((SiteClass)y).Name, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
