/*
 * Base class for ASP.NET master pages that holds a data-access object in dbh and disposes it when
 * the master page unloads. OnInit runs PageInit, which attaches the unload handler, so an override
 * of PageInit must call the base version to keep the disposal. The subclasses shown assign dbh in
 * their constructors. The other methods build small JavaScript alert snippets that are returned as
 * text, placed into a Literal or written straight to the response.
 */
using System;
using System.Web;
using System.Web.UI;
using DorriNex.Data;

namespace DorriNex.Web.UI
{
    public class MasterPage : System.Web.UI.MasterPage
    {
        /// <summary>
        /// Stays null unless a subclass assigns it, and the unload handler skips disposal in that
        /// case.
        /// </summary>
        public Base dbh;

        protected override void OnInit(EventArgs e)
        {
            // PageInit runs before base.OnInit, so the handler is attached before this control
            // raises its own Init event.
            PageInit();
            base.OnInit(e);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        protected virtual void PageInit()
        {
            this.Unload += new EventHandler(LHPage_Unload);
        }

        /// <summary>
        /// 对连接进行关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LHPage_Unload(object sender, EventArgs e)
        {
            //此处关闭数据库连接
            if (dbh != null)
            {
                dbh.Dispose();
            }
        }

        /// <summary>
        /// Returns the markup instead of writing it, so the caller chooses where it goes; msg is
        /// placed inside a double-quoted JavaScript string.
        /// </summary>
        public string Alert(string msg)
        {
            return "<script type=\"text/javascript\">alert(\"" + msg + "\");</script>";
        }
        public void Alert(System.Web.UI.WebControls.Literal literal, string msg)
        {
            literal.Text = "<script type=\"text/javascript\">alert(\"" + msg + "\");</script>";
        }
        /// <summary>
        /// 弹出提示，并跳转
        /// </summary>
        /// <param name="msg"></param>
        public void Alert(string msg, string location)
        {
            // Response.Write puts the script into the output where the call happens; after the
            // alert is dismissed the browser navigates to location.
            Response.Write("<script type=\"text/javascript\">alert(\"" + msg + "\");location=\"" + location + "\"</script>");
        }

        /// <summary>
        /// 弹出提示，并关闭当前窗口
        /// </summary>
        /// <param name="msg"></param>
        public void AlertAndClose(string msg)
        {
            Response.Write("<script type=\"text/javascript\">alert(\"" + msg + "\");window.opener=null;this.window.close();</script>");
        }

        /// <summary>
        /// 处理成功专用
        /// </summary>
        /// <param name="sucess"></param>
        /// <param name="thing"></param>
        public void AlertHandleSucess(bool sucess, System.Web.UI.WebControls.Literal literal, string thing)
        {
            if (sucess)
            {
                // A fixed suffix is appended to thing, so thing names the action: thing "保存"
                // yields "保存成功！" or the failure text.
                literal.Text = "<script type=\"text/javascript\">alert(\"" + thing + "成功！\");</script>";
            }
            else
            {
                literal.Text = "<script type=\"text/javascript\">alert(\"" + thing + "失败！请联系系统管理员！\");</script>";
            }
        }

        /// <summary>
        /// 处理成功专用
        /// </summary>
        /// <param name="sucess"></param>
        /// <param name="thing"></param>
        /// <param name="failReason">失败原因</param>
        public void AlertHandleSucess(bool sucess, System.Web.UI.WebControls.Literal literal, string thing, string failReason)
        {
            if (sucess)
            {
                literal.Text = "<script type=\"text/javascript\">alert(\"" + thing + "成功！\");</script>";
            }
            else
            {
                literal.Text = "<script type=\"text/javascript\">alert(\"" + thing + "失败！" + failReason + "\");</script>";
            }
        }

        /// <summary>
        /// 生成js脚本
        /// </summary>
        /// <param name="js"></param>
        public string Script(string id,string js)
        {
            // The id attribute is set on the script element, and js is placed between the tags
            // unchanged.
            return "<script id=\"" + id + "\" type=\"text/javascript\">" + js + "</script>";
        }

    }
}
