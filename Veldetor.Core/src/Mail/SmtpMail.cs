/*
 * Sends mail over SMTP with System.Net.Mail and gives attachments UTF-8 encoded names. Send builds
 * a MailMessage from the sender, the recipients, the subject, the body and the file paths, and
 * runs each attachment through the EncodeName extension. EncodeName Base64-encodes the name and
 * splits it into "=?UTF-8?B?...?=" words with SplitByLength. The SMTP host is read through
 * Registry under the machine root, and the message is sent once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;

namespace Veldetor.Core.Mail
{
    public static class SmtpExtensions
    {
        public static void EncodeName(this Attachment attachment)
        {
            string encodingToken = "B";
            string headerEncoding = "UTF-8";
            int maxHeaderLengthHalf = 30;

            attachment.NameEncoding = Encoding.GetEncoding(headerEncoding);

            string beginToken = string.Format("=?{0}?{1}?", headerEncoding, encodingToken);
            string endToken = "?=";

            string fileName = beginToken;
            // The attachment name is encoded from its UTF-8 bytes, so non-ASCII characters survive
            // the header.
            fileName = Convert.ToBase64String(Encoding.UTF8.GetBytes(attachment.Name));

            fileName = SplitEncodedAttachmentName(beginToken, endToken, maxHeaderLengthHalf, fileName);
            attachment.Name = fileName;
        }

        private static string SplitEncodedAttachmentName(string encodingtoken, string softbreak, int maxChunkLength, string encoded)
        {
            // For 30, the 10-character token "=?UTF-8?B?" and "?=" counted twice, this gives 30 -
            // 10 - 4 = 16 Base64 characters per word.
            int maxChunkBase64 = maxChunkLength - encodingtoken.Length - softbreak.Length * 2;
            var chunks = SplitByLength(encoded, maxChunkBase64);

            StringBuilder buffer = new StringBuilder(encodingtoken);

            foreach (var chunk in chunks)
                buffer.Append(chunk).Append(softbreak).Append(encodingtoken);

            // Drops the token appended after the last chunk. For 20 Base64 characters the result
            // is "=?UTF-8?B?" + 16 characters + "?=" + "=?UTF-8?B?" + 4 characters + "?=". An
            // empty name yields no chunks, so this removal leaves an empty string.
            buffer.Remove(buffer.Length - encodingtoken.Length, encodingtoken.Length);
            return buffer.ToString();
        }

        /// <summary>
        /// Lazily yields full-length pieces and then any shorter remainder; an empty input yields
        /// nothing.
        /// </summary>
        private static IEnumerable<string> SplitByLength(string stringToSplit, int length)
        {
            while (stringToSplit.Length > length)
            {
                yield return stringToSplit.Substring(0, length);
                stringToSplit = stringToSplit.Substring(length);
            }

            if (stringToSplit.Length > 0)
                yield return stringToSplit;
        }
    }

    public class SmtpMail
    {
        /// <summary>
        /// Returns true whenever it returns at all; address, file or SMTP failures surface as
        /// exceptions instead.
        /// </summary>
        public static bool Send(string fromAtVeldetor, string[] toAddresses, string subject, string contents, string[] attachments)
        {
            MailAddress from = new MailAddress(fromAtVeldetor);

            // Select runs lazily, so a malformed address throws inside the foreach below. A null
            // recipient or attachment array is treated as empty.
            IEnumerable<MailAddress> to = (toAddresses ?? new string[] { }).Select(s => new MailAddress(s));

            // Disposing the message closes its attachments' files.
            using (MailMessage message = new MailMessage())
            {
                message.From = from;
                foreach (MailAddress toAddress in to)
                    message.To.Add(toAddress);
                message.Subject = subject;
                message.Body = contents;

                foreach (string fileName in attachments ?? new string[] { })
                {
                    Attachment attachemntFile = new Attachment(fileName);
                    attachemntFile.EncodeName();
                    message.Attachments.Add(attachemntFile);
                }

                using (var smtpClient = new SmtpClient((new Registry(Registry.Root.Machine))["SmtpMail", "Server", "smtp.mailhost.example"]))
                {
                    smtpClient.Send(message);
                }
            }
            return true;
        }
    }
}
