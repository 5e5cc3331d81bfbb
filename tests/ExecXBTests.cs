using System;
using System.IO;
using ExecXB;
using Xunit;

namespace XenBackup.Tests
{
    public class ExecXBTests
    {
        private static void Tarea(Programa programa, string clave, string valor)
        {
            new clsIniFile().WriteValue("Tarea", clave, valor, Path.Combine(programa.Dir, "Programaciones", "Diaria.cfg"));
        }

        private static string LeerTarea(Programa programa, string seccion, string clave)
        {
            return new clsIniFile().ReadValue(seccion, clave, Path.Combine(programa.Dir, "Programaciones", "Diaria.cfg"), "");
        }

        [Fact]
        public void NowRunStopsAtTheLicenceAndReportsFailure()
        {
            using (Programa programa = new Programa())
            using (Smtp smtp = new Smtp())
            {
                string salida = programa.Run("ExecXB.exe", "Diaria /now");

                Assert.Contains("Conexión correcta con el servidor XenServer: 127.0.0.1", salida);
                Assert.Contains("No tiene licencia para utilizar el producto.", salida);
                Assert.Contains("Enviadas las notificaciones por email correctamente.", salida);
                string dia = Path.Combine(programa.Dir, "Resultados", DateTime.Now.ToString("yyyyMMdd"));
                Assert.Equal("02", new clsIniFile().ReadValue("Ejecucion1", "TareaResultado", dia + ".dat", ""));
                Assert.StartsWith("Fallido", File.ReadAllText(dia + ".log").TrimStart('\uFEFF'));
                Assert.Contains("No tiene licencia", programa.Archivo("Programaciones/ExecXBLog1.dat"));
                Assert.Equal("4", new clsIniFile().ReadValue("Tarea1", "Estado", Path.Combine(programa.Dir, "Programaciones", "ExecXB.dat"), ""));
                Assert.Equal("02", LeerTarea(programa, "Resultados", "Ultimo_Resultado"));
                string mail = smtp.Recibido();
                Assert.Contains("To: admin@example.com", mail);
                Assert.Contains("Resultado de la tarea: Fallido", mail);
                Assert.Contains("No tiene licencia para utilizar el producto.", mail);
            }
        }

        [Fact]
        public void ATaskWithNoVMsOrARefusedLoginStillEndsWithItsResult()
        {
            using (Programa programa = new Programa())
            {
                string log = Path.Combine(programa.Dir, "Resultados", DateTime.Now.ToString("yyyyMMdd") + ".log");
                Tarea(programa, "NumeroVM", "0");
                programa.Run("ExecXB.exe", "Diaria /now");
                Assert.Equal(0, programa.ExitCode);
                Assert.StartsWith("Fallido", File.ReadAllText(log).TrimStart('\uFEFF'));

                File.Delete(log);
                programa.Configurar("127.0.0.1", "otra");
                Assert.Contains("Conexión fallida con el servidor XenServer: 127.0.0.1", programa.Run("ExecXB.exe", "Diaria /now"));
                Assert.StartsWith("Fallido", File.ReadAllText(log).TrimStart('\uFEFF'));
            }
        }

        [Theory]
        [InlineData(5, "Completa")]
        [InlineData(25, "Diferencial")]
        [InlineData(35, "Incremental")]
        public void ScheduledRunTakesItsTypeFromTheLastRunSeconds(int segundos, string tipo)
        {
            using (Programa programa = new Programa())
            {
                string carpeta = Path.Combine(programa.Dir, "TaskScheduler");
                Directory.CreateDirectory(carpeta);
                File.WriteAllLines(Path.Combine(carpeta, "Diaria"), new[] { "Running", DateTime.Today.AddHours(22).AddSeconds(segundos).ToString("yyyy-MM-dd HH:mm:ss") });
                Tarea(programa, "Hora", DateTime.Now.ToString("HH:mm"));

                string salida = programa.Run("ExecXB.exe", "Diaria", carpeta);

                Assert.Contains("Copia de seguridad: Diferencial. Ejecución: " + tipo, salida);
                Assert.Contains("No tiene licencia para utilizar el producto.", salida);
                Assert.Equal(tipo, LeerTarea(programa, "Resultados", "Ultimo_Tipo"));
            }
        }

        [Fact]
        public void ScheduledRunAtAnotherTimeEndsBeforeConnecting()
        {
            using (Programa programa = new Programa())
            {
                Tarea(programa, "Hora", DateTime.Now.AddMinutes(15).ToString("HH:mm"));

                string salida = programa.Run("ExecXB.exe", "Diaria");

                Assert.Contains("Finalizada la tarea por no coincidir la hora de la programación con la actual.", salida);
                Assert.DoesNotContain("Comprobando la conexión", salida);
            }
        }

        [Fact]
        public void RetryRepeatsTheTypeOfTheRunItRetries()
        {
            using (Programa programa = new Programa())
            {
                programa.Run("ExecXB.exe", "Diaria /nowI");
                string salida = programa.Run("ExecXB.exe", "Diaria /retry");

                Assert.Contains("Reintento copia de seguridad: Diferencial. Ejecución: Incremental", salida);
            }
        }

        [Fact]
        public void VersionsGoRoundAndDifferentialsStayInTheLastFullVersion()
        {
            using (Programa programa = new Programa())
            {
                string versiones = "";
                foreach (string tipo in new[] { "/now", "/now", "/nowD", "/nowD", "/now" })
                {
                    programa.Run("ExecXB.exe", "Diaria " + tipo);
                    versiones += LeerTarea(programa, "Resultados", "Version") + "." + LeerTarea(programa, "Resultados", "Version_DifInc") + " ";
                }

                Assert.Equal("1.0 2.0 2.1 2.2 1.0 ", versiones);
            }
        }

        [Fact]
        public void RunErrorsStopWithTheirMessage()
        {
            using (Programa programa = new Programa())
            {
                Assert.Contains("La aplicación ha de ejecutarse desde Xen Backup.", programa.Run("ExecXB.exe", "/now"));
                Assert.Equal(1, programa.ExitCode);
                Assert.Contains("No se pueden cargar los archivos de configuración.", programa.Run("ExecXB.exe", "NoExiste /now"));
                Assert.Equal(1, programa.ExitCode);
                File.Delete(Path.Combine(programa.Dir, "Configuracion.cfg"));
                Assert.Contains("No se pueden cargar el archivo de configuración.", programa.Run("ExecXB.exe", "Diaria /now"));
                Assert.Equal(1, programa.ExitCode);
            }
        }

        [Fact]
        public void IniFilesReadAndWriteAsWindowsProfileCallsDo()
        {
            string archivo = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(archivo, new[] { "[Tarea]", "ID=1", "Nombre=Diaria", "", "[VM1]", "ID=abc" });
                clsIniFile ini = new clsIniFile();
                Assert.Equal("Diaria", ini.ReadValue("tarea", "NOMBRE", archivo, "x"));
                Assert.Equal("x", ini.ReadValue("Tarea", "Falta", archivo, "x"));
                Assert.True(ini.WriteValue("Tarea", "ID", "2", archivo));
                Assert.True(ini.WriteValue("Tarea", "Hora", "22:00", archivo));
                Assert.True(ini.WriteValue("VM2", "ID", "def", archivo));
                Assert.True(ini.DeleteSection("VM1", archivo));
                Assert.Equal(new[] { "[Tarea]", "ID=2", "Nombre=Diaria", "Hora=22:00", "", "[VM2]", "ID=def" }, File.ReadAllLines(archivo));
            }
            finally
            {
                File.Delete(archivo);
            }
        }
    }
}
