using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace XenBackup.Tests
{
    public class RestoreTests
    {
        private const string SRNfs = "5e5e5e5e-0000-4000-8000-000000000004";

        private static string Restauracion(Programa programa, params string[] lineas)
        {
            string archivo = Path.Combine(programa.Dir, "Restore.cfg");
            File.WriteAllLines(archivo, new[] { "[Restore]", "Storage=" + SRNfs, "NameVM=web01 restaurada" }.Concat(lineas));
            return archivo;
        }

        [Fact]
        public void XvaRestoreMakesANewVMInTheChosenSRWithoutLicenceTags()
        {
            using (Programa programa = new Programa())
            {
                string archivo = Restauracion(programa, "Tipo=xva", "Filexva=" + Path.Combine(programa.Dir, "web01.xva"));

                programa.Run("ExecXB.exe", "\"" + archivo + "\" /restore", ventana: true);

                JObject vm = programa.VM("web01 restaurada");
                Assert.NotNull(vm);
                Assert.Equal("Halted", (string)vm["power_state"]);
                Assert.Equal(new[] { "produccion" }, vm["tags"].ToObject<string[]>());
                JObject xen = programa.Xen();
                string[] srs = vm["VBDs"].Select(vbd => (string)xen["VDI"][(string)xen["VBD"][(string)vbd]["VDI"]]["SR"]).ToArray();
                Assert.Equal(new[] { "OpaqueRef:sr-nfs", "OpaqueRef:sr-nfs" }, srs);
            }
        }

        [Fact]
        public void DifferentialRestoreImportsEachDiskOfTheChosenVersion()
        {
            using (Programa programa = new Programa())
            {
                string dir = programa.Dir;
                File.WriteAllBytes(Path.Combine(dir, "v1.vhd"), new byte[10]);
                File.WriteAllBytes(Path.Combine(dir, "v2_sistema.vhd"), new byte[2048]);
                File.WriteAllBytes(Path.Combine(dir, "v2_datos.vhd"), new byte[4096]);
                File.WriteAllLines(Path.Combine(dir, "web01.xbk"), new[] {
                    "[Diferencial1]", "HD0_Nombre=web01 sistema", "HD0_Archivo=" + Path.Combine(dir, "v1.vhd"),
                    "[Diferencial2]", "HD0_Nombre=web01 sistema", "HD0_Archivo=" + Path.Combine(dir, "v2_sistema.vhd"),
                    "HD1_Nombre=web01 datos", "HD1_Archivo=" + Path.Combine(dir, "v2_datos.vhd") });
                string archivo = Restauracion(programa, "Tipo=Diferencial", "Filexva=" + Path.Combine(dir, "web01.xva"),
                    "Backup=Diferencial", "Versiondifinc=2", "Filexbk=" + Path.Combine(dir, "web01.xbk"));

                programa.Run("ExecXB.exe", "\"" + archivo + "\" /restore", ventana: true);

                JObject xen = programa.Xen();
                var discos = programa.VM("web01 restaurada")["VBDs"].Select(vbd => xen["VDI"][(string)xen["VBD"][(string)vbd]["VDI"]])
                    .ToDictionary(vdi => (string)vdi["name_label"], vdi => Path.GetFileName((string)vdi["imported_file"]) + " " + (long)vdi["imported_size"]);
                Assert.Equal("v2_sistema.vhd 2048", discos["web01 sistema"]);
                Assert.Equal("v2_datos.vhd 4096", discos["web01 datos"]);
            }
        }

        [Fact]
        public void WhatXeRefusesReachesResultAsRestoreReadsIt()
        {
            using (Programa programa = new Programa())
            {
                // XECom runs xe.exe from the BaseDirectory, which ends in '/' in a program's domain, not in the runner's.
                AppDomain dominio = AppDomain.CreateDomain("ExecXB", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/" });
                dominio.SetData("vdi", (string)programa.Xen()["VDI"].First.First["uuid"]);
                dominio.DoCallBack(ImportarDiscoQueNoExiste);

                Assert.Contains("No such file or directory: 'noexiste.vhd'", (string)dominio.GetData("Result"));
                AppDomain.Unload(dominio);
            }
        }

        private static void ImportarDiscoQueNoExiste()
        {
            XBCommandLib.XECom xe = new XBCommandLib.XECom();
            xe.Initialize("127.0.0.1", "root", "xenserver");
            xe.Execute("vdi-import uuid=" + AppDomain.CurrentDomain.GetData("vdi") + " filename='noexiste.vhd' format=vhd", false);
            while (!xe.End && xe.LastError == "")
                System.Threading.Thread.Sleep(100);
            AppDomain.CurrentDomain.SetData("Result", xe.Result);
        }

        [Fact]
        public void RestoreWhoseLoginIsRefusedEndsWithoutACrash()
        {
            using (Programa programa = new Programa())
            {
                programa.Configurar("127.0.0.1", "otra");

                string salida = programa.Run("ExecXB.exe", "Restore_web01.cfg /restore", ventana: true);

                Assert.Equal(0, programa.ExitCode);
                Assert.DoesNotContain("Exception", salida);
            }
        }

        [Fact]
        public void RestoreFileThatDoesNotExistStops()
        {
            using (Programa programa = new Programa())
            {
                Assert.Contains("No se pueden cargar el archivo de restauración.", programa.Run("ExecXB.exe", "NoExiste.cfg /restore"));
                Assert.Equal(1, programa.ExitCode);
            }
        }
    }

    public class DeleteTests
    {
        private static readonly string[] Snapshots = { "xbk_web01", "xbkFull_t1_db01" };
        private static readonly string[] Copias = { "XBK_web01_t1_v1", "XBK_db01" };

        [Fact]
        public void DeleteRemovesTheTaskSnapshotsWithTheirDisks()
        {
            using (Programa programa = new Programa())
            {
                int discos = programa.Xen()["VDI"].Count();

                string salida = programa.Run("ExecXB.exe", "Diaria /delete");

                Assert.Contains("Snapshot eliminado.", salida);
                Assert.All(Snapshots, nombre => Assert.Null(programa.VM(nombre)));
                Assert.All(Copias.Concat(new[] { "antes_actualizar", "web01", "db01" }), nombre => Assert.NotNull(programa.VM(nombre)));
                Assert.Equal(discos - 3, programa.Xen()["VDI"].Count());
            }
        }

        [Fact]
        public void DeleteTRemovesTheTaskCopiesToo()
        {
            using (Programa programa = new Programa())
            {
                string salida = programa.Run("ExecXB.exe", "Diaria /deleteT");

                Assert.Contains("Eliminando máquina virtual: XBK_db01", salida);
                Assert.All(Snapshots.Concat(Copias), nombre => Assert.Null(programa.VM(nombre)));
                Assert.NotNull(programa.VM("antes_actualizar"));
                Assert.Equal(5, programa.Xen()["VDI"].Count());
            }
        }

        [Fact]
        public void DeleteOfATaskThatDoesNotExistStops()
        {
            using (Programa programa = new Programa())
            {
                Assert.Contains("No se pueden cargar los archivos de configuración.", programa.Run("ExecXB.exe", "NoExiste /delete"));
                Assert.Equal(1, programa.ExitCode);
            }
        }
    }
}
