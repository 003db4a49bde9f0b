/*
 * Holds named parameter values for running SQL or stored procedures in a private dictionary,
 * filled through the indexer or Add and read back by enumerating its key/value pairs.
 */
using System.Collections;
using System.Collections.Generic;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// 执行SQL和SP带参数的上下文，用于处理执行SQL和SP时的参数相关信息
    /// </summary>
    public class DbContext : IEnumerable<KeyValuePair<string, object>>
    {
        private Dictionary<string, object> Context = new Dictionary<string, object>();

        /// <summary>
        /// Reading a missing key throws KeyNotFoundException, while assigning adds the key or
        /// replaces its value.
        /// </summary>
        public object this[string key]
        {
            get { return Context[key]; }
            set { Context[key] = value; }
        }

        /// <summary>
        /// Unlike the indexer setter, this throws ArgumentException when the key is already
        /// present.
        /// </summary>
        public void Add(string key, object value)
        {
            Context.Add(key, value);
        }

        #region IEnumerable<KeyValuePair<string,object>> 成员
        /// <summary>
        /// 迭代参数
        /// </summary>
        /// <returns></returns>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            foreach (KeyValuePair<string, object> keyValue in Context)
            {
                yield return keyValue;
            }
        }
        #endregion

        #region IEnumerable 成员

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
