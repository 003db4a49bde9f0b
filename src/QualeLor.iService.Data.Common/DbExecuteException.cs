/*
 * Exception carrying only a message, raised for database execution failures.
 */
using System;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// 数据库执行异常
    /// </summary>
    public class DbExecuteException : Exception
    {
        public DbExecuteException(string message) : base(message) { }
    }
}
