/*
 * Keeps open DatabaseConnection objects in a process-wide concurrent dictionary, so a transaction
 * can span several calls identified only by a string key. CreateTransaction opens a connection and
 * files it under a fresh key. Callers fetch it through the indexer to run statements, then pass
 * the key to Commit or Rollback, which finish the connection's transaction and drop the entry. The
 * transaction methods always work on the static Pool, whichever instance they are called on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// 数据库连接池
    /// </summary>
    public class ConnectionPool : IEnumerable<KeyValuePair<string, DatabaseConnection>>
    {
        /// <summary>
        /// 全局共享的连接池
        /// </summary>
        private static ConnectionPool _Pool;

        /// <summary>
        /// The type initializer builds the single shared instance once, before Pool is first read.
        /// </summary>
        static ConnectionPool()
        {
            _Pool = new ConnectionPool();
        }

        public static ConnectionPool Pool
        {
            get
            {
                return ConnectionPool._Pool;
            }
        }

        /// <summary>
        /// 连接池对象的键
        /// </summary>
        private IDictionary<string, DatabaseConnection> Connections = new ConcurrentDictionary<string, DatabaseConnection>();

        /// <summary>
        /// 得到或设置连接池的键
        /// </summary>
        public DatabaseConnection this[string key]
        {
            get { return Connections[key]; }
            set { Connections[key] = value; }
        }

        /// <summary>
        /// 检查连接池中是存在指定的键
        /// </summary>
        /// <param name="key">指定的键</param>
        /// <returns>存在指定键，返回true，否则返回false</returns>
        public bool ContainsKey(string key)
        {
            return Connections.ContainsKey(key);
        }

        /// <summary>
        /// 向连接池中添加指定的键值
        /// </summary>
        public void Add(string key, DatabaseConnection value)
        {
            // Add throws if the key is already present; keys from CreateTransaction are fresh
            // GUIDs.
            Connections.Add(key, value);
        }

        /// <summary>
        /// 向连接池中移除指定的键
        /// </summary>
        public void Remove(string key)
        {
            if (Connections.ContainsKey(key))
            {
                Connections.Remove(key);
            }
        }

        public IEnumerator<KeyValuePair<string, DatabaseConnection>> GetEnumerator()
        {
            foreach (var item in Connections)
            {
                yield return item;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// 创建一个事务
        /// </summary>
        /// <returns>事务编号</returns>
        public string CreateTransaction(string name)
        {
            DatabaseConnection conn = DatabaseConnection.CreateConnection(name);
            // The "n" format gives 32 hex digits with no hyphens, used as the transaction id
            // returned to the caller.
            string key = Guid.NewGuid().ToString("n");
            Pool.Add(key, conn);

            return key;
        }
        /// <summary>
        /// 提交指定事务
        /// </summary>
        /// <param name="transactionId">事务编号</param>
        public void Commit(string transactionId)
        {
            // An unknown or already finished id is ignored. The DatabaseConnection only begins its
            // transaction at its first transactional Execute call, so committing an id with no
            // statements run just removes the entry.
            if (Pool.ContainsKey(transactionId))
            {
                Pool[transactionId].Commit();
                Pool.Remove(transactionId);
            }
        }
        /// <summary>
        /// 撤销指定事务
        /// </summary>
        /// <param name="transactionId">事务编号</param>
        public void Rollback(string transactionId)
        {
            if (Pool.ContainsKey(transactionId))
            {
                Pool[transactionId].Rollback();
                Pool.Remove(transactionId);
            }
        }
    }
}
