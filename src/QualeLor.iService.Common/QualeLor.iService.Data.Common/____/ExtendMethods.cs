using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// 自定义扩展方法
    /// </summary>
    public static class ExtendMethods
    {
        public static object[] ItemArray(this object item)
        {
            PropertyInfo[] pros = item.GetType().GetProperties();
            List<object> list = new List<object>();
            foreach (var p in pros)
            {
                list.Add(p.GetValue(item, null));
            }
            return list.ToArray();
        }
        /// <summary>
        /// 获取数据项属性值
        /// </summary>
        /// <param name="item">数据项</param>
        /// <param name="properties">属性集合，顺序不能乱，与值顺序一致</param>
        /// <returns></returns>
        public static object[] ItemArray(this object item, PropertyInfo[] properties)
        {           
            List<object> list = new List<object>();
            foreach (var p in properties)
            {
                list.Add(p.GetValue(item, null));
            }
            return list.ToArray();
        }
    }
}
