using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using XenAPI;
using XBCommandLib;

namespace ExecXB
{
    // /delete: elimina de XenServer los snapshots que dejan los backups Live de la tarea.
    // /deleteT: además, las copias de la tarea en un storage.
    public class ExecXB_Delete
    {
        private configuracionXB cfgXenBackup = new configuracionXB();
        private idiomaXB idiomaXenBackup = new idiomaXB();
        private logXB logXenBackup;

        public void EjecucionExecXB(ejecucionXB ejecucionXenBackup)
        {
            tareaXB Tarea = ExecXB.CargarTarea(ejecucionXenBackup, cfgXenBackup, idiomaXenBackup);

            logXenBackup = new logXB(Tarea.ID, true);
            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults03", "Inicio ejecución de la tarea: $Value1").Replace("$Value1", Tarea.NombreTarea));
            if (!XECom.PingHost(cfgXenBackup.Server))
            {
                logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults06", "Conexión fallida con el servidor XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server));
                return;
            }
            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults08", "Comprobando la conexión con el servidor XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server));
            ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; };
            ServicePointManager.SecurityProtocol = (SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);
            Session session = new Session(cfgXenBackup.Server, 443);
            try
            {
                session.login_with_password(cfgXenBackup.User, cfgXenBackup.Password, "", "Xen Backup");
            }
            catch (Exception)
            {
                logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults10", "Conexión fallida con el servidor XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server));
                return;
            }
            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults09", "Conexión correcta con el servidor XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server));

            for (int I = 1; I <= Tarea.NumeroVM; I++)
            {
                string vm = Tarea.get_VM_Name(I);
                string t = "t" + Tarea.ID.ToString() + "_";
                foreach (string nombre in new string[] { "xbk_" + vm, "xbkFull_" + t + vm, "xbkDif_" + t + vm, "xbkInc_" + t + vm })
                {
                    Eliminar(session, nombre, true, "MensageResults36", "Eliminando Snapshot.", "MensageResults37", "Snapshot eliminado.", "MensageResults38", "No se ha podido eliminar el Snapshot.");
                }
                if (ejecucionXenBackup.Tipo == "DeleteT")
                {
                    List<string> copias = new List<string> { "XBK_" + vm };
                    for (int N = 1; N <= Tarea.MantenerVersiones; N++)
                        copias.Add("XBK_" + vm + "_" + t + "v" + N.ToString());
                    foreach (string nombre in copias)
                    {
                        Eliminar(session, nombre, false, "MensageResults80", "Eliminando máquina virtual: $Value1", "MensageResults81", "Máquina virtual eliminada.", "MensageResults82", "No se ha podido eliminar la máquina virtual: $Value1");
                    }
                }
            }
            session.logout();
            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults05", "Fin ejecución de la tarea: $Value1").Replace("$Value1", Tarea.NombreTarea));
        }

        // Elimina, con sus discos, las máquinas (snapshots o no) que llevan ese nombre.
        private void Eliminar(Session session, string nombre, bool snapshot, string claveInicio, string inicio, string claveCorrecto, string correcto, string claveError, string error)
        {
            foreach (XenRef<VM> vmRef in VM.get_by_name_label(session, nombre))
            {
                if (VM.get_record(session, vmRef).is_a_snapshot != snapshot)
                    continue;
                logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", claveInicio, inicio).Replace("$Value1", nombre) + (snapshot ? " " + nombre : ""));
                ExecXB.DeleteSnapshot(session, vmRef);
                if (VM.get_by_name_label(session, nombre).Contains(vmRef))
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", claveError, error).Replace("$Value1", nombre));
                else
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", claveCorrecto, correcto));
            }
        }
    }
}
