/*
 * Deletes one file at a given path as soon as a Delete object is constructed; a missing file is
 * skipped, and any exception is recorded through Error.Record instead of being thrown.
 */
using System;
using System.IO;

namespace DorriNex.File
{
    /// <summary>
    /// 删除指定的文件
    /// </summary>
    public class Delete
    {
        /// <summary>
        /// 删除指定的文件
        /// </summary>
        /// <param name="path">文件路径</param>
        public Delete(string path)
        {
           DoDelete(path);
        }

        protected void DoDelete(string path)
        {
            try
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            }
            catch (Exception exc)
            {
                Error.Record("删除文件",exc.ToString());
            }
        }
    }
}
