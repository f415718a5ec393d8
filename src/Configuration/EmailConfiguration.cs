using MailKit.Security;

namespace ALDENO.Configuration
{
    /// <summary>SMTP settings of the e-mail sender.
    /// Appsettings key "EmailConfiguration".</summary>
    public class EmailConfiguration
    {
        /// <summary>SMTP server host.</summary>
        public string SmtpHost { get; set; } = "127.0.0.1";

        /// <summary>SMTP server port.</summary>
        public int SmtpPort { get; set; } = 2525;

        /// <summary>Login on the SMTP server.</summary>
        public string SmtpUser { get; set; } = string.Empty;

        /// <summary>Password on the SMTP server.</summary>
        public string SmtpPassword { get; set; } = string.Empty;

        /// <summary>Sender address of every e-mail.</summary>
        public string Sender { get; set; } = string.Empty;

        /// <summary>How the connection to the SMTP server is secured.</summary>
        public SecureSocketOptions SecureSocketOptions { get; set; } = SecureSocketOptions.Auto;

        /// <summary>When true, e-mails are only logged.</summary>
        public bool DisableSending { get; set; }
    }
}
