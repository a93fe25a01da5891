/*
 * Holds SMTP server and sender settings as public fields and formats them for display, showing
 * only the password's length.
 */
using System;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;

namespace Calmeria.Service.Email
{
	public class SmtpConfiguration
	{
		public string MailServer;
		public int Port = 25;
		public bool EnableSsl;
		public string Username;
		public string Password;
		public string From;
		public bool ForceOverrideFromAddress;

		public override string ToString()
		{
			// A null Username or From prints NULL, while a null Password leaves the length slot
			// empty instead of throwing.
			return String.Format("{0}:{1}, {2} username:{3}, passwordlength:{4}, sender:{5} {6}",
				MailServer, Port,
				EnableSsl ? "SSL Enabled," : "",
				Username ?? "NULL",
				Password?.Length,
				From ?? "NULL",
				ForceOverrideFromAddress ? "(override FROM address is enabled)" : "");
		}
	}
}
