using System;
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace XBCommandLib
{
    // Ejecuta comandos de xe, la línea de comandos de XenServer (xe.exe en la carpeta del programa).
    public class XECom
    {
        private string _server = "";
        private string _user = "";
        private string _password = "";
        private volatile bool _end;

        public bool End { get { return _end; } }
        public string Result { get; private set; }
        public string LastError { get; private set; }

        public XECom()
        {
            Result = "";
            LastError = "";
        }

        public void Initialize(string server, string user, string password)
        {
            _server = server;
            _user = user;
            _password = password;
        }

        // Ejecuta xe -s servidor -u usuario -pw contraseña comando; con espera, hasta que termine.
        public void Execute(string command, bool wait)
        {
            _end = false;
            Result = "";
            LastError = "";
            Process xe = new Process();
            xe.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "xe.exe";
            xe.StartInfo.Arguments = "-s " + _server + " -u " + _user + " -pw " + _password + " " + command;
            xe.StartInfo.UseShellExecute = false;
            xe.StartInfo.CreateNoWindow = true;
            xe.StartInfo.RedirectStandardOutput = true;
            xe.StartInfo.RedirectStandardError = true;
            try
            {
                xe.Start();
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                _end = true;
                return;
            }
            System.Threading.Tasks.Task<string> salida = xe.StandardOutput.ReadToEndAsync();
            System.Threading.Tasks.Task<string> error = xe.StandardError.ReadToEndAsync();
            System.Threading.Tasks.Task fin = System.Threading.Tasks.Task.WhenAll(salida, error).ContinueWith(t =>
            {
                xe.WaitForExit();
                Result = (salida.Result + error.Result).Trim();
                LastError = error.Result.Trim();
                xe.Dispose();
                _end = true;
            });
            if (wait)
                fin.Wait();
        }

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
            }
            finally
            {
                if (pinger != null)
                    pinger.Dispose();
            }
            return pingable;
        }
    }
}
