/*
 * Page whose dbh is an Ole object opened on the conStr app setting, resolved by Server.MapPath.
 */
using System.Web;
using System.Configuration;
using DorriNex.Data;

namespace DorriNex.Web.UI
{
    /// <summary>
    /// OleDb Page
    /// </summary>
    public class OlePage:Page
    {
        public OlePage()
        {
            dbh = new Ole(HttpContext.Current.Server.MapPath(ConfigurationManager.AppSettings["conStr"].ToString()));
        }
    }
}
