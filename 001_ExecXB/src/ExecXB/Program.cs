/*
 * Command-line entry point that turns switches and a task name into settings on an ejecucionXB
 * object, then hands it to a runner class: ExecXB by default, ExecXB_Delete for the two delete
 * switches and ExecXB_Restore for restore. When only a task name is given, the backup type is read
 * from the matching Windows scheduled task. The static helpers below handle disk-space checks,
 * launching processes, file and directory housekeeping, size and duration formatting, and the
 * version string, and are called from outside this class (mailXB uses Execute).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32.TaskScheduler;

namespace ExecXB
{
    class Program
    {
        static void Main(string[] args)
        {
            ejecucionXB ejecucion = new ejecucionXB();

            // Arguments are applied in order, so any argument that is not a known switch
            // overwrites NombreTarea and the last such one wins.
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                try
                {
                    // All eight switches set CopiarAhora, but /retry only sets Reintentar and
                    // leaves Tipo untouched.
                    if (arg.Equals("/now") || arg.Equals("/nowC") || arg.Equals("/nowD") || arg.Equals("/nowI") || arg.Equals("/delete") ||
                         arg.Equals("/deleteT") || arg.Equals("/retry") || arg.Equals("/restore"))
                    {
                        ejecucion.CopiarAhora = true;
                        if (arg.Equals("/now") || arg.Equals("/nowC"))
                            ejecucion.Tipo = "Completa";
                        else if (arg.Equals("/nowD"))
                            ejecucion.Tipo = "Diferencial";
                        else if (arg.Equals("/nowI"))
                            ejecucion.Tipo = "Incremental";
                        else if (arg.Equals("/delete"))
                            ejecucion.Tipo = "Delete";
                        else if (arg.Equals("/deleteT"))
                            ejecucion.Tipo = "DeleteT";
                        else if (arg.Equals("/retry"))
                            ejecucion.Reintentar = true;
                        else if (arg.Equals("/restore"))
                        {
                            // /restore takes whatever name was parsed before it as the restore
                            // source and clears NombreTarea, so the name must come before the
                            // switch on the command line.
                            ejecucion.Tipo = "Restore";
                            ejecucion.Restore = ejecucion.NombreTarea;
                            ejecucion.NombreTarea = "";
                        }
                    }
                    else
                    {
                        ejecucion.NombreTarea = arg;
                    }
                }
                catch
                {
                    // Any exception while applying an argument prints this message and ends the
                    // process with exit code 1 before anything is dispatched.
                    Console.WriteLine("La aplicación ha de ejecutarse desde Xen Backup.");
                    Environment.Exit(1);
                }
            }

            // Runs only when no type switch set Tipo and a task name was given; if no type can be
            // derived here, Tipo stays empty and the default ExecXB path runs.
            if (ejecucion.Tipo == "" && ejecucion.NombreTarea != "")
            {
                // programar copia
                using (TaskService ts = new TaskService())
                if (ts.Connected)
                {
                    // Tasks are looked up in the root folder of the scheduler, hence the leading
                    // backslash.
                    using (Task t = ts.GetTask("\\" + ejecucion.NombreTarea))
                    if (t == null)
                    {
                        // no existe la tarea
                    }
                    else
                    {
                        // The type is taken only from a task that is both active and currently
                        // running.
                        if (t.IsActive && t.State == TaskState.Running)
                        {
                            DateTime d = t.LastRunTime;
                            // The seconds field of the last run time selects the type: 0–18 gives
                            // Completa, 19–28 Diferencial, 29–38 Incremental, and 39–59 leaves
                            // Tipo unchanged. For example, a run at 10:00:25 gives Diferencial.
                            if (d.Second < 19)
                                ejecucion.Tipo = "Completa";
                            else if (d.Second < 29)
                                ejecucion.Tipo = "Diferencial";
                            else if (d.Second < 39)
                                ejecucion.Tipo = "Incremental";
                        }
                    }
                }
            }

            // Anything other than the delete and restore types, including an empty Tipo, goes to
            // ExecXB.
            if (ejecucion.Tipo != "Delete" && ejecucion.Tipo != "DeleteT" && ejecucion.Tipo != "Restore")
            {
                ExecXB newexecxb = new ExecXB();
                newexecxb.EjecucionExecXB(ejecucion);
            }
            else
            {
                if (ejecucion.Tipo == "Delete" || ejecucion.Tipo == "DeleteT")
                {
                    ExecXB_Delete newexecxbDelete = new ExecXB_Delete();
                    newexecxbDelete.EjecucionExecXB(ejecucion);
                }
                else
                {
                    if (ejecucion.Tipo == "Restore")
                    {
                        ExecXB_Restore newexecxbRestore = new ExecXB_Restore();
                        newexecxbRestore.EjecucionExecXB(ejecucion);
                    }
                }
            }
        }

        /// <summary>
        /// Matches any single character from the set &lt;&gt;:"/\|?*, escaped so it can be used
        /// inside a character class.
        /// </summary>
        private static readonly Regex InvalidFileRegex =
            new Regex(string.Format("[{0}]", Regex.Escape("<>:\"/\\|?*")));

        /// <summary>
        /// Returns false when the volume would keep less than spaceLeft bytes (1 GiB by default)
        /// after writing neededSpace, or when the volume is FAT and neededSpace exceeds
        /// 4,294,967,295 bytes. If disk information cannot be obtained it returns true, so the
        /// caller carries on.
        /// </summary>
        public static bool EspacioDisponible(string filename, UInt64 neededSpace, UInt64 spaceLeft = 1073741824)
        {
            bool resultado = true;
            XenCenterLib.Win32.DiskSpaceInfo diskSpaceInfo = null;

            try
            {
                diskSpaceInfo = XenCenterLib.Win32.GetDiskSpaceInfo(filename);
            }
            catch
            {

            }
            if (diskSpaceInfo == null)
            {
                return resultado;
            }
            else
            {
                UInt64 freeDisk = diskSpaceInfo.FreeBytesAvailable;
                // The free-space check comes first, so the subtraction only runs when freeDisk ≥
                // spaceLeft and cannot wrap around below zero. Example: 5 GiB free with the 1 GiB
                // reserve allows anything under 4 GiB; asking for exactly 4 GiB returns false.
                if (freeDisk < spaceLeft || neededSpace >= (freeDisk - spaceLeft))
                    resultado = false;
                // 0xFFFFFFFF plus one gives 4,294,967,296, so the FAT limit below is the largest
                // file size that format can hold.
                UInt64 maxSize = 0xFFFFFFFF;
                maxSize++;
                if (diskSpaceInfo.IsFAT && (neededSpace > maxSize - 1))
                    resultado = false;
            }
            return resultado;
        }

        /// <summary>
        /// Starts the program with the given arguments and, if espera is true, blocks until it
        /// exits; disposing the Process object afterwards does not stop the launched program.
        /// </summary>
        public static void Execute(string aplicacion, string argumentos = "", bool espera = false)
        {
            using (Process lanza = new Process())
            {
                lanza.EnableRaisingEvents = false;
                lanza.StartInfo.FileName = aplicacion;
                lanza.StartInfo.Arguments = argumentos;
                lanza.Start();
                if (espera)
                    lanza.WaitForExit();
            }
        }

        /// <summary>
        /// Creates the directory if it is missing; failures are swallowed, so callers cannot tell
        /// whether it exists afterwards.
        /// </summary>
        public static void NewDir(string directorio)
        {
            try
            {
                if (Directory.Exists(directorio))
                {
                    return;
                }
                Directory.CreateDirectory(directorio);
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Empties the directory (files, then subdirectories recursively) and removes it; any error
        /// stops the sequence silently, which can leave it partly deleted.
        /// </summary>
        public static void DeleteDir(string directorio)
        {
            if (Directory.Exists(directorio))
            {
                //Delete all files from the Directory
                DirectoryInfo di = new DirectoryInfo(directorio);
                try
                {
                    foreach (FileInfo file in di.GetFiles())
                    {
                        file.Delete();
                    }
                    //Delete all child Directories
                    foreach (DirectoryInfo dir in di.GetDirectories())
                    {
                        dir.Delete(true);
                    }
                    //Delete a Directory
                    Directory.Delete(directorio);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Returns true when the file is absent afterwards, including when it never existed, and
        /// false if it is still present or an exception occurs.
        /// </summary>
        public static bool DeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                if (File.Exists(filePath))
                    return false;
                else
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool RenameFile(string oldFileName, string newFileName)
        {
            // The target is removed first because File.Move fails when the destination already
            // exists; exceptions from Move are not caught here.
            DeleteFile(newFileName);
            System.IO.File.Move(oldFileName, newFileName);
            if (File.Exists(newFileName))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Returns the size in bytes, or 0 when the file is missing or cannot be read, so an empty
        /// file and an absent one look alike.
        /// </summary>
        public static ulong TamanoArchivo(string filename)
        {
            ulong resultado;
            try
            {
                if (File.Exists(filename))
                {
                    FileInfo fileInfo = new FileInfo(filename);
                    resultado = (ulong)fileInfo.Length;
                }
                else
                {
                    resultado = 0;
                }
                return resultado;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Divides by 1024 until it reaches the requested unit or the value falls below 1024, and
        /// returns the number without a unit suffix. Because bytes is integer-divided at each step,
        /// only the last division keeps a fraction: 1,572,864 bytes in "MB" goes 1536, then 1.5,
        /// and returns "1.5".
        /// </summary>
        public static string TamanoArchivoEn(string filename, string unidad)
        {
            ulong bytes = TamanoArchivo(filename);
            string[] Suffix = {"B", "KB", "MB", "GB", "TB"};
            int i;
            double dblBytes = bytes;
            for (i = 0; i < Suffix.Length && bytes >= 1024 && Suffix[i] != unidad; i++, bytes /= 1024)
            {
                dblBytes = bytes / 1024.0;
            }

            return String.Format("{0:#,##0.##}", dblBytes);
        }

        /// <summary>
        /// Same scaling as TamanoArchivoEn, but stops at the unit named by force (or at the first
        /// value under 1024) and appends that unit: 1536 gives "1.5 KB". Values below 1024,
        /// including negatives, are shown in B.
        /// </summary>
        public static string FormatBytes(Int64 bytes, string force = "")
        {
            string[] Suffix = {"B", "KB", "MB", "GB", "TB"};
            int i;
            double dblBytes = bytes;
            for (i = 0; i < Suffix.Length && bytes >= 1024 && Suffix[i] != force; i++, bytes /= 1024)
            {
                dblBytes = bytes / 1024.0;
            }

            return String.Format("{0:#,##0.##} {1}", dblBytes, Suffix[i]);
        }

        /// <summary>
        /// Removes every character matched by InvalidFileRegex, including slashes and colons, so it
        /// suits a single name rather than a full path.
        /// </summary>
        public static String RepararPath(String fileName)
        {
            return InvalidFileRegex.Replace(fileName, string.Empty);
        }

        /// <summary>
        /// Formats the span between two dates as HH:MM:SS, where the hour part is the total number
        /// of hours and can exceed 24. Example: 1 day 3 h 5 min 9.8 s gives 27 hours, then 5
        /// minutes, then 9 seconds, so "27:05:09"; fractions of a second are dropped.
        /// </summary>
        public static string Diferencia2Fechas(DateTime vFechaini, DateTime vFechafin)
        {
            TimeSpan diferencia;
            long diferenciaH;
            string time;
            DateTime fechaNueva;

            fechaNueva = vFechaini;
            diferencia = vFechafin - fechaNueva;
            // The cast truncates toward zero, so the remaining minutes and seconds are always
            // taken from the leftover part after whole hours.
            diferenciaH = (long)diferencia.TotalHours;

            time = String.Format("{0:00}", diferenciaH);
            fechaNueva = fechaNueva.AddHours(diferenciaH);
            diferencia = vFechafin - fechaNueva;
            diferenciaH = diferencia.Minutes;
            time = time + ":" + String.Format("{0:00}", diferenciaH);
            fechaNueva = fechaNueva.AddMinutes(diferenciaH);
            diferencia = vFechafin - fechaNueva;
            diferenciaH = diferencia.Seconds;
            time = time + ":" + String.Format("{0:00}", diferenciaH);
            return (time);
        }

        /// <summary>
        /// Builds Major.Minor.Build from the running assembly's version; the revision number is
        /// left out.
        /// </summary>
        public static string AppVersion()
        {
            string resultado = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + ".";
            resultado += System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + ".";
            resultado += System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
            return resultado;
        }
    }
}
