// Stand-in for the SMS service (Twilio) the maintenance notices text through, which cannot be had
// here: each text is written as a file into an outbox folder instead of being sent to a phone.
using System;
using System.IO;

namespace SMSOutbox
{
    public static class SmsService
    {
        /// <summary>
        /// Writes the text (From, To, Body) to a new file in the folder and returns its path.
        /// </summary>
        public static string Send(string from, string to, string body, string folder)
        {
            if (string.IsNullOrWhiteSpace(to))
                throw new ArgumentException("No number to send the SMS to.");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, string.Format("{0:yyyyMMddHHmmssfff}-{1}-{2}.txt", DateTime.UtcNow, to.Trim().TrimStart('+'), Guid.NewGuid().ToString("N").Substring(0, 8)));
            File.WriteAllText(path, string.Format("From: {0}\r\nTo: {1}\r\n\r\n{2}", from, to, body));
            return path;
        }
    }
}
