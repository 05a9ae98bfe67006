using System;
using System.IO;
using System.Web;
using System.Web.UI.HtmlControls;

namespace DorriNex.File
{
    /// <summary>
    /// 文件上传类的基类
    /// </summary>
    public abstract class Base
    {
        /// <summary>
        /// Entries are compared with the lowercased extension including its dot, so they must look
        /// like ".jpg".
        /// </summary>
        protected string[] allowExtensions;//允许上传的文件扩展名
        protected HtmlInputFile upfile;
        /// <summary>
        /// A byte count, compared directly with PostedFile.ContentLength; for example 2 MB is 2 *
        /// 1024 * 1024.
        /// </summary>
        protected int fileSize; //允许上传的文件大小
        protected string fileName;//图片在服务器端的文件名
        protected string filePath;//图片的物理存放路径，用Server.MapPath("")
        public string path;//在服务器端保存的文件地址,以便其他地方引用

        /// <summary>
        /// 初始化参数
        /// </summary>
        /// <param name="filePath">图片存放的物理路径，用Server.MapPath("")得到</param>
        /// <param name="fileSize">图片允许的大小，以自己计算为准，一兆为1024 * 1024</param>
        /// <param name="allowExtensions">图片允许的扩展名</param>
        protected void Init(string filePath, int fileSize, string[] allowExtensions)
        {
            this.filePath = filePath;
            this.fileSize = fileSize;
            this.allowExtensions = allowExtensions;
        }

        /// <summary>
        /// 更改参数的值
        /// </summary>
        /// <param name="filePath">图片存放的物理路径，用Server.MapPath("")得到</param>
        /// <param name="fileSize">图片允许的大小，以自己计算为准，一兆为1024 * 1024</param>
        /// <param name="allowExtensions">图片允许的扩展名，以逗号分隔</param>
        public void ValueChange( string filePath, int fileSize, string allowExtensions)
        {
            // The string is split on commas only and nothing is trimmed, so ".jpg, .png" yields "
            // .png", which never matches.
            this.allowExtensions = allowExtensions.Split(',');
            this.fileSize = fileSize;
            this.filePath = filePath;
        }

        /// <summary>
        /// 上传文件名
        /// </summary>
        /// <param name="upfile">input runat="server"</param>
        /// <param name="fileName">文件名,不带后缀</param>
        /// <returns>成功或失败</returns>
        public virtual bool Up(HtmlInputFile upfile, string fileName)
        {
            // The base version always fails; only the overrides save anything.
            return false;
        }
    }
}
