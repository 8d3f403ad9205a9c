/*
 * Collects recipients, a subject, a note and attachment paths through its setters; Send then
 * checks every attachment, builds one multipart MIME message in memory, writes it to a uniquely
 * named .eml file in the temp folder and asks the shell to open it. The X-Unsent header marks the
 * message as a draft, so it is shown ready to send rather than as received mail. Send reports the
 * first step that failed as an int taken from LIB_MAIL_MESSAGES.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Common.Mailer
{
    /// <summary>
    /// Hands a message with its attachments to the user's mail program, which shows it ready to
    /// send: the message is written as an unsent .eml file (MIME) into the temp folder and opened
    /// with the program registered for .eml files.
    /// </summary>
    public class Mailer
    {
        /// <summary>
        /// Send returns these cast to int: zero for success, and a negative value naming the first
        /// step that failed.
        /// </summary>
        public enum LIB_MAIL_MESSAGES
        {
            LIB_MAIL_MSG_SUCCESS = 0,
            LIB_MAIL_MSG_ATTACHMENT_NOT_FOUND = -1,
            LIB_MAIL_MSG_WRITE_FAILED = -2,
            LIB_MAIL_MSG_NO_MAIL_PROGRAM = -3
        }

        private readonly List<string> m_Recipients = new List<string>();
        private readonly List<string> m_Attachments = new List<string>();
        private string m_sSubject = "";
        private string m_sNote = "";

        /// <summary>
        /// Null or empty addresses are dropped, so with none added the To header is left out
        /// entirely.
        /// </summary>
        public void AddTORecipient(string sAddress)
        {
            if (!string.IsNullOrEmpty(sAddress))
                m_Recipients.Add(sAddress);
        }

        public void SetSubject(string sSubject)
        {
            m_sSubject = sSubject ?? "";
        }

        public void AddAttachmentFile(Uri file)
        {
            // Only the local path is kept, and the file is not read here; a null uri throws at
            // this line.
            m_Attachments.Add(file.LocalPath);
        }

        public void SetNote(string sNote)
        {
            m_sNote = sNote ?? "";
        }

        /// <summary>
        /// Writes the message and opens it; the path of the written file is kept in MessageFile.
        /// </summary>
        public int Send()
        {
            // Every attachment is checked before anything is written, so a missing file leaves no
            // .eml behind. A file that disappears after this check makes ReadAllBytes in
            // BuildMessage throw, which is reported as WRITE_FAILED.
            foreach (string sFile in m_Attachments)
            {
                if (!File.Exists(sFile))
                    return (int)LIB_MAIL_MESSAGES.LIB_MAIL_MSG_ATTACHMENT_NOT_FOUND;
            }
            try
            {
                // MessageFile is set before the write, so after a write failure it can name a file
                // that is missing or incomplete.
                MessageFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
                // ASCII is enough because all text that may be non-ASCII is base64: the body and
                // attachments directly, and the subject and file names as encoded words.
                File.WriteAllText(MessageFile, BuildMessage(), Encoding.ASCII);
            }
            catch (Exception)
            {
                return (int)LIB_MAIL_MESSAGES.LIB_MAIL_MSG_WRITE_FAILED;
            }
            try
            {
                // With shell execute, Windows opens the file with the program registered for .eml.
                // Any failure here returns NO_MAIL_PROGRAM, and the file stays in the temp folder.
                Process.Start(new ProcessStartInfo(MessageFile) { UseShellExecute = true });
            }
            catch (Exception)
            {
                return (int)LIB_MAIL_MESSAGES.LIB_MAIL_MSG_NO_MAIL_PROGRAM;
            }
            return (int)LIB_MAIL_MESSAGES.LIB_MAIL_MSG_SUCCESS;
        }

        public string MessageFile { get; private set; }

        private static string Encoded(string sText)
        {
            // Builds an RFC 2047 encoded word, e.g. "Hi" gives "=?utf-8?B?SGk=?=".
            return "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(sText)) + "?=";
        }

        private static string Base64Lines(byte[] data)
        {
            // The trailing CRLF makes the next boundary start on its own line.
            return Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks) + "\r\n";
        }

        private string BuildMessage()
        {
            // Hyphens and underscores are not in the base64 alphabet, so the boundary cannot occur
            // inside any encoded part.
            string sBoundary = "----=_Part_" + Guid.NewGuid().ToString("N");
            StringBuilder sb = new StringBuilder();
            sb.Append("X-Unsent: 1\r\n");
            if (m_Recipients.Count > 0)
                sb.Append("To: " + string.Join(", ", m_Recipients) + "\r\n");
            sb.Append("Subject: " + Encoded(m_sSubject) + "\r\n");
            sb.Append("MIME-Version: 1.0\r\n");
            // The empty line ends the message headers; the first part follows.
            sb.Append("Content-Type: multipart/mixed; boundary=\"" + sBoundary + "\"\r\n\r\n");
            sb.Append("--" + sBoundary + "\r\n");
            sb.Append("Content-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n");
            // An empty note still produces a text part, with just a line break as its body.
            sb.Append(Base64Lines(Encoding.UTF8.GetBytes(m_sNote)));
            foreach (string sFile in m_Attachments)
            {
                string sName = Encoded(Path.GetFileName(sFile));
                sb.Append("--" + sBoundary + "\r\n");
                sb.Append("Content-Type: application/octet-stream; name=\"" + sName + "\"\r\n");
                sb.Append("Content-Transfer-Encoding: base64\r\n");
                sb.Append("Content-Disposition: attachment; filename=\"" + sName + "\"\r\n\r\n");
                sb.Append(Base64Lines(File.ReadAllBytes(sFile)));
            }
            // The closing delimiter carries the trailing "--".
            sb.Append("--" + sBoundary + "--\r\n");
            return sb.ToString();
        }
    }
}
