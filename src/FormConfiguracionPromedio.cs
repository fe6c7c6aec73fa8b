using System;
using System.Windows.Forms;

namespace ImpresionDeKardex
{
    /// <summary>
    /// Lets a supervisor of dependencia "015" choose which average the Kardex prints.
    /// </summary>
    public partial class FormConfiguracionPromedio : Form
    {
        /// <summary>
        /// Hold the plain average and "Normal" until Aceptar is pressed, so closing the dialog
        /// any other way keeps the plain average.
        /// </summary>
        public string PROMEDIO             = "";
        public string TIPO_PROMEDIO_USANDO = "Normal";

        private string PROMEDIO_PONDERADO  = "";

        public FormConfiguracionPromedio(string promedio, string promedio_ponderado)
        {
            PROMEDIO = promedio;
            PROMEDIO_PONDERADO = promedio_ponderado;

            InitializeComponent();

            radioButtonPromedio.Text += promedio;
            radioButtonPromedioPonderado.Text += PROMEDIO_PONDERADO;
        }

        private void buttonAceptar_Click(object sender, EventArgs e)
        {
            // The plain choice keeps the values set in the constructor.
            if (radioButtonPromedioPonderado.Checked)
            {
                PROMEDIO = PROMEDIO_PONDERADO;
                TIPO_PROMEDIO_USANDO = "Ponderado";
            }
            this.Close();
        }
    }
}
