/*
 * Validates a license against the XenServer host it serves and keeps the license file current. The
 * constructor picks one of two formats. A keyed INI layout is read by Leer_Licencia_Nueva and
 * rewritten by Escribir_Licencia_Nueva; an older fixed-position text layout is handled by
 * Leer_Licencia and Escribir_Licencia. Both paths find the host interface whose IP equals IP_Host,
 * compare its MAC with the MAC stored in the license, check dates and stamp the last run day. Both
 * encode their fields with the chained XOR cipher in codificar and decodificar. The newer path
 * also checks VM tags, filling three parallel slot arrays that vm_licensed searches later.
 */
using System;
using System.IO;
using System.IO.Compression;

using System.Collections.Generic;
using System.Globalization;
using System.IO.Pipes;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;

using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

using MimeKit;
using MailKit.Net;
using MailKit.Security;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MailKit.Net.Pop3;

using XenAPI;
using XenCenterLib;

using XBCommandLib;


// codigo con dominio XB... proteccion, encriptacion, sincronizacion de licencia 

namespace ExecXB {
	/// <summary>
	/// Holds the outcome of one license check run from the constructor; the public properties
	/// expose the fields it set, and every setter except Fecha_Ulitma_Ejecucion stores nothing.
	/// </summary>
	public class proteccionXB {

		private string _archivolicencia;
		private string _tipolicencia;
		private bool _licenciado;
		/// <summary>
		/// Host product version with its dots removed, e.g. "7.1.0" becomes 710; it stays at 500
		/// when no interface matches IP_Host.
		/// </summary>
		private int _versionxenserver;
		private string _version;
		private string IP_Host;
		private string User_Host;
		private string Password_Host;
		/// <summary>
		/// Two-digit code set only by the newer-format check: 02 for integrity, parse or
		/// backward-clock failures, 04 for MAC mismatch, 05 for expiry, 06 for more than 30 days
		/// since activation.
		/// </summary>
		private string _error;
		
		public string ArchivoLicencia {
			get => _archivolicencia;
            set {}
		}

		public string TipoLicencia {
			get => _tipolicencia;
			set {}
		}

		public bool Licenciado {
			get => _licenciado;
			set {}
		}

		public bool VersionEnterprise {
			get => (_version == "93"); // tipo de licencia versión Enterprise
			set {}
		}

        public bool VersionEvaluacion
        {
            get => (_version == "42"); // tipo de licencia versión Evaluación
            set { }
        }
        public DateTime Fecha_Ejecutable {
			get => _fechaejecutable;
			set {}
		}

		public DateTime Fecha_Activacion {
			get => _activacion;
			set {}
		}

		public DateTime Fecha_Finalizacion {
			get => _finalizacion;
			set {}
		}

        public DateTime Fecha_Ulitma_Ejecucion
        {
            get => _ultimaejecucion;
            set { _ultimaejecucion = value; }
        }

        public string Codigo_Licencia {
			get => _codigolicencia;
			set {}
		}

		public bool VersionXenServer {
            // Accepts values above 500 up to _maxversionxen, so the default of 500 counts as
            // unsupported; "8.2.1" gives 821 and passes.
            get {
                // versiones admitidas
                if (_versionxenserver > 500 &&  _versionxenserver <= _maxversionxen) return true; else return false;
            }
			set {}
		}

        public bool VersionWindows
        {
            get {
                // WindowsVersion turns e.g. "6.1" into 61 and the newer releases it recognises
                // into 100, so the range is checked on those integers.
                int version = WindowsVersion();
                // versiones admitidas
                if (version >= 61 && version <= _maxversionwin)
                    return true;
                else
                    return false;
            }
            set { }
        }

		public int VM_Licenciadas {
			get => _vmlicenciadas;
			set {}
		}

		public string Error {
			get => _error;
			set {}
		}
		
