using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExecXB
{
    // Archivos INI como los guardan las llamadas de perfil de Windows: [Seccion] y Clave=Valor,
    // sin distinguir mayúsculas en secciones y claves.
    public class clsIniFile
    {
        // Como los archivos de perfil de Windows: sin marca de orden de bytes.
        private static readonly Encoding Codificacion = Encoding.Default is UTF8Encoding ? new UTF8Encoding(false) : Encoding.Default;

        public string ReadValue(string seccion, string clave, string archivo, string defecto)
        {
            try
            {
                if (!File.Exists(archivo))
                    return defecto;
                bool enSeccion = false;
                foreach (string linea in File.ReadAllLines(archivo, Encoding.Default))
                {
                    string texto = linea.Trim();
                    if (texto.StartsWith("["))
                        enSeccion = EsSeccion(texto, seccion);
                    else if (enSeccion && EsClave(texto, clave))
                        return texto.Substring(texto.IndexOf('=') + 1).Trim();
                }
            }
            catch (Exception)
            {
            }
            return defecto;
        }

        public bool WriteValue(string seccion, string clave, string valor, string archivo)
        {
            try
            {
                List<string> lineas = File.Exists(archivo) ? new List<string>(File.ReadAllLines(archivo, Encoding.Default)) : new List<string>();
                int inicio = lineas.FindIndex(l => EsSeccion(l.Trim(), seccion));
                if (inicio < 0)
                {
                    lineas.Add("[" + seccion + "]");
                    lineas.Add(clave + "=" + valor);
                }
                else
                {
                    int fin = lineas.FindIndex(inicio + 1, l => l.Trim().StartsWith("["));
                    if (fin < 0)
                        fin = lineas.Count;
                    int posicion = lineas.FindIndex(inicio + 1, fin - inicio - 1, l => EsClave(l.Trim(), clave));
                    if (posicion >= 0)
                        lineas[posicion] = clave + "=" + valor;
                    else
                    {
                        while (fin > inicio + 1 && lineas[fin - 1].Trim() == "")
                            fin--;
                        lineas.Insert(fin, clave + "=" + valor);
                    }
                }
                File.WriteAllLines(archivo, lineas, Codificacion);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool DeleteSection(string seccion, string archivo)
        {
            try
            {
                if (!File.Exists(archivo))
                    return true;
                List<string> lineas = new List<string>(File.ReadAllLines(archivo, Encoding.Default));
                int inicio = lineas.FindIndex(l => EsSeccion(l.Trim(), seccion));
                if (inicio >= 0)
                {
                    int fin = lineas.FindIndex(inicio + 1, l => l.Trim().StartsWith("["));
                    lineas.RemoveRange(inicio, (fin < 0 ? lineas.Count : fin) - inicio);
                    File.WriteAllLines(archivo, lineas, Codificacion);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool NewFile(string archivo)
        {
            try
            {
                File.WriteAllText(archivo, "", Codificacion);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool DeleteFile(string archivo)
        {
            return Program.DeleteFile(archivo);
        }

        private static bool EsSeccion(string texto, string seccion)
        {
            return texto.StartsWith("[") && texto.EndsWith("]") && string.Equals(texto.Substring(1, texto.Length - 2).Trim(), seccion, StringComparison.OrdinalIgnoreCase);
        }

        private static bool EsClave(string texto, string clave)
        {
            int igual = texto.IndexOf('=');
            return igual > 0 && string.Equals(texto.Substring(0, igual).Trim(), clave, StringComparison.OrdinalIgnoreCase);
        }
    }
}
