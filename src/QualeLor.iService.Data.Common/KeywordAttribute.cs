using System;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// Property属性，用于标记Property，当数据库操作时此类型用本身，否则用映射名字
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class KeywordAttribute : Attribute { }
}
