/*
 * Builds a mailto link from a recipient, a subject and an optional body, then hands it to the
 * platform to open. The shorter overloads pass null, so the fallback recipient and the subject
 * Feedback apply.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace AlvoLio.Tools
{
    public class LANRIRIA_FeedbackCollector
    {
        public static readonly string receiverEmailAddress = "feedback@studio.example";

        public static void CreateFeedbackMail(string emailAdress)
        {
            CreateFeedbackMail(emailAdress, null, null);
        }

        public static void CreateFeedbackMail(string emailAdress, String subject)
        {
            CreateFeedbackMail(emailAdress, subject, null);
        }

        public static void CreateFeedbackMail(string emailAdress, String subject, String body)
        {
            if (emailAdress == null || emailAdress.Length == 0)
            {
                emailAdress = receiverEmailAddress;
            }
            if (subject == null || subject.Length == 0)
            {
                subject = "Feedback";
            }
            // Subject and body are appended as given, and only spaces are escaped later, in
            // OpenLink. Example: the subject Bug report becomes subject=Bug%20report.
            var mail = "mailto:" + emailAdress + "?subject=" + subject;
            if (body != null && body.Length != 0)
            {
                mail = mail + "&body=" + body;
            }
            OpenLink(mail);
        }

        private static void OpenLink(string link)
        {
            // Spaces become + only for a web-search URL; the mailto links built here get %20
            // unless their own text contains that search path.
            var isSearch = link.Contains("google.com/search");

            Application.OpenURL(link.Replace(" ", isSearch ? "+" : "%20"));
        }
    }
}
