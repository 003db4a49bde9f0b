/*
 * Sends information and error messages through Trace, so where they end up depends on the
 * configured trace listeners.
 */
using System.Diagnostics;

namespace QualeLor.iService.Utils
{
    /// <summary>
    /// 日志管理，经由System.Diagnostics.Trace输出，由应用配置中的监听器接收
    /// </summary>
    public class LoggerManager
    {
        public static void Info(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void Error(string message)
        {
            Trace.TraceError(message);
        }
    }
}
