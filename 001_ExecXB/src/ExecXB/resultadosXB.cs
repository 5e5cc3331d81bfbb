/*
 * Records each task run, and each VM exported during it, in one INI-style results file per day
 * under a Resultados folder next to the executable. The constructor picks today's file, creating
 * it with zeroed counters when absent, raises the file-wide run counter and writes an "EjecucionN"
 * section for this run. NewVM raises a file-wide VM counter, links the VM to the run and writes a
 * "VMN" section. Every property reads or writes the file through clsIniFile on each access: run
 * properties address the current run's section, and VM properties address the section of the VM
 * most recently added by NewVM. The path is fixed when the object is built, so a run that crosses
 * midnight keeps writing to the earlier day's file.
 */
using System;
using System.IO;
using System.Windows.Forms;


namespace ExecXB
{
    // Esta clase se encarga de crear un archivo de resultados .dat por dia en la carpeta Resultados
    // en el que se registra el resultado de cada ejecucion de una tarea
    // ademas de todo el paso de la tarea tambien se registra cada VM exportada.
    public class resultadosXB
    {
        //variables de clase
        private string _resultadodat;
        /// <summary>
        /// Run number within today's file. It names the "Ejecucion" section that all run-level
        /// properties use.
        /// </summary>
        private int _numeroejecucion;
        /// <summary>
        /// Copied into every VM section that NewVM writes, together with the task name.
        /// </summary>
        private int _tareaid;
        private string _nombretarea;
        /// <summary>
        /// Count of VMs added by this run only. It starts at 0 and is separate from the file-wide
        /// VM count kept under "Ejecuciones".
        /// </summary>
        private int _numerovm;
        /// <summary>
        /// File-wide number of the latest VM, which selects the "VM" section for VM properties. It
        /// stays 0 until NewVM runs, so VM properties used earlier address a "VM0" section.
        /// </summary>
        private int _numerovmactual;

        // Propiedades READ ONLY de las variables de clase
        public string ResultadoDat
        {
            get { return this._resultadodat; }
            // The setter is empty, so assigning to this property changes nothing.
            set { }
        }
        public int NumeroEjecucion
        {
            get { return this._numeroejecucion; }
            set { }
        }
        public int ID_Tarea
        {
            get { return this._tareaid; }
            set { }
        }
        public int Numero_VM
        {
            get { return this._numerovm; }
            set { }
        }
        public int NumeroVMactual
        {
            get { return this._numerovmactual; }
            set { }
        }

        // Destino actual
        public string Destino
        {
            // Each access creates a new clsIniFile and goes to disk. Nothing is cached, so reads
            // see whatever the file holds at that moment.
            get { clsIniFile lini = new clsIniFile(); return lini.ReadValue("Ejecucion" + this._numeroejecucion.ToString(), "Destino", this._resultadodat, ""); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "Destino", value, this._resultadodat); }

        }

