using System;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using XenAPI;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading;

namespace ShutdownXB
{
    #region CLASE EstadosVM
    /// <summary>
    /// Clase que recoge los estados de los recursos Xen
    /// </summary>
    public class EstadosVM
    {
        #region VARIABLES PRIVADAS
        private int _numerovms = 0;
        private int _numerohost = 0;
        String[] vmuuid = new String[1000];
        String[] vmname = new String[1000];
        XenRef<VM>[] vmref = new XenRef<VM>[1000];
        vm_power_state[] vmpowerstate = new vm_power_state[1000];
        String _hostuuid;
        #endregion
        #region PROPIEDADES PÚBLICAS
        /// <summary>
        /// Número de máquinas virtuales que se ha cargado
        /// </summary>
        public int NumeroVMs
        {
            get { return _numerovms; }
            set { }
        }
        /// <summary>
        /// Número de Hosts
        /// </summary>
        public int NumeroHosts
        {
            get { return (_numerohost); }
            set { }
        }
        /// <summary>
        /// UUID del Host
        /// </summary>
        public string Hostuuid
        {
            get { return _hostuuid; }
            set { }
        }
        #endregion
        #region BÁSICO
        /// <summary>
        /// Constructor básico
        /// </summary>
        public EstadosVM()
        {
            Clear();
        }
        /// <summary>
        /// Limpiamos los valores de la clase
        /// </summary>
        public void Clear()
        {
            _numerohost = 0;
            _hostuuid = "";
            _numerovms = 0;
            for (int i = 0; i < 1000; i++)
            {
                vmuuid[i] = null;
                vmname[i] = null;
                vmref[i] = null;
                vmpowerstate[i] = vm_power_state.unknown;
            }
        }
        #endregion
        #region CARGAR - GUARDAR
        /// <summary>
        /// Cargar la lista de máquinas virtuales y el estado en el que se encuentran en el momento.
        /// </summary>
        /// <param name="session"></param>
        public void Load(Session session)
        {
            Clear();
            List<XenRef<VM>> allVMs = VM.get_all(session);
            List<XenRef<Host>> listHosts;
            VM xvm;
            foreach (XenRef<VM> vmref in allVMs)
            {
                xvm = VM.get_record(session, vmref);
                if (xvm.is_a_real_vm())
                {
                    if (xvm.IsRunning())
                    {
                        vmuuid[_numerovms] = xvm.uuid;
                        vmname[_numerovms] = xvm.name_label;
                        this.vmref[_numerovms] = vmref;
                        vmpowerstate[_numerovms] = xvm.power_state;
                        _numerovms++;
                    }
                }
            }
            listHosts = XenAPI.Host.get_all(session);
            if (listHosts.Count > 1)
            {
                _numerohost = listHosts.Count;
                _hostuuid = "";
            }
            else
            {
                _numerohost = 1;
                foreach (XenRef<XenAPI.Host> xrefhost in listHosts)
                {
                    XenAPI.Host hostx = XenAPI.Host.get_record(session, xrefhost);
                    _hostuuid = hostx.uuid;
                }

            }
        }

