using System;
using System.Text;
using System.Windows.Forms;
using System.Net.Mail;
using System.Net.Sockets;

namespace ControlsBase
{
    /// <summary>
    /// One SmtpClient and one MailMessage live as long as the object, so recipients, CC recipients
    /// and attachments keep accumulating across repeated Send calls.
    /// </summary>
    public class SendMail : IDisposable
    {
        SmtpClient client = null;
        MailMessage message = null;

        //POP3-Informationen bei Authentification über POP3 vor SMTP
        bool popBeforeSmtp;
        string pop3Server;
        int pop3Port;
        string pop3User;
        string pop3Password;

        /// <summary>
        /// Gibt an, ob der Mailserver SSL unterstützt
        /// </summary>
        public bool EnableSSL
        {
            get { return client.EnableSsl; }
            set { client.EnableSsl = value; }
        }

        /// <summary>
        /// Gibt an oder legt fest, welcher Betreff verschickt werden soll
        /// </summary>
        public string Subject
        {
            get { return message.Subject; }
            set { message.Subject = value; }
        }

        /// <summary>
        /// Gibt an oder legt fest, welch Inhalt verschickt werden soll
        /// </summary>
        public string Message
        {
            get { return message.Body; }
            set { message.Body = value; }
        }

        /// <summary>
        /// Erzeugt ein Objekt der Klasse SendMail unter Angabe der zu verwendeten Server-Informationen
        /// </summary>
        /// <param name="host">Name des SMTP-Servers</param>
        /// <param name="port">Port des SMTP-Servers</param>
        public SendMail(string host, int port)
        {
            // Every constructor runs this one first, so the message always starts with a fixed
            // default sender that SetSender can replace.
            client = new SmtpClient();
            client.Host = host;
            client.Port = port;

            //UTF-8
            message = new MailMessage();
            // UTF-8 for subject and body keeps umlauts and other non-ASCII text intact.
            message.SubjectEncoding = Encoding.UTF8;
            message.BodyEncoding = Encoding.UTF8;

            //Sender setzen
            SetSender("Mailer", "mailer@sender.example");
        }

        /// <summary>
        /// Erzeugt ein Objekt der Klasse SendMail unter Angabe der zu verwendeten Server-Informationen
        /// </summary>
        /// <param name="host">Name des SMTP-Servers</param>
        /// <param name="port">Port des SMTP-Servers</param>
        /// <param name="authenticationUser">Benutzername der SMTP-Authentifizierung</param>
        /// <param name="authenticationPassword">Passwort der SMTP-Authentifizierung</param>
        public SendMail(string host, int port, string authenticationUser, string authenticationPassword)
            : this(host, port)
        {
            //SMTP-Authentification
            SetAuthentification(authenticationUser, authenticationPassword);
        }

        /// <summary>
        /// Erzeugt ein Objekt der Klasse SendMail unter Angabe der zu verwendeten Server-Informationen
        /// </summary>
        /// <param name="host">Name des SMTP-Servers</param>
        /// <param name="port">Port des SMTP-Servers</param>
        /// <param name="authenticationUser">Benutzername der SMTP-Authentifizierung</param>
        /// <param name="authenticationPassword">Passwort der SMTP-Authentifizierung</param>
        /// <param name="authenticationDomain">Domain des Anwenders am POP3-Server (NT-Serverprofil)</param>
        public SendMail(string host, int port, string authenticationUser, string authenticationPassword, string authenticationDomain)
            : this(host, port)
        {
            //SMTP-Authentification
            SetAuthentification(authenticationUser, authenticationPassword, authenticationDomain);
        }

        /// <summary>
        /// Aktiviert Authentifizierung über POP3 vor SMTP-Verbindungsaufbau
        /// </summary>
        /// <param name="server">Name des POP3-Servers</param>
        /// <param name="port">Port des POP3-Servers</param>
        /// <param name="user">POP3-Benutzer</param>
        /// <param name="password">Passwort dess POP3-Benutzers</param>
        public void EnablePopBeforeSmtp(string server, int port, string user, string password)
        {
            popBeforeSmtp = true;
            pop3Server = server;
            pop3Port = port;
            pop3User = user;
            pop3Password = password;
        }

