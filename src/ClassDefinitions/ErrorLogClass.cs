/*
 * Carries one exception reported by a machine control program: its message, stack trace and type,
 * the same three for the inner exception, the program version, the coordinator serial and the
 * upload time.
 */
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// An exception a machine control program reported.
    /// </summary>
    public class ErrorLogClass
    {
        public long CoordinatorSerial { get; set; }
        public string Version { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string Type { get; set; }
        public string InnerExceptionMessage { get; set; }
        public string InnerExceptionStackTrace { get; set; }
        public string InnerExceptionType { get; set; }
        public DateTimeDP TimeUpLoaded { get; set; }
    }
}
