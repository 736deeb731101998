using System;
using System.Globalization;

namespace ZalriViaTimeAndPlace.Countries
{
    /// <summary>
    /// Names of countries.
    /// </summary>
    public static class CountryMethods
    {
        /// <summary>
        /// The display name of the country of a culture or country code, for example "NO" or
        /// "nb-NO"; the code itself when it names no country.
        /// </summary>
        public static string GetDisplayName(string cultureCode)
        {
            try
            {
                return new RegionInfo(cultureCode).DisplayName;
            }
            catch (ArgumentException)
            {
                return cultureCode;
            }
        }
    }
}