        #endregion
        #region PÚBLICAS
        /// <summary>
        /// Devuelve el uuid de la máquina virtual a partir del número pasado
        /// </summary>
        /// <param name="nvm"></param>
        /// <returns></returns>
        public string get_vmuuid(int nvm)
        {
            String vuuid = "";
            if (nvm < 1000) { vuuid = vmuuid[nvm]; }
            return (vuuid);
        }
        /// <summary>
        /// Devuelve el nombre de la máquina virtual a partir del número pasado 
        /// </summary>
        /// <param name="nvm"></param>
        /// <returns></returns>
        public string get_vmname(int nvm)
        {
            String vname = "";
            if (nvm < 1000) { vname = vmname[nvm]; }
            return (vname);
        }
        /// <summary>
        /// Devuelve la referencia a la máquina virtual a partir del número pasado
        /// </summary>
        /// <param name="nvm"></param>
        /// <returns></returns>
        public XenRef<VM> get_vmref(int nvm)
        {
            XenRef<VM> vref = null;
            if (nvm < 1000) { vref = vmref[nvm]; }
            return (vref);
        }
        /// <summary>
        /// Devuelve el estado de funcionamiento de la máquina virtual a partir del número pasado
        /// </summary>
        /// <param name="nvm"></param>
        /// <returns></returns>
        public vm_power_state get_vmpowerstate(int nvm)
        {
            vm_power_state powerstate = vm_power_state.unknown;
            if (nvm < 1000) { powerstate = vmpowerstate[nvm]; }
            return (powerstate);
        }
        #endregion
    }
    #endregion
    #region CLASE NETWORK
    /// <summary>
    /// Clase con algunos métodos para obtener la dirección MAC del Xen, consultar su estado con ping
    /// </summary>
    public static class Network
    {
        /// <summary>
        /// Devuelve la MAC de la dirección pasada
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public static string GetMac(IPAddress adr)
        {
            int ip = BitConverter.ToInt32(adr.GetAddressBytes(), 0);
            byte[] macAddr = new byte[6];
            int macAddrLen = macAddr.Length;
            SendARP(ip, 0, macAddr, ref macAddrLen);
            return BitConverter.ToString(macAddr, 0, 6);
        }
        /// <summary>
        /// Devuelve la MAC de la dirección pasada
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public static string GetMac(string adr)
        {
            return (GetMac(System.Net.IPAddress.Parse(adr)));
        }
        /// <summary>
        /// Devuelve nuestro IPs
        /// </summary>
        /// <returns></returns>
        public static string[] GetMyIP()
        {
            IPAddress[] ips = Dns.GetHostAddresses(Environment.MachineName);

            return ips.Select(x => x.ToString()).ToArray();
        }
        /// <summary>
        /// Devolver nuestras MACs
        /// </summary>
        /// <returns></returns>
        public static string[] GetMyMac()
        {
            IPAddress[] ips = Dns.GetHostAddresses(Environment.MachineName);

            return ips.Select(x => GetMac(x)).ToArray();
        }
        /// <summary>
        /// Realizar un ping a la dirección pasada
        /// </summary>
        /// <param name="nameOrAddress"></param>
        /// <returns></returns>
        public static bool PingHost(string nameOrAddress)
        {
            bool pingable = false;
            Ping pinger = null;

            try
            {
                pinger = new Ping();
                PingReply reply = pinger.Send(nameOrAddress);
                pingable = reply.Status == IPStatus.Success;
            }
            catch (PingException)
            {
                // Discard PingExceptions and return false;
            }
            finally
            {
                if (pinger != null)
                {
                    pinger.Dispose();
                }
            }

            return pingable;
        }
        /// <summary>
        /// Función iphlpapi con la que obtenemos la MAC
        /// </summary>
        /// <param name="DestIP"></param>
        /// <param name="SrcIP"></param>
        /// <param name="pMacAddr"></param>
        /// <param name="PhyAddrLen"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int SendARP(int DestIP, int SrcIP, [System.Runtime.InteropServices.Out] byte[] pMacAddr, ref int PhyAddrLen);
    }
    #endregion