        // destino del SR
        public string DestinoSR
        {
            get { clsIniFile lini = new clsIniFile(); return lini.ReadValue("Ejecucion" + this._numeroejecucion.ToString(), "DestinoSR", this._resultadodat, ""); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "DestinoSR", value, this._resultadodat); }

        }

        // nombre del SR destino
        public string DestinoSRName
        {
            get { clsIniFile lini = new clsIniFile(); return lini.ReadValue("Ejecucion" + this._numeroejecucion.ToString(), "DestinoSRName", this._resultadodat, ""); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "DestinoSRName", value, this._resultadodat); }

        }

       
        // Hora de la tarea
        public DateTime TareaHora
        {
            // When the key is missing, the default is the current time in the same format, so the
            // parse still succeeds and returns now. The write uses the same pattern, so both stay
            // in step under the current culture.
            get { clsIniFile lini = new clsIniFile(); string lval = lini.ReadValue("Ejecucion" + this._numeroejecucion.ToString(), "TareaHora", this._resultadodat, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")); return DateTime.ParseExact(lval, "dd/MM/yyyy HH:mm:ss", null); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "TareaHora", value.ToString("dd/MM/yyyy HH:mm:ss"), this._resultadodat); }

        }

        // Resultado de la tarea
        public string TareaResultado
        {
            // The fallback "00" applies only when the key is missing. The constructor writes "",
            // so a fresh run reads back an empty string.
            get { clsIniFile lini = new clsIniFile(); return lini.ReadValue("Ejecucion" + this._numeroejecucion.ToString(), "TareaResultado", this._resultadodat, "00"); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "TareaResultado", value, this._resultadodat); }

        }

        // Tiempo de la tarea
        public string TareaTiempo
        {
            get { clsIniFile lini = new clsIniFile(); return lini.ReadValue("Ejecucion" + this._numeroejecucion.ToString(), "TareaTiempo", this._resultadodat, "00:00:00"); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "TareaTiempo", value, this._resultadodat); }

        }

        // Tamaño de archivo exportado de la tarea
        public UInt64 TareaTamano
        {
            // The value is stored as decimal text. Convert.ToUInt64 throws if the stored text is
            // empty or not numeric.
            get { clsIniFile lini = new clsIniFile(); string lval = lini.ReadValue("Ejecucion" + this._numeroejecucion.ToString(), "TareaTamano", this._resultadodat, "0"); return Convert.ToUInt64(lval); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "TareaTamano", value.ToString(), this._resultadodat); }

        }

        // Hora de inicio
        public DateTime VMHora
        {
            // Addresses the section chosen by the last NewVM. A missing key falls back to the
            // current time, as TareaHora does.
            get { clsIniFile lini = new clsIniFile(); string lval = lini.ReadValue("VM" + this._numerovmactual.ToString(), "VMHora", this._resultadodat, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")); return DateTime.ParseExact(lval, "dd/MM/yyyy HH:mm:ss", null); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("VM" + this._numerovmactual.ToString(), "VMHora", value.ToString("dd/MM/yyyy HH:mm:ss"), this._resultadodat); }

        }

        // Resultado de la XVA
        public string VMResultado
        {
            get { clsIniFile lini = new clsIniFile(); return lini.ReadValue("VM" + this._numerovmactual.ToString(), "VMResultado", this._resultadodat, "00"); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("VM" + this._numerovmactual.ToString(), "VMResultado", value, this._resultadodat); }

        }

        // Tiempo de la VM
        public string VMTiempo
        {
            get { clsIniFile lini = new clsIniFile(); return lini.ReadValue("VM" + this._numerovmactual.ToString(), "VMTiempo", this._resultadodat, "00:00:00"); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("VM" + this._numerovmactual.ToString(), "VMTiempo", value, this._resultadodat); }

        }

        // Tamaño de archivo exportado de la VM
        public UInt64 VMTamano
        {
            // Reads the size from the current VM section, falling back to "0", so a missing key
            // gives 0.
            get { clsIniFile lini = new clsIniFile(); string lval = lini.ReadValue("VM" + this._numerovmactual.ToString(), "VMTamano", this._resultadodat, "0"); return Convert.ToUInt64(lval); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("VM" + this._numerovmactual.ToString(), "VMTamano", value.ToString(), this._resultadodat); }

        }

        /// <summary>
        /// Builds the path from today's date in yyyyMMdd form. That file holds every run started on
        /// that day.
        /// </summary>
        public resultadosXB(int tID, string tNombre, DateTime tinicio)
        {
            // Encontrar el nombre del archivo de resultados para hoy
            // cuando se crea el objeto de este clase se determina cual es el archivo de resultados para la fecha actual
            // y este se usa mientras dure la ejecucion de este procesoenla clase
            this._resultadodat = AppDomain.CurrentDomain.BaseDirectory + "Resultados\\" + DateTime.Now.ToString("yyyyMMdd") + ".dat";

            clsIniFile lini = new clsIniFile();

            // Si el archivo no existe, pues debemos de crear uno nuevo
            if (!File.Exists(this._resultadodat))
            {
                // Creates the file and seeds both file-wide counters with 0, so the later
                // int.Parse calls find numeric text.
                lini.NewFile(this._resultadodat);
                lini.WriteValue("Ejecuciones", "NumeroEjecuciones", "0", this._resultadodat);
                lini.WriteValue("Ejecuciones", "NumeroVM", "0", this._resultadodat);
            }

            // Calcular el numero de la ejecuacion
            this._numeroejecucion = int.Parse(lini.ReadValue("Ejecuciones", "NumeroEjecuciones", this._resultadodat, "0")) + 1;
            // Writes the new run number straight back, so the next instance created on the same
            // day gets the next number. For example, a stored 3 makes this run number 4 and leaves
            // 4 in the file.
            lini.WriteValue("Ejecuciones", "NumeroEjecuciones", this._numeroejecucion.ToString(), this._resultadodat);

            // Escribir los valores de la tarea
            this._tareaid = tID;
            this._nombretarea = tNombre;
            // Run-local VM counter. Each NewVM call raises it by one.
            this._numerovm = 0;


            lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "TareaID", this._tareaid.ToString(), this._resultadodat);
            lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "TareaNombre", this._nombretarea, this._resultadodat);
            // The three destination keys start blank. NewVM copies whatever they hold at that
            // moment, so set them before adding VMs.
            lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "Destino", "", this._resultadodat);
            lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "DestinoSR", "", this._resultadodat);
            lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "DestinoSRName", "", this._resultadodat);
            lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "TareaHora", tinicio.ToString("dd/MM/yyyy HH:mm:ss"), this._resultadodat);
            // The result starts empty here, while each VM result starts as "00".
            lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "TareaResultado", "", this._resultadodat);
            lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "TareaTiempo", "00:00:00", this._resultadodat);
            lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "TareaTamano", "0", this._resultadodat);
            // Records how many VMs this run has. NewVM overwrites it as VMs are added.
            lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "NumeroVM", this._numerovm.ToString(), this._resultadodat);

        }

        /// <summary>
        /// Gives the VM a file-wide number and links it to the current run. Example: the file's
        /// NumeroVM is 7 and this run already has 2 VMs, so lnumeroVM becomes 8, _numerovm becomes
        /// 3, the run section gets NumeroVM=3 and VM3=8, and the new data goes to section "VM8".
        /// </summary>
        public void NewVM(string vmID, string vmNombre, DateTime vmInicio)
        {
            clsIniFile lini = new clsIniFile();

            // Calcular numero de VMs en este archivo
            int lnumeroVM = int.Parse(lini.ReadValue("Ejecuciones", "NumeroVM", this._resultadodat, "0")) + 1;
            // The file-wide counter is written back first, so the next NewVM in any run continues
            // from 8.
            lini.WriteValue("Ejecuciones", "NumeroVM", lnumeroVM.ToString(), this._resultadodat);


            this._numerovm++;
            lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "NumeroVM", this._numerovm.ToString(), this._resultadodat);
            // Maps the run-local index to the file-wide section number. This lets a reader go from
            // a run to its VM sections.
            lini.WriteValue("Ejecucion" + this._numeroejecucion.ToString(), "VM" + this._numerovm.ToString(), lnumeroVM.ToString(), this._resultadodat);


            // From here on, the VM properties read and write this section.
            this._numerovmactual = lnumeroVM;
            lini.WriteValue("VM" + this._numerovmactual.ToString(), "VMID", vmID, this._resultadodat);
            lini.WriteValue("VM" + this._numerovmactual.ToString(), "VMNombre", vmNombre, this._resultadodat);
            // Repeats the task id and name, so a VM section can be read without looking up its
            // run.
            lini.WriteValue("VM" + this._numerovmactual.ToString(), "TareaID", this._tareaid.ToString(), this._resultadodat);
            lini.WriteValue("VM" + this._numerovmactual.ToString(), "TareaNombre", this._nombretarea, this._resultadodat);

            // Takes a copy of the run's destination at this moment. Later changes to the run's
            // Destino do not reach this VM section.
            string ldestino = lini.ReadValue("Ejecucion" + this._numeroejecucion.ToString(), "Destino", this._resultadodat, "");
            lini.WriteValue("VM" + this._numerovmactual.ToString(), "Destino", ldestino, this._resultadodat);

            ldestino = lini.ReadValue("Ejecucion" + this._numeroejecucion.ToString(), "DestinoSR", this._resultadodat, "");
            lini.WriteValue("VM" + this._numerovmactual.ToString(), "DestinoSR", ldestino, this._resultadodat);

            ldestino = lini.ReadValue("Ejecucion" + this._numeroejecucion.ToString(), "DestinoSRName", this._resultadodat, "");
            lini.WriteValue("VM" + this._numerovmactual.ToString(), "DestinoSRName", ldestino, this._resultadodat);


            // Start time uses the same pattern that VMHora parses.
            lini.WriteValue("VM" + this._numerovmactual.ToString(), "VMHora", vmInicio.ToString("dd/MM/yyyy HH:mm:ss"), this._resultadodat);
            // Result, time and size start at placeholder values that the VM properties overwrite
            // as the export proceeds.
            lini.WriteValue("VM" + this._numerovmactual.ToString(), "VMResultado", "00", this._resultadodat);
            lini.WriteValue("VM" + this._numerovmactual.ToString(), "VMTiempo", "00:00:00", this._resultadodat);
            lini.WriteValue("VM" + this._numerovmactual.ToString(), "VMTamano", "0", this._resultadodat);
        }
    }
}
