/*
 * Saves a posted file from an HtmlInputFile into the folder set on the base class, after checking
 * its lowercased extension against the allowed list and its byte length against the size limit.
 * Init or ValueChange must have set filePath, fileSize and allowExtensions first, and Up returns
 * true only when the file was written.
 */
using System;
using System.Web.UI.HtmlControls;
using System.IO;

namespace DorriNex.File
{
    /// <summary>
    /// 文件上传类
    /// </summary>
    public class UpFile : Base
    {
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="upfile">HtmlInputFile,记得设置ID和Runat="server"的属性</param>
        /// <param name="fileName">文件存放的文件名 ,不带扩展名</param>
        /// <returns>成功或失败</returns>
        public override bool Up(HtmlInputFile upfile, string fileName)
        {
            this.upfile = upfile;
            this.fileName = fileName;
            // Path.GetExtension keeps the leading dot, so allowExtensions entries must be
            // lowercase with the dot, such as ".jpg"; ValueChange splits on commas without
            // trimming, so a space in the list stops a match.
            string exName = Path.GetExtension(upfile.PostedFile.FileName).ToLower();//扩展名

            for (int i = 0; i < allowExtensions.Length; i++)
            {
                if (exName == allowExtensions[i] )//扩展名在许可的扩展名数组里
                {
                    if (upfile.PostedFile.ContentLength > fileSize) //文件大小大于指定的文件大小
                    {
                        return false;
                    }
                    // Only the parameter gets the extension, so this.fileName keeps the bare name
                    // that was passed in.
                    fileName = fileName + exName; //判断完文件大小后组合文件名
                    try
                    {
                        if (!Directory.Exists(this.filePath))
                        {
                            Directory.CreateDirectory(this.filePath);
                        }
                        upfile.PostedFile.SaveAs(Path.Combine(this.filePath, fileName));//保存文件
                        this.path = path + fileName;//保存相对路径
                        return true;
                    }
                    catch (Exception exc)
                    {
                        Error.Record("文件上传出错", exc.ToString());
                        return false;
                    }                    
                }
            }
            return false;//扩展名不在许可的扩展名数组里
        }
    }
}
