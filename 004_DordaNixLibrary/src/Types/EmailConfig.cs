/*
 * Carries SMTP connection settings, with a remote SSL server on port 465 as the default and a
 * localhost variant on port 25.
 */
using MimeKit;

namespace DordaNix.Library.Types
{
	public class EmailConfig
	{
		public string SMTPServer { get; set; }
		public short Port { get; set; }
		public bool UseSSL { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }

		public EmailConfig()
		{
			SMTPServer = "mail.listing-support.example";
			Port = 465;
			UseSSL = true;
			UserName = "support@listing-support.example";
			Password = "<SMTP_PASSWORD>";
		}

		public static EmailConfig ForLocalHmailServer()
		{
			// The initializer overwrites values the parameterless constructor set, since that
			// constructor runs first.
			return new EmailConfig
			{
				SMTPServer = "localhost",
				Port = 25,
				UseSSL = false,
				UserName = "support@listing-support.example",
				Password = "<LOCAL_SMTP_PASSWORD>"
			};
		}
	}
}
