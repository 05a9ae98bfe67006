using System.Data.OleDb;

namespace DorriNex.Data
{
    /// <summary>
    /// Access 数据库操作类
    /// </summary>
    public class Ole : Base
    {
        /// <param name="path">.mdb 文件的物理路径</param>
        public Ole(string path)
        {
            conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path);
        }
    }
}
