/*
 * Email contract with synchronous and Task-based sends, from subject, body and recipients or from
 * a ready MailMessage. CreateMailMessage builds a message, and its from parameter defaults to
 * null.
 */
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Calmeria.Service.Email {
    public interface IEmailService {
        void Send(string subject, string body, string to);
        void Send(string subject, string body, IEnumerable<string> to);
        void Send(MailMessage message);
        Task SendAsync(string subject, string body, IEnumerable<string> to);
        Task SendAsync(MailMessage message);
        MailMessage CreateMailMessage(string subject, string body, IEnumerable<string> to, string from = null);
    }
}
