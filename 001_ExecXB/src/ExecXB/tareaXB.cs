using System;
using System.Globalization;
using XenAPI;

namespace ExecXB
{
    // La tarea de backup que guarda Xen Backup en Programaciones\<nombre>.cfg (formato en README.md).
    public class tareaXB
    {
        private readonly clsIniFile _ini = new clsIniFile();
        private readonly string _archivo;
        private bool _load;
        private string[] _vmid = new string[0];
        private string[] _vmname = new string[0];
        private string[] _vmresultado = new string[0];
        private bool[] _vmcompleta = new bool[0];

        public bool Load { get { return _load; } set { } }
        public int ID;
        public string NombreTarea;
        public DateTime Hora;
        public string TipoCopia = "Completa";
        public string TipoEjecucion = "Completa";
        public bool Reintentar;
        public bool DestinoXVA;
        public string Destino = "";
        public XenRef<SR> DestinoRef;
        public string Ultimo_DestinoSRName = "";
        public bool BackupLive;
        public bool ReiniciarVM;
        public bool ExportarDiscos;
        public int Modo;
        public int MantenerVersiones = 1;
        public int MantenerVersiones_DifInc = 1;
        public int NuevaVersion = 1;
        public int NuevaVersion_DifInc = 0;
        public bool ApagarXen;
        public bool IniciarXen;
        public DateTime IniciarXenHora;
        public bool EjecutarInicio;
        public string ScriptInicio = "";
        public bool EjecutarFin;
        public string ScriptFin = "";
        public string Notificar = "Todos";
        public int NumeroVM;
        public DateTime Ultima_Ejecucion;
        public string Ultimo_Resultado = "";
        public string Ultimo_Tiempo = "";
        public UInt64 Ultimo_Tamano;

        public tareaXB(string nombre, string tipo, bool reintentar)
        {
            NombreTarea = nombre;
            Reintentar = reintentar;
            _archivo = AppDomain.CurrentDomain.BaseDirectory + @"Programaciones\" + nombre + ".cfg";
            try
            {
                _load = int.TryParse(Leer("ID", ""), out ID);
                if (!_load)
                    return;
                Hora = DateTime.Today + TimeSpan.Parse(Leer("Hora", "00:00"), CultureInfo.InvariantCulture);
                TipoCopia = Leer("TipoCopia", "Completa");
                string ultimoTipo = _ini.ReadValue("Resultados", "Ultimo_Tipo", _archivo, "");
                string ejecucion = reintentar ? ultimoTipo : tipo;
                TipoEjecucion = TipoCopia == "Completa" || (ejecucion != "Diferencial" && ejecucion != "Incremental") ? "Completa" : ejecucion;
                DestinoXVA = Si("DestinoXVA");
                Destino = Leer("Destino", "");
                BackupLive = Si("BackupLive");
                ReiniciarVM = Si("ReiniciarVM");
                ExportarDiscos = Si("ExportarDiscos");
                Modo = int.Parse(Leer("Modo", "0"));
                MantenerVersiones = Math.Max(1, int.Parse(Leer("MantenerVersiones", "1")));
                MantenerVersiones_DifInc = Math.Max(1, int.Parse(Leer("MantenerVersiones_DifInc", "1")));
                ApagarXen = Si("ApagarXen");
                IniciarXen = Si("IniciarXen");
                IniciarXenHora = DateTime.Today + TimeSpan.Parse(Leer("IniciarXenHora", "00:00"), CultureInfo.InvariantCulture);
                if (IniciarXenHora < DateTime.Now)
                    IniciarXenHora = IniciarXenHora.AddDays(1);
                EjecutarInicio = Si("EjecutarInicio");
                ScriptInicio = Leer("ScriptInicio", "");
                EjecutarFin = Si("EjecutarFin");
                ScriptFin = Leer("ScriptFin", "");
                Notificar = Leer("Notificar", "Todos");
                Ultimo_DestinoSRName = _ini.ReadValue("Resultados", "Ultimo_DestinoSRName", _archivo, "");

                // Versiones: una completa escribe la siguiente (1 a MantenerVersiones y vuelta a empezar);
                // una diferencial o incremental escribe dentro de la última completa. Un reintento repite las de la ejecución que reintenta.
                int version = int.Parse(_ini.ReadValue("Resultados", "Version", _archivo, "0"));
                int versionDifInc = int.Parse(_ini.ReadValue("Resultados", "Version_DifInc", _archivo, "0"));
                if (TipoEjecucion == "Completa")
                {
                    NuevaVersion = reintentar && version > 0 ? version : version % MantenerVersiones + 1;
                    NuevaVersion_DifInc = 0;
                }
                else
                {
                    NuevaVersion = Math.Max(1, version);
                    NuevaVersion_DifInc = reintentar && versionDifInc > 0 ? versionDifInc : versionDifInc % MantenerVersiones_DifInc + 1;
                }

                NumeroVM = int.Parse(Leer("NumeroVM", "0"));
                _vmid = new string[NumeroVM + 1];
                _vmname = new string[NumeroVM + 1];
                _vmresultado = new string[NumeroVM + 1];
                _vmcompleta = new bool[NumeroVM + 1];
                for (int I = 1; I <= NumeroVM; I++)
                {
                    _vmid[I] = _ini.ReadValue("VM" + I, "ID", _archivo, "");
                    _vmname[I] = _ini.ReadValue("VM" + I, "Nombre", _archivo, "");
                    _vmresultado[I] = _ini.ReadValue("VM" + I, "Resultado", _archivo, "");
                    _vmcompleta[I] = _ini.ReadValue("VM" + I, "UltimaCopiaCompleta", _archivo, "No") == "Si";
                }
            }
            catch (Exception)
            {
                _load = false;
            }
        }

