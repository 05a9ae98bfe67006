/*
 * Page whose dbh is a Sql object built from the conStr app setting as given.
 */
using System.Configuration;
using DorriNex.Data;

namespace DorriNex.Web.UI
{
    /// <summary>
    ///Page 的成员
    /// </summary>
    public class SqlPage : Page
    {
        public SqlPage()
        {
            dbh = new Sql(ConfigurationManager.AppSettings["conStr"].ToString());
        }
    }
}