        /// <summary>
        /// Deaktiviert die Authentifizierung über POP3 vor SMTP
        /// </summary>
        public void DisablePopBeforeSmtp()
        {
            popBeforeSmtp = false;
        }

        /// <summary>
        /// Setzt Authentifizierung (SMTP-Auth) 
        /// </summary>
        /// <param name="authenticationUser">SMTP-Benutzer</param>
        /// <param name="authenticationPassword">Passwort des SMTP-Benutzers</param>
        public void SetAuthentification(string authenticationUser, string authenticationPassword)
        {
            // SMTP login and POP3 before SMTP exclude each other here. Setting credentials turns
            // the POP3 check off, while EnablePopBeforeSmtp leaves any credentials on the client
            // in place.
            popBeforeSmtp = false;
            client.Credentials = new System.Net.NetworkCredential(authenticationUser, authenticationPassword);
        }

        /// <summary>
        /// Setzt Authentifizierung (SMTP-Auth) 
        /// </summary>
        /// <param name="authenticationUser">SMTP-Benutzer</param>
        /// <param name="authenticationPassword">Passwort des SMTP-Benutzers</param>
        /// <param name="authenticationDomain">Domain des Anwenders am POP3-Server (NT-Serverprofil)</param>
        public void SetAuthentification(string authenticationUser, string authenticationPassword, string authenticationDomain)
        {
            popBeforeSmtp = false;
            client.Credentials = new System.Net.NetworkCredential(authenticationUser, authenticationPassword, authenticationDomain);
        }

        /// <summary>
        /// Definiert den Sender der Nachricht
        /// </summary>
        /// <param name="name">Absendername</param>
        /// <param name="address">Absender-Adresse</param>
        public void SetSender(string name, string address)
        {
            // An address that MailAddress rejects is ignored, and From keeps its previous value.
            try
            {
                message.From = new MailAddress(address, name);
            }
            catch { }
        }

        /// <summary>
        /// Definiert den Sender der Nachricht
        /// </summary>
        /// <param name="name">Absendername</param>
        /// <param name="address">Absender-Adresse</param>
        /// <param name="encoding">Kodierung, zum Beispiel Encoding.UTF8</param>
        public void SetSender(string name, string address, Encoding encoding)
        {
            try
            {
                message.From = new MailAddress(address, name, encoding);
            }
            catch { }
        }

        /// <summary>
        /// Fügt einen Empfänger zum Prospekt hinzu
        /// </summary>
        /// <param name="name">Empfängername</param>
        /// <param name="address">Empfängeradresse</param>
        public void AddReceiver(string name, string address)
        {
            // Rejected addresses are skipped without notice, so the recipient list can hold fewer
            // entries than there were calls.
            try
            {
                message.To.Add(new MailAddress(address, name));
            }
            catch { }
        }

        /// <summary>
        /// Fügt CC-Empfänger hinzu
        /// </summary>
        public void AddCCReceiver(string name, string address)
        {
            try
            {
                message.CC.Add(new MailAddress(address, name));
            }
            catch { }
        }

        /// <summary>
        /// Fügt einen Empfänger zum Prospekt hinzu
        /// </summary>
        /// <param name="name">Empfängername</param>
        /// <param name="address">Empfängeradresse</param>
        /// <param name="encoding">Kodierung, zum Beispiel Encoding.UTF8</param>
        public void AddReceiver(string name, string address, Encoding encoding)
        {
            try
            {
                message.To.Add(new MailAddress(address, name, encoding));
            }
            catch { }
        }