        private string Leer(string clave, string defecto)
        {
            return _ini.ReadValue("Tarea", clave, _archivo, defecto);
        }

        private bool Si(string clave)
        {
            return Leer(clave, "No") == "Si";
        }

        public string get_VM_ID(int I) { return _vmid[I]; }
        public void set_VM_ID(int I, string valor) { _vmid[I] = valor; }
        public string get_VM_Name(int I) { return _vmname[I]; }
        public void set_VM_Name(int I, string valor) { _vmname[I] = valor; }
        public bool get_VM_UltimaCopiaCompleta(int I) { return _vmcompleta[I]; }

        // En un reintento solo se copian las máquinas cuyo último resultado no fue correcto.
        public bool get_reintentar_VM(int I)
        {
            return !Reintentar || _vmresultado[I] != "00";
        }

        public void set_reintentar_VM(int I, string resultado)
        {
            _vmresultado[I] = resultado;
            if (TipoEjecucion == "Completa")
                _vmcompleta[I] = resultado == "00";
        }

        // Los discos de OriginalRef; a copiar los elegidos en la tarea para la VM (todos con Modo 0).
        public discosXB get_VM_VDI(Session session, int I, XenRef<VM> VMRef, XenRef<VM> OriginalRef)
        {
            discosXB discos = ExecXB_Restore.Cargar_VM_VDI(session, OriginalRef);
            discos.uuidVMOriginal = VMRef;
            if (Modo != 0)
            {
                discos.NumeroDiscosACopiar = 0;
                for (int D = 0; D < 20; D++)
                {
                    string elegido = _ini.ReadValue("VM" + I, "HD" + D, _archivo, "");
                    discos.set_vdibackup(D, elegido != "" && elegido == discos.get_vdiname(D));
                    discos.set_vdierror(D, elegido != "" && elegido != discos.get_vdiname(D));
                    if (discos.get_vdibackup(D))
                        discos.NumeroDiscosACopiar++;
                }
            }
            return discos;
        }

        public ulong get_VM_Size(Session session, XenRef<VM> vmRef)
        {
            discosXB discos = ExecXB_Restore.Cargar_VM_VDI(session, vmRef);
            ulong tamano = 0;
            for (int D = 0; D < 20; D++)
                tamano += discos.get_vdisize(D);
            return tamano;
        }

        public void Guardar_Resultados()
        {
            _ini.WriteValue("Resultados", "Ultima_Ejecucion", Ultima_Ejecucion.ToString("dd/MM/yyyy HH:mm:ss"), _archivo);
            _ini.WriteValue("Resultados", "Ultimo_Resultado", Ultimo_Resultado, _archivo);
            _ini.WriteValue("Resultados", "Ultimo_Tiempo", Ultimo_Tiempo, _archivo);
            _ini.WriteValue("Resultados", "Ultimo_Tamano", Ultimo_Tamano.ToString(), _archivo);
            _ini.WriteValue("Resultados", "Ultimo_Tipo", TipoEjecucion, _archivo);
            _ini.WriteValue("Resultados", "Ultimo_DestinoSRName", Ultimo_DestinoSRName, _archivo);
            _ini.WriteValue("Resultados", "Version", NuevaVersion.ToString(), _archivo);
            _ini.WriteValue("Resultados", "Version_DifInc", NuevaVersion_DifInc.ToString(), _archivo);
            for (int I = 1; I <= NumeroVM; I++)
            {
                _ini.WriteValue("VM" + I, "ID", _vmid[I], _archivo);
                _ini.WriteValue("VM" + I, "Nombre", _vmname[I], _archivo);
                _ini.WriteValue("VM" + I, "Resultado", _vmresultado[I], _archivo);
                _ini.WriteValue("VM" + I, "UltimaCopiaCompleta", _vmcompleta[I] ? "Si" : "No", _archivo);
            }
        }
    }
}
