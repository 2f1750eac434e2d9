/*
 * An entity for the SMTP connection: host, port, SSL switch, and either default credentials or a
 * user name, password and domain.
 */
namespace Peldevio.Afx.WinService.Messages
{
    public class MailSetting
    {
        public byte MailSettingID { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public bool EnableSSL { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
    }
}