        /// <summary>
        /// Entfernt alle Empfänger aus dem Prospekt (Prospekt kann erneut befüllt werden)
        /// </summary>
        public void ClearReceivers()
        {
            // Only the To list is emptied. CC recipients and attachments stay on the message.
            message.To.Clear();
        }

        /// <summary>
        /// Fügt einen Anhangs des angegebenen Pfades hinzu (fügt nur eine Datei hinzu)
        /// </summary>
        /// <param name="pathToFile">Pfad zu Datei</param>
        public void AddAttachment(string pathToFile)
        {
            try
            {
                // Any failure while creating the attachment reaches the caller as
                // SendMailException, with the cause as the inner exception.
                message.Attachments.Add(new Attachment(pathToFile));
            }
            catch (Exception ex)
            {
                throw new SendMailException("Error while adding attachment", ex);
            }
        }

        /// <summary>
        /// Fügt alle Dateien eines Pfades als Anhang hinzu (Ordner werden ignoriert)
        /// </summary>
        /// <param name="path">Pfad, der die Anhänge enthät</param>
        public void AddAttachments(string path)
        {
            try
            {
                // Only files directly in the folder are listed, not those in subfolders. If one
                // file fails, the files added before it stay attached.
                string[] files = System.IO.Directory.GetFiles(path);

                foreach (string file in files)
                {
                    message.Attachments.Add(new Attachment(file));
                }
            }
            catch (Exception ex)
            {
                throw new SendMailException("Error while adding attachments", ex);
            }
        }

        /// <summary>
        /// Versendet die ausgehende Email
        /// </summary>
        public void Send()
        {
            try
            {
                if (popBeforeSmtp)
                {
                    // A failed POP3 check throws here, but the catch below wraps it again, so
                    // callers see "Error while sending mail" with the POP3 message as the inner
                    // exception.
                    if (!TestPop3Access(pop3Server, pop3Port, pop3User, pop3Password))
                    {
                        throw new SendMailException("Error while accessing POP3-Server for authentication");
                    }
                }
                //versenden
                client.Send(message);
            }
            catch (Exception ex)
            {
                throw new SendMailException("Error while sending mail", ex);
            }
        }