		/// <summary>
		/// Executable build date, kept encoded and decoded with seed 170 when the instance is
		/// created; older-format licenses of type A7 or 93 must end on or after it.
		/// </summary>
		private DateTime _fechaejecutable = DateTime.Parse(decodificar("9BAC80B588A19A92A980",170));
		private int _maxversionxen = 829;
		private int _maxversionwin = 100; // (63)Windows Server 2012 R2 - (100)Windows Server 2016
		
		private DateTime _activacion = System.DateTime.Now;
		private DateTime _finalizacion = System.DateTime.Now;
		private DateTime _ultimaejecucion = System.DateTime.Now;
		private	string _codigolicencia = "";
		private	string _licenciaMAC = "";
		private	int _vmlicenciadas = 0;
		/// <summary>
		/// One slot per VM, filled by VM_Licencia_Nueva; licensed VMs are packed at the front, so
		/// vm_licensed only scans the first _vmlicenciadas slots.
		/// </summary>
		private string[] vmuuid = new string[99];
		private string[] vmname  = new string[99];
		private bool[] vmlicensed = new bool[99];

        public proteccionXB(Session session, string ip_host, string user_host, string password_host)
		{
            IP_Host = ip_host;
            User_Host = user_host;
            Password_Host = password_host;

            // Defaults mean unlicensed: format N8, no version code and a host version
            // VersionXenServer rejects, so a missing or unreadable file leaves every check false.
            _tipolicencia = "N8";
            _licenciado = false;
            _versionxenserver = 500;
            _version = "";
            _archivolicencia = System.AppDomain.CurrentDomain.BaseDirectory + "XenBackup.lic";

            if (File.Exists(_archivolicencia))
            {
                // clase para control de fichero .ini
                clsIniFile ini_File = new clsIniFile();
                // A non-empty Codigo under Datos selects the newer INI format; otherwise the file
                // is parsed as the older fixed-position text.
                if (ini_File.ReadValue("Datos", "Codigo", _archivolicencia, "") != "")
                {
                    // Licencia nueva
                    _tipolicencia = "N9";
                    Leer_Licencia_Nueva(session); // licencia nueva N9
				}
				else
				{
                    Leer_Licencia(session); // comprobación licencia N8
                }
            }
		}

