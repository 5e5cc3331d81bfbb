using System.IO;
using Xunit;

namespace XenBackup.Tests
{
    public class InfoXBTests
    {
        [Fact]
        public void AllWritesThePoolAndTheRealVMs()
        {
            using (Programa programa = new Programa())
            {
                programa.Run("InfoXB.exe", "ALL pool.txt vm.txt");

                string pool = programa.Archivo("pool.txt");
                Assert.Contains("[Pool1]\nName=\"Pool principal\"", pool.Replace("\r", ""));
                Assert.Contains("[Master1]\nName=\"xenhost01\"", pool.Replace("\r", ""));
                Assert.Contains("Version=\"8.2.1\"", pool);
                Assert.Contains("eth1MAC=\"52:54:00:12:34:56\"", pool);
                Assert.Contains("eth1IP=\"127.0.0.1\"", pool);
                Assert.Contains("[SR2]\nName=\"NFS backups\"", pool.Replace("\r", ""));
                Assert.DoesNotContain("[SR3]", pool);
                string vms = programa.Archivo("vm.txt");
                Assert.Contains("Name=\"web01\"\nDescription=\"\"\nPowerstate=\"Running\"", vms.Replace("\r", ""));
                Assert.Contains("vdi1Name=\"web01 datos\"", vms);
                Assert.Contains("VDIs=\"2\"", vms);
                foreach (string otra in new[] { "Debian Bookworm 12", "xbk_web01", "antes_actualizar", "Control domain" })
                    Assert.DoesNotContain(otra, vms);
            }
        }

        [Fact]
        public void VMAloneWritesNoPoolFile()
        {
            using (Programa programa = new Programa())
            {
                programa.Run("InfoXB.exe", "VM pool.txt vm.txt");

                Assert.False(File.Exists(Path.Combine(programa.Dir, "pool.txt")));
                Assert.Contains("Name=\"test01\"", programa.Archivo("vm.txt"));
            }
        }

        [Fact]
        public void ARefusedLoginOrAReportThatCannotBeWrittenIsReported()
        {
            using (Programa programa = new Programa())
            {
                Assert.Contains("Error: ", programa.Run("InfoXB.exe", "ALL noexiste/pool.txt vm.txt"));
                Assert.Equal(1, programa.ExitCode);

                programa.Configurar("127.0.0.1", "otra");
                Assert.Contains("Conexión fallida con el servidor XenServer: 127.0.0.1", programa.Run("InfoXB.exe", "ALL pool.txt vm.txt"));
                Assert.Equal(1, programa.ExitCode);
            }
        }

        [Fact]
        public void AWrongNumberOfArgumentsIsRefused()
        {
            using (Programa programa = new Programa())
                Assert.Contains("La aplicación ha de ejecutarse desde Xen Backup.", programa.Run("InfoXB.exe", "ALL pool.txt"));
        }
    }

    public class ShutdownXBTests
    {
        [Fact]
        public void MinusOneShutsTheRunningVMsAndTheHostDown()
        {
            using (Programa programa = new Programa())
            {
                string salida = programa.Run("ShutdownXB.exe", "-s 127.0.0.1 -u root -pw xenserver -t -1");

                Assert.Contains("Apagando servidor de Xen: 127.0.0.1", salida);
                Assert.True(programa.ServidorApagado());
                Assert.Contains("Apagando máquina virtual: web01", salida);
                Assert.DoesNotContain("test01", salida);
                foreach (string vm in new[] { "web01", "db01", "test01" })
                    Assert.Equal("Halted", (string)programa.VM(vm)["power_state"]);
                Assert.False((bool)programa.Xen()["Host"]["OpaqueRef:host-1"]["enabled"]);
            }
        }

        [Theory]
        [InlineData("0", "Reiniciando servidor de Xen: 10.77.0.2")]
        [InlineData("1", "Iniciando el servidor.")]
        public void ZeroRestartsAndMinutesWakeTheHostThenTheVMsThatRanStart(string tiempo, string paso)
        {
            using (Programa programa = new Programa("10.77.0.2", "xbtest"))
            {
                string salida = programa.Run("ShutdownXB.exe", "-s 10.77.0.2 -u root -pw xenserver -t " + tiempo);

                Assert.Contains(paso, salida);
                Assert.Contains("Iniciando máquina virtual: db01", salida);
                Assert.Equal("Running", (string)programa.VM("web01")["power_state"]);
                Assert.Equal("Running", (string)programa.VM("db01")["power_state"]);
                Assert.Equal("Halted", (string)programa.VM("test01")["power_state"]);
                Assert.True((bool)programa.Xen()["Host"]["OpaqueRef:host-1"]["enabled"]);
            }
        }

        [Fact]
        public void HelpAndArgumentErrors()
        {
            using (Programa programa = new Programa())
            {
                Assert.Contains("-t hh:mm", programa.Run("ShutdownXB.exe", "help"));
                Assert.Contains("Error: No se ha especificado ningún servidor Xen.", programa.Run("ShutdownXB.exe", "-u root -pw xenserver"));
                Assert.Equal(1, programa.ExitCode);
                Assert.Contains("Error: Error al pasar los argumentos de la línea de comandos.", programa.Run("ShutdownXB.exe", "-s 127.0.0.1 -u root -pw xenserver -t ahora"));
                Assert.Equal(1, programa.ExitCode);
                Assert.Equal("Running", (string)programa.VM("web01")["power_state"]);
            }
        }
    }

    public class XenModelTests
    {
        [Fact]
        public void AMessageComesBackWithItsText()
        {
            Assert.Equal("Error dialog destroy sr title.", XenAdmin.Messages.ERROR_DIALOG_DESTROY_SR_TITLE);
        }
    }
}
