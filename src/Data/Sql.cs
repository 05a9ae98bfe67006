using System.Data.SqlClient;

namespace DorriNex.Data
{
    /// <summary>
    /// SQL Server 数据库操作类
    /// </summary>
    public class Sql : Base
    {
        /// <param name="conStr">连接字符串</param>
        public Sql(string conStr)
        {
            conn = new SqlConnection(conStr);
        }
    }
}
