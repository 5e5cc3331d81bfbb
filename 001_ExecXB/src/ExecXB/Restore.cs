/*
 * Restores a XenServer virtual machine from a backup described by a restore file, showing progress
 * in a log window. EjecucionExecXB loads the settings and the language file, checks the server,
 * logs in, imports the XVA image and, for a differential version, overwrites selected disks with
 * VHD files named in the backup file. It then renames the restored VM and strips some tags.
 * ImportVM_xe and ImportVDI_xe start xe commands and follow their progress by finding the new
 * XenServer task. The other classes read translated texts, drive the restore window and write
 * dated result logs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using XenAPI;
using XBCommandLib;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace ExecXB
{
    /// <summary>
    /// Holds the restore settings, the log window and the language reader across the whole run.
    /// EjecucionExecXB must run first, because the helper methods read server and credentials from
    /// cfgXenBackup.
    /// </summary>
    public class ExecXB_Restore
    {
        /// <summary>
        /// Filled by loadCFG in EjecucionExecXB; every xe command built here takes its server, user
        /// and password from it.
        /// </summary>
        private tarearestoreXB cfgXenBackup = new tarearestoreXB();
        /// <summary>
        /// Created only after the language file has been found, so failures before that point go to
        /// the console, not the window.
        /// </summary>
        private logrestoreXB logXenBackup;
        /// <summary>
        /// Starts on the default language file until Language from the restore settings replaces
        /// it.
        /// </summary>
        private idiomaXB idiomaXenBackup = new idiomaXB();

        /// <summary>
        /// Exits the process with code 1 when the restore path is empty, the restore file cannot be
        /// loaded or the language file is missing. Each later failure is only logged and skips the
        /// remaining steps.
        /// </summary>
        public void EjecucionExecXB(ejecucionXB ejecucionXenBackup)
        {
            string restorefile;

            if (String.IsNullOrEmpty(ejecucionXenBackup.Restore))
            {
                Console.WriteLine("La aplicación ha de ejecutarse desde Xen Backup.");
                System.Environment.Exit(1);
            }
            restorefile = ejecucionXenBackup.Restore;

            // Language must come from these settings, so the file is loaded before the language
            // check.
            if (!cfgXenBackup.loadCFG(restorefile))
            {
                Console.WriteLine("No se pueden cargar el archivo de restauración.");
                System.Environment.Exit(1);
            }
            // Setting Idioma also rebuilds the file path that ExisteIdioma checks.
            idiomaXenBackup.Idioma = cfgXenBackup.Language;

            if (!idiomaXenBackup.ExisteIdioma())
            {
                Console.WriteLine("No se pueden cargar los archivos de idioma.");
                System.Environment.Exit(1);
            }
            logXenBackup = new logrestoreXB();
            logXenBackup.BarraProgreso(0);

            logXenBackup.Log(idiomaXenBackup.LeerTexto("Restore", "MensageResults03", "Inicio restauración."));

            // If the ping fails, nothing is restored and control jumps to the closing log line.
            if (XECom.PingHost(cfgXenBackup.Server) == false)
            {
                logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults06", "Conexión fallida con el servidor XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server));
            }
            else
            {
                logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults08", "Comprobando la conexión con el servidor XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server));

                // Enables TLS 1.0, 1.1 and 1.2 process-wide before the HTTPS session on port 443
                // is opened.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                Session session = new Session(cfgXenBackup.Server, 443);
                try
                {
                    session.login_with_password(cfgXenBackup.User, cfgXenBackup.Password, "", "Xen Backup");
                }
                catch
                {
                    // Any login error is turned into a null session, which the next check logs as
                    // a failed connection.
                    session = null;
                }
                if (session == null)
                {
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults10", "Conexión fallida con el servidor XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server));
                }
                else
                {
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults09", "Conexión correcta con el servidor XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server));

                    // Only the log text depends on this; both types import cfgXenBackup.Filexva
                    // the same way.
                    if (cfgXenBackup.Tipo == "xva")
                    {
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Restore", "MensageRestore01", "Restaurando copia de seguridad."));
                    }
                    else
                    {
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Restore", "MensageRestore02", "Restaurando versión completa de la copia de seguridad."));
                    }
                    // Restauración
                    String uuid = ImportVM_xe(session, cfgXenBackup.Filexva, cfgXenBackup.Storage, logXenBackup);
                    // Success is judged by length: a canonical UUID such as 8-4-4-4-12 hex digits
                    // is 36 characters. Any other result is treated as error text and written to
                    // the log below.
                    if (uuid.Length == 36)
                    {
                        if (cfgXenBackup.Tipo == "xva")
                        {
                            // Copia completa

                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Restore", "MensageRestore03", "Se ha restaurado la copia de seguridad correctamente."));
                        }
                        else
                        {
                            // Versión en backup completo

                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Restore", "MensageRestore04", "Versión completa restaurada correctamente."));
                            // Disks are only overwritten for a differential backup with a version
                            // above zero, after the full version has been imported.
                            if (cfgXenBackup.Backup == "Diferencial")
                            {
                                // Backup diferencial
                                if (cfgXenBackup.Versiondifinc > 0)
                                {
                                    // Hay un backup diferencial anterior, se ha de restaurar la versión seleccionada

                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Restore", "MensageRestore05", "Restaurando versión $Value1 seleccionada.").Replace("$Value1", cfgXenBackup.Versiondifinc.ToString()));

                                    // Reads the disks of the freshly imported VM, indexed by their
                                    // userdevice slot.
                                    XenRef<VM> vmRef = ExistVM(session, uuid);
                                    discosXB discosVM = Cargar_VM_VDI(session, vmRef);

                                    // Walks slots 0 to 19; slots not marked by Cargar_VM_VDI are
                                    // skipped.
                                    for (int i = 0; i < 20; i++)
                                    {
                                        if (discosVM.get_vdibackup(i) == true)
                                        {
                                            clsIniFile archivoBackup = new clsIniFile();
                                            // The section name joins the backup kind and the
                                            // version, so Backup "Diferencial" and version 3 reads
                                            // section "Diferencial3", and slot 2 reads key
                                            // "HD2_Nombre" from Filexbk.
                                            String nombreVDI = archivoBackup.ReadValue(cfgXenBackup.Backup + cfgXenBackup.Versiondifinc.ToString(), "HD" + i.ToString() + "_Nombre", cfgXenBackup.Filexbk, "");

                                            // A disk is only overwritten when the name stored for
                                            // that slot matches the imported disk's name;
                                            // otherwise it is skipped without a log line.
                                            if (discosVM.get_vdiname(i) == nombreVDI)
                                            {
                                                String archivoVHD = archivoBackup.ReadValue(cfgXenBackup.Backup + cfgXenBackup.Versiondifinc.ToString(), "HD" + i.ToString() + "_Archivo", cfgXenBackup.Filexbk, "");

                                                logXenBackup.Log(idiomaXenBackup.LeerTexto("Restore", "MensageRestore06", "Restaurando disco $Value1.").Replace("$Value1", nombreVDI));

                                                // An empty result means success; any other text is
                                                // logged as the error.
                                                String resultado = ImportVDI_xe(session, archivoVHD, discosVM.get_vdiuuid(i), logXenBackup);
                                                if (resultado == "")
                                                {
                                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Restore", "MensageRestore07", "Se ha restaurado el disco $Value1 correctamente.").Replace("$Value1", nombreVDI));
                                                }
                                                else
                                                {
                                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Restore", "MensageRestore08", "No se ha podido restaurar el disco."));
                                                    logXenBackup.Log(resultado);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Cambio de nombre

                        if (ChangeNameVM(session, uuid, cfgXenBackup.NameVM) == true)
                        {
                            // Renaming is checked by rereading the VM name in ChangeNameVM, not by
                            // trusting the command.
                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Restore", "MensageRestore11", "Se ha cambiado el nombre de la máquina virtual restaurada correctamente."));
                        }
                        else
                        {
                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Restore", "MensageRestore12", "No se ha podido cambiar el nombre de la máquina virtual restaurada."));
                        }

                        // Revisamos las tags
                        XenRef<VM> vmRefRestaurada = ExistVM(session, uuid);
                        // Null when the UUID lookup fails, in which case the tag pass is skipped.
                        if (vmRefRestaurada != null)
                        {
                            VM vmRestaurada = XenAPI.VM.get_record(session, vmRefRestaurada);
                            for (int t = 0; t < vmRestaurada.tags.Length; t++)
                            {
                                // Removes tags equal to "XBLic" and every tag exactly 24
                                // characters long, one xe call per tag. The tags array was read
                                // once before the loop, so removals do not shift the indices.
                                if (vmRestaurada.tags[t] == "XBLic" || vmRestaurada.tags[t].Length == 24)
                                {
                                    // Eliminamos la tag XBLic o tags con licencias, para que no aparezcan en la copia restaurada
                                    XECom XECli = new XECom();
                                    XECli.Initialize(cfgXenBackup.Server, cfgXenBackup.User, cfgXenBackup.Password);
                                    String comandovm = "vm-param-remove uuid=" + uuid + " param-name=tags" + " param-key=" + vmRestaurada.tags[t];
                                    XECli.Execute(comandovm, true);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when the import result is not 36 characters long; that text is
                        // logged next as the error.
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Restore", "MensageRestore09", "No se ha podido restaurar la copia completa."));
                        logXenBackup.Log(uuid);
                    }
                    if (session != null)
                    {
                        session.logout();
                    }
                }
            }

            logXenBackup.Log(idiomaXenBackup.LeerTexto("Restore", "MensageRestore10", "Fin de la restauración."));

            // Leaves the window showing the final log for ten seconds before the method returns.
            Thread.Sleep(10000);
        }

        /// <summary>
        /// True for a null reference or the XenAPI null opaque reference.
        /// </summary>
        bool is_null_ref(string referencia)
        {

            if (referencia == null) return true;
            return (referencia == Helper.NullOpaqueRef);
        }

        /// <summary>
        /// Returns null for an empty UUID or when the lookup throws, so callers test for null
        /// instead of catching.
        /// </summary>
        private XenRef<VM> ExistVM(Session session, string uuid)
        {
            XenRef<VM> vmRef = null;
            if (uuid != "")
            {
                try
                {
                    vmRef = VM.get_by_uuid(session, uuid);
                }
                catch
                {
                    vmRef = null;
                }
            }
            return vmRef;
        }

        /// <summary>
        /// Returns the xe command's Result, which the caller treats as the new VM UUID when it is
        /// 36 characters long. Progress is taken from the XenServer task that appeared after the
        /// command started.
        /// </summary>
        private string ImportVM_xe(Session session, String archivoxva, String storageuuid, logrestoreXB logXB)
        {
            // The list of "VM import" tasks is read before the command so the new task can be
            // found by difference.
            logXB.BarraProgreso(0);
            // Levantamos la información de las tareas existentes
            List<XenRef<Task>> vmsTaskBefore = Task.get_by_name_label(session, "VM import");

            // Proceso de recuperación
            XECom XECli = new XECom();
            XECli.Initialize(cfgXenBackup.Server, cfgXenBackup.User, cfgXenBackup.Password);
            // The file path is wrapped in single quotes and the storage repository UUID is passed
            // as it is.
            String comandovm = "vm-import filename='$Value1' sr-uuid=$Value2";
            comandovm = comandovm.Replace("$Value1", archivoxva);
            comandovm = comandovm.Replace("$Value2", storageuuid);
            XECli.Execute(comandovm, false);

            // Gives the server five seconds to create the import task before the task list is read
            // again.
            Thread.Sleep(5000);

            // Levantamos la información de las tareas existentes actualmente
            List<XenRef<Task>> vmsTaskAfter = Task.get_by_name_label(session, "VM import");

            // Stays null if no new task appeared or its record could not be read; the wait loop
            // then runs without moving the bar.
            string taskUuid = null;

            // Comparamos las tareas existentes después de la operación con las tareas a través de "OpaqueRef" para saber cuál
            // es la que corresponde al inicio de la creación
            foreach (XenRef<Task> vmAfter in vmsTaskAfter)
            {
                // The first task reference missing from the earlier list is taken as this import's
                // task.
                if (!vmsTaskBefore.Contains(vmAfter))
                {
                    try
                    {
                        Task t = XenAPI.Task.get_record(session, vmAfter);
                        taskUuid = t.uuid;
                    }
                    catch
                    {
                    }
                    // Stops at the first new task even when reading its record failed.
                    break;
                }
            }

            // Mostramos el progreso hasta que se termine de crear la máquina virtual
            while (!XECli.End && XECli.LastError == "")
            {
                System.Threading.Thread.Sleep(1000);
                if (taskUuid != null)
                {
                    try
                    {
                        // Checked again after the one-second sleep so the task is not queried once
                        // the command has ended.
                        if (!XECli.End)
                        {
                            Task t = XenAPI.Task.get_record(session, Task.get_by_uuid(session, taskUuid));
                            // Task progress runs from 0 to 1, so 0.42 shows as 42 percent.
                            int porcentaje = (int)(t.progress * 100);
                            logXB.BarraProgreso(porcentaje);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // The loop exits when End is set or LastError holds text; the bar is set to 100 in
            // both cases.
            logXB.BarraProgreso(100);

            // Keeps the full bar visible for five seconds before resetting it for the next step.
            System.Threading.Thread.Sleep(5000);
            logXB.BarraProgreso(0);
            return XECli.Result;
        }
        /// <summary>
        /// Same pattern as ImportVM_xe for a "VDI import" task, writing a VHD file over the
        /// existing disk with the given UUID. The caller treats an empty result as success.
        /// </summary>
        private string ImportVDI_xe(Session session, String archivovhd, String vdiuuid, logrestoreXB logXB)
        {
            logXB.BarraProgreso(0);
            // Levantamos la información de las tareas existentes
            List<XenRef<Task>> vdisTaskBefore = Task.get_by_name_label(session, "VDI import");

            // Proceso de recuperación
            XECom XECli = new XECom();
            XECli.Initialize(cfgXenBackup.Server, cfgXenBackup.User, cfgXenBackup.Password);
            String comandovdi = "vdi-import uuid=$Value1 filename='$Value2' format=vhd";
            comandovdi = comandovdi.Replace("$Value1", vdiuuid);
            comandovdi = comandovdi.Replace("$Value2", archivovhd);
            XECli.Execute(comandovdi, false);

            Thread.Sleep(5000);

            // Levantamos la información de las tareas existentes actualmente
            List<XenRef<Task>> vdisTaskAfter = Task.get_by_name_label(session, "VDI import");

            string taskUuid = null;

            // Comparamos las tareas existentes después de la operación con las tareas a través de "OpaqueRef" para saber cuál
            // es la que corresponde al inicio de la creación
            foreach (XenRef<Task> vdiAfter in vdisTaskAfter)
            {
                if (!vdisTaskBefore.Contains(vdiAfter))
                {
                    try
                    {
                        Task t = Task.get_record(session, vdiAfter);
                        taskUuid = t.uuid;
                    }
                    catch
                    {
                    }
                    break;
                }
            }

            // Mostramos el progreso hasta que se termine de crear el disco
            while (!XECli.End && XECli.LastError == "")
            {
                System.Threading.Thread.Sleep(1000);
                if (taskUuid != null)
                {
                    try
                    {
                        if (!XECli.End)
                        {
                            Task t = Task.get_record(session, Task.get_by_uuid(session, taskUuid));
                            int porcentaje = (int)(t.progress * 100);
                            logXB.BarraProgreso(porcentaje);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            logXB.BarraProgreso(100);

            System.Threading.Thread.Sleep(5000);
            logXB.BarraProgreso(0);
            return XECli.Result;
        }

        /// <summary>
        /// Maps each non-CD disk of the VM to the slot given by its userdevice, so userdevice "2"
        /// fills slot 2. Any VBD whose reads or conversion throw is left out silently.
        /// </summary>
        internal static discosXB Cargar_VM_VDI(Session session, XenRef<VM> vmRef)
        {
            discosXB discos = new discosXB();
            // Stores the VM reference itself, not its UUID string.
            discos.uuidVMOriginal = vmRef;
            short numdis = 0;
            VM tmpVM = XenAPI.VM.get_record(session, vmRef);
            List<XenRef<VBD>> vbds = tmpVM.VBDs;
            foreach (XenRef<VBD> vbdref in vbds)
            {
                VBD vbd = XenAPI.VBD.get_record(session, vbdref);
                try
                {
                    if (vbd.type != vbd_type.CD)
                    {
                        VDI vdi = XenAPI.VDI.get_record(session, vbd.VDI);
                        // userdevice is converted to a number; a non-numeric value throws and that
                        // VBD is skipped before being counted.
                        short posdis = System.Convert.ToInt16(vbd.userdevice);
                        // Counted after the slot conversion but before the setters, so a later
                        // failure still counts the disk.
                        numdis++;
                        discos.set_vdiuuid(posdis, vdi.uuid);
                        discos.set_vdiname(posdis, vdi.name_label);
                        discos.set_vdisize(posdis, (ulong)vdi.virtual_size);
                        discos.set_vdibackup(posdis, true);
                    }
                }
                catch
                {
                }
            }
            // Both counts are set to the number of disks found, so every found disk is marked for
            // copy.
            discos.NumeroDiscos = numdis;
            discos.NumeroDiscosACopiar = numdis;
            return discos;
        }

        /// <summary>
        /// Sends the rename through xe and then rereads the VM, returning true only if name_label
        /// now equals the requested name. A missing VM gives false.
        /// </summary>
        private bool ChangeNameVM(Session session, String uuid, String name)
        {
            XECom XECli = new XECom();
            XECli.Initialize(cfgXenBackup.Server, cfgXenBackup.User, cfgXenBackup.Password);
            String comandovm = "vm-param-set name-label='$Value1' uuid=$Value2";
            comandovm = comandovm.Replace("$Value1", name);
            comandovm = comandovm.Replace("$Value2", uuid);
            XECli.Execute(comandovm, true);

            bool cambiado = false;

            XenRef<VM> vmRef = ExistVM(session, uuid);
            if (vmRef != null)
            {
                XenAPI.VM vm = XenAPI.VM.get_record(session, vmRef);
                if (vm.name_label == name)
                {
                    cambiado = true;
                }
            }

            return cambiado;
        }
    }

    /// <summary>
    /// Reads translated texts from an INI-style language file under the Idiomas folder of the
    /// application directory.
    /// </summary>
    public class idiomaXB
    {
        private string _idioma;
        private string _archivo;

        public string Idioma
        {
            set
            {
                _idioma = value;
                // The file name is appended to the base directory, e.g. "ESP.lng" gives
                // BaseDirectory + "Idiomas\ESP.lng".
                _archivo = AppDomain.CurrentDomain.BaseDirectory + @"Idiomas\" + value;
            }
            get
            {
                return _idioma;
            }
        }

        public string Archivo
        {
            // Assignments are ignored; the path only changes through Idioma.
            set {; }
            get
            {
                return _archivo;
            }
        }

        /// <summary>
        /// Defaults to "ESP.lng" so the path is valid before any language is chosen.
        /// </summary>
        public idiomaXB()
        {
            _idioma = "ESP.lng";
            _archivo = AppDomain.CurrentDomain.BaseDirectory + @"Idiomas\" + _idioma;
        }

        /// <summary>
        /// False for an empty path or a file that is not on disk; the caller exits on false.
        /// </summary>
        public bool ExisteIdioma()
        {
            if ((String.IsNullOrEmpty(_archivo)))
            {
                return false;
            }
            else
            {
                if (File.Exists(_archivo))
                {
                    // Chequeamos que el archivo de idioma existe
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Opens a new INI reader on each call and returns defecto when the section or key is not
        /// found.
        /// </summary>
        public string LeerTexto(string seccion, string clave, string defecto = "")
        {
            clsIniFile archivoidiomas = new clsIniFile();
            return archivoidiomas.ReadValue(seccion, clave, _archivo, defecto);
        }
    }

    /// <summary>
    /// Sends log lines and progress values to a restore window shown as soon as this object is
    /// created.
    /// </summary>
    public class logrestoreXB
    {
        FrmRestore vFrmRestore = new FrmRestore();

        /// <summary>
        /// Clears the log text before making the window visible.
        /// </summary>
        public logrestoreXB()
        {
            vFrmRestore.LogText = "";
            vFrmRestore.Visible = true;
        }

        /// <summary>
        /// With mostrarhora true each line gets a "dd/MM/yyyy HH:mm:ss" prefix; otherwise it is
        /// indented by three spaces.
        /// </summary>
        public void Log(string texto, bool mostrarhora = true)
        {
            string logtext = "";

            if (mostrarhora)
            {
                logtext = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + texto;
            }
            else
            {
                logtext = "   " + texto;
            }
            vFrmRestore.AddLogText = logtext;
        }

        public void BarraProgreso(int porcentaje)
        {
            vFrmRestore.BarraProgreso = porcentaje;
        }
    }

    /// <summary>
    /// Writes a task's detail lines to its own file and then merges them into a daily results file
    /// under a status line.
    /// </summary>
    public class logXB
    {
        private string _archivoresultados;
        private string _archivoprogramaciones;
        private bool _console;

        //Propiedades

        public string ArchivoResultados
        {
            set
            {
                // Es una sola variable, como si fuera constante
                ;
            }
            get
            {
                return _archivoresultados;
            }
        }

        public string ArchivoProgramaciones
        {
            set
            {
                // Es una sola variable, como si fuera constante
                ;
            }
            get
            {
                return _archivoprogramaciones;
            }
        }

        public bool Console
        {
            set
            {
                _console = value;
            }
            get
            {
                return _console;
            }
        }

        // Constructor
        public logXB(Int32 tID, bool debug = false)
        {
            // When debug is true, each line written by Log is also printed to the console.
            _console = debug;
            // One results file per day, named like "20240115.log", shared by every task that runs
            // that day.
            _archivoresultados = AppDomain.CurrentDomain.BaseDirectory + @"Resultados\" + DateTime.Now.ToString("yyyyMMdd") + @".log";
            // The detail file is named by the task id, e.g. tID 7 gives "ExecXBLog7.dat".
            _archivoprogramaciones = AppDomain.CurrentDomain.BaseDirectory + @"Programaciones\ExecXBLog" + tID.ToString() + ".dat";
            // Deleted at construction so each run starts its detail file empty.
            Program.DeleteFile(_archivoprogramaciones);
        }

        // Métodos

        /// <summary>
        /// Añade una línea de texto con fecha y hora al archivo de programaciones y la muestra en consola si console = true
        /// </summary>
        /// <param name="texto">Texto a añadir</param>
        public void Log(string texto)
        {
            // Each call opens the file in append mode, writes one dated line and closes it, so
            // lines survive if the process stops later.
            string logtext = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + texto;

            using (StreamWriter w = new StreamWriter(File.Open(_archivoprogramaciones, FileMode.Append), Encoding.Default))
            {
                w.WriteLine(logtext);
                w.Close();
            }

            if (_console)
            {
                System.Console.WriteLine(logtext);
            }
        }

        /// <summary>
        /// Rewrites the daily results file with an updated status on its first line, keeps its
        /// earlier lines, then adds a blank line, a "-" line and this task's detail lines.
        /// </summary>
        public void FinLog(string resultadoactual, string idiomaCorrecto, string idiomaConerrores, string idiomaFallido)
        {
            string textoestado = "";

            // Codes "00", "01" and "02" choose the correct, with-errors and failed texts; any
            // other code leaves the status empty.
            switch (resultadoactual)
            {
                case "00":
                    textoestado = idiomaCorrecto;
                    break;
                case "01":
                    textoestado = idiomaConerrores;
                    break;
                case "02":
                    textoestado = idiomaFallido;
                    break;
            }


            // A missing file is created with the current status as its first line, so the merge
            // below always has a first line to compare.
            if (!File.Exists(_archivoresultados))
            {
                // Creamos el archivo si no existe, así siempre ha de existir el archivo de log

                try
                {
                    using (StreamWriter sw = new StreamWriter(File.Open(_archivoresultados, FileMode.Create), Encoding.Default))
                    {
                        sw.WriteLine(textoestado);
                        sw.Close();
                    }
                }
                catch (IOException)
                {
                }
            }

            string s = "";
            // The file is renamed to ".old" and rebuilt from it line by line.
            Program.RenameFile(_archivoresultados, _archivoresultados + ".old");
            StreamReader sr2 = new StreamReader(File.Open(_archivoresultados + ".old", FileMode.Open), Encoding.Default);
            StreamWriter sw2 = new StreamWriter(File.Open(_archivoresultados, FileMode.Append), Encoding.Default);

            s = sr2.ReadLine();
            // Only a correct first line is replaced by the current status. Otherwise the line
            // becomes failed if this run failed and with-errors if not, so an earlier error is
            // never cleared by a later success.
            if (s == idiomaCorrecto)
            {
                sw2.WriteLine(textoestado);
            }
            else
            {
                // Example: a first line with errors and a failed run give failed; with errors and
                // a correct run keep with errors.
                if (textoestado != idiomaFallido)
                {
                    sw2.WriteLine(idiomaConerrores);
                }
                else
                {
                    sw2.WriteLine(idiomaFallido);
                }
            }

            // Copies the remaining earlier lines unchanged after the status line.
            while ((s = sr2.ReadLine()) != null)
            {
                sw2.WriteLine(s);
            }
            sr2.Close();

            // Añadimos el detalle
            sr2 = new StreamReader(File.Open(_archivoprogramaciones, FileMode.Open), Encoding.Default);
            // Separates this task's detail block from earlier content with a blank line and a "-"
            // line.
            sw2.WriteLine("");
            sw2.WriteLine(@"-");
            while ((s = sr2.ReadLine()) != null)
            {
                sw2.WriteLine(s);
            }
            sr2.Close();
            sw2.Close();
            // The copy is removed once the merged file has been written and closed.
            Program.DeleteFile(_archivoresultados + ".old");
        }
    }
}
