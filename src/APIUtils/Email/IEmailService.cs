/*
 * Contract for sending an email from a subject and a body.
 */
namespace APIUtils.Email;

public interface IEmailService
{
    void SendEmail(string subject, string body);
}
