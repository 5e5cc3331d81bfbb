using System;

namespace ExecXB
{
    // Lo que pide esta ejecución de ExecXB en la línea de comandos.
    public class ejecucionXB
    {
        public bool CopiarAhora = false;
        public string Tipo = "";
        public bool Reintentar = false;
        public string Restore = "";
        public string NombreTarea = "";
        public DateTime HoraInicioTarea = DateTime.Now;
    }
}