        /// <summary>
        /// Checks the older format by joining all lines into one string, with newlines dropped, and
        /// reading fields at fixed hex offsets. Escribir_Licencia writes three 60-character lines:
        /// dates and version, then code and MAC, then a checksum block.
        /// </summary>
        public void Leer_Licencia(Session session) {

            string servidor = "";
            string mac_host = "";
            bool caducada = false;

            if (File.Exists(_archivolicencia))
            {
                // Host a comprobar
                if (session != null)
                {
                    // Lista de host conectados
                    List<XenRef<Host>> hostrecords = Host.get_all(session);
                    // Visits every host and every interface; the interface whose IP equals IP_Host
                    // supplies hostname, MAC and version, and a later match overwrites an earlier
                    // one.
                    foreach (XenRef<Host> hostref in hostrecords)
                    {
                        Host hstcmp = Host.get_record(session, hostref);
                        string vers = "";
                        bool encontrado = hstcmp.software_version.TryGetValue("product_version", out vers);
                        List<XenRef<PIF>> pifrecords = hstcmp.PIFs;
                        foreach (XenRef<PIF> pifrf in pifrecords)
                        {
                            PIF pf = PIF.get_record(session, pifrf);
                            // Comprobamos la Mac del host
                            if (IP_Host == pf.IP)
                            {
                                servidor = hstcmp.hostname;
                                mac_host = pf.MAC;
                                _versionxenserver = int.Parse(vers.Replace(".", ""));
                            }
                        }
                    }

                    if (mac_host != null)
                    {
                        // lectura completa del fichero de licencia
                        StreamReader lector;
                        string contenido = "";
                        string linea = "";
                        lector = File.OpenText(_archivolicencia);
                        // Starting from the empty string lets the loop append each line read until
                        // ReadLine returns null.
                        while (linea != null)
                        {
                            contenido += linea;
                            linea = lector.ReadLine();
                        }
                        lector.Close();

                        // Every offset read lies within the first 180 characters, so a
                        // 360-character file is parsed from its first three lines only.
                        if (contenido.Length == 180 || contenido.Length == 360)
                        {
                            // fecha de activación
                            linea = decodificar(contenido.Substring(2, 18), 170).Substring(1);
                            _activacion = new DateTime((int)Convert.ToInt16(linea.Substring(4, 4)), (int)Convert.ToInt16(linea.Substring(2, 2)), (int)Convert.ToInt16(linea.Substring(0, 2)));

                            // Works out to 191 + day - month, the same key Escribir_Licencia
                            // computes; activation on 15 March gives 203.
                            int clave = 111;
                            clave = clave + _activacion.Day - _activacion.Month;
                            clave += 80;

                            // longitud y valor del checksum de control
                            linea = ((char)int.Parse(contenido.Substring(122, 2), NumberStyles.HexNumber)).ToString();
                            int longitud = Convert.ToInt32(linea);
                            linea = contenido.Substring(124, longitud);
                            int control = Convert.ToInt32(decodificar(linea, Convert.ToByte(clave)));

                            linea = contenido.Substring(0, 120);
                            longitud = 0;
                            // Recomputes the checksum over the first two lines by adding each
                            // character minus '0': digits count 0 to 9 and the letters A to F
                            // count 17 to 22.
                            for (int i = 0; i < 120; i++)
                            {
                                longitud = longitud + char.Parse(linea.Substring(i, 1)) - 48;
                            }

                            // comprobación correcta
                            if (control == longitud)
                            {
                                // Decoded with the real key: two version characters followed by
                                // the end date as ddMMyyyy.
                                linea = decodificar(contenido.Substring(20, 20), Convert.ToByte(clave));
                                _version = linea.Substring(0, 2);
                                _finalizacion = new DateTime((int)Convert.ToInt16(linea.Substring(2).Substring(4, 4)), (int)Convert.ToInt16(linea.Substring(2).Substring(2, 2)), (int)Convert.ToInt16(linea.Substring(2).Substring(0, 2)));

                                linea = decodificar(contenido.Substring(42, 18), Convert.ToByte(clave)).Substring(1);
                                _ultimaejecucion = new DateTime((int)Convert.ToInt16(linea.Substring(4, 4)), (int)Convert.ToInt16(linea.Substring(2, 2)), (int)Convert.ToInt16(linea.Substring(0, 2)));

                                // Sixteen hex characters decode to an 8-character code; the 24 at
                                // offset 88 decode to 12 MAC digits, then joined with colons.
                                _codigolicencia = decodificar(contenido.Substring(64, 16), Convert.ToByte(clave));

                                linea = decodificar(contenido.Substring(88, 24), Convert.ToByte(clave));
                                _licenciaMAC = linea.Substring(0, 2) + ":" + linea.Substring(2, 2) + ":" + linea.Substring(4, 2) + ":" + linea.Substring(6, 2) + ":" + linea.Substring(8, 2) + ":" + linea.Substring(10, 2);

                                // The MAC comparison ignores case; on a mismatch neither licensed
                                // nor expired is set, so the file is not rewritten.
                                if (mac_host.ToUpper() == _licenciaMAC.ToUpper())
                                {
                                    // For A7 and 93 the end date is compared only with the build
                                    // date, not with today. For 42 the clock must not be behind
                                    // the last run, and a passed end date marks the license
                                    // expired instead of licensed.
                                    switch (_version)
                                    {
                                        case "A7":
                                        case "93":
                                            // la licencia debe cubrir la fecha del ejecutable
                                            if ((_finalizacion.Date - _fechaejecutable.Date).Days >= 0)
                                            {
                                                _licenciado = true;
                                            }
                                            break;
                                        case "42":
                                            // comprobación de fecha ultima ejecucion (fecha hacia atras)
                                            if ((DateTime.Now - _ultimaejecucion.Date).Days >= 0)
                                            {
                                                // comprobación fecha final de licencia
                                                if ((_finalizacion.Date - DateTime.Now).Days < 0)
                                                {
                                                    caducada = true;
                                                }
                                                else
                                                {
                                                    _licenciado = true;
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Licensed and expired licenses both get the new run stamp; comparing against the date
            // part limits the rewrite to once per calendar day.
            if (_licenciado | caducada)
            {
                if ((DateTime.Now - _ultimaejecucion.Date).Days > 0)
                {
                    _ultimaejecucion = System.DateTime.Now;
                    Escribir_Licencia(session);
                }
            }
        }

        /// <summary>
        /// Deletes the file, waits a second, then appends three lines. Padding digits come from
        /// Next(0, 15), which yields 0 to 14, so each is a single character from 0 to E.
        /// </summary>
        public void Escribir_Licencia(Session session) {
            Random aleatorio = new Random();
            // The result is not checked; if the old file remains, the append-mode writer adds the
            // new lines after its content.
            DeleteFile(_archivolicencia);
            Thread.Sleep(1000);

            // Discards 15 + day - month values from the generator before any padding is drawn.
            int clave = 15 + DateTime.Now.Day - DateTime.Now.Month;
            for (int i = 0; i < clave; i++)
            {
                aleatorio.Next(0, 15);
            }

            // Same 191 + day - month key that Leer_Licencia derives from the activation date.
            clave = 191;
            clave = clave + _activacion.Day - _activacion.Month;

            // primera linea: fechas y versión
            string dato = "";
            string fechas = "";
            // First line: 2 padding + 18 (random digit and activation) + 20 (version and end date)
            // + 2 padding + 18 (random digit and last run) = 60, matching read offsets 2, 20 and
            // 42.
            fechas = HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15));
            dato = HexStr(aleatorio.Next(0, 15));
            dato = dato + _activacion.Day.ToString("00") + _activacion.Month.ToString("00") + _activacion.Year.ToString("0000");
            fechas += codificar(dato, clave);
            dato = _version;
            dato = dato + _finalizacion.Day.ToString("00") + _finalizacion.Month.ToString("00") + _finalizacion.Year.ToString("0000");
            fechas += codificar(dato, clave);
            fechas = fechas + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15));
            dato = HexStr(aleatorio.Next(0, 15));
            dato = dato + _ultimaejecucion.Day.ToString("00") + _ultimaejecucion.Month.ToString("00") + _ultimaejecucion.Year.ToString("0000");
            fechas += codificar(dato, clave);

            // segunda linea: código de licencia y MAC
            string datos = "";
            // Second line: 4 padding + 16 (code) + 8 padding + 24 (MAC without colons) + 8 padding
            // = 60, placing the fields at offsets 64 and 88 when the code has 8 characters.
            datos = HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15));
            datos += codificar(_codigolicencia, clave);
            datos = datos + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15));
            datos += codificar(_licenciaMAC.Replace(":", ""), clave);
            datos = datos + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15));