    #region CLASE PRINCIPAL
    public class ShutdownXB
    {
        /// <summary>
        /// ShutdownXB
        /// Cada vez que finaliza Xen debe pasar por:
        /// INICIO
        ///    Comprobar el estado de las máquinas virtuales
        ///    Apagarlas
        ///    Apagar servidor Xen
        ///    Encender servidor Xen
        ///    Arrancar las máquinas virtuales
        /// FINAL
        /// El usuario debe tener privilegios de administración en el servidor Xen. Lo pasamos por la línea de comandos
        /// </summary>
        /// <param name="args"></param>
        public static void Main(string[] args)
        {
            DateTime tinicial = DateTime.Now;
            String opcion = "";

            configuracionShutdownXB cShutdown = new configuracionShutdownXB();

            //Recibir los parámetros de la línea de comandos
            for (int i = 0; i < args.Length; i++)
            {
                String arg = args[i];
                try
                {
                    if (arg.Equals("-s"))           //Servidor
                    {
                        cShutdown.Server = args[++i];
                    }
                    else if (arg.Equals("-u"))      //Usuario
                    {
                        cShutdown.User = args[++i];
                    }
                    else if (arg.Equals("-pw"))     //Password
                    {
                        cShutdown.Password = args[++i];
                    }
                    else if (arg.Equals("-t"))      //Tiempo o Hora
                    {
                        int tiempo;
                        if (int.TryParse(args[++i], out tiempo))
                        {
                            cShutdown.Minutes = tiempo;
                            if (cShutdown.Minutes < -2) cShutdown.Minutes = -2;
                        }
                        else cShutdown.Minutes = ConvHora(args[i]);
                    }
                    else
                    {
                        opcion = arg;
                    }
                }
                catch
                {
                    Error("Error al pasar los argumentos de la línea de comandos.");
                    Usage();
                    Environment.Exit(1);
                }
            }
            if (cShutdown.Minutes == -2)
            {
                Error("Error al pasar los argumentos de la línea de comandos.");
                Usage();
                Environment.Exit(1);
            }
            // Comprobar si se ha pasado la información del Xen
            if ((cShutdown.Server.Equals("") || cShutdown.User.Equals("")) || cShutdown.Password.Equals(""))
            {
                if (opcion.Equals("help"))
                {
                    Help();
                    Environment.Exit(1);
                }
                else
                {
                    Error("No se ha especificado ningún servidor Xen.");
                    Usage();
                    Environment.Exit(1);
                }
            }
            // Comprobar si se han pasado los parámetros correctos de la IP y puerto
            if (!Network.PingHost(cShutdown.Server))
            {
                Error("Conexión con el servidor $Value1 rechazada.".Replace("$Value1", cShutdown.Server));
                Environment.Exit(1);
            }
            // Obtener la MAC del Host a iniciar en caso de tener que lanzar el mensaje WakeOnLan
            cShutdown.MACServer = Network.GetMac(cShutdown.Server);
            if (cShutdown.MACServer == null)
            {
                Error("El proceso de apagado se ha cancelado por no poder encender posteriormente" +
                        " el servidor.");
                Environment.Exit(1);
            }
            // Conectar con el servidor Xen para apagar las máquinas virtuales y posteriormente el servidor

            // Aceptar solo un certificado de Xen válido
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Iniciamos conexión con Xen
            XenAPI.Session session = new Session(cShutdown.Server, 443);
            try
            {
                session.login_with_password(cShutdown.User, cShutdown.Password, "", "Xen Backup");
            }
            catch
            {
                Error("Conexión con el servidor $Value1 rechazada.".Replace("$Value1", cShutdown.Server));
                Environment.Exit(1);
            }
            // Si informamos sesión es porque hemos podido conectar correctamente con el servidor
            if (session == null)
            {
                Error("Conexión con el servidor $Value1 rechazada.".Replace("$Value1", cShutdown.Server));
                Environment.Exit(1);
            }
            Log("Conexión correcta con el servidor: $Value1".Replace("$Value1", cShutdown.Server));
            // Debemos comprobar que el Xen no está en un entorno de grupo
            // Cargar los nombres y estados de las máquinas virtuales
            EstadosVM EstVM = new EstadosVM();
            EstVM.Load(session);
            if (EstVM.NumeroHosts > 1)
            {
                Error("ShutdownXB solo funciona con host independientes.");
                Environment.Exit(1);
            }
            // Apagar las máquinas virtuales
            if (EstVM.NumeroVMs > 0)
            {
                for (int i = 0; i < EstVM.NumeroVMs; i++)
                {
                    Log("Apagando máquina virtual: $Value1".Replace("$Value1", EstVM.get_vmname(i)));
                    try
                    {
                        VM.shutdown(session, EstVM.get_vmref(i));
                    }
                    catch
                    {
                        // Si ha dado error probaremos por comandos
                        VM vmActual = XenAPI.VM.get_record(session, EstVM.get_vmref(i));
                        ShutdownVM(vmActual.uuid, cShutdown, false);
                    }
                    VM vm = XenAPI.VM.get_record(session, EstVM.get_vmref(i));
                    if (vm.IsRunning())
                    {
                        Log("La máquina virtual no se ha podido parar.");
                        // Ha fallado. Intentaremos forzar el apagado de la máquina virtual
                        Log("Forzando el apagado de la máquina virtual.");
                        try
                        {
                            VM.hard_shutdown(session, EstVM.get_vmref(i));
                        }
                        catch
                        {
                            VM vmActual = XenAPI.VM.get_record(session, EstVM.get_vmref(i));
                            ShutdownVM(vmActual.uuid, cShutdown, true);
                        }
                    }
                    else
                    {
                        Log("Máquina virtual apagada.");
                    }
                }
            }
            if (session != null)
            {
                session.logout();
                session = null;
            }
            XBCommandLib.XECom xecomm = new XBCommandLib.XECom();
            xecomm.Initialize(cShutdown.Server, cShutdown.User, cShutdown.Password);
            // En función de lo pasado por el usuario tendremos que encender el servidor de Xen o reiniciarlo.
            // Vamos a crear el comando que inicie el el servidor Xen dando también tiempo para que se apaguen
            // las máquinas virtuales.
            if (cShutdown.Minutes == -1)
            {
                Log("Apagando servidor de Xen: $Value1".Replace("$Value1", cShutdown.Server));
                String command = "host-disable host=$Value1";
                command = command.Replace("$Value1", EstVM.Hostuuid);
                xecomm.Execute(command, true);
                command = "host-shutdown host=$Value1";
                command = command.Replace("$Value1", EstVM.Hostuuid);
                xecomm.Execute(command, true);
            }
            else
            {
                if (cShutdown.Minutes == 0)
                {
                    Log("Reiniciando servidor de Xen: $Value1".Replace("$Value1", cShutdown.Server));
                    String command = "host-disable host=$Value1";
                    command = command.Replace("$Value1", EstVM.Hostuuid);
                    xecomm.Execute(command, true);
                    command = "host-reboot host=$Value1";
                    command = command.Replace("$Value1", EstVM.Hostuuid);
                    xecomm.Execute(command, true);
                }
                else
                {
                    Log("Apagando servidor de Xen: $Value1".Replace("$Value1", cShutdown.Server));
                    String command = "host-disable host=$Value1";
                    command = command.Replace("$Value1", EstVM.Hostuuid);
                    xecomm.Execute(command, true);
                    command = "host-shutdown host=$Value1";
                    command = command.Replace("$Value1", EstVM.Hostuuid);
                    xecomm.Execute(command, true);
                    //Necesitamos 2 bucles:
                    //Uno para esperar que el hosts se pare, 
                    //Otro para esperar el tiempo pasado por el usuario.
                    // COMPROBAR QUE ESTÁ APAGADO
                    while (Network.PingHost(cShutdown.Server))
                    {
                        Thread.Sleep(5000);
                    }
                    long minutosEspera = cShutdown.Minutes - DifMinutos2Fechas(tinicial, DateTime.Now);
                    Log("Esperando para encender el servidor...");
                    if (minutosEspera > 0)
                    {
                        for (int i = 0; i < minutosEspera; i++)
                        {
                            long minutosRestantes = minutosEspera - i;
                            String mensaje = "Faltan $Value1 minutos para encender el servidor.   ";
                            if (minutosRestantes == 1) mensaje = "Falta $Value1 minuto para encender el servidor.   ";
                            Log(mensaje.Replace("$Value1", Convert.ToString(minutosRestantes)), false);
                            Thread.Sleep(60000);
                        }
                    }
                    Log("Iniciando el servidor.                                      ");
                    // ENVIAR MAGIC PACKET
                    WakeOnLan.Send(cShutdown.MACServer);
                }
                // ESPERAR POR CONFIRMACIÓN DE SERVIDOR XEN ENCENDIDO Y
                // ESPERAR A QUE REALMENTE SE PUEDAN CARGAR LAS VM
                while (Network.PingHost(cShutdown.Server))
                {
                    Thread.Sleep(5000);
                }
                while (!Network.PingHost(cShutdown.Server))
                {
                    Thread.Sleep(5000);
                }
                Thread.Sleep(30000);
                Log("Conectando con el servidor.");
                // Iniciamos conexión con Xen
                session = new Session(cShutdown.Server, 443);
                try
                {
                    session.login_with_password(cShutdown.User, cShutdown.Password, "", "Xen Backup");
                }
                catch
                {
                    session = null;
                }
                if (session != null)
                {
                    Log("Conexión correcta con el servidor: $Value1".Replace("$Value1", cShutdown.Server));
                    if (EstVM.NumeroVMs > 0)
                    {
                        for (int i = 0; i < EstVM.NumeroVMs; i++)
                        {
                            Log("Iniciando máquina virtual: $Value1".Replace("$Value1", EstVM.get_vmname(i)));
                            XenAPI.VM.start(session, EstVM.get_vmref(i), false, false);
                            VM vm = XenAPI.VM.get_record(session, EstVM.get_vmref(i));
                            if (vm.IsRunning())
                            {
                                Log("Máquina virtual iniciada.");
                            }
                            else
                            {
                                Log("La máquina virtual no se ha podido iniciar.");
                            }
                        }
                    }
                    Log("Finalizada la conexión con el servidor: $Value1".Replace("$Value1", cShutdown.Server));
                    session.logout();
                }
                else
                {
                    Log("No se ha podido conectar con el servidor: $Value1".Replace("$Value1", cShutdown.Server));
                }

            }
        }
        /// <summary>
        /// Mostrar mensajes de error
        /// </summary>
        /// <param name="x"></param>
        private static void Error(String x)
        {
            Console.WriteLine("Error: " + x);
        }
        /// <summary>
        /// Muestra mínima de uso de ShutdownXB
        /// </summary>
        private static void Usage()
        {
            Console.WriteLine("Ejecute:");
            Console.WriteLine("    shutdownXB -s <servidor> -u <usuario> -pw <contraseña> [-t <minutos>]");
            Console.WriteLine("Para obtener mas ayuda, ejecute shutdownXB help");
        }
        /// <summary>
        /// Mostrar la ayuda de shutdownXB
        /// </summary>
        private static void Help()
        {
            Console.WriteLine("Ayuda:");
            Console.WriteLine("    shutdownXB -s <servidor> -u <usuario> -pw <contraseña> [-t <minutos>]");
            Console.WriteLine("");
            Console.WriteLine("Parametros:");
            Console.WriteLine("    -s <servidor>    Indicar la IP del sevidor de Xen. Ejemplo: -s 192.168.1.10");
            Console.WriteLine("    -u <usuario>     Indicar un usuario con acceso al sevidor de Xen. Ejemplo: -u root");
            Console.WriteLine("    -pw <contraseña> Indicar la contraseña del usuario introducido.");
            Console.WriteLine("    -t <minutos>");
            Console.WriteLine("                     Omitir el valor es como introducir -t -1");	
            Console.WriteLine("         -t -1       Apaga el servidor de Xen.");
            Console.WriteLine("         -t 0        Reinicia el servidor de Xen dejando las máquinas virtuales en el ");
            Console.WriteLine("                     estado anterior.");
            Console.WriteLine("         -t X        Apaga el servidor de Xen y lo enciende pasados X minutos dejando las");
            Console.WriteLine("                     máquinas virtuales en el estado anterior.");
            Console.WriteLine("         -t hh:mm    Apaga el servidor de Xen y lo enciende cuando llega la hora indicada ");
            Console.WriteLine("                     hh:mm dejando las máquinas virtuales en el estado anterior.");
            Console.WriteLine("");
            Console.WriteLine("Ejemplos:");
            Console.WriteLine("");
            Console.WriteLine("    Para apagar todas las máquinas virtuales y posteriormente apagar el servidor de Xen:");
            Console.WriteLine("    shutdownXB -s 192.168.1.10 -u root -pw password");
            Console.WriteLine("    shutdownXB -s 192.168.1.10 -u root -pw password -t -1");
            Console.WriteLine("");
            Console.WriteLine("    Para realizar un reinicio de su entorno y dejar todas las máquinas virtuales en el ");
            Console.WriteLine("    mismo estado:");
            Console.WriteLine("    shutdownXB -s 192.168.1.10 -u root -pw password -t 0");
            Console.WriteLine("");
            Console.WriteLine("    Para mantener el servidor apagado durante X minutos o que se encienda llegada una hora ");
            Console.WriteLine("    hh:mm hh= hora 00 - 23 mm= minuto 00 - 59 ");
            Console.WriteLine("    shutdownXB -s 192.168.1.10 -u root -pw password -t 180");
            Console.WriteLine("         Apaga el servidor Xen y pasados 180 minutos lo enciende.");
            Console.WriteLine("    shutdownXB -s 192.168.1.10 -u root -pw password -t 22:05");
            Console.WriteLine("         Apaga el servidor Xen y cuando llegan las 22:05 lo enciende.");
            Console.WriteLine("");
        }
        /// <summary>
        /// Registrar eventos en la denominada consola
        /// </summary>
        /// <param name="texto"></param>
        private static void Log(String texto, bool saltolinea = true)
        {
            String tlog = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + texto;
            Console.WriteLine(tlog);
            if (saltolinea == false) Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop-1);
        }
        /// <summary>
        /// Calcular los minutos que han de pasar entre 2 horas
        /// </summary>
        /// <param name="vFechaini"></param>
        /// <param name="vFechafin"></param>
        /// <returns></returns>
        public static long DifMinutos2Fechas(DateTime vFechaini, DateTime vFechafin)
        {
            return ((long)(vFechafin - vFechaini).TotalMinutes);
        }
        /// <summary>
        /// Ejecutar una aplicación con sus argumentos
        /// </summary>
        /// <param name="aplicacion"></param>
        /// <param name="argumentos"></param>
        /// <param name="espera"></param>
        public static void Execute(String aplicacion, String argumentos="", bool espera=false)
        {
            Process lanza = new Process();
            lanza.EnableRaisingEvents = false;
            lanza.StartInfo.FileName = aplicacion;
            lanza.StartInfo.Arguments = argumentos;
            lanza.Start();
            if (espera)
            {
                lanza.WaitForExit();
            }
        }

