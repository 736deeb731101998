namespace HardwareMethods
{
    /// <summary>
    /// Facts about the computer the program runs on.
    /// </summary>
    public static class HardwareMethods
    {
        public enum ComputerType
        {
            DesktopIndustrial,
            LaptopNotSetUpToDG,
            LaptopSetUpToDG,
            DesktopService,
            Tablet
        }
    }
}
