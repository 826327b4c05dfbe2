using System;
using System.Net;
using System.Net.Mail;
using Localization2;

// The renamed copy's hub FacadeIdentifier, which no file of the tree holds: here only the mail its callers send (the
// command line's /emailresult, a saved or scheduled sync's report), written from those calls and from the test mail of
// the mail settings dialog (CloudClient/Forms/FormEmailSettings), whose settings it reads, and the program's id that
// the command line's zipper (AirExplorer/Structs/Zipper.cs) names its temporary folder with. Partial: the hub's
// other members belong to the places that call them.

namespace AirExplorer.Listeners
{
    internal static partial class FacadeIdentifier
    {
        public static string CreateStub()
        {
            return AppInfo.GetProgramId();
        }

        /// <summary>
        /// Sends subject and body to the destination of the mail settings (email.*), the subject behind the prefix when
        /// that is enabled; message tells the outcome, for the log.
        /// </summary>
        public static void SendEmail(string subject, string body, bool isHtml, out string message)
        {
            AirExplorer.XmlSettings settings = AppServices.AppContext.GetInstance().Settings;
            string destination = settings.GetString("email.destination", "");
            try
            {
                MailMessage mail = new MailMessage();
                SmtpClient client = new SmtpClient(settings.GetString("email.server", ""));
                mail.From = new MailAddress(settings.GetString("email.from", ""), settings.GetString("email.fromname", ""));
                mail.To.Add(destination);
                mail.Subject = (settings.GetBool("email.prefixenable", true) ? settings.GetString("email.prefix", "[" + StringUtils.SizeFormatter.ProgramNameLong + "] ") : "") + subject;
                mail.Body = body;
                mail.IsBodyHtml = isHtml;
                client.Port = Int32.Parse(settings.GetString("email.port", "587"));
                client.UseDefaultCredentials = false;
                client.EnableSsl = settings.GetBool("email.enablessl", true);
                client.Credentials = new NetworkCredential(CloudClient.Export.Utils.UnProtectString(settings.GetString("email.user", "")), CloudClient.Export.Utils.UnProtectString(settings.GetString("email.password", "")));
                client.Send(mail);
                message = Localizer.GetInstance().TranslateFormat("EMAILSENT", destination);
            }
            catch (Exception ex)
            {
                message = Localizer.GetInstance().Translate("EMAILNOTSENT") + ": " + ex.Message;
            }
        }
    }
}
