/*
 * Runs one scheduled backup task against a XenServer host and records how it went. EjecucionExecXB
 * loads the task, then checks the host by ping, the schedule time, the login, the licence and the
 * destination. For each VM it may stop it, snapshot it, export it as an XVA file or VHD disk files
 * (full or differential), or copy it to a storage repository, then restart it. The export and copy
 * helpers start xe commands or API tasks, poll them, and report progress and cancellation through
 * the shared sincronizacionXB object. Every path that ends normally reaches FinalizacionTarea,
 * which saves the results, sets the final state, mails the log and closes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using XenAPI;
using XBCommandLib;

namespace ExecXB
{
    /// <summary>
    /// Holds the configuration, language, synchronisation and log objects for one run.
    /// EjecucionExecXB must set the last two before any export or copy helper is called.
    /// </summary>
    public class ExecXB
    {
        /// <summary>
        /// Created with the object and filled by CargarTarea. Its Server, User and Password feed
        /// the API session, every XECom helper and the host shutdown command.
        /// </summary>
        configuracionXB cfgXenBackup = new configuracionXB();
        /// <summary>
        /// Gets its language from the configuration in CargarTarea. Every log line and status text
        /// below is looked up through LeerTexto with a section, a key and a Spanish fallback text.
        /// </summary>
        idiomaXB idiomaXenBackup = new idiomaXB();
        /// <summary>
        /// Built in EjecucionExecXB and read by the export and copy helpers for the Cancelar flag,
        /// Estado and progress. Those helpers therefore depend on EjecucionExecXB having assigned
        /// it first.
        /// </summary>
        sincronizacionXB sincronizacionXenBackup;
        /// <summary>
        /// Also assigned in EjecucionExecXB. The helpers use it to log errors and, through its
        /// Console flag, to decide whether to draw progress lines and how long to sleep between
        /// polls.
        /// </summary>
        logXB logXenBackup;

        /// <summary>
        /// Executes the whole task in one pass and returns nothing. The outcome is carried by
        /// Resultados, by the fields written back into Tarea, and by the log and the email. Each
        /// stage tests sincronizacionXenBackup.Cancelar before it starts, so a cancellation stops
        /// new work but still lets snapshot clean-up, the VM restart and the final bookkeeping run.
        /// </summary>
        public void EjecucionExecXB(ejecucionXB ejecucionXenBackup)
        {
            // Returns only with a loaded task. CargarTarea ends the process with exit code 1 when
            // the execution has no task name, or when the configuration, the language files or the
            // task cannot be loaded.
            tareaXB Tarea = CargarTarea(ejecucionXenBackup, cfgXenBackup, idiomaXenBackup);

            // The synchronisation object is keyed by task ID, name and start time. The progress
            // value, status text, state and Cancelar flag used throughout all live on it.
            sincronizacionXenBackup = new sincronizacionXB(Tarea.ID, Tarea.NombreTarea, ejecucionXenBackup.HoraInicioTarea);
            // A folder destination shows its path in the status. A storage destination shows a
            // fixed label until the SR record is read further down, when the label is replaced by
            // the SR name.
            if (Tarea.DestinoXVA)
            {
                sincronizacionXenBackup.Destino = Tarea.Destino;
            }
            else
            {
                sincronizacionXenBackup.Destino = "Xen Storage";
            }
            // One step per VM, plus one when the host is to be shut down and one more when it is
            // also to be started again. Example: 3 VMs with ApagarXen and IniciarXen set give
            // TotaldePasos 5. Only the VM loop advances PasoActual.
            sincronizacionXenBackup.TotaldePasos = Tarea.NumeroVM;
            if (Tarea.ApagarXen)
            {
                sincronizacionXenBackup.TotaldePasos += 1;
                if (Tarea.IniciarXen)
                {
                    sincronizacionXenBackup.TotaldePasos += 1;
                }
            }
            sincronizacionXenBackup.PasoActual = 0;

            // Logging is keyed by task ID. The file it writes, named by ArchivoProgramaciones, is
            // attached to the notification email at the end.
            logXenBackup = new logXB(Tarea.ID, true);
            // Each message is fetched by section and key, falling back to the given Spanish text.
            // Placeholders such as $Value1 are then filled with string Replace.
            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults03", "Inicio ejecución de la tarea: $Value1").Replace("$Value1", Tarea.NombreTarea));
            // The retry and first-run branches differ only in message key. When TipoCopia is
            // Completa only TipoEjecucion is shown; otherwise both the copy type and the run type
            // are.
            if (!Tarea.Reintentar)
            {
                if (Tarea.TipoCopia == "Completa")
                {
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults45", "Copia de seguridad: $Value1.").Replace("$Value1", Tarea.TipoEjecucion));
                }
                else
                {
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults46", "Copia de seguridad: $Value1. Ejecución: $Value2").Replace("$Value1", Tarea.TipoCopia).Replace("$Value2", Tarea.TipoEjecucion));
                }
            }
            else
            {
                if (Tarea.TipoCopia == "Completa")
                {
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults41", "Reintento copia de seguridad: $Value1.").Replace("$Value1", Tarea.TipoEjecucion));
                }
                else
                {
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults42", "Reintento copia de seguridad: $Value1. Ejecución: $Value2").Replace("$Value1", Tarea.TipoCopia).Replace("$Value2", Tarea.TipoEjecucion));
                }
            }

            // Collects the task and per-VM result codes, sizes and times. Task results are merged
            // with one rule throughout. A failure turns an empty or "02" result into "02", and a
            // "00" or "01" result into "01". A success turns an empty or "00" result into "00",
            // and a "01" or "02" result into "01".
            resultadosXB Resultados = new resultadosXB(Tarea.ID, Tarea.NombreTarea, ejecucionXenBackup.HoraInicioTarea);
            //Comprobar la conexión con el servidor mediante ping
            if (!XECom.PingHost(cfgXenBackup.Server))
            {
                // An unreachable host fails the task with "02" before any login is tried. Every VM
                // is skipped, and control falls through to the final bookkeeping.
                logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults06", "Conexión fallida con el servidor XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server));
                Resultados.TareaResultado = "02";
            }
            else
            {
                //Comprobar la hora de la tarea, coincida con la actual con un margen de 10 minutos.
                if (!ejecucionXenBackup.CopiarAhora)
                {
                    // Unless CopiarAhora is set, the run must start within 10 minutes either side
                    // of the scheduled time. For Hora 02:00, a start at 02:09 gives -9 minutes and
                    // proceeds. A start at 02:12 gives -12, whose absolute value exceeds 10, so
                    // the task ends.
                    TimeSpan diferencia = Tarea.Hora - ejecucionXenBackup.HoraInicioTarea;
                    if (Math.Abs(diferencia.TotalMinutes) > 10)
                    {
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults07", "Finalizada la tarea por no coincidir la hora de la programación con la actual."));
                        Resultados.TareaResultado = "02";
                        // Jumps straight to FinalizacionTarea, so the result is still saved,
                        // mailed and written to the log without any call to the server.
                        goto FinalizacionTarea;
                    }
                }

                // The same localized text goes to the status shown to the user and to the log.
                // Both are updated this way at each stage below.
                sincronizacionXenBackup.TareaActual = idiomaXenBackup.LeerTexto("Results", "MensageResults08", "Comprobando la conexión con el servidor XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server);
                logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults08", "Comprobando la conexión con el servidor XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server));
                // This is a process-wide setting. HTTPS connections made after it, including the
                // API session below, accept the server certificate only when the SSL policy check
                // reports no errors. It must be set before the Session is created.
                ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; };
                // A bitwise OR of the three flags, which allows TLS 1.0, 1.1 and 1.2 for the
                // connections opened afterwards.
                ServicePointManager.SecurityProtocol = (SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);

                // Targets the configured server on port 443. The session can be used only after
                // the login below succeeds.
                Session session = new Session(cfgXenBackup.Server, 443);
                try
                {
                    // The empty string is the API version argument, and "Xen Backup" is the
                    // originator the server records for this session.
                    session.login_with_password(cfgXenBackup.User, cfgXenBackup.Password, "", "Xen Backup");
                }
                catch
                {
                    // Any login failure, whether bad credentials or an unreachable API, becomes a
                    // null session. The check below reports that as a connection failure.
                    session = null;
                }
                if (session == null)
                {
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults10", "Conexión fallida con el servidor XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server));
                    Resultados.TareaResultado = "02";
                }
                else
                {
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults09", "Conexión correcta con el servidor XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server));
                    sincronizacionXenBackup.TareaActual = idiomaXenBackup.LeerTexto("Results", "MensageResults09", "Conexión correcta con el servidor XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server);

                    // Reads licence and version facts through the open session. The three checks
                    // below run in order, and the first that fails ends the task with "02",
                    // skipping the VMs, the end script and the host shutdown.
                    proteccionXB proteccionXenBackup = new proteccionXB(session,cfgXenBackup.Server,cfgXenBackup.User,cfgXenBackup.Password);
                    if (!proteccionXenBackup.Licenciado)
                    {
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults04", "No tiene licencia para utilizar el producto."));
                        Resultados.TareaResultado = "02";
                    }
                    else if (!proteccionXenBackup.VersionXenServer)
                    {
                        logXenBackup.Log("XenServer command not supported.");
                        Resultados.TareaResultado = "02";
                    }
                    else if (!proteccionXenBackup.VersionWindows)
                    {
                        logXenBackup.Log("Windows version not supported.");
                        Resultados.TareaResultado = "02";
                    }
                    else
                    {
                        // Checks the destination before any VM is touched. A cancellation raised
                        // by now skips this check, and every later stage tests Cancelar itself.
                        if (!sincronizacionXenBackup.Cancelar)
                        {
                            if (Tarea.DestinoXVA)
                            {
                                // Write access is proved by creating and deleting a temporary
                                // file. Tarea.Destino is joined to file names without adding a
                                // separator, here and in every path below, so it must already end
                                // with one.
                                clsIniFile clsIniFile = new clsIniFile();
                                if (clsIniFile.NewFile(Tarea.Destino + "XenBackup.tmp"))
                                {
                                    // A file that was created but cannot be deleted is treated the
                                    // same as one that could not be created: "02" and straight to
                                    // the end.
                                    if (!clsIniFile.DeleteFile(Tarea.Destino + "XenBackup.tmp"))
                                    {
                                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults48", "Falta permisos de escritura en el destino de los backups: $Value1").Replace("$Value1", "\"" + Tarea.Destino + "\""));
                                        Resultados.TareaResultado = "02";
                                        goto FinalizacionTarea;
                                    }
                                }
                                else
                                {
                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults48", "Falta permisos de escritura en el destino de los backups: $Value1").Replace("$Value1", "\"" + Tarea.Destino + "\""));
                                    Resultados.TareaResultado = "02";
                                    goto FinalizacionTarea;
                                }
                                // The folder is recorded in Resultados only after the write test
                                // has passed.
                                Resultados.Destino = Tarea.Destino;
                            }
                            else
                            {
                                try
                                {
                                    // For a storage destination, Tarea.Destino holds the SR uuid.
                                    // The resolved reference is kept in Tarea.DestinoRef because
                                    // CopyVM later passes it to the copy call.
                                    XenRef<SR> DestinoRef = SR.get_by_uuid(session, Tarea.Destino);
                                    SR sr = SR.get_record(session, DestinoRef);
                                    sincronizacionXenBackup.Destino = "Storage (" + sr.name_label + ")";
                                    Resultados.DestinoSR = sr.uuid;
                                    Resultados.DestinoSRName = sr.name_label;
                                    Tarea.Ultimo_DestinoSRName = sr.name_label;
                                    Tarea.DestinoRef = DestinoRef;
                                }
                                catch
                                {
                                    // Any failure while looking up the SR, such as an unknown
                                    // uuid, is reported with the write-permission message and ends
                                    // the task with "02".
                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults48", "Falta permisos de escritura en el destino de los backups: $Value1").Replace("$Value1", "\"" + Tarea.Destino + "\""));
                                    Resultados.TareaResultado = "02";
                                    goto FinalizacionTarea;
                                }
                            }
                        }


                        //Ejecución del fichero de Inicio
                        if (!sincronizacionXenBackup.Cancelar)
                        {
                            // Runs ScriptInicio with no arguments before the first VM is examined.
                            // Its return value is not used, so the script's outcome does not stop
                            // the backup.
                            if (Tarea.EjecutarInicio)
                            {
                                string message = idiomaXenBackup.LeerTexto("Results", "MensageResults75", "Iniciando la aplicación: $Value1").Replace("$Value1", Tarea.ScriptInicio);
                                logXenBackup.Log(message);
                                sincronizacionXenBackup.TareaActual = message;
                                Program.Execute(Tarea.ScriptInicio, "", true);
                            }
                        }

                        // Recorrer las MVs 
                        int I = 0;
                        while (I < Tarea.NumeroVM && !sincronizacionXenBackup.Cancelar)
                        {
                            I++;
                            // Resets the progress bar for each VM. Exports and copies then fill it
                            // from 0 to 100.
                            sincronizacionXenBackup.PBActual = 0;
                            if (!sincronizacionXenBackup.Cancelar)
                            {
                                // A VM for which get_reintentar_VM returns false is passed over
                                // with no log line and no result entry, yet still counts as a
                                // step.
                                if (Tarea.get_reintentar_VM(I))
                                {
                                    string message = idiomaXenBackup.LeerTexto("Results", "MensageResults18", "Consultar máquina virtual: $Value1").Replace("$Value1", Tarea.get_VM_ID(I));
                                    logXenBackup.Log(message);
                                    sincronizacionXenBackup.TareaActual = message;
                                    // Looks up the stored uuid first and falls back to the stored
                                    // name, so a VM whose uuid has changed is still found by name.
                                    XenRef<VM> VMRef = ExistVM(session, Tarea.get_VM_ID(I), Tarea.get_VM_Name(I));
                                    if (VMRef != null)
                                    {
                                        // The full record supplies the name, uuid and power state
                                        // used by the rest of this VM's stages.
                                        VM VMActual = VM.get_record(session, VMRef);
                                        message = idiomaXenBackup.LeerTexto("Results", "MensageResults19", "Máquina virtual reconocida: $Value1").Replace("$Value1", VMActual.name_label);
                                        logXenBackup.Log(message);
                                        sincronizacionXenBackup.TareaActual = message;
                                        // Writes the current uuid and name back into the task.
                                        // From here on, a VM found by name has its new uuid used
                                        // for the licence check, file names and the saved task.
                                        Tarea.set_VM_ID(I, VMActual.uuid);
                                        Tarea.set_VM_Name(I, VMActual.name_label);

                                        DateTime VMFechaInicio = DateTime.Now;
                                        // Opens this VM's entry in Resultados, and the
                                        // VMResultado, VMTamano and VMTiempo assignments below all
                                        // apply to it. VMFechaInicio is the moment from which its
                                        // time is measured.
                                        Resultados.NewVM(VMActual.uuid, VMActual.name_label, VMFechaInicio);

                                        bool vm_licensed = false;
                                        // TipoLicencia "N8" covers every VM. Any other licence
                                        // type is checked per VM uuid.
                                        if (proteccionXenBackup.TipoLicencia == "N8")
                                        {
                                            vm_licensed = true;
                                        }
                                        else
                                        {
                                            if (proteccionXenBackup.vm_licensed(Tarea.get_VM_ID(I)))
                                            {
                                                vm_licensed = true;
                                            }
                                        }
                                        if (vm_licensed)
                                        {
                                            // ****** Comprobar ULTIMA TAREA COMPLETA *******
                                            bool vm_backup = true;

                                            // Differential and incremental runs need a correct
                                            // full copy of this VM to build on. Without one, the
                                            // VM is marked "02" and vm_backup becomes false. That
                                            // skips every later stage except snapshot clean-up and
                                            // the final restart, and neither has anything to do
                                            // for this VM.
                                            if (vm_backup && !sincronizacionXenBackup.Cancelar)
                                            {
                                                if (Tarea.TipoEjecucion != "Completa")
                                                {
                                                    if (!Tarea.get_VM_UltimaCopiaCompleta(I))
                                                    {
                                                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults43", "No se puede exportar la máquina virtual porque no existe una versión completa correcta."));
                                                        switch (Resultados.TareaResultado)
                                                        {
                                                            case "":
                                                            case "02":
                                                                Resultados.TareaResultado = "02";
                                                                break;
                                                            case "00":
                                                            case "01":
                                                                Resultados.TareaResultado = "01";
                                                                break;
                                                        }
                                                        vm_backup = false;
                                                        Resultados.VMResultado = "02";
                                                    }
                                                }
                                            }

                                            // ***** PARAR LA MAQUINA *****
                                            vm_power_state vm_powerstate = VMActual.power_state;
                                            // vm_powerstate was read before any change, so it
                                            // still records whether the VM was running when its
                                            // turn began. Both restart stages rely on that value
                                            // rather than on the current state.
                                            if (vm_backup && !sincronizacionXenBackup.Cancelar)
                                            {
                                                if (vm_powerstate == vm_power_state.Running)
                                                {
                                                    // A running VM is stopped for every non-live backup,
                                                    // and for a live backup when ReiniciarVM is set. The
                                                    // condition reduces to !BackupLive || ReiniciarVM.
                                                    if (!Tarea.BackupLive || (Tarea.BackupLive && Tarea.ReiniciarVM))
                                                    {
                                                        message = idiomaXenBackup.LeerTexto("Results", "MensageResults20", "Parando máquina virtual.");
                                                        logXenBackup.Log(message);
                                                        sincronizacionXenBackup.TareaActual = message;
                                                        try
                                                        {
                                                            // A clean shutdown through the API is tried first.
                                                            // If it throws, ShutdownVM issues the xe vm-shutdown
                                                            // command for the same uuid instead.
                                                            VM.shutdown(session, VMRef);
                                                        }
                                                        catch
                                                        {
                                                            ShutdownVM(VMActual.uuid);
                                                        }

                                                        // The record is read again because VMActual still
                                                        // holds the state from before the shutdown. A VM
                                                        // that is still running is marked "02", and its
                                                        // backup is skipped.
                                                        VMActual = VM.get_record(session, VMRef);
                                                        if (VMActual.IsRunning())
                                                        {
                                                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults22", "La máquina virtual no se ha podido parar."));
                                                            switch (Resultados.TareaResultado)
                                                            {
                                                                case "":
                                                                case "02":
                                                                    Resultados.TareaResultado = "02";
                                                                    break;
                                                                case "00":
                                                                case "01":
                                                                    Resultados.TareaResultado = "01";
                                                                    break;
                                                            }

                                                            vm_backup = false;
                                                            Resultados.VMResultado = "02";
                                                        }
                                                        else
                                                        {
                                                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults21", "Máquina virtual parada."));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // For a VM that is already stopped, the message is
                                                    // logged only in the cases where a stop would
                                                    // otherwise have been tried. A live backup without
                                                    // restart therefore logs nothing here.
                                                    if (!Tarea.BackupLive || (Tarea.BackupLive && Tarea.ReiniciarVM))
                                                    {
                                                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults23", "La máquina virtual ya está parada."));
                                                    }
                                                }
                                            }

                                            // ***** SNAPSHOT u original *****
                                            XenRef<VM> OriginalRef = VMRef;
                                            // Only live backups take a snapshot. Otherwise
                                            // OriginalRef stays equal to VMRef, and the stopped VM
                                            // itself is exported or copied.
                                            if (vm_backup && !sincronizacionXenBackup.Cancelar)
                                            {
                                                if (Tarea.BackupLive)
                                                {
                                                    string SnapshotName = "";
                                                    // A full-only task names the snapshot "xbk_" plus
                                                    // the VM name, such as "xbk_web". Other tasks prefix
                                                    // the run type and task ID: task 7 on VM "web" uses
                                                    // "xbkFull_t7_web" for its full run and
                                                    // "xbkDif_t7_web" for a differential run. A
                                                    // TipoEjecucion outside the three cases leaves the
                                                    // prefix empty, giving "t7_web".
                                                    if (Tarea.TipoCopia == "Completa")
                                                    {
                                                        SnapshotName = "xbk_" + VMActual.name_label;
                                                    }
                                                    else
                                                    {
                                                        switch (Tarea.TipoEjecucion)
                                                        {
                                                            case "Completa":
                                                                SnapshotName = "xbkFull_";
                                                                break;
                                                            case "Diferencial":
                                                                SnapshotName = "xbkDif_";
                                                                break;
                                                            case "Incremental":
                                                                SnapshotName = "xbkInc_";
                                                                break;
                                                        }
                                                        SnapshotName = SnapshotName + "t" + Tarea.ID.ToString() + "_" + VMActual.name_label;
                                                    }
                                                    // Eliminar versiones anteriores
                                                    List<XenRef<VM>> lstSnapshots = VM.get_snapshots(session, VMRef);
                                                    // Snapshots of this VM that carry exactly the new
                                                    // name are destroyed, together with their disks,
                                                    // first. Each run type has its own prefix, so a
                                                    // differential or incremental run never removes the
                                                    // full run's snapshot, which the .xbk file names as
                                                    // the base.
                                                    foreach (XenRef<VM> ss in lstSnapshots)
                                                    {
                                                        VM SnapshotActual = VM.get_record(session, ss);
                                                        if (SnapshotActual.Name() == SnapshotName)
                                                        {
                                                            DeleteSnapshot(session, ss);
                                                        }
                                                    }
                                                    message = idiomaXenBackup.LeerTexto("Results", "MensageResults31", "Realizando Snapshot.");
                                                    logXenBackup.Log(message);
                                                    sincronizacionXenBackup.TareaActual = message;
                                                    try
                                                    {
                                                        // On success OriginalRef is switched to the
                                                        // snapshot, so every export or copy below reads the
                                                        // snapshot rather than the running VM.
                                                        OriginalRef = VM.snapshot(session, VMRef, SnapshotName);
                                                        if (!is_null_ref(OriginalRef))
                                                        {
                                                            // Clears the template and HA always-run flags on the
                                                            // snapshot record before it is exported or copied.
                                                            VM.set_is_a_template(session, OriginalRef, false);
                                                            VM.set_ha_always_run(session, OriginalRef, false);
                                                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults32", "El Snapshot se ha realizado."));
                                                        }
                                                        else
                                                        {
                                                            // A null reference from the snapshot call is handled
                                                            // like an exception: the VM is marked "02" and its
                                                            // export is skipped.
                                                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults35", "No se ha podido realizar el Snapshot."));
                                                            switch (Resultados.TareaResultado)
                                                            {
                                                                case "":
                                                                case "02":
                                                                    Resultados.TareaResultado = "02";
                                                                    break;
                                                                case "00":
                                                                case "01":
                                                                    Resultados.TareaResultado = "01";
                                                                    break;
                                                            }
                                                            vm_backup = false;
                                                            Resultados.VMResultado = "02";
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults35", "No se ha podido realizar el Snapshot."));
                                                        logXenBackup.Log("Error: $Value1".Replace("$Value1",ex.Message));
                                                        switch (Resultados.TareaResultado)
                                                        {
                                                            case "":
                                                            case "02":
                                                                Resultados.TareaResultado = "02";
                                                                break;
                                                            case "00":
                                                            case "01":
                                                                Resultados.TareaResultado = "01";
                                                                break;
                                                        }
                                                        vm_backup = false;
                                                        Resultados.VMResultado = "02";
                                                    }
                                                }
                                            }

                                            // ***** INICIAR MAQUINA 1ª PARTE *****
                                            if (vm_backup && !sincronizacionXenBackup.Cancelar)
                                            {
                                                // With a live backup and ReiniciarVM, the VM was
                                                // stopped only so the snapshot could be taken. It is
                                                // started again here, before the export, so its
                                                // downtime ends once the snapshot exists.
                                                if (vm_powerstate == vm_power_state.Running && Tarea.BackupLive && Tarea.ReiniciarVM)
                                                {
                                                    // The state is read again because the VM was stopped
                                                    // above. VM.start is called with start_paused and
                                                    // force both false.
                                                    VMActual = VM.get_record(session, VMRef);
                                                    if (!VMActual.IsRunning())
                                                    {
                                                        message = idiomaXenBackup.LeerTexto("Results", "MensageResults28", "Iniciando máquina virtual.");
                                                        logXenBackup.Log(message);
                                                        sincronizacionXenBackup.TareaActual = message;
                                                        VM.start(session, VMRef, false, false);
                                                        VMActual = VM.get_record(session, VMRef);
                                                        if (VMActual.IsRunning())
                                                        {
                                                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults29", "Máquina virtual iniciada."));
                                                        }
                                                        else
                                                        {
                                                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults30", "La Máquina virtual no se ha podido iniciar."));
                                                        }
                                                    }
                                                }
                                            }

                                            // ***** EXPORTAR VM *****
                                            if (vm_backup && !sincronizacionXenBackup.Cancelar)
                                            {
                                                // SRecord is the snapshot for a live backup and the
                                                // VM itself otherwise. Its uuid is what the XVA
                                                // export uses and what the .xbk file records as the
                                                // base snapshot.
                                                VM SRecord = VM.get_record(session, OriginalRef);
                                                bool exportvm = false;

                                                // ExportarDiscos writes each selected disk as its
                                                // own VHD file, and only for folder destinations.
                                                // The else branch handles the whole-VM export, the
                                                // storage copy and the differential paths.
                                                if (Tarea.ExportarDiscos)
                                                {
                                                    if (Tarea.DestinoXVA)
                                                    {
                                                        // Each VM gets its own folder. Example: Destino
                                                        // "D:\Backups\", VM "web", MantenerVersiones 3, task
                                                        // 7 and NuevaVersion 2 give "D:\Backups\web_t7_v2\".
                                                        // With one version kept, the folder is just "web".
                                                        string Destino = Tarea.Destino;
                                                        Destino = Destino + Program.RepararPath(Tarea.get_VM_Name(I));
                                                        if (Tarea.MantenerVersiones > 1)
                                                        {
                                                            Destino = Destino + "_t" + Tarea.ID.ToString() + "_v" + Tarea.NuevaVersion.ToString();
                                                        }
                                                        // Deleting and recreating the folder leaves it
                                                        // empty, so an older backup in the same slot is
                                                        // replaced and only this run's VHD files remain.
                                                        Program.DeleteDir(Destino);
                                                        Program.NewDir(Destino);
                                                        Destino = Destino + "\\";
                                                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults87", "Exportar los discos seleccionados a VHD"));
                                                        // Every disk loop below walks slots 0 to 19 of this
                                                        // list. For each slot the code reads whether it is
                                                        // selected, plus its uuid, name, size and an error
                                                        // flag.
                                                        discosXB discosvm = Tarea.get_VM_VDI(session, I, VMRef, OriginalRef);
                                                        // resultado is this VM's disk-level outcome, merged
                                                        // per disk: all successes give "00", all failures
                                                        // "02", a mix "01". It stays empty when no disk was
                                                        // selected.
                                                        string resultado = "";
                                                        // Tamano sums the bytes of all exported disks, while
                                                        // TamanoNuevo keeps the size of the last one.
                                                        // Together they decide below whether a total line is
                                                        // logged.
                                                        ulong Tamano = 0;
                                                        ulong TamanoNuevo = 0;
                                                        for (int D = 0; D < 20; D++)
                                                        {
                                                            // Unselected slots are skipped, and so is every
                                                            // remaining disk once Cancelar is set.
                                                            if (discosvm.get_vdibackup(D) && !sincronizacionXenBackup.Cancelar)
                                                            {
                                                                // One VHD per disk, named after the disk inside the
                                                                // VM's folder, for example
                                                                // "...\web_t7_v2\System.vhd".
                                                                string archivovhd = Destino + Program.RepararPath(discosvm.get_vdiname(D)) + ".vhd";
                                                                message = idiomaXenBackup.LeerTexto("Results", "MensageResults89", "Exportando el disco: $Value1 de la MV $Value2");
                                                                message = message.Replace("$Value1", discosvm.get_vdiname(D));
                                                                message = message.Replace("$Value2", Tarea.get_VM_Name(I));
                                                                logXenBackup.Log(message);
                                                                sincronizacionXenBackup.TareaActual = message;
                                                                // Progress restarts at 0 for each disk.
                                                                sincronizacionXenBackup.PBActual = 0;

                                                                // Checks the target drive against the disk's size
                                                                // before exporting, with 1024³ as the third
                                                                // argument. A failed check marks the disk as failed
                                                                // without starting an export.
                                                                if (Program.EspacioDisponible(archivovhd, discosvm.get_vdisize(D), (1024 * 1024 * 1024)))
                                                                {
                                                                    if (ExportVDI_xe(session, discosvm.get_vdiuuid(D), archivovhd))
                                                                    {
                                                                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults90", "Exportación completada."));
                                                                        message = idiomaXenBackup.LeerTexto("Results", "MensageResults91", "Tamaño del disco $Value1: $Value2");
                                                                        message = message.Replace("$Value1", discosvm.get_vdiname(D));
                                                                        message = message.Replace("$Value2", Program.TamanoArchivoEn(archivovhd, "MB") + " MB");
                                                                        logXenBackup.Log(message);
                                                                        // A successful disk keeps resultado at "00" while
                                                                        // every disk so far has succeeded, and makes it "01"
                                                                        // once any disk has failed.
                                                                        switch (resultado)
                                                                        {
                                                                            case "":
                                                                            case "00":
                                                                                resultado = "00";
                                                                                break;
                                                                            case "01":
                                                                            case "02":
                                                                                resultado = "01";
                                                                                break;
                                                                        }
                                                                        TamanoNuevo = Program.TamanoArchivo(archivovhd);
                                                                        // VMTamano adds each disk in whole megabytes,
                                                                        // truncated. A 1,610,612,736-byte file adds 1536; a
                                                                        // 1,000,000-byte file adds 0.
                                                                        Resultados.VMTamano += TamanoNuevo / (1024 * 1024);
                                                                        Tamano += TamanoNuevo;
                                                                    }
                                                                    else
                                                                    {
                                                                        switch (resultado)
                                                                        {
                                                                            case "":
                                                                            case "02":
                                                                                resultado = "02";
                                                                                break;
                                                                            case "00":
                                                                            case "01":
                                                                                resultado = "01";
                                                                                break;
                                                                        }
                                                                        // An export that returned false because Cancelar was
                                                                        // set is logged as a user cancellation rather than a
                                                                        // failure. Either way the disk counts as failed.
                                                                        if (!sincronizacionXenBackup.Cancelar)
                                                                        {
                                                                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults93", "La exportación ha fallado."));
                                                                        }
                                                                        else
                                                                        {
                                                                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults51", "Cancelado por el usuario."));
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults92", "No se puede exportar el disco por falta de espacio disponible o el formato de la unidad."));
                                                                    switch (resultado)
                                                                    {
                                                                        case "":
                                                                        case "02":
                                                                            resultado = "02";
                                                                            break;
                                                                        case "00":
                                                                        case "01":
                                                                            resultado = "01";
                                                                            break;
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // An unselected slot with its error flag set means
                                                                // the task's disk selection no longer matches the
                                                                // VM. resultado is forced to "02", overriding any
                                                                // earlier disk success, and setting D to 20 ends the
                                                                // loop after this pass.
                                                                if (discosvm.get_vdierror(D))
                                                                {
                                                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults88", "Los discos seleccionados no coinciden con los actuales. Actualice la tarea de backup."));
                                                                    resultado = "02";
                                                                    D = 20;
                                                                }
                                                            }
                                                        }
                                                        // The total is logged only when it exceeds the last
                                                        // disk's size, which means more than one disk
                                                        // contributed. Disks of 3 GB and 2 GB give 5 GB
                                                        // against 2 GB, so the total is logged; a single
                                                        // disk has already been reported on its own.
                                                        if (Tamano!=0)
                                                        {
                                                            if (Tamano>TamanoNuevo)
                                                            {
                                                                message = idiomaXenBackup.LeerTexto("Results", "MensageResults44", "Total exportado: $Value1");
                                                                message = message.Replace("$Value1", Program.FormatBytes((long)Tamano, "MB"));
                                                                logXenBackup.Log(message);
                                                            }
                                                        }

                                                        // Turns resultado into the VM result and merges it
                                                        // into the task result. An empty resultado, meaning
                                                        // nothing was selected, counts as success. A VM
                                                        // whose disks all failed leaves a "02" task at "02"
                                                        // but turns an empty, "00" or "01" task into "01".
                                                        switch (resultado)
                                                        {
                                                            case "":
                                                            case "00":
                                                                Resultados.VMResultado = "00";
                                                                switch (Resultados.TareaResultado)
                                                                {
                                                                    case "":
                                                                    case "00":
                                                                        Resultados.TareaResultado = "00";
                                                                        break;
                                                                    case "01":
                                                                    case "02":
                                                                        Resultados.TareaResultado = "01";
                                                                        break;
                                                                }
                                                                break;
                                                            case "01":
                                                                Resultados.VMResultado = "01";
                                                                Resultados.TareaResultado = "01";
                                                                break;
                                                            case "02":
                                                                Resultados.VMResultado = "02";
                                                                switch (Resultados.TareaResultado)
                                                                {
                                                                    case "":
                                                                    case "00":
                                                                    case "01":
                                                                        Resultados.TareaResultado = "01";
                                                                        break;
                                                                    case "02":
                                                                        Resultados.TareaResultado = "02";
                                                                        break;
                                                                }
                                                                break;
                                                        }
                                                        // The VM time runs from VMFechaInicio, and
                                                        // TareaTamano accumulates the megabyte totals of all
                                                        // VMs.
                                                        Resultados.VMTiempo = Program.Diferencia2Fechas(VMFechaInicio, DateTime.Now);
                                                        Resultados.TareaTamano += Resultados.VMTamano;
                                                    }
                                                }
                                                else
                                                {
                                                    // In the whole-VM path, resultado records only
                                                    // disk-selection problems, and any non-empty value
                                                    // stops the export or copy.
                                                    string resultado = "";
                                                    // With Modo other than 0, the disk selection is
                                                    // enforced first: unselected disks in the list read
                                                    // for OriginalRef are destroyed, so they are left
                                                    // out of what is exported or copied. A slot error or
                                                    // a failed delete ends the loop through D = 20.
                                                    if (Tarea.Modo != 0)
                                                    {
                                                        discosXB discosvm = Tarea.get_VM_VDI(session, I, VMRef, OriginalRef);
                                                        for (int D = 0; D < 20; D++)
                                                        {
                                                            // An empty uuid marks an unused slot, which is
                                                            // skipped.
                                                            if (discosvm.get_vdiuuid(D) != "")
                                                            {
                                                                if (discosvm.get_vdierror(D))
                                                                {
                                                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults88", "Los discos seleccionados no coinciden con los actuales. Actualice la tarea de backup."));
                                                                    resultado = "02";
                                                                    D = 20;
                                                                }
                                                                else
                                                                {
                                                                    if (discosvm.get_vdibackup(D))
                                                                    {
                                                                        // Included and removed disks are logged only on full
                                                                        // runs, but unselected disks are deleted on every
                                                                        // run.
                                                                        if (Tarea.TipoEjecucion == "Completa")
                                                                        {
                                                                            message = idiomaXenBackup.LeerTexto("Results", "MensageResults96", "Incluido el disco: $Value1 en este backup.");
                                                                            message = message.Replace("$Value1", discosvm.get_vdiname(D));
                                                                            logXenBackup.Log(message);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        if (Tarea.TipoEjecucion == "Completa")
                                                                        {
                                                                            message = idiomaXenBackup.LeerTexto("Results", "MensageResults97", "Eliminado el disco: $Value1 de este backup.");
                                                                            message = message.Replace("$Value1", discosvm.get_vdiname(D));
                                                                            logXenBackup.Log(message);
                                                                        }
                                                                        // DeleteVDI also returns true when the disk
                                                                        // reference resolves to null. Only an exception
                                                                        // counts as a failed delete.
                                                                        if (!DeleteVDI(session, discosvm.get_vdiuuid(D)))
                                                                        {
                                                                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults98", "No se ha podido eliminar el disco de este backup."));
                                                                            resultado = "02";
                                                                            D = 20;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // exportvm becomes true only when no disk step has
                                                    // set resultado. Otherwise the VM is marked "02"
                                                    // with zero size and the time spent so far.
                                                    if (resultado == "")
                                                    {
                                                        exportvm = true;
                                                    }
                                                    else
                                                    {
                                                        switch (Resultados.TareaResultado)
                                                        {
                                                            case "":
                                                            case "02":
                                                                Resultados.TareaResultado = "02";
                                                                break;
                                                            case "00":
                                                            case "01":
                                                                Resultados.TareaResultado = "01";
                                                                break;
                                                        }
                                                        Resultados.VMResultado = "02";
                                                        Resultados.VMTamano = 0;
                                                        Resultados.VMTiempo = Program.Diferencia2Fechas(VMFechaInicio, DateTime.Now);
                                                    }

                                                    if (exportvm)
                                                    {
                                                        if (Tarea.DestinoXVA)
                                                        {
                                                            // Folder destination, full run. A full-only task
                                                            // writes one file, such as
                                                            // "D:\Backups\web_t7_v2.xva" when several versions
                                                            // are kept or "web.xva" with one. A differential or
                                                            // incremental task puts its full copy in a per-task
                                                            // folder, such as "web_t7\v2\web_Full.xva", next to
                                                            // the .xbk file that later runs read.
                                                            if (Tarea.TipoEjecucion == "Completa")
                                                            {
                                                                string Destino = Tarea.Destino;
                                                                if (Tarea.TipoCopia == "Completa")
                                                                {
                                                                    Destino = Destino + Program.RepararPath(Tarea.get_VM_Name(I));
                                                                    if (Tarea.MantenerVersiones > 1)
                                                                    {
                                                                        Destino = Destino + "_t" + Tarea.ID.ToString() + "_v" + Tarea.NuevaVersion.ToString();
                                                                    }
                                                                    Destino += ".xva";
                                                                    // Any earlier file with the same name is removed
                                                                    // before the export writes it again.
                                                                    Program.DeleteFile(Destino);
                                                                }
                                                                else
                                                                {
                                                                    Destino = Destino + Program.RepararPath(Tarea.get_VM_Name(I)) + "_t" + Tarea.ID.ToString();
                                                                    if (Tarea.MantenerVersiones > 1)
                                                                    {
                                                                        // The parent per-task folder is only created, never
                                                                        // deleted, so other versions kept in it survive;
                                                                        // only this version's v<N> subfolder is wiped and
                                                                        // recreated. With a single version the whole
                                                                        // per-task folder is wiped, including the
                                                                        // differential and incremental sets stored inside
                                                                        // it.
                                                                        Program.NewDir(Destino);
                                                                        Destino = Destino + "\\v" + Tarea.NuevaVersion.ToString();
                                                                        Program.DeleteDir(Destino);
                                                                        Program.NewDir(Destino);
                                                                        Destino += "\\";
                                                                    }
                                                                    else
                                                                    {
                                                                        Program.DeleteDir(Destino);
                                                                        Program.NewDir(Destino);
                                                                        Destino += "\\";
                                                                    }
                                                                    Destino = Destino + Program.RepararPath(Tarea.get_VM_Name(I)) + "_Full.xva";
                                                                    Program.DeleteFile(Destino);
                                                                }


                                                                // Status and log show the full target path before
                                                                // the export starts.
                                                                message = idiomaXenBackup.LeerTexto("Results", "MensageResults24", "Exportando $Value1 en: $Value2");
                                                                message = message.Replace("$Value1", Tarea.get_VM_Name(I));
                                                                message = message.Replace("$Value2", Destino);
                                                                sincronizacionXenBackup.TareaActual = message;
                                                                sincronizacionXenBackup.PBActual = 0;
                                                                logXenBackup.Log(message);
                                                                // Requires room for the VM's disks as get_VM_Size
                                                                // reports them for the exported record, again with
                                                                // 1024³ as the third argument.
                                                                if (Program.EspacioDisponible(Destino, Tarea.get_VM_Size(session, OriginalRef), (1024 * 1024 * 1024)))
                                                                {
                                                                    // Exports through xe vm-export using the record's
                                                                    // uuid. The call blocks while it polls, and returns
                                                                    // false on an error or a cancellation.
                                                                    if (ExportVM_xe(session, SRecord.uuid, Destino))
                                                                    {
                                                                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults25", "Exportación completada."));
                                                                        message = idiomaXenBackup.LeerTexto("Results", "MensageResults26", "Tamaño del archivo de la exportación de la MV $Value1: $Value2");
                                                                        message = message.Replace("$Value1", Tarea.get_VM_Name(I));
                                                                        message = message.Replace("$Value2", Program.TamanoArchivoEn(Destino, "MB") + " MB");
                                                                        logXenBackup.Log(message);
                                                                        switch (Resultados.TareaResultado)
                                                                        {
                                                                            case "":
                                                                            case "00":
                                                                                Resultados.TareaResultado = "00";
                                                                                break;
                                                                            case "01":
                                                                            case "02":
                                                                                Resultados.TareaResultado = "01";
                                                                                break;
                                                                        }
                                                                        Resultados.VMResultado = "00";
                                                                        // The size is stored in whole megabytes: a
                                                                        // 10,737,418,240-byte file gives 10240.
                                                                        ulong size = Program.TamanoArchivo(Destino);
                                                                        size = size / (1024 * 1024);
                                                                        Resultados.VMTamano = size;
                                                                        Resultados.VMTiempo = Program.Diferencia2Fechas(VMFechaInicio, DateTime.Now);
                                                                        Resultados.TareaTamano = Resultados.TareaTamano + size;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (!sincronizacionXenBackup.Cancelar)
                                                                        {
                                                                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults27", "La exportación ha fallado."));
                                                                        }
                                                                        else
                                                                        {
                                                                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults51", "Cancelado por el usuario."));
                                                                        }
                                                                        switch (Resultados.TareaResultado)
                                                                        {
                                                                            case "":
                                                                            case "02":
                                                                                Resultados.TareaResultado = "02";
                                                                                break;
                                                                            case "00":
                                                                            case "01":
                                                                                Resultados.TareaResultado = "01";
                                                                                break;
                                                                        }
                                                                        Resultados.VMResultado = "02";
                                                                        // Even a failed export records the size of whatever
                                                                        // file is present at Destino, but the task total is
                                                                        // left unchanged.
                                                                        ulong size = Program.TamanoArchivo(Destino);
                                                                        size = size / (1024 * 1024);
                                                                        Resultados.VMTamano = size;
                                                                        Resultados.VMTiempo = Program.Diferencia2Fechas(VMFechaInicio, DateTime.Now);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Too little space marks the VM "02" with zero size,
                                                                    // without starting the export.
                                                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults94", "No se puede exportar la máquina virtual por falta de espacio disponible o el formato de la unidad."));
                                                                    switch (Resultados.TareaResultado)
                                                                    {
                                                                        case "":
                                                                        case "02":
                                                                            Resultados.TareaResultado = "02";
                                                                            break;
                                                                        case "00":
                                                                        case "01":
                                                                            Resultados.TareaResultado = "01";
                                                                            break;
                                                                    }
                                                                    Resultados.VMResultado = "02";
                                                                    Resultados.VMTamano = 0;
                                                                    Resultados.VMTiempo = Program.Diferencia2Fechas(VMFechaInicio, DateTime.Now);
                                                                }


                                                                // Only differential or incremental tasks keep an
                                                                // .xbk description of the full copy, in the same
                                                                // folder: "web_t7\v2\web.xbk" beside "web_Full.xva".
                                                                // Later runs read Snapshot_uuid and Snapshot_name
                                                                // from it to find the snapshot their differences are
                                                                // measured against.
                                                                if (Tarea.TipoCopia != "Completa")
                                                                {
                                                                    // Informacion de la tarea Completa para hacer las diferencias
                                                                    string InfoTareaCompleta = Destino.Replace("_Full.xva", ".xbk");
                                                                    clsIniFile clsIniFile = new clsIniFile();
                                                                    // The file is deleted and rebuilt on every full run.
                                                                    // The history sections of earlier differential or
                                                                    // incremental runs are dropped, and
                                                                    // Ultima_<TipoCopia> restarts at "0".
                                                                    Program.DeleteFile(InfoTareaCompleta);
                                                                    clsIniFile.NewFile(InfoTareaCompleta);
                                                                    clsIniFile.WriteValue("XenBackup", "Version", Program.AppVersion(), InfoTareaCompleta);
                                                                    clsIniFile.WriteValue("Tarea", "Nombre", Tarea.NombreTarea, InfoTareaCompleta);
                                                                    clsIniFile.WriteValue("Tarea", "ID", Tarea.ID.ToString(), InfoTareaCompleta);
                                                                    clsIniFile.WriteValue("Tarea", "Tipo", Tarea.TipoCopia, InfoTareaCompleta);
                                                                    clsIniFile.WriteValue("Tarea", "Versiones", Tarea.MantenerVersiones_DifInc.ToString(), InfoTareaCompleta);
                                                                    clsIniFile.WriteValue("Tarea", "Ultima_" + Tarea.TipoCopia, "0", InfoTareaCompleta);
                                                                    clsIniFile.WriteValue("Full", "Archivo", Destino, InfoTareaCompleta);
                                                                    clsIniFile.WriteValue("Full", "Fecha", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), InfoTareaCompleta);
                                                                    clsIniFile.WriteValue("Full", "Nombre_VM", Tarea.get_VM_Name(I), InfoTareaCompleta);
                                                                    clsIniFile.WriteValue("Full", "uuid_VM", Tarea.get_VM_ID(I), InfoTareaCompleta);
                                                                    // The snapshot uuid and name are written whatever
                                                                    // the export's outcome, and Resultado stores the VM
                                                                    // result alongside them.
                                                                    clsIniFile.WriteValue("Full", "Snapshot_uuid", SRecord.uuid, InfoTareaCompleta);
                                                                    clsIniFile.WriteValue("Full", "Snapshot_name", SRecord.Name(), InfoTareaCompleta);
                                                                    clsIniFile.WriteValue("Full", "Resultado", Resultados.VMResultado, InfoTareaCompleta);
                                                                    // The disk list is read again so each selected
                                                                    // slot's name, uuid and size can be written under
                                                                    // HD<n>_ keys, such as HD0_Nombre, HD0_uuid and
                                                                    // HD0_Size for slot 0.
                                                                    discosXB discosvm = Tarea.get_VM_VDI(session, I, VMRef, OriginalRef);
                                                                    for (int D = 0; D < 20; D++)
                                                                    {
                                                                        if (discosvm.get_vdibackup(D))
                                                                        {
                                                                            clsIniFile.WriteValue("Full", "HD" + D.ToString() + "_Nombre", discosvm.get_vdiname(D), InfoTareaCompleta);
                                                                            clsIniFile.WriteValue("Full", "HD" + D.ToString() + "_uuid", discosvm.get_vdiuuid(D).ToString(), InfoTareaCompleta);
                                                                            clsIniFile.WriteValue("Full", "HD" + D.ToString() + "_Size", discosvm.get_vdisize(D).ToString(), InfoTareaCompleta);
                                                                        }
                                                                    }

                                                                    // When several versions are kept, a per-VM index
                                                                    // file such as "web_t7\web.xbk" records the
                                                                    // versions. Each full run sets Ultima_Version to the
                                                                    // new number and rewrites the section Version<N>
                                                                    // with result, .xbk path and date.
                                                                    if (Tarea.MantenerVersiones > 1)
                                                                    {
                                                                        string SystemIni = Tarea.Destino;
                                                                        SystemIni = SystemIni + Program.RepararPath(Tarea.get_VM_Name(I)) + "_t" + Tarea.ID.ToString() + "\\";
                                                                        SystemIni = SystemIni + Program.RepararPath(Tarea.get_VM_Name(I)) + ".xbk";
                                                                        if (!File.Exists(SystemIni))
                                                                        {
                                                                            // The header is written only when the index file
                                                                            // does not exist yet, so the first full run with
                                                                            // versions sets its values.
                                                                            clsIniFile.NewFile(SystemIni);
                                                                            clsIniFile.WriteValue("XenBackup", "Version", Program.AppVersion(), SystemIni);
                                                                            clsIniFile.WriteValue("VM", "Nombre_VM", Tarea.get_VM_Name(I), SystemIni);
                                                                            clsIniFile.WriteValue("VM", "uuid_VM", Tarea.get_VM_ID(I), SystemIni);
                                                                            clsIniFile.WriteValue("Tarea", "Nombre", Tarea.NombreTarea, SystemIni);
                                                                            clsIniFile.WriteValue("Tarea", "ID", Tarea.ID.ToString(), SystemIni);
                                                                            clsIniFile.WriteValue("Tarea", "Tipo", Tarea.TipoCopia, SystemIni);
                                                                            clsIniFile.WriteValue("Tarea", "Versiones", Tarea.MantenerVersiones.ToString(), SystemIni);
                                                                        }
                                                                        clsIniFile.WriteValue("Tarea", "Ultima_Version", Tarea.NuevaVersion.ToString(), SystemIni);
                                                                        // The Version<N> section is cleared first, so values
                                                                        // from an earlier run with the same version number
                                                                        // do not remain.
                                                                        clsIniFile.DeleteSection("Version" + Tarea.NuevaVersion.ToString(), SystemIni);
                                                                        clsIniFile.WriteValue("Version" + Tarea.NuevaVersion.ToString(), "Resultado", Resultados.VMResultado, SystemIni);
                                                                        clsIniFile.WriteValue("Version" + Tarea.NuevaVersion.ToString(), "Archivo", InfoTareaCompleta, SystemIni);
                                                                        clsIniFile.WriteValue("Version" + Tarea.NuevaVersion.ToString(), "Fecha", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), SystemIni);
                                                                    }
                                                                }
                                                            }
                                                            else // Diferencial o Incremental
                                                            {
                                                                // Differential or incremental run. The folder is
                                                                // built with the same expressions as the full run's,
                                                                // such as "D:\Backups\web_t7\v2\", so it matches
                                                                // whenever NuevaVersion holds the number that run
                                                                // used. The .xbk written there by the full run is
                                                                // the one opened.
                                                                string Destino = Tarea.Destino;
                                                                Destino = Destino + Program.RepararPath(Tarea.get_VM_Name(I)) + "_t" + Tarea.ID.ToString();
                                                                if (Tarea.MantenerVersiones > 1)
                                                                {
                                                                    Destino = Destino + "\\v" + Tarea.NuevaVersion.ToString() + "\\";
                                                                }
                                                                else
                                                                {
                                                                    Destino += "\\";
                                                                }
                                                                string InfoTareaCompleta = Destino + Program.RepararPath(Tarea.get_VM_Name(I)) + ".xbk";

                                                                clsIniFile clsIniFile = new clsIniFile();
                                                                // TareaHistory names this run's section in the .xbk,
                                                                // built from TipoCopia and a number, such as
                                                                // "Diferencial2".
                                                                string TareaHistory = "";
                                                                // When several differential or incremental versions
                                                                // are kept, each run gets its own subfolder, such as
                                                                // "Dif_v2" or "Inc_v3", and Ultima_<TipoCopia> takes
                                                                // that number. Otherwise the single "Dif" or "Inc"
                                                                // subfolder is reused with number 1. The folder name
                                                                // follows TipoEjecucion, while the key and section
                                                                // follow TipoCopia.
                                                                if (Tarea.MantenerVersiones_DifInc > 1)
                                                                {
                                                                    if (Tarea.TipoEjecucion == "Diferencial")
                                                                    {
                                                                        Destino = Destino + "Dif_v" + Tarea.NuevaVersion_DifInc.ToString();
                                                                    }
                                                                    else
                                                                    {
                                                                        Destino = Destino + "Inc_v" + Tarea.NuevaVersion_DifInc.ToString();
                                                                    }
                                                                    // Wiping the subfolder removes the previous set
                                                                    // stored under the same name before the new VHDs are
                                                                    // written.
                                                                    Program.DeleteDir(Destino);
                                                                    Program.NewDir(Destino);
                                                                    // Written before the base snapshot is checked, so a
                                                                    // run that then fails has still moved
                                                                    // Ultima_<TipoCopia>.
                                                                    clsIniFile.WriteValue("Tarea", "Ultima_" + Tarea.TipoCopia, Tarea.NuevaVersion_DifInc.ToString(), InfoTareaCompleta);
                                                                    TareaHistory = Tarea.TipoCopia + Tarea.NuevaVersion_DifInc.ToString();
                                                                }
                                                                else
                                                                {
                                                                    if (Tarea.TipoEjecucion == "Diferencial")
                                                                    {
                                                                        Destino = Destino + "Dif";
                                                                    }
                                                                    else
                                                                    {
                                                                        Destino = Destino + "Inc";
                                                                    }
                                                                    Program.DeleteDir(Destino);
                                                                    Program.NewDir(Destino);
                                                                    clsIniFile.WriteValue("Tarea", "Ultima_" + Tarea.TipoCopia, "1", InfoTareaCompleta);
                                                                    TareaHistory = Tarea.TipoCopia + "1";
                                                                }
                                                                // Destino now ends with a separator so disk file
                                                                // names can be appended, as in
                                                                // "...\v2\Dif_v2\System.vhd".
                                                                Destino += "\\";

                                                                // Recuperar los datos de la ultima COMPLETA
                                                                string snapshot_uuid = clsIniFile.ReadValue("Full", "Snapshot_uuid", InfoTareaCompleta, "");
                                                                // The base snapshot comes from the .xbk. A missing
                                                                // file or key yields empty strings, so ExistVM
                                                                // returns null and the run fails below without
                                                                // exporting anything.
                                                                string snapshot_name = clsIniFile.ReadValue("Full", "Snapshot_name", InfoTareaCompleta, "");
                                                                XenRef<VM> RefOrigen = ExistVM(session, snapshot_uuid, snapshot_name);
                                                                if (RefOrigen != null)
                                                                {
                                                                    // This run's section is cleared before it is
                                                                    // written, so entries from an earlier run with the
                                                                    // same name do not remain. Resultado starts empty
                                                                    // and is updated as disks finish.
                                                                    clsIniFile.DeleteSection(TareaHistory, InfoTareaCompleta);
                                                                    clsIniFile.WriteValue(TareaHistory, "Destino", Destino, InfoTareaCompleta);
                                                                    clsIniFile.WriteValue(TareaHistory, "Fecha", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), InfoTareaCompleta);
                                                                    clsIniFile.WriteValue(TareaHistory, "Resultado", resultado, InfoTareaCompleta);
                                                                    // Old and new disk lists are paired by slot index:
                                                                    // the base for slot D is the disk in slot D of the
                                                                    // base snapshot. Both lists must therefore place the
                                                                    // same disk in the same slot.
                                                                    discosXB discosvm_Old = Tarea.get_VM_VDI(session, I, VMRef, RefOrigen);
                                                                    discosXB discosvm_New = Tarea.get_VM_VDI(session, I, VMRef, OriginalRef);
                                                                    // Sizes are kept as in the per-disk path: a byte
                                                                    // total, and the size of the last disk.
                                                                    ulong Tamano = 0;
                                                                    ulong TamanoNuevo = 0;
                                                                    for (int D = 0; D < 20; D++)
                                                                    {
                                                                        if (discosvm_New.get_vdibackup(D) && !sincronizacionXenBackup.Cancelar)
                                                                        {

                                                                            string archivovhd = Destino + Program.RepararPath(discosvm_New.get_vdiname(D)) + ".vhd";

                                                                            message = idiomaXenBackup.LeerTexto("Results", "MensageResults89", "Exportando el disco: $Value1 de la MV $Value2");
                                                                            message = message.Replace("$Value1", discosvm_New.get_vdiname(D));
                                                                            message = message.Replace("$Value2", Tarea.get_VM_Name(I));
                                                                            logXenBackup.Log(message);
                                                                            sincronizacionXenBackup.TareaActual = message;
                                                                            sincronizacionXenBackup.PBActual = 0;
                                                                            
                                                                            // Exports only the difference between the current
                                                                            // disk and the base snapshot's disk, through xe
                                                                            // vdi-export with a base argument.
                                                                            if (ExportVDI_Diff_xe(session, discosvm_New.get_vdiuuid(D), discosvm_Old.get_vdiuuid(D), archivovhd))
                                                                            {
                                                                                logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults90", "Exportación completada."));
                                                                                message = idiomaXenBackup.LeerTexto("Results", "MensageResults91", "Tamaño del disco $Value1: $Value2");
                                                                                message = message.Replace("$Value1", discosvm_New.get_vdiname(D));
                                                                                // Here the size is formatted by FormatBytes with an
                                                                                // empty unit argument, while the per-disk path asks
                                                                                // for megabytes.
                                                                                message = message.Replace("$Value2", Program.FormatBytes((long)Program.TamanoArchivo(archivovhd), ""));
                                                                                logXenBackup.Log(message);
                                                                                switch (resultado)
                                                                                {
                                                                                    case "":
                                                                                    case "00":
                                                                                        resultado = "00";
                                                                                        break;
                                                                                    case "01":
                                                                                    case "02":
                                                                                        resultado = "01";
                                                                                        break;
                                                                                }
                                                                                TamanoNuevo = Program.TamanoArchivo(archivovhd);
                                                                                // The same whole-megabyte truncation as the per-disk
                                                                                // path.
                                                                                Resultados.VMTamano += TamanoNuevo / (1024 * 1024);
                                                                                Tamano += TamanoNuevo;

                                                                                // The section's Resultado is rewritten after every
                                                                                // disk, so a run that stops midway still leaves its
                                                                                // outcome so far. Each disk gets its name, file,
                                                                                // date, size in bytes and "00".
                                                                                clsIniFile.WriteValue(TareaHistory, "Resultado", resultado, InfoTareaCompleta);
                                                                                clsIniFile.WriteValue(TareaHistory, "HD" + D.ToString() + "_Nombre", discosvm_New.get_vdiname(D), InfoTareaCompleta);
                                                                                clsIniFile.WriteValue(TareaHistory, "HD" + D.ToString() + "_Archivo", archivovhd, InfoTareaCompleta);
                                                                                clsIniFile.WriteValue(TareaHistory, "HD" + D.ToString() + "_Fecha", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), InfoTareaCompleta);
                                                                                clsIniFile.WriteValue(TareaHistory, "HD" + D.ToString() + "_Size", TamanoNuevo.ToString(), InfoTareaCompleta);
                                                                                clsIniFile.WriteValue(TareaHistory, "HD" + D.ToString() + "_Resultado", "00", InfoTareaCompleta);

                                                                            }
                                                                            else
                                                                            {
                                                                                switch (resultado)
                                                                                {
                                                                                    case "":
                                                                                    case "02":
                                                                                        resultado = "02";
                                                                                        break;
                                                                                    case "00":
                                                                                    case "01":
                                                                                        resultado = "01";
                                                                                        break;
                                                                                }
                                                                                if (!sincronizacionXenBackup.Cancelar)
                                                                                {
                                                                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults93", "La exportación ha fallado."));
                                                                                }
                                                                                else
                                                                                {
                                                                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults51", "Cancelado por el usuario."));
                                                                                }
                                                                                clsIniFile.WriteValue(TareaHistory, "Resultado", resultado, InfoTareaCompleta);
                                                                                clsIniFile.WriteValue(TareaHistory, "HD" + D.ToString() + "_Nombre", discosvm_New.get_vdiname(D), InfoTareaCompleta);
                                                                                clsIniFile.WriteValue(TareaHistory, "HD" + D.ToString() + "_Archivo", archivovhd, InfoTareaCompleta);
                                                                                clsIniFile.WriteValue(TareaHistory, "HD" + D.ToString() + "_Fecha", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), InfoTareaCompleta);
                                                                                // A failed disk is recorded with size "0" and result
                                                                                // "02", under the same HD<n>_ keys as a success.
                                                                                clsIniFile.WriteValue(TareaHistory, "HD" + D.ToString() + "_Size", "0", InfoTareaCompleta);
                                                                                clsIniFile.WriteValue(TareaHistory, "HD" + D.ToString() + "_Resultado", "02", InfoTareaCompleta);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // As in the per-disk path, an unselected slot with
                                                                            // its error flag set fails the VM and ends the loop.
                                                                            if (discosvm_New.get_vdierror(D))
                                                                            {
                                                                                logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults88", "Los discos seleccionados no coinciden con los actuales. Actualice la tarea de backup."));
                                                                                resultado = "02";
                                                                                D = 20;
                                                                            }
                                                                        }
                                                                    }
                                                                    // Same rule as the per-disk path: the total is
                                                                    // logged only when more than one disk contributed.
                                                                    if (Tamano != 0)
                                                                    {
                                                                        if (Tamano > TamanoNuevo)
                                                                        {
                                                                            message = idiomaXenBackup.LeerTexto("Results", "MensageResults44", "Total exportado: $Value1");
                                                                            message = message.Replace("$Value1", Program.FormatBytes((long)Tamano, "MB"));
                                                                            logXenBackup.Log(message);
                                                                        }
                                                                    }

                                                                    // Same mapping from resultado to VM and task results
                                                                    // as the per-disk path.
                                                                    switch (resultado)
                                                                    {
                                                                        case "":
                                                                        case "00":
                                                                            Resultados.VMResultado = "00";
                                                                            switch (Resultados.TareaResultado)
                                                                            {
                                                                                case "":
                                                                                case "00":
                                                                                    Resultados.TareaResultado = "00";
                                                                                    break;
                                                                                case "01":
                                                                                case "02":
                                                                                    Resultados.TareaResultado = "01";
                                                                                    break;
                                                                            }
                                                                            break;
                                                                        case "01":
                                                                            Resultados.VMResultado = "01";
                                                                            Resultados.TareaResultado = "01";
                                                                            break;
                                                                        case "02":
                                                                            Resultados.VMResultado = "02";
                                                                            switch (Resultados.TareaResultado)
                                                                            {
                                                                                case "":
                                                                                case "00":
                                                                                case "01":
                                                                                    Resultados.TareaResultado = "01";
                                                                                    break;
                                                                                case "02":
                                                                                    Resultados.TareaResultado = "02";
                                                                                    break;
                                                                            }
                                                                            break;
                                                                    }
                                                                    Resultados.VMTiempo = Program.Diferencia2Fechas(VMFechaInicio, DateTime.Now);
                                                                    Resultados.TareaTamano = Resultados.TareaTamano + Resultados.VMTamano;
                                                                    // Stores this run's merged outcome in its .xbk
                                                                    // section once all disks are done.
                                                                    clsIniFile.WriteValue(TareaHistory, "Resultado", resultado, InfoTareaCompleta);
                                                                }
                                                                else
                                                                {
                                                                    // No base snapshot was found by the uuid or name
                                                                    // stored in the .xbk. The VM fails with "02", and
                                                                    // nothing is exported.
                                                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults100", "No se puede realizar una copia $Value1 de la máquina virtual porque no existe el snapshot de la versión completa.").Replace("$Value1", Tarea.TipoEjecucion));

                                                                    switch (Resultados.TareaResultado)
                                                                    {
                                                                        case "":
                                                                        case "02":
                                                                            Resultados.TareaResultado = "02";
                                                                            break;
                                                                        case "00":
                                                                        case "01":
                                                                            Resultados.TareaResultado = "01";
                                                                            break;
                                                                    }
                                                                    vm_backup = false;
                                                                    Resultados.VMResultado = "02";
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // copia en SR XenSrv
                                                            string Destino = "XBK_" + Tarea.get_VM_Name(I);
                                                            // Storage destination. The copy is named "XBK_" plus
                                                            // the VM name, with "_t<ID>_v<N>" appended when
                                                            // several versions are kept, such as
                                                            // "XBK_web_t7_v2".
                                                            if (Tarea.MantenerVersiones > 1)
                                                            {
                                                                Destino = Destino + "_t" + Tarea.ID.ToString() + "_v" + Tarea.NuevaVersion.ToString();
                                                            }
                                                            // An empty uuid makes ExistVM look up by name only.
                                                            // An existing VM with that name, the last one listed
                                                            // if there are several, is destroyed with its disks
                                                            // before the new copy is made.
                                                            XenRef<VM> ExistRef = ExistVM(session, "", Destino);
                                                            if (!is_null_ref(ExistRef))
                                                            {
                                                                logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults80", "Eliminando máquina virtual: $Value1").Replace("$Value1", Destino));
                                                                DeleteSnapshot(session, ExistRef);
                                                                // The name is looked up again to confirm the
                                                                // removal. If a VM of that name remains, the VM
                                                                // fails and no copy is attempted.
                                                                if (is_null_ref(ExistVM(session, "", Destino)))
                                                                {
                                                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults81", "Máquina virtual eliminada."));
                                                                }
                                                                else
                                                                {
                                                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults82", "No se ha podido eliminar la máquina virtual: $Value1").Replace("$Value1", Destino));
                                                                    switch (Resultados.TareaResultado)
                                                                    {
                                                                        case "":
                                                                        case "02":
                                                                            Resultados.TareaResultado = "02";
                                                                            break;
                                                                        case "00":
                                                                        case "01":
                                                                            Resultados.TareaResultado = "01";
                                                                            break;
                                                                    }
                                                                    vm_backup = false;
                                                                    Resultados.VMResultado = "02";
                                                                }
                                                            }
                                                            if (vm_backup && !sincronizacionXenBackup.Cancelar)
                                                            {
                                                                message = idiomaXenBackup.LeerTexto("Results", "MensageResults83", "Copiando máquina virtual: $Value1 en storage: $Value2");
                                                                message = message.Replace("$Value1", Tarea.get_VM_Name(I));
                                                                message = message.Replace("$Value2", Resultados.DestinoSRName);
                                                                sincronizacionXenBackup.TareaActual = message;
                                                                sincronizacionXenBackup.PBActual = 0;
                                                                logXenBackup.Log(message);

                                                                // The SR record is read again so its current free
                                                                // space is used. The copy proceeds only when free
                                                                // space is strictly greater than the VM's disk size.
                                                                XenRef<SR> DestinoRef = SR.get_by_uuid(session, Tarea.Destino);
                                                                SR sr = SR.get_record(session, DestinoRef);

                                                                // FreeSpace is cast to ulong so it can be compared
                                                                // with the value from get_VM_Size.
                                                                ulong espacioLibre = (ulong)sr.FreeSpace();
                                                                if (espacioLibre > Tarea.get_VM_Size(session, OriginalRef))
                                                                {
                                                                    // The date format is itself a localized text, so the
                                                                    // format string comes from the language files, with
                                                                    // "dd/MM/yyyy HH:mm:ss" as the fallback.
                                                                    string Description = idiomaXenBackup.LeerTexto("ExecXB", "MensageExecXB06", "Backup realizado el: $Value1");
                                                                    string strFecha = DateTime.Now.ToString(idiomaXenBackup.LeerTexto("ExecXB", "MensageExecXB07", "dd/MM/yyyy HH:mm:ss"));
                                                                    Description = Description.Replace("$Value1", strFecha);

                                                                    // Copies OriginalRef (the snapshot, for a live
                                                                    // backup) into the SR in Tarea.DestinoRef under the
                                                                    // name built above, then sets this description on
                                                                    // the new VM.
                                                                    if (CopyVM(session, OriginalRef, Tarea.DestinoRef, Destino, Description))
                                                                    {
                                                                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults84", "Copia al storage completada."));
                                                                        message = idiomaXenBackup.LeerTexto("Results", "MensageResults86", "Tamaño total de los discos de la MV $Value1 copiada: $Value2");
                                                                        message = message.Replace("$Value1", Tarea.get_VM_Name(I));
                                                                        // Logs the disk size that get_VM_Size reports for
                                                                        // the copied record, formatted in megabytes.
                                                                        message = message.Replace("$Value2", Program.FormatBytes((long)Tarea.get_VM_Size(session, OriginalRef), "MB"));
                                                                        logXenBackup.Log(message);
                                                                        switch (Resultados.TareaResultado)
                                                                        {
                                                                            case "":
                                                                            case "00":
                                                                                Resultados.TareaResultado = "00";
                                                                                break;
                                                                            case "01":
                                                                            case "02":
                                                                                Resultados.TareaResultado = "01";
                                                                                break;
                                                                        }
                                                                        Resultados.VMResultado = "00";
                                                                        // The stored size is the VM's disk size from
                                                                        // get_VM_Size, converted to whole megabytes, not a
                                                                        // measured file size.
                                                                        ulong size = Tarea.get_VM_Size(session, OriginalRef);
                                                                        size = size / (1024 * 1024);
                                                                        Resultados.VMTamano = size;
                                                                        Resultados.VMTiempo = Program.Diferencia2Fechas(VMFechaInicio, DateTime.Now);
                                                                        Resultados.TareaTamano = Resultados.TareaTamano + size;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (!sincronizacionXenBackup.Cancelar)
                                                                        {
                                                                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults85", "La copia ha fallado."));
                                                                        }
                                                                        else
                                                                        {
                                                                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults51", "Cancelado por el usuario."));
                                                                        }
                                                                        switch (Resultados.TareaResultado)
                                                                        {
                                                                            case "":
                                                                            case "02":
                                                                                Resultados.TareaResultado = "02";
                                                                                break;
                                                                            case "00":
                                                                            case "01":
                                                                                Resultados.TareaResultado = "01";
                                                                                break;
                                                                        }
                                                                        Resultados.VMResultado = "02";
                                                                        Resultados.VMTamano = 0;
                                                                        Resultados.VMTiempo = Program.Diferencia2Fechas(VMFechaInicio, DateTime.Now);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Too little free space in the SR marks the VM "02"
                                                                    // with zero size, and nothing is written to the SR.
                                                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults95", "No se puede copiar la máquina virtual por falta de espacio disponible en el storage de destino."));
                                                                    switch (Resultados.TareaResultado)
                                                                    {
                                                                        case "":
                                                                        case "02":
                                                                            Resultados.TareaResultado = "02";
                                                                            break;
                                                                        case "00":
                                                                        case "01":
                                                                            Resultados.TareaResultado = "01";
                                                                            break;
                                                                    }
                                                                    Resultados.VMResultado = "02";
                                                                    Resultados.VMTamano = 0;
                                                                    Resultados.VMTiempo = Program.Diferencia2Fechas(VMFechaInicio, DateTime.Now);
                                                                }
                                                            }
                                                        }

                                                    }
                                                }
                                            }

                                            // ***** Eliminar el SNAPSHOT en los backup Live
                                            if (Tarea.BackupLive)
                                            {
                                                // The snapshot is removed only if one was taken.
                                                // OriginalRef differs from VMRef only after a
                                                // successful snapshot call, and a null reference is
                                                // skipped.
                                                if (!is_null_ref(OriginalRef))
                                                {
                                                    if (OriginalRef != VMRef)
                                                    {
                                                        // A snapshot is kept only after a successful run of
                                                        // a differential or incremental task, except a
                                                        // differential task's differential run. Example:
                                                        // TipoCopia "Diferencial", TipoEjecucion "Completa"
                                                        // and VMResultado "00" keep the snapshot, which the
                                                        // .xbk names as the base. A VM whose result is not
                                                        // "00" always loses its snapshot.
                                                        if (((Tarea.TipoCopia == "Completa") || (Tarea.TipoCopia == "Diferencial" && Tarea.TipoEjecucion == "Diferencial")) || (Resultados.VMResultado != "00"))
                                                        {
                                                            message = idiomaXenBackup.LeerTexto("Results", "MensageResults36", "Eliminando Snapshot.");
                                                            logXenBackup.Log(message);
                                                            sincronizacionXenBackup.TareaActual = message;
                                                            DeleteSnapshot(session, OriginalRef);
                                                            // ExistSS reports whether the reference still reads
                                                            // as a snapshot. DeleteSnapshot swallows its own
                                                            // errors, so this check is how a failed removal is
                                                            // noticed.
                                                            if (ExistSS(session, OriginalRef))
                                                            {
                                                                logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults38", "No se ha podido eliminar el Snapshot."));
                                                            }
                                                            else
                                                            {
                                                                logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults37", "Snapshot eliminado."));
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // ***** INICIAR MAQUINA 2ª PARTE *****
                                            if (vm_powerstate == vm_power_state.Running)
                                            {
                                                // Second restart: any VM that was running when its
                                                // turn began and is not running now is started,
                                                // whatever the backup outcome or cancellation. This
                                                // covers non-live backups, and a live restart above
                                                // that did not bring the VM up.
                                                VMActual = VM.get_record(session, VMRef);
                                                if (!VMActual.IsRunning())
                                                {
                                                    message = idiomaXenBackup.LeerTexto("Results", "MensageResults28", "Iniciando máquina virtual.");
                                                    logXenBackup.Log(message);
                                                    sincronizacionXenBackup.TareaActual = message;
                                                    VM.start(session, VMRef, false, false);
                                                    VMActual = VM.get_record(session, VMRef);
                                                    if (VMActual.IsRunning())
                                                    {
                                                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults29", "Máquina virtual iniciada."));
                                                    }
                                                    else
                                                    {
                                                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults30", "La Máquina virtual no se ha podido iniciar."));
                                                    }
                                                }
                                            }
                                        }
                                        else {
                                            // An unlicensed VM fails with "02", zero size and time
                                            // "00:00:00", without being stopped or snapshotted.
                                            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults99", "No se realizará una copia de seguridad de esta máquina virtual porque no tiene una licencia asignada."));
                                            switch (Resultados.TareaResultado)
                                            {
                                                case "":
                                                case "02":
                                                    Resultados.TareaResultado = "02";
                                                    break;
                                                case "00":
                                                case "01":
                                                    Resultados.TareaResultado = "01";
                                                    break;
                                            }
                                            Resultados.VMResultado = "02";
                                            Resultados.VMTamano = 0;
                                            Resultados.VMTiempo = "00:00:00";
                                        }
                                    }
                                    else
                                    {
                                        // A VM found neither by uuid nor by name fails the same
                                        // way, and no VM state is changed.
                                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults39", "Máquina virtual NO reconocida. No se realizará el backup de este equipo."));
                                        switch (Resultados.TareaResultado)
                                        {
                                            case "":
                                            case "02":
                                                Resultados.TareaResultado = "02";
                                                break;
                                            case "00":
                                            case "01":
                                                Resultados.TareaResultado = "01";
                                                break;
                                        }
                                        Resultados.VMResultado = "02";
                                        Resultados.VMTamano = 0;
                                        Resultados.VMTiempo = "00:00:00";

                                    }
                                    // Stores this VM's result on the task through
                                    // set_reintentar_VM. get_reintentar_VM, which selects VMs at
                                    // the top of the loop, reads the same store.
                                    Tarea.set_reintentar_VM(I, Resultados.VMResultado);
                                }
                            }
                            // Counted for every VM slot, skipped ones included, so PasoActual
                            // reaches NumeroVM unless the loop is cancelled.
                            sincronizacionXenBackup.PasoActual += 1;
                        }

                        // The session is closed after the VM loop and before the end script and
                        // host shutdown, which run as external programs rather than through this
                        // session.
                        if (session != null)
                        {
                            session.logout();
                        }

                        //Ejecución del fichero de Final
                        if (!sincronizacionXenBackup.Cancelar)
                        {
                            // Runs ScriptFin after all VMs unless the run was cancelled. Unlike
                            // the start script, it does not update the status text.
                            if (Tarea.EjecutarFin)
                            {
                                logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults75", "Iniciando la aplicación: $Value1").Replace("$Value1", Tarea.ScriptFin));
                                Program.Execute(Tarea.ScriptFin, "", false);
                            }
                        }

                        // Comando para apagar el servidor
                        if (!sincronizacionXenBackup.Cancelar)
                        {
                            if (Tarea.ApagarXen)
                            {
                                // ShutdownXB.exe must be in the application's base directory. If
                                // it is missing, the host shutdown is skipped, and nothing is
                                // logged about it.
                                string shutdownXBPath = AppDomain.CurrentDomain.BaseDirectory + "ShutdownXB.exe";
                                if (File.Exists(shutdownXBPath))
                                {
                                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults40", "Ejecutar comando para apagar el servidor de XenServer: $Value1").Replace("$Value1", cfgXenBackup.Server));
                                    // Argument template for server, user, password and a wait time
                                    // in minutes, filled in by string Replace.
                                    string arg = "-s $Value1 -u $Value2 -pw $Value3 -t $Value4";
                                    arg = arg.Replace("$Value1", cfgXenBackup.Server);
                                    arg = arg.Replace("$Value2", cfgXenBackup.User);
                                    arg = arg.Replace("$Value3", cfgXenBackup.Password);
                                    if (Tarea.IniciarXen)
                                    {
                                        // Minutes from now to IniciarXenHora, truncated toward
                                        // zero: 23:30 to 06:00 the next day gives 390. Any value
                                        // under 10, including a start time already past (which
                                        // gives a negative number), is sent as 0.
                                        long tiempo = DifMinutos2Fechas(DateTime.Now, Tarea.IniciarXenHora);
                                        if (tiempo < 10)
                                        {
                                            arg = arg.Replace("$Value4", "0"); // -t 0 time 0 minutos
                                        }
                                        else
                                        {
                                            arg = arg.Replace("$Value4", tiempo.ToString());
                                        }
                                    }
                                    else
                                    {
                                        arg = arg.Replace("$Value4", "-1"); // no programar hora de inicio
                                    }
                                    Program.Execute(shutdownXBPath, arg, false);
                                }
                            }
                        }
                    }
                }
            }
            // The early exits above jump here, and the normal path falls through to this label.
            FinalizacionTarea:
            string strTiempo = Program.Diferencia2Fechas(ejecucionXenBackup.HoraInicioTarea, DateTime.Now);
            // strTiempo, computed just above, measures the run from HoraInicioTarea, the start
            // time passed in with the execution, not from when this method began.
            Resultados.TareaTiempo = strTiempo;
            // The task's last-run fields are filled before Guardar_Resultados persists them.
            Tarea.Ultima_Ejecucion = ejecucionXenBackup.HoraInicioTarea;
            Tarea.Ultimo_Resultado = Resultados.TareaResultado;
            Tarea.Ultimo_Tiempo= strTiempo;
            Tarea.Ultimo_Tamano = Resultados.TareaTamano;

            Tarea.Guardar_Resultados();

            logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults05", "Fin ejecución de la tarea: $Value1").Replace("$Value1", Tarea.NombreTarea));
            // The final state is 4 for a completed run and 3 when Cancelar was set, whatever the
            // result codes are.
            if (!sincronizacionXenBackup.Cancelar)
            {
                sincronizacionXenBackup.Estado = 4;
            }
            else
            {
                sincronizacionXenBackup.Estado = 3;
            }
            // Fin records when the bookkeeping ended, and the status text and progress are cleared
            // on the synchronisation object.
            sincronizacionXenBackup.Fin = DateTime.Now;
            sincronizacionXenBackup.TareaActual = "";
            sincronizacionXenBackup.PBActual = 0;

            // Email settings come from Tarea.Notificar. When they cannot be loaded, no email is
            // sent, and nothing is logged about it.
            mailXB mailXenBackup = new mailXB(Tarea.Notificar);
            if (mailXenBackup.Load)
            {
                // The subject's result text uses the key "MensageResults" plus the task code, so
                // "02" reads MensageResults02, the key FinLog uses for its failure text. The log
                // file is passed as the last argument. Send returns "0" on success and "2" when no
                // recipient is defined; anything else is logged as an error.
                switch (mailXenBackup.Send(Resultados.TareaResultado,
                    idiomaXenBackup.LeerTexto("ExecXB", "MensageExecXB04", "Resultado de la tarea: $Value1").Replace("$Value1", idiomaXenBackup.LeerTexto("Results", "MensageResults" + Resultados.TareaResultado, "Correcto")),
                    idiomaXenBackup.LeerTexto("NotificationsSMTP", "MensageNotificationsSMTP07", "Notificaciones Xen Backup"),
                    idiomaXenBackup.LeerTexto("ExecXB", "MensageExecXB01", "Notificaci&oacute;n de resultados"),
                    idiomaXenBackup.LeerTexto("ExecXB", "MensageExecXB02", "Tarea : $Value1").Replace("$Value1", Tarea.NombreTarea),
                    idiomaXenBackup.LeerTexto("ExecXB", "MensageExecXB03", "Fecha : $Value1").Replace("$Value1", ejecucionXenBackup.HoraInicioTarea.ToString("dd/MM/yyyy HH:mm:ss")),
                    idiomaXenBackup.LeerTexto("ExecXB", "MensageExecXB05", "Log de la tarea:"), 
                    logXenBackup.ArchivoProgramaciones))
                {
                    case "0":
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults70", "Enviadas las notificaciones por email correctamente."));
                        break;
                    case "1":
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults71", "Error al enviar las notificaciones por email.") + Environment.NewLine + "Internal Error.");
                        break;
                    case "2":
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Notifications", "EmailNotification01", "No hay un destinatario definido para esta notificación."));
                        break;
                    default:
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults71", "Error al enviar las notificaciones por email.") + Environment.NewLine + "Internal Error.");
                        break;
                }
            }

            // Closes the log with the task code and the three localized outcome texts for "00",
            // "01" and "02".
            logXenBackup.FinLog(Resultados.TareaResultado,
                idiomaXenBackup.LeerTexto("Results", "MensageResults00", "Correcto"),
                idiomaXenBackup.LeerTexto("Results", "MensageResults01", "Con errores"),
                idiomaXenBackup.LeerTexto("Results", "MensageResults02", "Fallido"));

            // Refreshes Resultados.TareaTiempo to include the time spent on the email and closing
            // the log. Tarea.Ultimo_Tiempo, already saved, keeps the earlier value.
            Resultados.TareaTiempo = Program.Diferencia2Fechas(ejecucionXenBackup.HoraInicioTarea, DateTime.Now);
        }

        // La tarea que pide la ejecución, con la configuración y el idioma; sin ellos, termina.
        internal static tareaXB CargarTarea(ejecucionXB ejecucionXenBackup, configuracionXB cfgXenBackup, idiomaXB idiomaXenBackup)
        {
            // Each failed check prints a message and ends the process with exit code 1, so the
            // return below is reached only when all four checks pass.
            if (string.IsNullOrEmpty(ejecucionXenBackup.NombreTarea))
            {
                Console.WriteLine("La aplicación ha de ejecutarse desde Xen Backup.");
                Environment.Exit(1);
            }

            if (!cfgXenBackup.Load)
            {
                Console.WriteLine("No se pueden cargar el archivo de configuración.");
                Environment.Exit(1);
            }

            // The language must be set before ExisteIdioma is called and before any LeerTexto,
            // including the one used for the task-load error.
            idiomaXenBackup.Idioma = cfgXenBackup.Language;
            if (!idiomaXenBackup.ExisteIdioma())
            {
                Console.WriteLine("No se pueden cargar los archivos de idioma.");
                Environment.Exit(1);
            }

            // The task is loaded by name with the execution's type and retry flag. Load reports
            // whether its files could be read.
            tareaXB Tarea = new tareaXB(ejecucionXenBackup.NombreTarea, ejecucionXenBackup.Tipo, ejecucionXenBackup.Reintentar);
            if (!Tarea.Load)
            {
                Console.WriteLine(idiomaXenBackup.LeerTexto("Results", "MensageResults47", "No se pueden cargar los archivos de configuración."));
                Environment.Exit(1);
            }
            return Tarea;
        }

        /// <summary>
        /// Destroys a VM record, snapshot or not, together with its disks. The VDI references are
        /// gathered first, while the VBDs can still be read, because destroying the VM does not
        /// destroy its disks. Errors are swallowed: if VM.destroy throws, no disk is removed, and
        /// if one VDI.destroy throws, the remaining disks stay.
        /// </summary>
        internal static void DeleteSnapshot(Session session, XenRef<VM> snapshot)
        {
            List<XenRef<VDI>> lstVDI = new List<XenRef<VDI>>();
            VM vm = VM.get_record(session, snapshot);
            List<XenRef<VBD>> lstVBD = vm.VBDs;
            foreach (XenRef<VBD> vbd in lstVBD)
            {
                VBD vbdaux = VBD.get_record(session, vbd);
                if (vbdaux != null)
                {
                    // A VBD with a null VDI reference, such as an empty drive, is skipped.
                    if (!is_null_ref(vbdaux.VDI))
                        lstVDI.Add(vbdaux.VDI);
                }
            }
            try
            {
                VM.destroy(session, snapshot);
                foreach (XenRef<VDI> vdi in lstVDI)
                {
                    if (!is_null_ref(vdi))
                        VDI.destroy(session, vdi);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resolves a VM by uuid, falling back to name, and destroys it with its disks through
        /// DeleteSnapshot. Nothing happens when neither lookup finds one.
        /// </summary>
        private void DeleteVM(Session session, string uuid = "", string name = "")
        {
            XenRef<VM> VMRef = ExistVM(session, uuid, name);
            if (!is_null_ref(VMRef))
            {
                DeleteSnapshot(session, VMRef);
            }
        }

        /// <summary>
        /// Returns true when the VDI was destroyed, and also when the uuid resolves to a null
        /// reference. Any exception from the lookup or the destroy returns false.
        /// </summary>
        private bool DeleteVDI(Session session, string uuid)
        {
            try
            {
                XenRef<VDI> VDIRef = VDI.get_by_uuid(session, uuid);
                if (!is_null_ref(VDIRef))
                {
                    VDI.get_record(session, VDIRef);
                    VDI.destroy(session, VDIRef);
                    return true;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True for null and for Helper.NullOpaqueRef, the API's null reference value. Callers pass
        /// XenRef values, which arrive here as their reference text.
        /// </summary>
        private static bool is_null_ref(string referencia)
        {
            if (referencia != null)
            {
                return referencia == Helper.NullOpaqueRef;
            }
            return true;
        }
        /// <summary>
        /// Finds a VM reference by uuid first, turning a failed lookup into null. If it is still
        /// null and a name is given, it searches by name label, and the last VM listed wins.
        /// Returns null when both arguments are empty or nothing matches, so callers test either
        /// for null or with is_null_ref.
        /// </summary>
        private XenRef<VM> ExistVM(Session session, string uuid, string name)
        {
            XenRef<VM> VMRef = null;
            if (uuid != "")
            {
                try
                {
                    VMRef = VM.get_by_uuid(session, uuid);
                }
                catch
                {
                    VMRef = null;
                }
            }
            if (VMRef == null)
            {
                if (name != "")
                {
                    try
                    {
                        List<XenRef<VM>> lstVMByName = VM.get_by_name_label(session, name);
                        foreach (XenRef<VM> curVM in lstVMByName)
                        {
                            VMRef = curVM;
                        }
                    }
                    catch
                    {
                        VMRef = null;
                    }
                }
            }
            return VMRef;
        }

        /// <summary>
        /// Asks the server whether the reference is a snapshot. Any exception yields false, so a
        /// reference that can no longer be read counts as gone.
        /// </summary>
        private bool ExistSS(Session session, string uuid)
        {
            bool Exist = false;
            try
            {
                if (VM.get_is_a_snapshot(session, uuid))
                {
                    Exist = true;
                }
            }
            catch
            {
                Exist = false;
            }
            return Exist;
        }

        /// <summary>
        /// Exports one VDI to a VHD file with xe vdi-export and waits for it, checking every 5
        /// seconds after a 10-second start. Its server task is found by listing "VDI export" tasks
        /// before and after launching. Cancelar only stops the waiting, and success requires an
        /// ended command with no error and an empty result.
        /// </summary>
        private bool ExportVDI(Session session, string vdiuuid, string filename)
        {
            List<XenRef<Task>> lstOldTasks = Task.get_by_name_label(session, "VDI export");

            XECom vdiexport = new XECom();
            vdiexport.Initialize(cfgXenBackup.Server, cfgXenBackup.User, cfgXenBackup.Password);
            string command = "vdi-export uuid='$Value1' filename='$Value2' format=vhd";
            command = command.Replace("$Value1", vdiuuid);
            command = command.Replace("$Value2", filename);
            vdiexport.Execute(command, false);

            // Gives the command time to register its server task before the list is read again. If
            // the task appears later than that, no uuid is found and progress is not reported.
            System.Threading.Thread.Sleep(10000);
            List<XenRef<Task>> lstTasks = Task.get_by_name_label(session, "VDI export");
            string exportTaskUuid = null;
            foreach (XenRef<Task> curTask in lstTasks)
            {
                // The first task absent from the list taken before launching is treated as this
                // export's task.
                if (!lstOldTasks.Contains(curTask))
                {
                    try
                    {
                        Task newTask = Task.get_record(session, curTask);
                        exportTaskUuid = newTask.uuid;
                    }
                    catch
                    {
                    }
                    break;
                }
            }
            while (!vdiexport.End && !sincronizacionXenBackup.Cancelar)
            {
                System.Threading.Thread.Sleep(5000);
                if (exportTaskUuid != null)
                {
                    try
                    {
                        if (!vdiexport.End)
                        {
                            XenRef<Task> TaskRef = Task.get_by_uuid(session, exportTaskUuid);
                            Task TaskActual = Task.get_record(session, TaskRef);
                            // Task progress is a fraction from 0 to 1, and the cast truncates:
                            // 0.425 becomes 42.
                            int porcentaje = (int)(TaskActual.progress * 100);
                            sincronizacionXenBackup.PBActual = porcentaje;
                            if (logXenBackup.Console)
                            {
                                // Each progress line is written and the cursor moved back up one
                                // row, so the next line overwrites it and the console shows one
                                // updating line.
                                string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Completado al " + porcentaje.ToString() + " %";
                                Console.WriteLine(consoleMsg);
                                Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                            }
                        }
                    }
                    catch
                    { }
                }
                // An error reported by the command ends the wait at once. The cursor is moved down
                // first so the logged error does not overwrite the progress line.
                if (vdiexport.LastError != "")
                {
                    if (logXenBackup.Console)
                    {
                        Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop + 1);
                    }
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults65", "   Error:         $Value1").Replace("$Value1", vdiexport.LastError));
                    return false;
                }
            }
            // Reaching here without End means Cancelar stopped the loop, which is reported as a
            // failure.
            if (vdiexport.End)
            {
                if (vdiexport.LastError == "" && vdiexport.Result == "")
                {
                    sincronizacionXenBackup.PBActual = 100;
                    if (logXenBackup.Console)
                    {
                        string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Completado al 100 %";
                        Console.WriteLine(consoleMsg);
                    }
                    return true;
                }
                else
                {
                    if (logXenBackup.Console)
                    {
                        Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop + 1);
                    }
                    return false;
                }
            }
            else
            {
                if (logXenBackup.Console)
                {
                    Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop + 1);
                }
                return false;
            }

        }

        /// <summary>
        /// Exports one VDI to a VHD file with xe vdi-export and waits for it. It finds its server
        /// task by comparing "VDI export" task lists taken before and 5 seconds after launching. It
        /// polls every second with console output, or every 5 seconds without, and on Cancelar
        /// cancels the server task once. Returns true only for an ended command with no error and a
        /// result of "Export succeeded" or empty.
        /// </summary>
        private bool ExportVDI_xe(Session session, string vdiuuid, string filename)
        {
            // The existing "VDI export" tasks are listed before launching, so the new one can be
            // told apart afterwards.
            List<XenRef<Task>> lstOldTasks = Task.get_by_name_label(session, "VDI export");
            XECom vdiexport = new XECom();
            vdiexport.Initialize(cfgXenBackup.Server, cfgXenBackup.User, cfgXenBackup.Password);

            string command = "vdi-export uuid='$Value1' filename='$Value2' format=vhd";
            command = command.Replace("$Value1", vdiuuid);
            command = command.Replace("$Value2", filename);
            // Execute returns before the command finishes, since the loop below waits for End,
            // LastError and Result to change on the XECom object.
            vdiexport.Execute(command, false);

            System.Threading.Thread.Sleep(5000);
            List<XenRef<Task>> lstTasks = Task.get_by_name_label(session, "VDI export");
            string exportTaskUuid = null;
            foreach (XenRef<Task> curTask in lstTasks)
            {
                if (!lstOldTasks.Contains(curTask))
                {
                    try
                    {
                        Task newTask = Task.get_record(session, curTask);
                        exportTaskUuid = newTask.uuid;
                    }
                    catch
                    {
                    }
                    break;
                }
            }

            bool progresoEnConsola = false;
            // The loop waits for the command itself, not for Cancelar. A cancelled run keeps
            // waiting here until the xe command ends or reports an error.
            while (!vdiexport.End && vdiexport.LastError == "")
            {
                if (logXenBackup.Console)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                else
                {
                    System.Threading.Thread.Sleep(5000);
                }
                if (exportTaskUuid != null)
                {
                    if (sincronizacionXenBackup.Cancelar)
                    {
                        // Estado 2 marks that the cancel request has been sent, so Task.cancel is
                        // issued at most once per export.
                        if (sincronizacionXenBackup.Estado != 2)
                        {
                            try
                            {
                                if (!vdiexport.End)
                                {
                                    sincronizacionXenBackup.Estado = 2;
                                    // progresoEnConsola records whether a line has been drawn that
                                    // the closing cursor moves must account for. It is reset here
                                    // and set again once the cancel message is written.
                                    progresoEnConsola = false;
                                    XenRef<Task> ct_task = Task.get_by_uuid(session, exportTaskUuid);
                                    Task.cancel(session, ct_task);
                                    if (logXenBackup.Console)
                                    {
                                        string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + idiomaXenBackup.LeerTexto("Results", "MensageResults64", "Cancelando exportación.");
                                        Console.WriteLine(consoleMsg);
                                        Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                                        progresoEnConsola = true;
                                    }

                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            if (!vdiexport.End)
                            {
                                XenRef<Task> TaskRef = Task.get_by_uuid(session, exportTaskUuid);
                                Task TaskActual = Task.get_record(session, TaskRef);
                                // Same progress conversion as elsewhere: a fraction of 0.7 becomes
                                // 70.
                                int porcentaje = (int)(TaskActual.progress * 100);
                                sincronizacionXenBackup.PBActual = porcentaje;
                                if (logXenBackup.Console)
                                {
                                    string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Completado al " + porcentaje.ToString() + " %";
                                    Console.WriteLine(consoleMsg);
                                    Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                                    progresoEnConsola = true;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    // Without a known task uuid, progress cannot be read and the cancellation
                    // cannot reach the server. The console only shows "Exportando." on each poll.
                    if (logXenBackup.Console)
                    {
                        string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Exportando.";
                        Console.WriteLine(consoleMsg);
                        Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                        progresoEnConsola = true;
                    }
                }
            }
            // Steps below the last overwritten line so later output starts on a fresh row.
            if (logXenBackup.Console && progresoEnConsola)
            {
                Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop + 1);
            }
            if (!sincronizacionXenBackup.Cancelar)
            {
                if (vdiexport.End && vdiexport.LastError == "")
                {
                    // Both "Export succeeded" and an empty result count as success.
                    if (vdiexport.Result == "Export succeeded" || vdiexport.Result == "")
                    {
                        sincronizacionXenBackup.PBActual = 100;
                        if (logXenBackup.Console)
                        {
                            if (progresoEnConsola)
                            {
                                // Moves back onto the last progress line so "Completado al 100 %"
                                // replaces it.
                                Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                            }
                            string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Completado al 100 %";
                            Console.WriteLine(consoleMsg);
                        }
                        return true;
                    }
                    else
                    {
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults65", "   Error:         $Value1").Replace("$Value1", vdiexport.Result));
                        return false;
                    }
                }
                else
                {
                    // A command that stopped with LastError set is logged with that error text.
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults65", "   Error:         $Value1").Replace("$Value1", vdiexport.LastError));
                    return false;
                }
            }
            else
            {
                if (logXenBackup.Console && progresoEnConsola)
                {
                    Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                }
                // A cancelled export sets Estado 3 and returns false, and the caller then logs it
                // as a user cancellation.
                sincronizacionXenBackup.Estado = 3;
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as ExportVDI_xe, but the vdi-export command also names a base VDI,
        /// so the VHD holds the differences from that base. Waiting, cancellation, console handling
        /// and success rules are the same.
        /// </summary>
        private bool ExportVDI_Diff_xe(Session session, string vdiuuid, string vdiuuid_base, string filename)
        {
            List<XenRef<Task>> lstOldTasks = Task.get_by_name_label(session, "VDI export");
            XECom vdiexport = new XECom();
            vdiexport.Initialize(cfgXenBackup.Server, cfgXenBackup.User, cfgXenBackup.Password);

            // The base argument carries vdiuuid_base, the disk in the same slot of the full run's
            // snapshot.
            string command = "vdi-export uuid='$Value1' base='$Value2' filename='$Value3' format=vhd";
            command = command.Replace("$Value1", vdiuuid);
            command = command.Replace("$Value2", vdiuuid_base);
            command = command.Replace("$Value3", filename);
            vdiexport.Execute(command, false);

            System.Threading.Thread.Sleep(5000);
            List<XenRef<Task>> lstTasks = Task.get_by_name_label(session, "VDI export");
            string exportTaskUuid = null;
            foreach (XenRef<Task> curTask in lstTasks)
            {
                if (!lstOldTasks.Contains(curTask))
                {
                    try
                    {
                        Task newTask = Task.get_record(session, curTask);
                        exportTaskUuid = newTask.uuid;
                    }
                    catch
                    {
                    }
                    break;
                }
            }

            bool progresoEnConsola = false;
            // As in ExportVDI_xe, the wait ends only when the command ends or reports an error,
            // even after a cancellation.
            while (!vdiexport.End && vdiexport.LastError == "")
            {
                if (logXenBackup.Console)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                else
                {
                    System.Threading.Thread.Sleep(5000);
                }
                if (exportTaskUuid != null)
                {
                    if (sincronizacionXenBackup.Cancelar)
                    {
                        if (sincronizacionXenBackup.Estado != 2)
                        {
                            try
                            {
                                if (!vdiexport.End)
                                {
                                    sincronizacionXenBackup.Estado = 2;
                                    progresoEnConsola = false;
                                    XenRef<Task> ct_task = Task.get_by_uuid(session, exportTaskUuid);
                                    // The server task is cancelled once, guarded by Estado 2,
                                    // exactly as in ExportVDI_xe.
                                    Task.cancel(session, ct_task);
                                    if (logXenBackup.Console)
                                    {
                                        string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + idiomaXenBackup.LeerTexto("Results", "MensageResults64", "Cancelando exportación.");
                                        Console.WriteLine(consoleMsg);
                                        Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                                        progresoEnConsola = true;
                                    }

                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            if (!vdiexport.End)
                            {
                                XenRef<Task> TaskRef = Task.get_by_uuid(session, exportTaskUuid);
                                Task TaskActual = Task.get_record(session, TaskRef);
                                int porcentaje = (int)(TaskActual.progress * 100);
                                sincronizacionXenBackup.PBActual = porcentaje;
                                if (logXenBackup.Console)
                                {
                                    string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Completado al " + porcentaje.ToString() + " %";
                                    Console.WriteLine(consoleMsg);
                                    Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                                    progresoEnConsola = true;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    if (logXenBackup.Console)
                    {
                        string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Exportando.";
                        Console.WriteLine(consoleMsg);
                        Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                        progresoEnConsola = true;
                    }
                }
            }
            if (logXenBackup.Console && progresoEnConsola)
            {
                Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop + 1);
            }
            if (!sincronizacionXenBackup.Cancelar)
            {
                if (vdiexport.End && vdiexport.LastError == "")
                {
                    // The same success test as ExportVDI_xe: an ended command with no error and a
                    // result of "Export succeeded" or empty.
                    if (vdiexport.Result == "Export succeeded" || vdiexport.Result == "")
                    {
                        sincronizacionXenBackup.PBActual = 100;
                        if (logXenBackup.Console)
                        {
                            if (progresoEnConsola)
                            {
                                Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                            }
                            string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Completado al 100 %";
                            Console.WriteLine(consoleMsg);
                        }
                        return true;
                    }
                    else
                    {
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults65", "   Error:         $Value1").Replace("$Value1", vdiexport.Result));
                        return false;
                    }
                }
                else
                {
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults65", "   Error:         $Value1").Replace("$Value1", vdiexport.LastError));
                    return false;
                }
            }
            else
            {
                if (logXenBackup.Console && progresoEnConsola)
                {
                    Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                }
                sincronizacionXenBackup.Estado = 3;
                return false;
            }
        }

        /// <summary>
        /// Exports a whole VM to an XVA file with xe vm-export and waits for it, matching its
        /// server task by the label "Export of VM: " plus the uuid. Polling starts after 10 seconds
        /// and repeats every 5. Cancelar only stops the waiting and returns false, and success
        /// requires a result of exactly "Export succeeded".
        /// </summary>
        private bool ExportVM(Session session, string vmuuid, string filename)
        {
            // The task label includes the uuid, so only exports of this VM are compared before and
            // after launching.
            List<XenRef<Task>> lstOldTasks = Task.get_by_name_label(session, "Export of VM: " + vmuuid);
            XECom vmexport = new XECom();
            vmexport.Initialize(cfgXenBackup.Server, cfgXenBackup.User, cfgXenBackup.Password);
            string command = "vm-export vm='$Value1' filename='$Value2'";
            command = command.Replace("$Value1", vmuuid);
            command = command.Replace("$Value2", filename);
            vmexport.Execute(command, false);
            System.Threading.Thread.Sleep(10000);
            List<XenRef<Task>> lstTasks = Task.get_by_name_label(session, "Export of VM: " + vmuuid);
            string exportTaskUuid = null;
            foreach (XenRef<Task> curTask in lstTasks)
            {
                if (!lstOldTasks.Contains(curTask))
                {
                    try
                    {
                        Task newTask = Task.get_record(session, curTask);
                        exportTaskUuid = newTask.uuid;
                    }
                    catch
                    {
                    }
                    break;
                }
            }
            while (!vmexport.End && !sincronizacionXenBackup.Cancelar)
            {
                System.Threading.Thread.Sleep(5000);
                if (exportTaskUuid != null)
                {
                    try
                    {
                        if (!vmexport.End)
                        {
                            XenRef<Task> TaskRef = Task.get_by_uuid(session, exportTaskUuid);
                            Task TaskActual = Task.get_record(session, TaskRef);
                            int porcentaje = (int)(TaskActual.progress * 100);
                            sincronizacionXenBackup.PBActual = porcentaje;
                            if (logXenBackup.Console)
                            {
                                string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Completado al " + porcentaje.ToString() + " %";
                                Console.WriteLine(consoleMsg);
                                Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                if (vmexport.LastError != "")
                {
                    if (logXenBackup.Console)
                    {
                        Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop + 1);
                    }
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults65", "   Error:         $Value1").Replace("$Value1", vmexport.LastError));
                    return false;
                }
            }
            if (vmexport.End)
            {
                // Unlike ExportVM_xe, an empty result does not count as success here.
                if (vmexport.LastError == "" && vmexport.Result == "Export succeeded")
                {
                    sincronizacionXenBackup.PBActual = 100;
                    if (logXenBackup.Console)
                    {
                        string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Completado al 100 %";
                        Console.WriteLine(consoleMsg);
                    }
                    return true;
                }
                else
                {
                    if (logXenBackup.Console)
                    {
                        Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop + 1);
                    }
                    return false;
                }
            }
            else
            {
                if (logXenBackup.Console)
                {
                    Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop + 1);
                }
                return false;
            }

        }

        /// <summary>
        /// Exports a whole VM to an XVA file with xe vm-export, following ExportVDI_xe's flow. Its
        /// server task is matched by the label "Export of VM: " plus the uuid, so only exports of
        /// this VM are compared. An ended command with no error and a result of "Export succeeded"
        /// or empty returns true.
        /// </summary>
        private bool ExportVM_xe(Session session, string vmuuid, string filename)
        {
            List<XenRef<Task>> lstOldTasks = Task.get_by_name_label(session, "Export of VM: " + vmuuid);
            XECom vmexport = new XECom();
            vmexport.Initialize(cfgXenBackup.Server, cfgXenBackup.User, cfgXenBackup.Password);
            string command = "vm-export vm='$Value1' filename='$Value2'";
            command = command.Replace("$Value1", vmuuid);
            command = command.Replace("$Value2", filename);
            vmexport.Execute(command, false);
            // Waits 5 seconds for the server task to appear before the task list is read again.
            System.Threading.Thread.Sleep(5000);
            List<XenRef<Task>> lstTasks = Task.get_by_name_label(session, "Export of VM: " + vmuuid);
            string exportTaskUuid = null;
            foreach (XenRef<Task> curTask in lstTasks)
            {
                if (!lstOldTasks.Contains(curTask))
                {
                    try
                    {
                        Task newTask = Task.get_record(session, curTask);
                        exportTaskUuid = newTask.uuid;
                    }
                    catch
                    {
                    }
                    break;
                }
            }

            bool progresoEnConsola = false;
            // Waits for the command to end or report an error. A cancellation is handled inside
            // the loop, not by leaving it.
            while (!vmexport.End && vmexport.LastError == "")
            {
                if (logXenBackup.Console)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                else
                {
                    System.Threading.Thread.Sleep(5000);
                }
                if (exportTaskUuid != null)
                {
                    if (sincronizacionXenBackup.Cancelar)
                    {
                        if (sincronizacionXenBackup.Estado != 2)
                        {
                            try
                            {
                                if (!vmexport.End)
                                {
                                    // Estado 2 guards the single cancel request sent to the server
                                    // task.
                                    sincronizacionXenBackup.Estado = 2;
                                    progresoEnConsola = false;
                                    XenRef<Task> ct_task = Task.get_by_uuid(session, exportTaskUuid);
                                    Task.cancel(session, ct_task);
                                    if (logXenBackup.Console)
                                    {
                                        string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + idiomaXenBackup.LeerTexto("Results", "MensageResults64", "Cancelando exportación.");
                                        Console.WriteLine(consoleMsg);
                                        Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                                        progresoEnConsola = true;
                                    }

                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            if (!vmexport.End)
                            {
                                XenRef<Task> TaskRef = Task.get_by_uuid(session, exportTaskUuid);
                                Task TaskActual = Task.get_record(session, TaskRef);
                                int porcentaje = (int)(TaskActual.progress * 100);
                                sincronizacionXenBackup.PBActual = porcentaje;
                                if (logXenBackup.Console)
                                {
                                    string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Completado al " + porcentaje.ToString() + " %";
                                    Console.WriteLine(consoleMsg);
                                    Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                                    progresoEnConsola = true;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    if (logXenBackup.Console)
                    {
                        string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Exportando.";
                        Console.WriteLine(consoleMsg);
                        Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                        progresoEnConsola = true;
                    }
                }
            }
            if (logXenBackup.Console && progresoEnConsola)
            {
                Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop + 1);
            }
            if (!sincronizacionXenBackup.Cancelar)
            {
                if (vmexport.End && vmexport.LastError == "")
                {
                    // An ended command with no error succeeds with either result text.
                    if (vmexport.Result == "Export succeeded" || vmexport.Result == "")
                    {
                        sincronizacionXenBackup.PBActual = 100;
                        if (logXenBackup.Console)
                        {
                            if (progresoEnConsola)
                            {
                                Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                            }
                            string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Completado al 100 %";
                            Console.WriteLine(consoleMsg);
                        }
                        return true;
                    }
                    else
                    {
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults65", "   Error:         $Value1").Replace("$Value1", vmexport.Result));
                        return false;
                    }
                }
                else
                {
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults65", "   Error:         $Value1").Replace("$Value1", vmexport.LastError));
                    return false;
                }
            }
            else
            {
                if (logXenBackup.Console && progresoEnConsola)
                {
                    Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                }
                // A cancelled export sets Estado 3 and returns false, whatever the command itself
                // reported.
                sincronizacionXenBackup.Estado = 3;
                return false;
            }
        }

        /// <summary>
        /// Copies a VM into an SR through the asynchronous API call, polling the returned task
        /// while it is pending or cancelling. A cancellation is sent once, when Cancelar is set and
        /// Estado is still 1. Success sets the description on the new VM; failure or cancellation
        /// returns false; the task is destroyed before returning.
        /// </summary>
        private bool CopyVM(Session session, string vmref, string srref, string newname, string newdescription = "")
        {
            bool progresoEnConsola = false;
            XenRef<Task> CopyTask = VM.async_copy(session, vmref, newname, srref);
            // Polls once a second with console output and every 5 seconds otherwise. After a
            // cancel, progress is no longer read and each poll waits 5 seconds.
            while (Task.get_status(session, CopyTask) == task_status_type.pending || Task.get_status(session, CopyTask) == task_status_type.cancelling)
            {
                // Estado is switched to 2 so the cancel request is not repeated on later polls.
                if (sincronizacionXenBackup.Cancelar && sincronizacionXenBackup.Estado == 1)
                {
                    sincronizacionXenBackup.Estado = 2;
                    XenAPI.Task.cancel(session, CopyTask);
                    logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults63", "Cancelando Copia."));
                    progresoEnConsola = false;
                }
                if (!sincronizacionXenBackup.Cancelar)
                {
                    int porcentaje = (int)(Task.get_progress(session, CopyTask) * 100);
                    sincronizacionXenBackup.PBActual = porcentaje;
                    if (logXenBackup.Console)
                    {
                        string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Completado al " + porcentaje.ToString() + " %";
                        Console.WriteLine(consoleMsg);
                        Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                        progresoEnConsola = true;
                        System.Threading.Thread.Sleep(1000);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(5000);
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(5000);
                }
            }
            if (logXenBackup.Console && progresoEnConsola)
            {
                Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop + 1);
            }
            // The final task record decides the outcome. Any status other than success, failure or
            // cancelled leaves retorno true.
            Task response = Task.get_record(session, CopyTask);
            bool retorno = true;
            switch (response.status)
            {
                case task_status_type.success:
                    // The result wraps the new VM's reference in <value> tags. Dropping the
                    // 7-character opening tag and the 8-character closing tag leaves the
                    // reference: "<value>X</value>" (16 characters) gives Substring(7, 1), "X".
                    if (!string.IsNullOrEmpty(response.result) && response.result.StartsWith("<value>") && response.result.EndsWith("</value>"))
                    {
                        string newuuid = response.result.Substring(7, response.result.Length - 15 );
                        VM.set_name_description(session, newuuid, newdescription);
                    }
                    break;
                case task_status_type.failure:
                case task_status_type.cancelled:
                    if (!sincronizacionXenBackup.Cancelar)
                    {
                        string message = "";
                        // Joins the non-empty error fields with " - ", so ["E1", "E2"] gives "E1 -
                        // E2".
                        for (int i = 0; i < response.error_info.Length; i++)
                        {
                            if (response.error_info[i] != "")
                            {
                                if (i > 0)
                                {
                                    message += " - ";
                                }
                                message += response.error_info[i];
                            }
                        }
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults65", "*** Error:         $Value1").Replace("$Value1", message));
                    }
                    else
                    {
                        // A failure while Cancelar is set is not logged as an error. Estado 3
                        // marks the run as cancelled instead.
                        sincronizacionXenBackup.Estado = 3;
                    }

                    retorno = false;
                    break;
            }
            // The finished task is destroyed so it does not stay in the server's task list.
            Task.destroy(session, CopyTask);
            return retorno;
        }

        /// <summary>
        /// Copies a VM into an SR with xe vm-copy, passing the new name and description, and finds
        /// its server task among the "VM.copy" tasks that appear after launching. Success needs an
        /// ended command with no error and a 36-character result, the length of a uuid in its usual
        /// text form. Cancelar only stops the waiting.
        /// </summary>
        private bool CopyVM_xe(Session session, string vmuuid, string sruuid, string newname, string newdescription = "")
        {
            List<XenRef<Task>> lstOldTasks = Task.get_by_name_label(session, "VM.copy");
            XECom vmcopy = new XECom();
            vmcopy.Initialize(cfgXenBackup.Server, cfgXenBackup.User, cfgXenBackup.Password);
            string command = "vm-copy vm='$Value1' sr-uuid='$Value2' new-name-label='$Value3' new-name-description='$Value4'";
            command = command.Replace("$Value1", vmuuid);
            command = command.Replace("$Value2", sruuid);
            command = command.Replace("$Value3", newname);
            command = command.Replace("$Value4", newdescription);
            vmcopy.Execute(command, false);

            System.Threading.Thread.Sleep(5000);
            List<XenRef<Task>> lstTasks = Task.get_by_name_label(session, "VM.copy");
            string copyTaskUuid = null;
            foreach (XenRef<Task> curTask in lstTasks)
            {
                if (!lstOldTasks.Contains(curTask))
                {
                    try
                    {
                        Task newTask = Task.get_record(session, curTask);
                        copyTaskUuid = newTask.uuid;
                    }
                    catch
                    {
                    }
                    break;
                }
            }

            // The wait ends when the command ends or when Cancelar is set. A cancellation does not
            // reach the server task.
            while (!vmcopy.End && !sincronizacionXenBackup.Cancelar)
            {
                System.Threading.Thread.Sleep(5000);
                if (copyTaskUuid != null)
                {
                    try
                    {
                        if (!vmcopy.End)
                        {
                            XenRef<Task> TaskRef = Task.get_by_uuid(session, copyTaskUuid);
                            Task TaskActual = Task.get_record(session, TaskRef);
                            int porcentaje = (int)(TaskActual.progress * 100);
                            sincronizacionXenBackup.PBActual = porcentaje;
                            if (logXenBackup.Console)
                            {
                                string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Completado al " + porcentaje.ToString() + " %";
                                Console.WriteLine(consoleMsg);
                                Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop - 1);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                if (vmcopy.LastError != "" || vmcopy.Result.Length != 36)  // No es un uuid
                {
                    if (logXenBackup.Console)
                    {
                        Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop + 1);
                    }
                    if (vmcopy.LastError != "")
                    {
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults65", "   Error:         $Value1").Replace("$Value1", vmcopy.LastError));
                    }
                    else
                    {
                        logXenBackup.Log(idiomaXenBackup.LeerTexto("Results", "MensageResults65", "   Error:         $Value1").Replace("$Value1", vmcopy.Result));
                    }

                    return false;
                }
            }
            // Leaving the loop without End means Cancelar stopped it, and the copy is reported as
            // failed.
            if (vmcopy.End)
            {
                if (vmcopy.LastError == "" && vmcopy.Result.Length == 36)
                {
                    sincronizacionXenBackup.PBActual = 100;
                    if (logXenBackup.Console)
                    {
                        string consoleMsg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " Completado al 100 %";
                        Console.WriteLine(consoleMsg);
                    }
                    return true;
                }
                else
                {
                    if (logXenBackup.Console)
                    {
                        Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop + 1);
                    }
                    return false;
                }
            }
            else
            {
                if (logXenBackup.Console)
                {
                    Console.SetCursorPosition(Console.CursorLeft, Console.CursorTop + 1);
                }
                return false;
            }

        }

        /// <summary>
        /// Stops a VM with xe vm-shutdown, passing true as Execute's second argument where the
        /// export helpers pass false. It is called when the API shutdown throws, and the caller
        /// re-reads the VM state to see whether the stop worked.
        /// </summary>
        private void ShutdownVM(string vmuuid)
        {
            XECom vmshutdown = new XECom();
            vmshutdown.Initialize(cfgXenBackup.Server, cfgXenBackup.User, cfgXenBackup.Password);
            string command = "vm-shutdown uuid=$Value1";
            command = command.Replace("$Value1", vmuuid);
            vmshutdown.Execute(command, true);
        }
        /// <summary>
        /// Whole minutes from vFechaini to vFechafin, truncated toward zero and negative when the
        /// end is earlier: 10:00 to 10:09:50 gives 9.
        /// </summary>
        private long DifMinutos2Fechas(DateTime vFechaini, DateTime vFechafin)
        {
            return (long)(vFechafin - vFechaini).TotalMinutes;
        }
    }
}
