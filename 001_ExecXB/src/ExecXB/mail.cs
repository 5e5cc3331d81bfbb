/*
 * Sends an HTML result notification by email for a task run. The constructor reads SMTP settings
 * and a recipient list with per-outcome flags from two encoded configuration files in the
 * application folder and sets Load only if the SMTP file was found. Send selects recipients by the
 * result code, fills an HTML template with the title, task, date and the HTML-encoded lines of a
 * log file, and passes it to EnviarEmail. EnviarEmail sends through MailKit and, if that throws,
 * hands the message to an external XBMail.exe through a temporary file. Send returns "0" on
 * success, "1" or "2" when nothing was sent, or the exception text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using MailKit.Net.Smtp;

namespace ExecXB
{
    public class mailXB
    {
        private string _archivoconfiguracionSMTP;
        private string _archivoconfiguracionemail;
        private string _servidorSMTP;
        private int _puertoSMTP;
        private string _direccioncorreo;
        private string _usuario;
        private string _contrasena;
        private bool _autenticacion;
        private bool _ssl;

        private bool _load;
        /// <summary>
        /// Read-only in effect: the setter ignores the value, so only the constructor decides
        /// whether settings were loaded.
        /// </summary>
        public bool Load { get { return _load; } set { } }

        /// <summary>
        /// Number of slots read from the recipient file; Send only looks at indexes below this.
        /// </summary>
        private int _destinatarios;

        /// <summary>
        /// These four arrays are indexed in parallel by recipient slot and are all grown together
        /// in blocks of 20.
        /// </summary>
        private string[] _email = new string[20];

        private bool[] _resultadoCorrecto   = new bool[20];
        private bool[] _resultadoConerrores = new bool[20];
        private bool[] _resultadoFallido    = new bool[20];

        public mailXB(string notificarA)
        {
            _load = false;

            _archivoconfiguracionSMTP = AppDomain.CurrentDomain.BaseDirectory + "Configuracion_SMTP.cfg";
            if (File.Exists(_archivoconfiguracionSMTP))
            {
                // The SMTP file is read as seven lines in a fixed order (server, port, sender
                // address, user, password, authentication, SSL). Each line is decoded, and the
                // value starts at character 24; lines of 24 characters or fewer leave the field at
                // its default.
                StreamReader coneccionconfig = new StreamReader(File.Open(_archivoconfiguracionSMTP, FileMode.Open), Encoding.Default);
                string lineaconfig = coneccionconfig.ReadLine();
                lineaconfig = proteccionXB.decodificar(lineaconfig, 170);
                if (lineaconfig.Length > 23) _servidorSMTP = lineaconfig.Substring(24);
                lineaconfig = coneccionconfig.ReadLine();
                lineaconfig = proteccionXB.decodificar(lineaconfig, 170);
                // Int32.Parse throws on a non-numeric port, and that exception leaves the
                // constructor with Load still false.
                if (lineaconfig.Length > 23) _puertoSMTP = Int32.Parse(lineaconfig.Substring(24));
                lineaconfig = coneccionconfig.ReadLine();
                lineaconfig = proteccionXB.decodificar(lineaconfig, 170);
                if (lineaconfig.Length > 23) _direccioncorreo = lineaconfig.Substring(24);
                lineaconfig = coneccionconfig.ReadLine();
                lineaconfig = proteccionXB.decodificar(lineaconfig, 170);
                if (lineaconfig.Length > 23) _usuario = lineaconfig.Substring(24);
                lineaconfig = coneccionconfig.ReadLine();
                lineaconfig = proteccionXB.decodificar(lineaconfig, 170);
                if (lineaconfig.Length > 23)
                {
                    // The password is decoded a second time after being cut out of the decoded
                    // line.
                    _contrasena = proteccionXB.decodificar(lineaconfig.Substring(24), 170);
                    // This specific stored value is treated as meaning no password.
                    if (_contrasena == "*neo314*") _contrasena = "";
                }
                lineaconfig = coneccionconfig.ReadLine();
                lineaconfig = proteccionXB.decodificar(lineaconfig, 170);
                if (lineaconfig.Length > 23)
                {
                    if (lineaconfig.Substring(24) == "Si")
                        _autenticacion = true;
                    else
                        _autenticacion = false;
                }
                lineaconfig = coneccionconfig.ReadLine();
                lineaconfig = proteccionXB.decodificar(lineaconfig, 170);
                if (lineaconfig.Length > 23)
                {
                    if (lineaconfig.Substring(24) == "Si")
                        _ssl = true;
                    else
                        _ssl = false;
                }
                coneccionconfig.Close();

                _archivoconfiguracionemail = AppDomain.CurrentDomain.BaseDirectory + "Configuracion_Email.cfg";
                if (File.Exists(_archivoconfiguracionemail))
                {
                    coneccionconfig = new StreamReader(File.Open(_archivoconfiguracionemail, FileMode.Open), Encoding.Default);
                    int i = 0;

                    // Each recipient record is one address line followed by three flag lines:
                    // notify on success, on completion with errors, and on failure. A flag is true
                    // only when its value reads "Si".
                    while ((lineaconfig = coneccionconfig.ReadLine()) != null)
                    {
                        lineaconfig = proteccionXB.decodificar(lineaconfig, 170);
                        // When every slot is used, all four arrays grow by 20 before slot i is
                        // written, so there is no fixed limit on recipients.
                        if (i == _email.Length)
                        {
                            Array.Resize(ref _email, i + 20);
                            Array.Resize(ref _resultadoCorrecto, i + 20);
                            Array.Resize(ref _resultadoConerrores, i + 20);
                            Array.Resize(ref _resultadoFallido, i + 20);
                        }
                        if (lineaconfig.Length > 23)
                        {
                            _email[i] = lineaconfig.Substring(24);

                            if (notificarA == "Todos" || notificarA.Contains(_email[i]))
                            {
                                lineaconfig = coneccionconfig.ReadLine();
                                if (proteccionXB.decodificar(lineaconfig, 170).Substring(24) == "Si")
                                    _resultadoCorrecto[i] = true;
                                else
                                    _resultadoCorrecto[i] = false;
                                lineaconfig = coneccionconfig.ReadLine();
                                if (proteccionXB.decodificar(lineaconfig, 170).Substring(24) == "Si")
                                    _resultadoConerrores[i] = true;
                                else
                                    _resultadoConerrores[i] = false;
                                lineaconfig = coneccionconfig.ReadLine();
                                if (proteccionXB.decodificar(lineaconfig, 170).Substring(24) == "Si")
                                    _resultadoFallido[i] = true;
                                else
                                    _resultadoFallido[i] = false;
                            }
                            else
                            {
                                // For recipients not selected by notificarA, the three flag lines
                                // are still read so the next record starts in the right place, and
                                // every flag is set to false.
                                lineaconfig = coneccionconfig.ReadLine();
                                _resultadoCorrecto[i] = false;
                                lineaconfig = coneccionconfig.ReadLine();
                                _resultadoConerrores[i] = false;
                                lineaconfig = coneccionconfig.ReadLine();
                                _resultadoFallido[i] = false;
                            }
                        }
                        i++;
                    }
                    coneccionconfig.Close();
                    // If the recipient file is missing, _destinatarios is never assigned and keeps
                    // its default of zero, so Send selects nobody.
                    _destinatarios = i;
                }

                _load = true;
            }
        }

        /// <summary>
        /// Result codes "" or "00" select recipients flagged for success, "01" those flagged for
        /// errors, and "02" those flagged for failure. Any other code selects no one, and the
        /// method returns "2".
        /// </summary>
        public string Send(string resultado, string resultadoTexto, string asuntoemail, string titulo, string tarea,
                            string fecha, string textolog, string archivolog)
        {
            string destinos = "";
            for (int i=0; i<_destinatarios; i++)
            {
                switch (resultado)
                {
                    case "":
                    case "00":
                        if (_resultadoCorrecto[i])
                        {
                            destinos += _email[i] + ";";
                        };
                        break;
                    case "01":
                        if (_resultadoConerrores[i])
                        {
                            destinos += _email[i] + ";";
                        };
                        break;
                    case "02":
                        if (_resultadoFallido[i])
                        {
                            destinos += _email[i] + ";";
                        };
                        break;
                }
            }

            if (destinos != "")
            {
                // quitar último ;
                destinos = destinos.Substring(0, destinos.Length - 1);

				// carga cuerpo del email
				string body = body_Default();
				// A Notificacion.html file in the application folder replaces the built-in
				// template entirely; an empty file makes body empty and the method returns "1".
				string archivoEmail = AppDomain.CurrentDomain.BaseDirectory + "Notificacion.html";
				if (File.Exists(archivoEmail))
				{
					StreamReader htmlEmail = new StreamReader(File.Open(archivoEmail, FileMode.Open), Encoding.Default);
					string lineaemail = "";
					body = "";
					while ((lineaemail = htmlEmail.ReadLine()) != null)
					{
						body += lineaemail + Environment.NewLine;
					}
					htmlEmail.Close();
				}
				if (body != "")
				{
					string texto = "<p>&nbsp;</p>" + Environment.NewLine;
					texto += "<p>&nbsp;</p>" + Environment.NewLine;
					// The heading colour follows the same result codes as recipient selection; any
					// other code never reaches this point because no recipients were selected.
					switch (resultado)
					{
						case "":
						case "00":
							texto += "<h2 style=\"color: #24cc06;\">";
							break;
						case "01":
							texto += "<h2 style=\"color: #f47D06;\">";
							break;
						case "02":
							texto += "<h2 style=\"color: #ff0000;\">";
							break;
					}
					texto += resultadoTexto + "</h2>" + Environment.NewLine;
					texto += "<p>&nbsp;</p>" + Environment.NewLine;
					texto += "<h3 style=\"color: #2666c3;\">" + textolog + "</h3>" + Environment.NewLine;
					// The log file must exist, because exceptions from opening it are not caught
					// here and reach the caller.
					StreamReader registrolog = new StreamReader(File.Open(archivolog, FileMode.Open), Encoding.Default);
					string lineaLog = "";
					while ((lineaLog = registrolog.ReadLine()) != null)
					{
						// Log lines are HTML-encoded, while titulo, tarea, fecha and textolog are
						// inserted into the HTML unchanged.
						texto += "<p>" + System.Net.WebUtility.HtmlEncode(lineaLog) + "</p>" + Environment.NewLine;
					}
					registrolog.Close();
					texto += "<p>&nbsp;</p>" + Environment.NewLine;
					texto += "<p>&nbsp;</p>" + Environment.NewLine;

					// The placeholders are replaced in this order; %TEXTO% comes last, so
					// placeholder text inside the log section is left as it is.
					body = body.Replace("%TITULO%", titulo);
					body = body.Replace("%TAREA%", tarea);
					body = body.Replace("%FECHA%", fecha);
					body = body.Replace("%TEXTO%", texto);

					return EnviarEmail(destinos, asuntoemail, body);
				} else return "1";
            }
            return "2";
        }

		/// <summary>
		/// Built-in template holding the %TITULO%, %TAREA%, %FECHA% and %TEXTO% placeholders that
		/// Send replaces.
		/// </summary>
		private string body_Default()
		{
			string body = "<!DOCTYPE html PUBLIC \" -//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">" + Environment.NewLine;
			body += "<html xmlns=\"http://www.w3.org/1999/xhtml\">" + Environment.NewLine;
			body += "<head>" + Environment.NewLine;
			body += "<meta http-equiv=\"Content-Type\" content=\"text/html; charset = iso-8859-1\" />" + Environment.NewLine;
			body += "<title>Documento sin t&iacute;tulo</title>" + Environment.NewLine;
			body += "</head>" + Environment.NewLine;
			body += Environment.NewLine;
			body += "<body style=\"font: 70%/1.0em 'Trebuchet MS', Tahoma, Arial, Sans-serif; margin: 30px 40px;\">" + Environment.NewLine;
			body += Environment.NewLine;
			body += "<table width=\"100%\" border=\"0\">" + Environment.NewLine;
			body += "  <tr>" + Environment.NewLine;
			body += "    <td width=\"250\"><img src=\"http://www.vendor.example/imagenes/XenBackup.jpg\" width=\"210\" height=\"105\" alt=\"Xen Backup\" /></td>" + Environment.NewLine;
			body += "    <td>" + Environment.NewLine;
			body += "      <h1 style=\"font: normal 280% 'Trebuchet MS', Tahoma, Arial, Sans-serif; color: #2666c3;\">%TITULO%</h1>" + Environment.NewLine;
			body += "      <h2>%TAREA%</h2>" + Environment.NewLine;
			body += "      <h2>%FECHA%</h2>" + Environment.NewLine;
			body += "    </td>" + Environment.NewLine;
			body += "  </tr>" + Environment.NewLine;
			body += "</table>" + Environment.NewLine;
			body += Environment.NewLine;
			body += "%TEXTO%" + Environment.NewLine;
			body += Environment.NewLine;
			body += "</body>" + Environment.NewLine;
			body += "</html>";
			return body;
		}

		/// <summary>
		/// Returns "0" once either MailKit or the fallback program has sent the message; otherwise
		/// it returns the text of the first exception.
		/// </summary>
		private string EnviarEmail(string vPara, string vSubject, string vBody)
		{
			string resultado;
			try
			{
				var builder = new BodyBuilder();
				var message = new MimeMessage();
				message.From.Add(new MailboxAddress(name: "", address: _direccioncorreo));
				// Recipients arrive as one ';'-separated string from Send, which has already
				// removed the trailing separator, so every entry is an address.
				var list = vPara.Split(';').ToList();
				for (int i = 0; i < list.Count; i++)
					message.To.Add(new MailboxAddress(name: "", address: list[i]));
				message.Subject = vSubject;
				builder.HtmlBody = vBody;
				message.Body = builder.ToMessageBody();

				using (var client = new SmtpClient())
				{
					// When SSL is enabled, TLS starts as soon as the connection opens; otherwise
					// SecureSocketOptions.Auto lets MailKit choose based on the port and on what
					// the server offers.
					if (_ssl)
						client.Connect(host: _servidorSMTP, port: _puertoSMTP, options: MailKit.Security.SecureSocketOptions.SslOnConnect);
					else
						client.Connect(host: _servidorSMTP, port: _puertoSMTP, options: MailKit.Security.SecureSocketOptions.Auto);
					if (_autenticacion)
						client.Authenticate(userName: _usuario, password: _contrasena);
					client.Send(message);
					client.Disconnect(true);
				}
				resultado = "0";
			}
			catch (Exception ex)
			{
				// On any sending error, the message is handed to an external XBMail.exe in the
				// application folder, if one is present.
				string appMail = AppDomain.CurrentDomain.BaseDirectory + "XBMail.exe";
				string tempFile = AppDomain.CurrentDomain.BaseDirectory + "xbmail.tmp";
				if (File.Exists(appMail))
				{
					DeleteFile(tempFile);
					try
					{
						// Writes the temp file as recipients, subject and body, in that order; the
						// body may take up several lines.
						StreamWriter texto = new StreamWriter(File.Open(tempFile, FileMode.Create), Encoding.Default);
						texto.WriteLine(vPara);
						texto.WriteLine(vSubject);
						texto.WriteLine(vBody);
						texto.Close();

						// Waits for the helper to exit; the temp file being gone afterwards is
						// taken as success, and if it is still there it is removed and the
						// original exception text is returned.
						Program.Execute(appMail, "\"" + tempFile + "\"", true);
						if (File.Exists(tempFile))
						{
							DeleteFile(tempFile);
							resultado = ex.ToString();
						}
						else
						{
							resultado = "0";
						}
					}
					catch (IOException)
					{
						resultado = ex.ToString();
					}
				}
				else
				{
					resultado = ex.ToString();
				}
			}
			return resultado;
		}

		/// <summary>
		/// Returns true when the file is absent afterwards, including when it never existed; any
		/// exception gives false.
		/// </summary>
		private bool DeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                if (File.Exists(filePath))
                    return false;
                else
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
