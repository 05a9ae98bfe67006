/*
 * Base for the database classes: subclasses create the connection without opening it, and Dispose
 * releases only that connection, never the reader.
 */
using System.Data.Common;

namespace DorriNex.Data
{
    /// <summary>
    /// 数据库操作类的基类，持有连接和读取器
    /// </summary>
    public abstract class Base
    {
        protected DbConnection conn;    //数据库连接，构造时不打开
        public DbDataReader dr;         //读取器，由页面在释放时关闭

        /// <summary>
        /// 关闭连接，可多次调用
        /// </summary>
        public void Dispose()
        {
            if (conn != null)
            {
                conn.Dispose();
                // Clearing the field makes later Dispose calls do nothing.
                conn = null;
            }
        }
    }
}
