using System;
using System.Windows.Forms;

namespace ImpresionDeKardex
{
    static class Program
    {
        /// <summary>
        /// Punto de entrada principal para la aplicación. Los argumentos siguen el orden del
        /// constructor de FormImprimeKardex.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormImprimeKardex(args[0], Convert.ToInt64(args[1]), args[2], Convert.ToDecimal(args[3]), Convert.ToInt32(args[4]),
                                                  args[5], args[6], args[7], Convert.ToInt16(args[8]), args[9]));
        }
    }
}
