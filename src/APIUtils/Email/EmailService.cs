/*
 * Sends an alert email over SMTP using the EmailSettings section. It reads the server, port, user
 * and password, and decrypts the password when IsPasswordEncrypted is set. It then builds a
 * message from the user address to every non-blank configured recipient and sends it with SSL and
 * explicit credentials. SecretProtector holds the matching DPAPI pair: Encrypt produces the Base64
 * text that Decrypt expects, so an encrypted password must come from Encrypt run where the
 * LocalMachine scope can read it back.
 */
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using APIUtils.Settings;

namespace APIUtils.Email
{
    public class EmailService : IEmailService
    {
        private const string SectionEmailSettings = "EmailSettings";

        public void SendEmail(string subject, string body)
        {
            // A missing server, user or password throws ArgumentNullException naming the key,
            // before any network work.
            var smtpServer = AppSettings.GetString(SectionEmailSettings, "SmtpServer") ?? throw new ArgumentNullException("SmtpServer");
            var smtpPort = AppSettings.GetInt(SectionEmailSettings, "SmtpPort");
            var smtpUser = AppSettings.GetString(SectionEmailSettings, "SmtpUser") ?? throw new ArgumentNullException("SmtpUser");
            var smtpPass = AppSettings.GetString(SectionEmailSettings, "SmtpPass") ?? throw new ArgumentNullException("SmtpPass");

            if (AppSettings.GetBool(SectionEmailSettings, "IsPasswordEncrypted"))
            {
                smtpPass = SecretProtector.Decrypt(smtpPass);
            }

            // Pega a lista de emails usando o método GetStrings()
            var toEmails = AppSettings.GetStrings("EmailSettings:EmailDestinos");

            // A null or empty recipient list stops the send with an exception instead of sending
            // to nobody.
            if (toEmails == null || toEmails.Length == 0)
            {
                throw new Exception("Nenhum e-mail de destino configurado no appsettings.json. O alerta não será enviado.");
            }

            using (var mail = new MailMessage())
            {
                // The SMTP user doubles as the sender, so it must parse as an email address or
                // MailAddress throws.
                mail.From = new MailAddress(smtpUser);
                
                // Adiciona todos os e-mails da lista como destinatários
                foreach (var email in toEmails)
                {
                    if (!string.IsNullOrWhiteSpace(email))
                    {
                        mail.To.Add(email.Trim()); // O Trim() remove espaços em branco acidentais
                    }
                }

                mail.Subject = subject;
                mail.Body = body;

                // Both using blocks dispose the client and the message after Send, including when
                // Send throws.
                using (var smtpClient = new SmtpClient(smtpServer, smtpPort))
                {
                    smtpClient.UseDefaultCredentials = false;
                    smtpClient.Credentials = new NetworkCredential(smtpUser, smtpPass);
                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network; // Garante que use a rede, não a pasta local
                    smtpClient.EnableSsl = true; // Geralmente true para portas 587 ou 465

                    smtpClient.Send(mail);
                }
            }
        }
    }

    public static class SecretProtector
    {
        // LocalMachine = Qualquer usuário Windows na máquina pode decriptar
        // CurrentUser = Só o dono da sessão atual no Windows consegue decriptar
        static readonly DataProtectionScope Scope = DataProtectionScope.LocalMachine;

        public static string Encrypt(string plainText)
        {
            // Null or empty text is returned unchanged, here and in Decrypt.
            if (string.IsNullOrEmpty(plainText)) return plainText;

            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            byte[] encryptedBytes = ProtectedData.Protect(plainBytes, null, Scope);
            
            return Convert.ToBase64String(encryptedBytes);
        }

        public static string Decrypt(string encryptedText)
        {
            if (string.IsNullOrEmpty(encryptedText)) return encryptedText;

            // Only a CryptographicException, such as one from ciphertext made on another machine,
            // is turned into a generic Exception. A FormatException from bad Base64 passes through
            // unchanged.
            try
            {
                byte[] encryptedBytes = Convert.FromBase64String(encryptedText);
                byte[] plainBytes = ProtectedData.Unprotect(encryptedBytes, null, Scope);
                return Encoding.UTF8.GetString(plainBytes);
            }
            catch (CryptographicException)
            {
                throw new Exception("Falha de segurança: Não foi possível descriptografar a senha nesta máquina.");
            }
        }
    }
}
