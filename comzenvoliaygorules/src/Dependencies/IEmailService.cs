/*
 * Sends email with just a subject and body, or also with sender and recipient addresses, optional
 * display names and an HTML flag.
 */
namespace com.zenvolia.ygorules.Dependencies
{
    public interface IEmailService
    {
        void SendEmail(string subject, string body);
        void SendEmail(string subject, string body, string fromAddress, string toAddress, bool isHtml);
        void SendEmail(string subject, string body, string fromName, string fromAddress, string toName, string toAddress, bool isHtml);
   }
}
