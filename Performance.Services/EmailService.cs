/*
 * Sends HTML mail over SMTP with settings from the Email section. SendAsync builds a MailMessage
 * from an EmailMessage, adds recipients and file attachments, sets SSL and optional credentials,
 * then sends, and Send wraps it synchronously.
 */
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Performance.Services
{
    /// <summary>
    /// 邮件内容
    /// </summary>
    public class EmailMessage
    {
        public List<string> To { get; set; }
        public string DisplayName { get; set; }
        public string Subject { get; set; }
        /// <summary>
        /// HTML 正文
        /// </summary>
        public string Body { get; set; }
        /// <summary>
        /// 附件文件路径
        /// </summary>
        public List<string> Attachments { get; set; }
    }

    public interface IEmailService
    {
        bool Send(EmailMessage message);
        Task<bool> SendAsync(EmailMessage message);
    }

    /// <summary>
    /// SMTP 发送邮件，配置节 Email（Host、Port、EnableSsl、Account、Password、From）
    /// </summary>
    public class EmailService : IEmailService
    {
        private readonly IConfigurationSection options;

        public EmailService(IConfiguration configuration)
        {
            options = configuration.GetSection("Email");
        }

        public bool Send(EmailMessage message)
        {
            // Blocks the calling thread until the send finishes, and exceptions surface unwrapped
            // rather than inside an AggregateException.
            return SendAsync(message).GetAwaiter().GetResult();
        }

        public async Task<bool> SendAsync(EmailMessage message)
        {
            using (var mail = new MailMessage())
            using (var client = new SmtpClient(options["Host"], int.Parse(options["Port"] ?? "25")))
            {
                mail.From = new MailAddress(options["From"], message.DisplayName);
                // A null To list adds no recipients, and each address is parsed on Add, so a
                // malformed one throws.
                message.To?.ForEach(t => mail.To.Add(t));
                mail.Subject = message.Subject;
                mail.Body = message.Body;
                mail.IsBodyHtml = true;
                // Each path is opened when its Attachment is built, so a missing file throws here;
                // disposing the MailMessage disposes the attachments.
                message.Attachments?.ForEach(t => mail.Attachments.Add(new Attachment(t)));
                // Only the exact lowercase text true enables SSL; True or 1 leaves it off.
                client.EnableSsl = options["EnableSsl"] == "true";
                // Without an Account value no credentials are set and the mail is sent without
                // authentication.
                if (!string.IsNullOrEmpty(options["Account"]))
                    client.Credentials = new NetworkCredential(options["Account"], options["Password"]);
                await client.SendMailAsync(mail);
                // Failures throw instead of returning false, so true is the only value returned.
                return true;
            }
        }
    }
}
