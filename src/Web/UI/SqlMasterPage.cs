/*
 * Master page whose dbh is a Sql object created from the conStr app setting as given.
 */
using System.Configuration;
using DorriNex.Data;

namespace DorriNex.Web.UI
{
    /// <summary>
    ///Sql MasterPage
    /// </summary>
    public class SqlMasterPage : MasterPage
    {
        public SqlMasterPage()
        {
            dbh = new Sql(ConfigurationManager.AppSettings["conStr"].ToString());
        }
    }
}
