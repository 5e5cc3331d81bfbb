/*
 * Writes INI-style text reports about a XenServer pool for Xen Backup. Main checks its three
 * arguments, loads the configuration, checks the server, logs in to XenAPI over HTTPS, and then
 * writes the pool-and-storage report, the VM report, or both. Each Print method takes the shared
 * Session and an open StreamWriter. It fetches records through XenAPI and writes a numbered
 * [SectionN] header followed by Key="Value" lines. Errors before login end the process with exit
 * code 1. Errors while writing only set the exit code, so logout still runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using XenAPI;
using ExecXB;
using XBCommandLib;

namespace InfoXB
{
    public class Program
    {
        /// <summary>
        /// Needs exactly three arguments: the report type, the pool report path and the VM report
        /// path. The report type is compared case-sensitively. Any value other than "ALL", "Pool"
        /// or "VM" still logs in and out but writes no file.
        /// </summary>
        private static void Main(string[] args)
        {
            //ARG[0]: SERVER REPORT VALUE; EJ; "ALL", "VM" or "Pool"
            //ARG[1]: POOL FILEPATH
            //ARG[2]: VM INFO FILEPATH

            #region Check if process belongs to XenBackup
            if (args.Length != 3)
            {
                // Any other argument count prints this message and returns without touching the
                // server or any file.
                Console.WriteLine("La aplicación ha de ejecutarse desde Xen Backup.");
                return;
            }
            #endregion
            
            #region Parameters
            string reportType = args[0];
            string poolFile = args[1];
            string vmFile = args[2];
            #endregion

            #region Xen Backup available?
            //config
            configuracionXB config = new configuracionXB();

            #region Config Ok?
            // Environment.Exit ends the process here, so none of the later steps run when this
            // check fails.
            if (!config.Load)
            {
                Console.WriteLine("No se pueden cargar el archivo de configuración.");
                Environment.Exit(1);    //error leyendo config
            }
            #endregion

            #region Xen Server at reach?
            // The server name comes from the loaded configuration, which is why this check must
            // follow the config check.
            if (!XECom.PingHost(config.Server))
            {
                Console.WriteLine("Conexión fallida con el servidor XenServer: {0}", config.Server);
                Environment.Exit(1);    //XS no accesible
            }
            #endregion
            #endregion

            #region Check Xen Server SSL;TLS Connection
            // Process-wide setting: a server certificate is accepted only when validation reports
            // no policy errors at all. A self-signed certificate would therefore make the login
            // below fail.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
            // Allows TLS 1.0, 1.1 and 1.2 for every later HTTPS call made by this process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            #endregion

            #region Connect to XenAPI
            // The session always targets port 443 on the configured server, whatever the
            // configuration holds for the port.
            Session session = new Session(config.Server, 443);
            try
            {
                session.login_with_password(config.User, config.Password, "", "Xen Backup");
            }
            catch
            {
                // Any login exception, whether from credentials, TLS or the network, is reduced to
                // a null session. This gives the same message and exit code as an unreachable
                // server.
                session = null;
            }

            #region  check If Connection is ok
            if (session == null)
            {
                Console.WriteLine("Conexión fallida con el servidor XenServer: {0}", config.Server);
                Environment.Exit(1);    //XS no accesible
            }
            #endregion
            #endregion

            #region Process
            try
            {
                // "ALL" runs this block and the VM block below, in that order, each writing its
                // own file.
                if (reportType == "ALL" || reportType == "Pool")
                {
                    #region Get Pool Information
                    //delete old file
                    DeleteFile(poolFile);
                    //create new file
                    using (StreamWriter writer = new StreamWriter(poolFile, false, Encoding.GetEncoding(437)))
                    {
                        //set information
                        PrintPoolInformation(session, writer);
                        // SR sections follow the pool and master sections in the same file and
                        // have their own numbering.
                        PrintALLSRInformation(session, writer);
                        //close writer
                        writer.Close();
                    }
                    #endregion
                }
                if (reportType == "ALL" || reportType == "VM")
                {
                    #region Get VM Information
                    //delete old files
                    DeleteFile(vmFile);

                    //create new file
                    using (StreamWriter writer = new StreamWriter(vmFile, false, Encoding.GetEncoding(437)))
                    {
                        //set information
                        PrintAllVMInformation(session, writer);
                        //close writer
                        writer.Close();
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Once login has succeeded, errors only set ExitCode instead of calling Exit, so
                // the logout below still runs. A file that is partly written stays on disk.
                Console.WriteLine("Error: {0}", ex.Message);
                Environment.ExitCode = 1;
            }
            #endregion

            #region Logout
            if (session != null) { session.logout(); }
            #endregion

            return;
        }

        #region Private Functions

        #region Pool / Host / SR Information
        /// <summary>
        /// Writes one [PoolN] section and one [MasterN] section per pool, both using the same N.
        /// For example, with a single pool the sections are [Pool1] then [Master1].
        /// </summary>
        private static void PrintPoolInformation(XenAPI.Session session, StreamWriter sw)
        {
            short poolCount = 0;

            List<XenRef<Pool>> pools = Pool.get_all(session);
            foreach (XenRef<Pool> poolRef in pools)
            {
                poolCount++;
                sw.WriteLine("");
                sw.WriteLine("[Pool{0}]", poolCount.ToString());
                Pool pool = Pool.get_record(session, poolRef);
                sw.WriteLine("Name=\"{0}\"", pool.name_label);
                sw.WriteLine("Description=\"{0}\"", pool.name_description);
                sw.WriteLine("UUID=\"{0}\"", pool.uuid);
                #region Print Master 
                sw.WriteLine("");
                sw.WriteLine("[Master{0}]", poolCount.ToString());
                // Only the pool master's host details and interfaces are written. Other hosts in
                // the pool are not listed.
                PrintHostInformation(session, pool.master, sw);
                #endregion
            }
        }

        private static void PrintHostInformation(XenAPI.Session session, XenRef<Host> hostRef, StreamWriter sw)
        {
            Host host = XenAPI.Host.get_record(session, hostRef);

            string version = "";
            // If "product_version" is missing, TryGetValue leaves version null, and the Version
            // line then prints as an empty value.
            host.software_version.TryGetValue("product_version", out version);

            sw.WriteLine("Name=\"{0}\"", host.hostname);
            sw.WriteLine("Namelabel=\"{0}\"", host.name_label);
            sw.WriteLine("Description=\"{0}\"", host.name_description);
            sw.WriteLine("Version=\"{0}\"", version);
            sw.WriteLine("UUID=\"{0}\"", host.uuid);

            short ethCount = 0;

            List<XenRef<PIF>> pifList = host.PIFs;

            // The ethN index is the 1-based position in the host's PIF list, not the device name.
            // For example, if the list holds eth1 then eth0, they are written as eth1 and eth2,
            // and the real name is kept in the Device key.
            foreach (XenRef<PIF> pifRef in pifList)
            {
                ethCount++;

                PIF pif = XenAPI.PIF.get_record(session, pifRef);
                sw.WriteLine("eth{0}Device=\"{1}\"", ethCount.ToString(), pif.device);
                sw.WriteLine("eth{0}Physical=\"{1}\"", ethCount.ToString(), pif.physical.ToString());
                sw.WriteLine("eth{0}Management=\"{1}\"", ethCount.ToString(), pif.management.ToString());
                sw.WriteLine("eth{0}MAC=\"{1}\"", ethCount.ToString(), pif.MAC);
                sw.WriteLine("eth{0}IP=\"{1}\"", ethCount.ToString(), pif.IP);
            }
        }

        /// <summary>
        /// SRs of type "udev" and "iso" are skipped before numbering. For example, with types lvm,
        /// iso and nfs, the sections are [SR1] for lvm and [SR2] for nfs.
        /// </summary>
        private static void PrintALLSRInformation(XenAPI.Session session, StreamWriter sw)
        {
            short srCount = 0;

            List<XenRef<SR>> srs = SR.get_all(session);
            foreach (XenRef<SR> srRef in srs)
            {
                SR sr = XenAPI.SR.get_record(session, srRef);
                if (sr.type != "udev" && sr.type != "iso")
                {
                    srCount++;
                    sw.WriteLine("");
                    sw.WriteLine("[SR{0}]", srCount.ToString());
                    PrintSRInformation(session, sr, sw);
                }
            }
        }

        private static void PrintSRInformation(XenAPI.Session session, SR sr, StreamWriter sw)
        {
            // Repeats the caller's filter, so a direct call with a udev or iso SR writes nothing.
            // Size and Utilisation are written as the raw numbers the record holds.
            if (sr.type != "udev" && sr.type != "iso")
            {
                sw.WriteLine("Name=\"{0}\"", sr.name_label);
                sw.WriteLine("Description=\"{0}\"", sr.name_description);
                sw.WriteLine("Type=\"{0}\"", sr.type);
                sw.WriteLine("Size=\"{0}\"", sr.physical_size);
                sw.WriteLine("Utilisation=\"{0}\"", sr.physical_utilisation);
                sw.WriteLine("UUID=\"{0}\"", sr.uuid);
            }
        }
        #endregion
        
        private static void PrintAllVMInformation(XenAPI.Session session, StreamWriter sw)
        {
            short vmCount = 0;

            List<XenRef<VM>> vms = VM.get_all(session);
            foreach (XenRef<VM> vmRef in vms)
            {
                VM vm = XenAPI.VM.get_record(session, vmRef);
                // Snapshots, templates and the control domain are left out, and numbering counts
                // only the VMs that are written.
                if (!vm.is_a_snapshot && !vm.is_a_template && !vm.is_control_domain)
                {
                    vmCount++;
                    sw.WriteLine("");
                    sw.WriteLine("[VM{0}]", vmCount.ToString());
                    PrintVMInformation(session, vm, sw);
                }
            }
        }

        private static void PrintVMInformation(XenAPI.Session session, VM vm, StreamWriter sw)
        {
            // This check leaves out is_a_snapshot, so snapshots are filtered only when the method
            // is called through PrintAllVMInformation.
            if (!vm.is_a_template && !vm.is_control_domain)
            {
                sw.WriteLine("Name=\"{0}\"", vm.name_label);
                sw.WriteLine("Description=\"{0}\"", vm.name_description);
                sw.WriteLine("Powerstate=\"{0}\"", vm.power_state);
                sw.WriteLine("UUID=\"{0}\"", vm.uuid);

                short vdiUserDevice = 0;
                short vdiCount = 0;

                List<XenRef<VBD>> vbdList = vm.VBDs;
                foreach (XenRef<VBD> vbdRef in vbdList)
                {
                    VBD vbd = XenAPI.VBD.get_record(session, vbdRef);

                    // A VBD is skipped silently if its VDI record cannot be fetched or its
                    // userdevice is not numeric. Both steps come before any write, so a skipped
                    // disk leaves no partial keys behind.
                    try
                    {
                        VDI vdi = XenAPI.VDI.get_record(session, vbd.VDI);
                        
                        // Keys are numbered by the userdevice slot, not by loop order. For
                        // example, disks on slots "0" and "3" give vdi0 and vdi3 keys and
                        // VDIs="2". Two VBDs on the same slot would write repeated keys.
                        vdiUserDevice = Convert.ToInt16(vbd.userdevice);
                        vdiCount++;

                        sw.WriteLine("vdi{0}Name=\"{1}\"", vdiUserDevice.ToString(), vdi.name_label);
                        sw.WriteLine("vdi{0}Description=\"{1}\"", vdiUserDevice.ToString(), vdi.name_description);
                        sw.WriteLine("vdi{0}Size=\"{1}\"", vdiUserDevice.ToString(), vdi.virtual_size.ToString());
                        sw.WriteLine("vdi{0}UserDevice=\"{1}\"", vdiUserDevice.ToString(), vbd.userdevice);
                        sw.WriteLine("vdi{0}VDIType=\"{1}\"", vdiUserDevice.ToString(), vdi.type);
                        sw.WriteLine("vdi{0}VBDType=\"{1}\"", vdiUserDevice.ToString(), vbd.type);
                        sw.WriteLine("vdi{0}UUID=\"{1}\"", vdiUserDevice.ToString(), vdi.uuid);
                    }
                    catch { }
                }
                // Counts only the disks that were written, so it can be lower than the number of
                // VBDs and need not match the highest vdi index.
                sw.WriteLine("VDIs=\"{0}\"", vdiCount.ToString());
            }
        }
        #endregion

        #region Auxiliares

        #region File Control Function
        /// <summary>
        /// Does nothing when the file is absent and ignores any delete error. The StreamWriter that
        /// follows opens with append set to false, so a file that could not be deleted is still
        /// overwritten, or the open fails and Main's catch handles it.
        /// </summary>
        public static void DeleteFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }

            try
            {
                File.Delete(path);
            }
            catch (Exception)
            {
                return;
            }
        }
        #endregion
        #endregion
    }
 
}
