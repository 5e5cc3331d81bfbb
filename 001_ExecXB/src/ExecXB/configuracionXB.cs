using System;
using System.IO;
using System.Text;

namespace ExecXB
{
    // Configuración de Xen Backup (Configuracion.cfg en la carpeta del programa), que guarda Xen Backup
    // como Configuracion_SMTP.cfg: cada línea codificada, 24 caracteres de etiqueta y el valor.
    // Líneas: servidor, usuario, contraseña (codificada otra vez) e idioma.
    public class configuracionXB
    {
        protected bool _load;
        public bool Load { get { return _load; } set { } }
        public string Server { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Language { get; set; }

        public configuracionXB()
        {
            Server = "";
            User = "";
            Password = "";
            Language = "ESP.lng";
            string archivo = AppDomain.CurrentDomain.BaseDirectory + "Configuracion.cfg";
            try
            {
                string[] lineas = File.ReadAllLines(archivo, Encoding.Default);
                Server = Valor(lineas, 0);
                User = Valor(lineas, 1);
                Password = proteccionXB.decodificar(Valor(lineas, 2), 170);
                if (Valor(lineas, 3) != "")
                    Language = Valor(lineas, 3);
                _load = Server != "";
            }
            catch (Exception)
            {
                _load = false;
            }
        }

        private static string Valor(string[] lineas, int numero)
        {
            if (numero >= lineas.Length)
                return "";
            string linea = proteccionXB.decodificar(lineas[numero], 170);
            return linea.Length > 23 ? linea.Substring(24) : "";
        }
    }
}
