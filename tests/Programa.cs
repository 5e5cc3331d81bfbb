using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XenBackup.Tests
{
    /// <summary>A Xen Backup program folder of the test's own (a copy of bin/XenBackup) and a XenServer stand-in.</summary>
    public sealed class Programa : IDisposable
    {
        public static readonly string Repo = FindRepo();
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "xbtest-" + Guid.NewGuid().ToString("N"));
        public readonly string Estado;
        private Process _servidor;
        private readonly string _netns;

        public Programa(string direccion = "127.0.0.1", string netns = null)
        {
            _netns = netns;
            Copy(Path.Combine(Repo, "bin", "XenBackup"), Dir);
            Copy(Path.Combine(Repo, "stubs", "programa"), Dir);
            Estado = Path.Combine(Dir, "xenserver.json");
            Configurar(direccion);
            string args = "--address " + direccion + " --state " + Estado + (netns == null ? "" : " --netns " + netns);
            _servidor = Start("bash", Path.Combine(Repo, "stubs", "xenserver", "start.sh") + " " + args, null);
            string linea = _servidor.StandardOutput.ReadLine();
            if (linea == null || !linea.StartsWith("XenServer stand-in"))
                throw new InvalidOperationException("the stand-in did not start: " + _servidor.StandardError.ReadToEnd());
        }

        private static string FindRepo()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Directory.Build.props")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        private static void Copy(string from, string to)
        {
            foreach (string d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(d.Replace(from, to));
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(f, f.Replace(from, to), true);
            Process.Start("chmod", "+x \"" + Path.Combine(to, "xe.exe") + "\"")?.WaitForExit();
        }

        /// <summary>Configuracion.cfg as the Xen Backup GUI writes it, for this server and password.</summary>
        public void Configurar(string servidor, string password = "xenserver")
        {
            Func<string, string, string> linea = (etiqueta, valor) => ExecXB.proteccionXB.codificar(etiqueta.PadRight(24) + valor, 170);
            File.WriteAllLines(Path.Combine(Dir, "Configuracion.cfg"), new[] { linea("Servidor:", servidor), linea("Usuario:", "root"),
                linea("Password:", ExecXB.proteccionXB.codificar(password, 170)), linea("Idioma:", "ESP.lng") });
        }

        public string Archivo(string nombre)
        {
            return File.ReadAllText(Path.Combine(Dir, nombre));
        }

        public JObject Xen()
        {
            return (JObject)JObject.Parse(File.ReadAllText(Estado))["objects"];
        }

        public JObject VM(string nombre)
        {
            foreach (JProperty vm in Xen()["VM"])
                if ((string)vm.Value["name_label"] == nombre)
                    return (JObject)vm.Value;
            return null;
        }

        private Process Start(string file, string args, string env)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Dir,
                StandardOutputEncoding = Encoding.UTF8
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["XENSERVER_REBOOT_SECONDS"] = "12";
            if (env != null)
                info.EnvironmentVariables["XB_TASKSCHEDULER"] = env;
            return Process.Start(info);
        }

        /// <summary>Runs a program of the folder under Mono, as a user does; what it printed.</summary>
        public string Run(string programa, string args, string taskScheduler = null, bool ventana = false)
        {
            string exe = "\"" + Path.Combine(Dir, programa) + "\" " + args;
            Process p = ventana ? Start("xvfb-run", "-a mono " + exe, taskScheduler) : Start("mono", exe, taskScheduler);
            System.Threading.Tasks.Task<string> error = p.StandardError.ReadToEndAsync();
            string salida = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(240000), programa + " did not end");
            ExitCode = p.ExitCode;
            return salida + error.Result;
        }

        public int ExitCode;

        public bool ServidorApagado()
        {
            return _servidor.WaitForExit(10000);
        }

        public void Dispose()
        {
            if (_servidor != null && !_servidor.HasExited)
            {
                _servidor.Kill();
                _servidor.WaitForExit();
            }
            if (_netns != null)
                Process.Start("bash", "-c \"ip netns del " + _netns + "; ip link del " + _netns + "-h\"").WaitForExit();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>A one-message SMTP server on loopback: what the notification mail carries.</summary>
    public sealed class Smtp : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(System.Net.IPAddress.Loopback, 2525);
        private readonly Thread _hilo;
        public string Mensaje = "";

        public Smtp()
        {
            _listener.Start();
            _hilo = new Thread(Servir) { IsBackground = true };
            _hilo.Start();
        }

        private void Servir()
        {
            try
            {
                using (TcpClient cliente = _listener.AcceptTcpClient())
                using (NetworkStream red = cliente.GetStream())
                using (StreamReader lector = new StreamReader(red))
                using (StreamWriter escritor = new StreamWriter(red) { AutoFlush = true, NewLine = "\r\n" })
                {
                    escritor.WriteLine("220 localhost");
                    string linea;
                    bool datos = false;
                    while ((linea = lector.ReadLine()) != null)
                    {
                        if (datos)
                        {
                            if (linea == ".") { datos = false; escritor.WriteLine("250 OK"); }
                            else Mensaje += linea + "\n";
                        }
                        else if (linea.StartsWith("EHLO") || linea.StartsWith("HELO")) escritor.WriteLine("250 localhost");
                        else if (linea == "DATA") { datos = true; escritor.WriteLine("354 go on"); }
                        else if (linea == "QUIT") { escritor.WriteLine("221 bye"); break; }
                        else escritor.WriteLine("250 OK");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public string Recibido()
        {
            _hilo.Join(10000);
            return Mensaje;
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
