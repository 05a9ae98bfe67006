/*
 * Appends timestamped error entries to error.log in the application base directory, and a shared
 * lock keeps concurrent Record calls from mixing their text.
 */
using System;
using System.IO;

namespace DorriNex
{
    /// <summary>
    /// 错误记录类，写入程序根目录下的 error.log
    /// </summary>
    public static class Error
    {
        private static readonly object locker = new object();

        /// <summary>
        /// 记录一条错误（时间、标题、内容）
        /// </summary>
        /// <param name="title">错误标题</param>
        /// <param name="content">错误内容</param>
        public static void Record(string title, string content)
        {
            lock (locker)
            {
                // Each entry is the time and title on one line, then the content, then a blank
                // line that separates it from the next entry.
                System.IO.File.AppendAllText(
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "error.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + title + Environment.NewLine + content + Environment.NewLine + Environment.NewLine);
            }
        }
    }
}