        public static Int32 ConvHora(String entrada)
        {
            Int32 Retorno = -2;

            //Comprobar que contiene :
            if (entrada.Contains(":") == true)
            {
                Int32 dosPuntos = entrada.IndexOf(":");
                //Comprobar que tiene : en la posición 3 si hora < 9 o en la 4 si >=10
                if (dosPuntos == 2 || dosPuntos == 3)
                {
                    Int32 auxhora;
                    Int32 auxmin;
                    //Comprobar que es número
                    if (Int32.TryParse(entrada.Substring(0, dosPuntos - 1), out auxhora) && Int32.TryParse(entrada.Substring(dosPuntos + 1), out auxmin))
                    {
                        Int32 hora = 0;
                        Int32 min = 0;
                        hora = Int32.Parse(entrada.Substring(0, dosPuntos));
                        min = Int32.Parse(entrada.Substring(dosPuntos + 1));
                        DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hora, min, 0);
                        if ((DateTime.Now - dt).TotalMinutes >= 0)
                        {
                            dt = dt.AddDays(1);
                        }
                        Retorno = Convert.ToInt32((dt - DateTime.Now).TotalMinutes);
                    }
                }
            }
            return (Retorno);
        }
        /// <summary>
        /// Apagar la máquina virtual
        /// </summary>
        /// <param name="vmuuid"></param>
        public static void ShutdownVM(String vmuuid, configuracionShutdownXB cfgShutdown, bool force = false)
        {
            XBCommandLib.XECom xecomm = new XBCommandLib.XECom();
            xecomm.Initialize(cfgShutdown.Server, cfgShutdown.User, cfgShutdown.Password);
            String command = "vm-shutdown uuid=$Value1";
            if (force == true) command = command + " --force";
            command = command.Replace("$Value1", vmuuid);
            xecomm.Execute(command, true);
        }
    }
    #endregion
    #region CLASE WAKEONLAN
    /// <summary>
    /// Enciende el servidor XEN despues de un tiempo
    /// </summary>
    public class WakeOnLan
    {
        public static void Send(string macAddress)
        {
            macAddress = Regex.Replace(macAddress, "[-|:]", "");


            IPEndPoint ip = new IPEndPoint(IPAddress.Parse("255.255.255.255"), 9);
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            s.EnableBroadcast = true;
            int i = 0;
            byte[] packet = new byte[1024];

            for (int y = 0; y < 6; y++)
            {
                packet[i] = 0xFF;
                i++;
            }

            for (int y = 0; y < 16; y++)
            {
                for (int z = 0; z < macAddress.Length; z += 2)
                {
                    string octet = macAddress.Substring(z, 2);
                    packet[i] = byte.Parse(octet, System.Globalization.NumberStyles.HexNumber);
                    i++;
                }
            }

            s.SendTo(packet, ip);
            s.Close(10000);
        }
    }
    #endregion
}
