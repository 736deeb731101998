namespace ClassDefinitions
{
    /// <summary>
    /// The settings of one machine found in a backup. The library only hands these on.
    /// </summary>
    public class CoordinateControlClass
    {
    }
}
