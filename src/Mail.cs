/*
 * Sends one HTML e-mail through an SMTP server, logging in with user and pwd and using user as the
 * sender address. The fields are set through the six-argument constructor or directly after the
 * empty one. Send returns true when SmtpClient.Send completes and false after recording any
 * exception.
 */
using System;
using System.Text;
using System.Net.Mail;
using System.Net;

namespace DorriNex
{
    /// <summary>
    ///邮件发送类
    /// </summary>
    public class Mail
    {
        public string server;
        public string user;
        public string pwd;
        public string receiver;
        public string title;
        public string content;

        public Mail(string server, string user, string pwd, string receiver, string title, string content)
        {
            this.server = server;
            this.user = user;
            this.pwd = pwd;
            this.receiver = receiver;
            this.title = title;
            this.content = content;
        }

        public Mail()
        {
        }

        public bool Send()
        {
            try
            {
                // server is used as the host name only, so the client keeps its default port.
                using (SmtpClient client = new SmtpClient(server))
                {
                    client.UseDefaultCredentials = false;
                    client.Credentials = new NetworkCredential(user, pwd);
                    client.DeliveryMethod = SmtpDeliveryMethod.Network;
                    // The MailMessage constructor parses user and receiver as addresses, so a
                    // malformed value throws and Send returns false.
                    using (MailMessage mailMessage = new MailMessage(user, receiver, title, content))
                    {
                        mailMessage.BodyEncoding = System.Text.Encoding.UTF8;
                        mailMessage.IsBodyHtml = true;
                        client.Send(mailMessage);
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                Error.Record("邮件发送出错", exc.ToString());
                return false;
            }
        }
    }
}