        /// <summary>
        /// Testet ob über den ausgewählten Server eine POP3-Anmeldung durchgeführt werden kann
        /// </summary>
        /// <param name="server">POP3-Server</param>
        /// <param name="port">POP3-Port</param>
        /// <param name="user">POP3-Benutzer</param>
        /// <param name="password">Passwort des POP3-Benutzers</param>
        /// <returns>true wenn POP3-Anmeldung möglich am Server</returns>
        public static bool TestPop3Access(string server, int port, string user, string password)
        {
            // Stays false on any exception. The error is shown in a message box and not rethrown,
            // so this method expects to run where a message box can be shown.
            bool ok = false;
            TcpClient tcp = null;
            try
            {
                //TCP-Client initialisieren
                tcp = new TcpClient();

                //Verbindung zu POP3-Socket aufbauen
                tcp.Connect(server, port);

                if (!tcp.Connected)
                {
                    return false;
                }

                using (NetworkStream stream = tcp.GetStream())
                {
                    string pop = ReadFromStream(stream);

                    // POP3 replies begin with "+OK" on success and "-ERR" on failure.
                    if (!pop.StartsWith("+OK"))
                    {
                        MessageBox.Show(pop, "Can't interpret", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        ok = false;
                    }
                    else
                    {
                        WriteToStream(stream, "USER " + StripLineBreaks(user) + "\r\n");
                        // ReadFromStream stops as soon as nothing more is buffered, so this pause
                        // gives the server time to send its whole reply before it is read. Each
                        // login step therefore takes at least one second.
                        System.Threading.Thread.Sleep(1000);
                        pop = ReadFromStream(stream);
                        if (pop.StartsWith("+OK"))
                        {
                            WriteToStream(stream, "PASS " + StripLineBreaks(password) + "\r\n");
                            System.Threading.Thread.Sleep(1000);
                            pop = ReadFromStream(stream);
                            if (pop.StartsWith("+OK"))
                            {
                                ok = true;
                            }
                            else
                            {
                                // A "-ERR" after PASS is reported as a wrong password. Any other
                                // reply is shown as received.
                                if (pop.StartsWith("-ERR"))
                                {
                                    MessageBox.Show("Wrong password", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                else
                                {
                                    MessageBox.Show(pop, "Can't interpret", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                ok = false;
                            }
                        }
                        else
                        {
                            MessageBox.Show(pop, "Can't interpret", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            ok = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on the early return and on exceptions as well, so the connection is closed
                // on every path once the client exists.
                tcp?.Close();
            }

            return ok;
        }

        /// <summary>
        /// Entfernt Zeilenumbrüche, damit keine weiteren POP3-Befehle eingeschleust werden
        /// </summary>
        private static string StripLineBreaks(string value)
        {
            // A null value is returned unchanged. Concatenated into the command, it then sends an
            // empty argument.
            if (value == null)
            {
                return value;
            }
            // Removing CR and LF keeps the value on one command line, so the appended "\r\n" is
            // the only line end sent.
            return value.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        /// <summary>
        /// Schreibt auf einen Network-Stream
        /// </summary>
        /// <param name="stream">NetworkStream</param>
        /// <param name="message">zu sendende Nachricht</param>
        public static void WriteToStream(NetworkStream stream, string message)
        {
            // ASCIIEncoding turns characters outside ASCII into '?', so user names or passwords
            // containing such characters reach the server changed.
            System.Text.ASCIIEncoding en = new System.Text.ASCIIEncoding();
            byte[] sendBytes = new byte[message.Length];

            sendBytes = en.GetBytes(message);

            stream.Write(sendBytes, 0, sendBytes.Length);
        }

        /// <summary>
        /// Liest von einem Network-Stream die Antwort
        /// </summary>
        /// <param name="stream">NetworkStream</param>
        /// <returns>Antwort</returns>
        public static string ReadFromStream(NetworkStream stream)
        {
            string rtn = String.Empty;
            int count = 0;

            // Reads in 24-byte chunks and goes on only while a chunk came back full and more data
            // is already waiting. A 30-byte reply is read as 24 bytes, then 6.
            do
            {
                Byte[] bytes = new Byte[24];

                count = stream.Read(bytes, 0, 24);

                foreach (Byte b in bytes)
                {
                    // Each byte becomes one char directly, which fits the plain ASCII of POP3
                    // status lines.
                    rtn += ((char)b).ToString();
                }
            }
            while (count >= 24 && stream.DataAvailable);

            return rtn;
        }

        /// <summary>
        /// Implementiert die IDisposable-Schnittstelle
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// free managed resources
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                message?.Dispose();
                client?.Dispose();
            }
        }
    }

    /// <summary>
    /// Exception, welche bei Fehlern im Rahmen des Mailversands erzeugt wird
    /// </summary>
    [Serializable()]
    public class SendMailException : Exception
    {
        /// <summary>
        /// Erzeugt ein Objekt der Klasse SendMailException
        /// </summary>
        public SendMailException()
            : base()
        { }

        /// <summary>
        /// Erzeugt ein Objekt der Klasse SendMailException
        /// </summary>
        /// <param name="message">Fehler-Nachricht</param>
        public SendMailException(string message)
            : base(message)
        { }

        /// <summary>
        /// Erzeugt ein Objekt der Klasse SendMailException
        /// </summary>
        /// <param name="message">Fehler-Message</param>
        /// <param name="innerException">innenliegende Fehler-Exception</param>
        public SendMailException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Erzeugt ein Objekt der Klasse SendMailException
        /// </summary>
        /// <param name="info">Info zu serialisierten Objekt</param>
        /// <param name="context">Context zur Serialisierung</param>
        protected SendMailException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
