using System;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace ExecXB
{
    // Esta clase se encarga de crear un archivo que funge como bitácora para lograr comunicar el programa que se ejecuta desde el agendador
    // con el programa que recibe el llamado de este.
    
    public class sincronizacionXB
    {
        //variables de clase
        private string _archivosincronizacion;
        private int _tareaid;
        private int _totaldepasos;
        private int _pasoactual;
        
        // Propiedades de las variables de clase
        public string ArchivoSincronizacion
        {
            get{return this._archivosincronizacion;}
            set { }
        }
        public int TotaldePasos
        {
            get{return this._totaldepasos;}
            set { this._totaldepasos = value; }

        }
        public int PasoActual
        {
            get { return this._pasoactual; }
            set 
            { 
                this._pasoactual = value;

                    // SI tanto el paso actual como el toal de pasos mayor que 0
                    // Si la tarea ya termino los pasos actual y total deben ser iguales, la progress bar debe mostrar 100

                    if (this._pasoactual > 0 && this._totaldepasos > 0)
                    {
                        if (this._pasoactual == this._totaldepasos)
                        { this.PBTotal =100; }
                        else
                        { this.PBTotal =  ((this._pasoactual) * 100 /  (this._totaldepasos)); }
                    }
                    else
                    { this.PBTotal = 0; }



                }
             }

        // La fecha y hora de las sincronizaciones que se hacen CON EL SCRIPT QUE SE EJECUTA DESDE EL AGENDADOR
        public DateTime Fin
        {
            get { clsIniFile lini = new clsIniFile(); string lstr = lini.ReadValue("Tarea" + this._tareaid.ToString(), "Fin", this._archivosincronizacion, ""); return lstr == "" ? DateTime.MinValue : DateTime.ParseExact(lstr, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("Tarea" + this._tareaid.ToString(), "Fin", value.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture), this._archivosincronizacion); Sincroniza(); }
        }

        // Estado de ejecución de la tarea CON EL SCRIPT QUE SE EJECUTA DESDE EL AGENDADOR
        public int Estado
        {
            get { clsIniFile lini = new clsIniFile(); return int.Parse(lini.ReadValue("Tarea" + this._tareaid.ToString(), "Estado", this._archivosincronizacion, "2")); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("Tarea" + this._tareaid.ToString(), "Estado", value.ToString(), this._archivosincronizacion); Sincroniza(); }
        }

        // Tarea que se está ejecutando CON EL SCRIPT QUE SE EJECUTA DESDE EL AGENDADOR
        public string TareaActual
        {
            get { clsIniFile lini = new clsIniFile(); return lini.ReadValue("Tarea" + this._tareaid.ToString(), "LTarea", this._archivosincronizacion, ""); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("Tarea" + this._tareaid.ToString(), "LTarea", value, this._archivosincronizacion); Sincroniza(); }
        }

        // Destino de la tarea CON EL SCRIPT QUE SE EJECUTA DESDE EL AGENDADOR
        public string Destino
        {
            get { clsIniFile lini = new clsIniFile(); return lini.ReadValue("Tarea" + this._tareaid.ToString(), "LDestino", this._archivosincronizacion, ""); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("Tarea" + this._tareaid.ToString(), "LDestino", value, this._archivosincronizacion); Sincroniza(); }
        }

        // Avance total de la tarea CON EL SCRIPT QUE SE EJECUTA DESDE EL AGENDADOR
       
        public int PBTotal
        {
            get { clsIniFile lini = new clsIniFile(); return int.Parse(lini.ReadValue("Tarea" + this._tareaid.ToString(), "PBTotal", this._archivosincronizacion, "0")); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("Tarea" + this._tareaid.ToString(), "PBTotal", value.ToString(), this._archivosincronizacion); Sincroniza(); }
        }

        public int PBActual
        {
            get { clsIniFile lini = new clsIniFile(); return int.Parse(lini.ReadValue("Tarea" + this._tareaid.ToString(), "PBActual", this._archivosincronizacion, "0")); }
            set 
            { 
                // Este es un calculo especial que arroja un numero entre 1 y 100 para llenar el progress bar en aquellos momentos en que un 
                // pase tiene un PBActual


                int ltotalpercent = 0;

                  if (this._pasoactual > 0 && this._totaldepasos > 0)
                    {
                        if (this._pasoactual == this._totaldepasos)
                        { ltotalpercent = 100; }
                        else
                        { ltotalpercent = ((this._pasoactual) * 100 / (this._totaldepasos)); }
                    }
                  else
                  { ltotalpercent = 0; }


                  if (this._totaldepasos > 0)
                  { ltotalpercent = ltotalpercent + (value * 100 / (this._totaldepasos) / 100); }


                  if (value == 100)
                  {
                      if ((this._totaldepasos - this._pasoactual) == 1)
                      {
                          ltotalpercent = 100;
                      }

                  }


                clsIniFile lini = new clsIniFile(); 
                
                lini.WriteValue("Tarea" + this._tareaid.ToString(), "PBActual", value.ToString(), this._archivosincronizacion);
                lini.WriteValue("Tarea" + this._tareaid.ToString(), "PBTotal", ltotalpercent.ToString(), this._archivosincronizacion);
                Sincroniza(); 
            }
        }

        // Instruccion para cancelar la ejecucion de la tarea
        public bool Cancelar
        {
            get 
            { 
                clsIniFile lini = new clsIniFile();

                if (lini.ReadValue("Tarea" + this._tareaid.ToString(), "Cancelar", this._archivosincronizacion, "No") == "No")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            
            }
            set 
            { 
                clsIniFile lini = new clsIniFile(); 
                if (value == true)
                {
                    lini.WriteValue("Tarea" + this._tareaid.ToString(), "Cancelar", "Si", this._archivosincronizacion); 
                }
                else
                {
                    lini.WriteValue("Tarea" + this._tareaid.ToString(), "Cancelar", "No", this._archivosincronizacion); 
                }
                
            }
        }

        // La fecha y hora de las sincronizaciones que se hacen CON XenBack
        public DateTime Sincronizacion
        {
            get { clsIniFile lini = new clsIniFile(); string lstr = lini.ReadValue("Tarea" + this._tareaid.ToString(), "Sincronizacion", this._archivosincronizacion, ""); return DateTime.ParseExact(lstr, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture); }
            set { clsIniFile lini = new clsIniFile(); lini.WriteValue("Tarea" + this._tareaid.ToString(), "Sincronizacion", value.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture), this._archivosincronizacion); }
        }

        public sincronizacionXB(int tID, string tNombre, DateTime tinicio)
        {


            this._archivosincronizacion = AppDomain.CurrentDomain.BaseDirectory + "Programaciones\\ExecXB.dat";
            this._tareaid = tID;
            this._totaldepasos = 0;
            this._pasoactual = 0;

            clsIniFile lini = new clsIniFile();

            // Si el archivo no existe, pues debemos de crear uno nuevo
            if (!File.Exists(this._archivosincronizacion))
            { lini.NewFile(this._archivosincronizacion); }

            // Si la seccion que le corresponde  a la tarea en el archivo ya existe hay que borrarla y crearla desde cero
            lini.DeleteSection("Tarea" + tID.ToString(), this._archivosincronizacion);
            

            // Escribir nuevamente la seccion y los valores que le interesan a ESTA CLASE
            lini.WriteValue("Tarea" + tID.ToString(), "Nombre", tNombre, this._archivosincronizacion);
            lini.WriteValue("Tarea" + tID.ToString(), "Inicio", tinicio.ToString("dd/MM/yyyy HH:mm:ss"), this._archivosincronizacion);
            lini.WriteValue("Tarea" + tID.ToString(), "Fin", "", this._archivosincronizacion);
            lini.WriteValue("Tarea" + tID.ToString(), "Estado", "1", this._archivosincronizacion);
            lini.WriteValue("Tarea" + tID.ToString(), "LTarea", "", this._archivosincronizacion);
            lini.WriteValue("Tarea" + tID.ToString(), "LDestino", "", this._archivosincronizacion);
            lini.WriteValue("Tarea" + tID.ToString(), "PBTotal", "0", this._archivosincronizacion);
            lini.WriteValue("Tarea" + tID.ToString(), "PBActual", "0", this._archivosincronizacion);
            lini.WriteValue("Tarea" + tID.ToString(), "Cancelar", "No", this._archivosincronizacion);


            // Al crear el objeto escribimos la sincronizacion
            Sincroniza();

        }

        public void Sincroniza()
        {
            clsIniFile lini = new clsIniFile();
            lini.WriteValue("Tarea" + this._tareaid.ToString(), "Sincronizacion", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture), this._archivosincronizacion);

        }



    }
}
