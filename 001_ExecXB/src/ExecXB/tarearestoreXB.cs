using System;
using System.IO;

namespace ExecXB
{
    // La restauración que pide Xen Backup: el servidor de Configuracion.cfg y la sección [Restore]
    // del archivo de restauración (formato en README.md).
    public class tarearestoreXB : configuracionXB
    {
        public string Tipo = "";
        public string Filexva = "";
        public string Storage = "";
        public string Backup = "";
        public int Versiondifinc;
        public string Filexbk = "";
        public string NameVM = "";

        public bool loadCFG(string archivo)
        {
            if (!Load || !File.Exists(archivo))
                return false;
            clsIniFile ini = new clsIniFile();
            Tipo = ini.ReadValue("Restore", "Tipo", archivo, "");
            Filexva = ini.ReadValue("Restore", "Filexva", archivo, "");
            Storage = ini.ReadValue("Restore", "Storage", archivo, "");
            Backup = ini.ReadValue("Restore", "Backup", archivo, "");
            Filexbk = ini.ReadValue("Restore", "Filexbk", archivo, "");
            NameVM = ini.ReadValue("Restore", "NameVM", archivo, "");
            return int.TryParse(ini.ReadValue("Restore", "Versiondifinc", archivo, "0"), out Versiondifinc) && Filexva != "" && Storage != "";
        }
    }
}
