namespace ZalriViaStringMethods
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringDP
    {
        /// <summary>
        /// True when the array holds a string equal to value.
        /// </summary>
        public static bool DoesStringMatchAnyInArray(string value, string[] array)
        {
            foreach (string item in array)
            {
                if (item == value)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
