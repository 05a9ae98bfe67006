/*
 * Master page whose dbh is an Ole object built from the conStr app setting, turned into a physical
 * path with Server.MapPath.
 */
using System.Web;
using System.Configuration;
using DorriNex.Data;

namespace DorriNex.Web.UI
{
    /// <summary>
    /// OleDb MasterPage
    /// </summary>
    public class OleMasterPage:MasterPage
    {
        public OleMasterPage()
        {
            dbh = new Ole(HttpContext.Current.Server.MapPath(ConfigurationManager.AppSettings["conStr"].ToString()));
        }
    }
}