            // tercera linea: checksum de control
            string control = "";
            int suma = 0;
            string todo = fechas + datos;
            // Same checksum that Leer_Licencia verifies, over the 120 characters of both lines.
            for (int i = 0; i < todo.Length; i++)
            {
                suma = suma + char.Parse(todo.Substring(i, 1)) - 48;
            }
            control = HexStr(aleatorio.Next(0, 15)) + HexStr(aleatorio.Next(0, 15));
            dato = codificar(suma.ToString(), clave);
            // Stores the encoded sum's length as the hex code of its digit character, e.g. 8
            // becomes '8' = 56 = "38"; char.Parse needs a single-character string here.
            control += HexStr((int)char.Parse(dato.Length.ToString()));
            control += dato;
            dato = "";
            // Random digits fill the third line to 60 characters, so the three lines total 180
            // characters once newlines are dropped.
            for (int i = 1; i <= 60 - control.Length; i++)
            {
                dato += HexStr(aleatorio.Next(0, 15));
            }
            control += dato;

            TextWriter escritor = new StreamWriter(_archivolicencia, true);
            escritor.WriteLine(fechas);
            escritor.WriteLine(datos);
            escritor.WriteLine(control);
            escritor.Close();
        }

        /// <summary>
        /// Checks the newer INI format. Control/Clave must hold 276 hex characters, which decode
        /// with seed 170 to 138 characters: a 92-character encoded copy followed by the
        /// 46-character plain record. The record is accepted only if the copy decodes back to it.
        /// </summary>
        public void Leer_Licencia_Nueva(Session session) {

            string servidor = "";
            string mac_host = "";
            bool autorizado = false;

            if (File.Exists(_archivolicencia))
            {
                // Host a comprobar
                if (session != null)
                {
                    // Lista de host conectados
                    List<XenRef<Host>> hostrecords = Host.get_all(session);
                    foreach (XenRef<Host> hostref in hostrecords)
                    {
                        Host hstcmp = Host.get_record(session, hostref);
                        string vers = "";
                        bool encontrado = hstcmp.software_version.TryGetValue("product_version", out vers);
                        List<XenRef<PIF>> pifrecords = hstcmp.PIFs;
                        foreach (XenRef<PIF> pifrf in pifrecords)
                        {
                            PIF pf = PIF.get_record(session, pifrf);
                            // Comprobamos la Mac del host
                            if (IP_Host == pf.IP)
                            {
                                servidor = hstcmp.hostname;
                                mac_host = pf.MAC;
                                _versionxenserver = int.Parse(vers.Replace(".", ""));
                            }
                        }
                    }

                    if (mac_host != null)
                    {
                        string clave = "";
                        clsIniFile ini_File = new clsIniFile();
                        clave = ini_File.ReadValue("Control", "Clave", _archivolicencia, "");

                        string codificado = "";
                        string uncodifica = "";

                        // Any other length skips every check and leaves _error unset and the
                        // license unlicensed.
                        if (clave.Length==276)
                        {
                            uncodifica = decodificar(clave, 170);
                            codificado = uncodifica.Substring(0, 92);
                            clave = uncodifica.Substring(92);

                            if (clave.Length == 46 && codificado.Length == 92)
                            {
                                // comprobación correcta
                                if (clave == decodificar(codificado, 170))
                                {
                                    // A parse failure below, such as a non-numeric count or an
                                    // invalid date, is reported as error 02.
                                    try
                                    {
                                        // Record layout: code 0-7, MAC 8-19, VM count 20-21, end
                                        // date 22-29, last run 30-37, activation 38-45; dates are
                                        // ddMMyyyy, as Escribir_Licencia_Nueva writes them.
                                        _codigolicencia = clave.Substring(0, 8);
                                        _vmlicenciadas = int.Parse(clave.Substring(20, 2));
                                        _finalizacion = new DateTime((int)Convert.ToInt16(clave.Substring(26, 4)), (int)Convert.ToInt16(clave.Substring(24, 2)), (int)Convert.ToInt16(clave.Substring(22, 2)));
                                        _activacion = new DateTime((int)Convert.ToInt16(clave.Substring(42, 4)), (int)Convert.ToInt16(clave.Substring(40, 2)), (int)Convert.ToInt16(clave.Substring(38, 2)));

                                        codificado = clave.Substring(30, 8);
                                        _ultimaejecucion = new DateTime((int)Convert.ToInt16(codificado.Substring(4, 4)), (int)Convert.ToInt16(codificado.Substring(2, 2)), (int)Convert.ToInt16(codificado.Substring(0, 2)));

                                        codificado = clave.Substring(8, 12);
                                        _licenciaMAC = codificado.Substring(0, 2) + ":" + codificado.Substring(2, 2) + ":" + codificado.Substring(4, 2) + ":" + codificado.Substring(6, 2) + ":" + codificado.Substring(8, 2) + ":" + codificado.Substring(10, 2);

                                        if (mac_host.ToUpper() == _licenciaMAC.ToUpper())
                                        {
                                            // comprobación de fecha ultima ejecucion (fecha hacia atras)
                                            if ((DateTime.Now - _ultimaejecucion.Date).Days < 0)
                                            {
                                                _error = "02";
                                            }
                                            else
                                            {

                                                // comprobación fecha final de licencia
                                                if ((_finalizacion.Date - DateTime.Now).Days < 0)
                                                {
                                                    autorizado = true;
                                                    _error = "05";
                                                }
                                                else
                                                {
                                                    // comprobación fecha instalacion
                                                    if ((DateTime.Now - _activacion.Date).Days > 30)
                                                    {
                                                        _error = "06";
                                                    }
                                                    else
                                                    {
                                                        // Licenciado se cumplen todos los requisitos
                                                        _version = "93";
                                                        _licenciado = true;
                                                        autorizado = false;

                                                        // marcar maquinas licenciadas
                                                        VM_Licencia_Nueva(session);

                                                        // fecha cerca del vencimiento
                                                        if ((DateTime.Now - _activacion.Date).Days > 22 || (_finalizacion.Date - DateTime.Now).Days <= 5)
                                                        {
                                                            // a estas alturas puede estar expirando licencia por avisar al proveedor de la caducidad
                                                            string psspathS = AppDomain.CurrentDomain.BaseDirectory + "XenBackup.exe";
                                                            Program.Execute(psspathS, "/sync", false);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            _error = "04";
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        _error = "02";
                                    }
                                }
                                else
                                {
                                    _error = "02";
                                }
                            }
                        }
                    }
                }
            }


            // si ha cambiado el día, actualizar ultimaejecución
            if ((DateTime.Now - _ultimaejecucion.Date).Days > 0)
            {
                _ultimaejecucion = System.DateTime.Now;
                Escribir_Licencia_Nueva();
            }
        }
        /// <summary>
        /// Rebuilds the 46-character record and prepends its seed-170 encoding (92 characters). It
        /// then encodes all 138 characters again, giving the 276 that Leer_Licencia_Nueva expects.
        /// The last run is also stored as plain text under Ejecucion.
        /// </summary>
        public void Escribir_Licencia_Nueva() {
            // clase para control de fichero .ini
            clsIniFile ini_File = new clsIniFile();
            ini_File.WriteValue("Control", "Ejecucion", _ultimaejecucion.ToString("dd/MM/yyyy"), _archivolicencia);

            // actualizar la clave con la nueva fecha de ejecución
            string clave = "";
            clave += _codigolicencia;
            // Colons and hyphens are stripped so the MAC fills the 12 characters the reader
            // expects at offset 8.
            clave += _licenciaMAC.Replace(":", "").Replace("-", "");
            clave += _vmlicenciadas.ToString("00");
            clave += _finalizacion.ToString("ddMMyyyy");
            clave += _ultimaejecucion.ToString("ddMMyyyy");
            clave += _activacion.ToString("ddMMyyyy");

            // generar clave de control
            string controlkey = codificar(clave, 170);
            clave = controlkey + clave;
            clave = codificar(clave, 170);
            ini_File.WriteValue("Control", "Clave", clave, _archivolicencia);
		}
        
        /// <summary>
        /// Rebuilds the slot arrays. It lists the VMs tagged "XBLic &lt;code&gt;" through XECom
        /// with the host credentials, and keeps each one only if it also carries the tag derived
        /// from its own UUID.
        /// </summary>
        public void VM_Licencia_Nueva(Session session) {
            XECom comando;
            string cmdparam;

            // limpieza matriz de maquinas
            for (int i = 0; i < 99; i++) {
                vmuuid[i] = "";
                vmname[i] = "";
                vmlicensed[i] = false;
            }

            comando = new XECom();
            comando.Initialize(IP_Host, User_Host, Password_Host);
            cmdparam = "vm-list tags:contains=\"XBLic " + _codigolicencia + "\"";
            comando.Execute(cmdparam, true);

            if (comando.Result != "") {
                int posicion = 0;
                int VM_Servidor = 0;

                do {
                    // The marker is 23 characters long, so the 36-character UUID starts right
                    // after it; the next search begins 59 characters on, past marker and UUID.
                    posicion = comando.Result.IndexOf("uuid ( RO)           : ", posicion);
                    if (posicion > -1) {
                        vmuuid[VM_Servidor] = comando.Result.Substring(posicion + 23, 36);

                        XenRef<VM> param_xenref = ExistVM(session, vmuuid[VM_Servidor]);
                        if (param_xenref != null) {
                            VM param_str = VM.get_record(session, param_xenref);
                            vmname[VM_Servidor] = param_str.name_label;

                            // Expected tag: the last 12 UUID characters encoded with seed 110 +
                            // activation day, giving 24 hex characters; activation on day 7 gives
                            // seed 117.
                            int x = 110 + _activacion.Date.Day;
                            string y = codificar(vmuuid[VM_Servidor].Substring(24), x);
                            vmlicensed[VM_Servidor] = param_str.tags.Contains(y);

                            // An unlicensed VM loses its code tag and every 24-character tag. Its
                            // slot is not advanced, so the next VM overwrites it and the licensed
                            // VMs stay packed at the front.
                            if (!vmlicensed[VM_Servidor]) {
                                // elimina las etiquetas de licencia no válidas
                                for (int i = 0; i < param_str.tags.Count(); i++) {
                                    var taga = param_str.tags[i].ToString();
                                    if (taga == "XBLic " + _codigolicencia || taga.Length == 24) {
                                        cmdparam = "vm-param-remove uuid=" + vmuuid[VM_Servidor] + " param-name=tags param-key=\"" + taga + "\"";
                                        comando.Execute(cmdparam, true);
                                    }
                                }
                            } else {
                                VM_Servidor++;
                            }
                        }

                        posicion += 59;
                    }
                } while (posicion > -1);

                // Si hubiera más maquinas con licencia de la del servidor se anulan todas
                if (VM_Servidor > _vmlicenciadas) {
                    for (int i = 0; i < 99; i++) {
                        vmuuid[i] = "";
                        vmname[i] = "";
                        vmlicensed[i] = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// True only when the UUID sits in one of the first _vmlicenciadas slots with its flag set;
        /// cleared slots hold an empty UUID with the flag false.
        /// </summary>
        public bool vm_licensed(string vuuidV) {
            bool res = false;
            for (int v = 0; v < _vmlicenciadas; v++) {
                if (vmuuid[v] == vuuidV) {
                    if (vmlicensed[v]) res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Chained XOR cipher with the seed as byte 0. Each character is XORed with the previous
        /// output byte plus a counter that runs 1 to 255 and wraps to 0, taking off 255 when the
        /// sum passes 255. The output is two uppercase hex digits per character, with the "0x"
        /// prefix and the seed byte removed. Example: "A" (65) with seed 170 gives 171, and 65 XOR
        /// 171 = 234, i.e. "EA".
        /// </summary>
        public static string codificar(string entrada, int codigo) {
            byte[] salida = new byte[entrada.Length + 1];
            int intercambio = 0;
            int variacion = 0;

            // The cast keeps only the low 8 bits of the seed.
            salida[0] = (byte)codigo;

            for (int i = 1; i <= entrada.Length; i++) {
                if (intercambio == 255) {
                    intercambio = 0;
                } else {
                    intercambio += 1;
                }

                salida[i] = (byte)char.Parse(entrada.Substring(i - 1, 1));

                if ((salida[i - 1] + intercambio) > 255) {
                    variacion = salida[i - 1] + intercambio - 255;
                } else {
                    variacion = salida[i - 1] + intercambio;
                }

                salida[i] = (byte)(salida[i] ^ variacion);
            }

            return HexStr(salida).Substring(4);
        }

        /// <summary>
        /// Inverse of codificar: it parses hex pairs, shifts the bytes up one place to put the seed
        /// first, and XORs each byte with the previous encrypted byte plus the same counter.
        /// Because each key byte comes from ciphertext, a wrong seed changes only the first decoded
        /// character.
        /// </summary>
        public static string decodificar(string entrada, byte codigo) 
        {
            string salida = "";
            byte[] a1 = Enumerable.Range(0, entrada.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(entrada.Substring(x, 2), 16)).ToArray();

            int intercambio = 0;
            int variacion = 0;
            byte cod = 0;

            // redimensionar en uno la matriz
            Array.Resize(ref a1, a1.Length + 1);

            for (int i = a1.Length - 1; i > 0; i--)
            {
                a1[i] = a1[i - 1];
            }

            a1[0] = codigo;

            for (int i = 1; i <= entrada.Length / 2; i++)
            {
                if (intercambio == 255)
                {
                    intercambio = 0;
                }
                else
                {
                    intercambio += 1;
                }

                if ((a1[i - 1] + intercambio) > 255)
                {
                    variacion = (byte)(a1[i - 1] + intercambio - 255);
                }
                else
                {
                    variacion = (byte)(a1[i - 1] + intercambio);
                }

                cod = (byte)(a1[i] ^ variacion);

                salida += ((char)(cod)).ToString();
            }
            return salida;
        }

        /// <summary>
        /// Returns true when the file is absent afterwards, and false if it still exists or the
        /// delete throws.
        /// </summary>
        private bool DeleteFile(string filePath) {
            try {
                if (File.Exists(filePath)) {
                    File.Delete(filePath);
                }

                if (File.Exists(filePath)) {
                    return false;
                }

                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Uppercase hex without padding, so each padding value from 0 to 14 is a single digit.
        /// </summary>
        private static string HexStr(int p) {
            return p.ToString("X");
        }
        /// <summary>
        /// Writes "0x" followed by two uppercase hex digits per byte; adding 0x37 maps 10 to 15
        /// onto 'A' to 'F'.
        /// </summary>
        private static string HexStr(byte[] p) {
            char[] hex = new char[(p.Length * 2) + 2];
            hex[0] = '0';
            hex[1] = 'x';

            for (int i = 0, index = 2; i < p.Length; i++, index += 2) {
                byte b = ((byte)(p[i] >> 4));
                hex[index] = (char)(b > 9 ? b + 0x37 : b + 0x30);
                b = ((byte)(p[i] & 0xF));
                hex[index + 1] = (char)(b > 9 ? b + 0x37 : b + 0x30);
            }
            return new string(hex);
        }

        /// <summary>
        /// Reads CurrentVersion and removes the dot, so "6.1" gives 61. When it is "6.3" and
        /// ProductName contains "10" or "2016", the value is treated as "10.0", giving 100.
        /// </summary>
        private static int WindowsVersion()
        {
            string Win = "";
            Win = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentVersion", "").ToString();
            
            if (Win != null)
            {
                if (Win == "6.3")
                {
                    string Prod = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", "").ToString();
                    if (Prod != "")
                    {
                        if (Prod.Contains("10"))
                            Win = "10.0";
                        else if (Prod.Contains("2016"))
                            Win = "10.0";

                    }
                }

                return int.Parse(Win.Replace(".", ""));
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns the VM reference for the UUID, or null when the UUID is empty or the lookup
        /// throws.
        /// </summary>
        private XenRef<VM> ExistVM(Session session, string uuid) {
            XenRef<VM> vmuuid = null;

            if (uuid != "") {
                try {
                    vmuuid = VM.get_by_uuid(session, uuid);
                }
                catch {
                    vmuuid = null;
                }
            }

            return vmuuid;
        }
    }
}
