using System.Drawing;
using System.Windows.Forms;

namespace ExecXB
{
    // Ventana de la restauración: el registro y la barra de progreso. La restauración corre en el
    // hilo de la ventana sin bucle de mensajes, así que cada cambio se pinta en el momento.
    public class FrmRestore : Form
    {
        private readonly TextBox txtLog = new TextBox();
        private readonly ProgressBar pbRestore = new ProgressBar();

        public FrmRestore()
        {
            Text = "Xen Backup - Restore";
            ClientSize = new Size(640, 360);
            StartPosition = FormStartPosition.CenterScreen;
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Vertical;
            txtLog.SetBounds(10, 10, 620, 300);
            pbRestore.SetBounds(10, 322, 620, 26);
            Controls.Add(txtLog);
            Controls.Add(pbRestore);
        }

        public string LogText
        {
            get { return txtLog.Text; }
            set { txtLog.Text = value; Pintar(); }
        }

        public string AddLogText
        {
            set
            {
                txtLog.AppendText((txtLog.TextLength > 0 ? "\r\n" : "") + value);
                Pintar();
            }
        }

        public int BarraProgreso
        {
            get { return pbRestore.Value; }
            set { pbRestore.Value = value < 0 ? 0 : (value > 100 ? 100 : value); Pintar(); }
        }

        private void Pintar()
        {
            Refresh();
            Application.DoEvents();
        }
    }
}
