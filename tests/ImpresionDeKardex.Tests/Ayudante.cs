/*
 * Test helpers for FormImprimeKardex. Abre closes any forms left open, starts a timer that answers
 * each new dialog, then builds and shows the form and waits for its load. The other methods read
 * what the form holds: private fields by reflection, the Kardex rows of its data set and the
 * report definition its viewer keeps. Consulta queries the same database the form loaded from. The
 * timer and DIALOGOS are static and replaced on each Abre, so tests must run one at a time, which
 * the assembly attribute above enforces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Reporting.WinForms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImpresionDeKardex.Tests
{
    /// <summary>
    /// Opens FormImprimeKardex with the arguments Program passes and pumps messages until
    /// timerLimpiaKardex has hidden the wait image, or the form has closed.
    /// </summary>
    internal static class Ayudante
    {
        /// <summary>
        /// Read once when the class is first used; setting KARDEX_CONEXION replaces the default for
        /// both the form and Consulta.
        /// </summary>
        public static readonly string CONEXION = Environment.GetEnvironmentVariable("KARDEX_CONEXION")
                                               ?? "Data Source=127.0.0.1,1433;Initial Catalog=escolar;User ID=kardex;Password=kardex";

        /// <summary>
        /// The AlumnosDatosFacultad columns that CalculaDatosFacultad writes.
        /// </summary>
        public static readonly string[] CIFRAS_FACULTAD = { "semestre_actual", "materias_cursadas", "materias_aprobadas", "materias_pendientes",
                                                            "materias_cursadas_obligatorias", "materias_aprobadas_obligatorias", "creditos_cursados",
                                                            "creditos_aprobados", "creditos_optativos_cursados", "creditos_optativos_pasados",
                                                            "examenes_ordinarios", "examenes_extraordinarios", "examenes_titulo",
                                                            "examenes_regularizacion", "promedio", "promedio_ponderado" };

        public static FormImprimeKardex Abre(long clave_unica, string clave_carrera = "014", decimal plan = 2011, int generacion = 2020, string grupo = "ESCOLAR",
                                             string modalidad = "CON CREDITOS", short area = 0, string dependencia = "015", Action<Form> respuesta = null)
        {
            // A form left open by a failed test would answer for this one.
            foreach (Form abierta in Application.OpenForms.Cast<Form>().ToList()) abierta.Close();
            // The answering timer starts before the form is built. A modal dialog runs its own
            // message loop, and the Windows Forms timer still ticks inside it, so the timer can
            // close a dialog raised while the form loads.
            Responde(respuesta ?? (dialogo => dialogo.Close()));
            FormImprimeKardex forma = new FormImprimeKardex(CONEXION, clave_unica, clave_carrera, plan, generacion, grupo, dependencia, modalidad, area, "S");
            forma.Show();
            Espera(forma);
            return forma;
        }

        /// <summary>
        /// Returns when the wait image is hidden or the form is disposed. DoEvents lets the form's
        /// timers and load run on this thread; the 5 ms sleep keeps the loop from spinning. The
        /// Assert fails the test after 90 seconds.
        /// </summary>
        public static void Espera(FormImprimeKardex forma)
        {
            PictureBox espera = Campo<PictureBox>(forma, "pictureBoxEspera");
            DateTime limite = DateTime.Now.AddSeconds(90);
            while (!forma.IsDisposed && espera.Visible)
            {
                Assert.True(DateTime.Now < limite, "La carga del Kardex no terminó");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        private static System.Windows.Forms.Timer reloj;

        /// <summary>
        /// The dialogs that opened over the last form opened, each answered as Abre was told
        /// (closed by default), so that no modal dialog blocks a test.
        /// </summary>
        public static List<Form> DIALOGOS = new List<Form>();

        private static void Responde(Action<Form> respuesta)
        {
            // Stops the previous test's timer so it no longer answers dialogs into that test's
            // list.
            if (reloj != null) reloj.Dispose();
            // DIALOGOS and the list the handler fills are the same object, so a test sees each
            // dialog as soon as it is answered.
            List<Form> vistas = DIALOGOS = new List<Form>();
            reloj = new System.Windows.Forms.Timer { Interval = 50 };
            reloj.Tick += (s, e) =>
            {
                foreach (Form dialogo in Application.OpenForms.Cast<Form>().ToList())
                    if (!(dialogo is FormImprimeKardex) && dialogo.Visible && !vistas.Contains(dialogo))
                    {
                        vistas.Add(dialogo);
                        // A dialog the answer does not fit is closed; the test's checks catch it.
                        try { respuesta(dialogo); }
                        catch { dialogo.Close(); }
                    }
            };
            reloj.Start();
        }

        public static T Campo<T>(object objeto, string nombre)
        {
            // GetField finds only fields declared on the runtime type, not private fields of its
            // base classes. A wrong name gives null and then a NullReferenceException. A wrong T
            // throws InvalidCastException.
            return (T)objeto.GetType().GetField(nombre, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(objeto);
        }

        public static DataRow[] Renglones(FormImprimeKardex forma)
        {
            return Campo<escolarDataSet>(forma, "escolarDataSet").Kardex.Rows.Cast<DataRow>().ToArray();
        }

        public static DataRow Renglon(FormImprimeKardex forma, string materia)
        {
            // Compares only the text before the first carriage return of the materia cell. Single
            // throws when no row or more than one row matches.
            return Renglones(forma).Single(r => r["materia"].ToString().Split('\r')[0] == materia);
        }

        public static string[] Columna(FormImprimeKardex forma, string columna)
        {
            return Renglones(forma).Select(r => r[columna].ToString()).ToArray();
        }

        /// <summary>
        /// The report definition the viewer loaded last.
        /// </summary>
        public static XmlDocument Definicion(FormImprimeKardex forma)
        {
            return Campo<XmlDocument>(Campo<ReportViewer>(forma, "ReportViewerKardex").LocalReport, "definicion");
        }

        public static string[] AnchosDetalle(FormImprimeKardex forma)
        {
            // Single throws unless exactly one Tablix is named TablixDETALLE. The widths come from
            // its first TablixColumns element, in document order, as the raw text of each Width.
            XmlElement tablix = Definicion(forma).GetElementsByTagName("Tablix").Cast<XmlElement>().Single(t => t.GetAttribute("Name") == "TablixDETALLE");
            return ((XmlElement)tablix.GetElementsByTagName("TablixColumns")[0]).GetElementsByTagName("Width").Cast<XmlElement>().Select(w => w.InnerText).ToArray();
        }

        public static string Oculto(FormImprimeKardex forma, string cuadro_texto)
        {
            XmlElement cuadro = Definicion(forma).GetElementsByTagName("Textbox").Cast<XmlElement>().Single(t => t.GetAttribute("Name") == cuadro_texto);
            // GetElementsByTagName searches all descendants, so this is the first Hidden element
            // anywhere inside the textbox, as written in the definition.
            return cuadro.GetElementsByTagName("Hidden")[0].InnerText;
        }

        public static DataTable Consulta(string consulta, params SqlParameter[] parametros)
        {
            // Fill opens and closes the connection itself. A SqlParameter can belong to only one
            // parameter collection, so passing the same object to another command throws.
            SqlDataAdapter adaptador = new SqlDataAdapter(consulta, CONEXION);
            adaptador.SelectCommand.Parameters.AddRange(parametros);
            DataTable tabla = new DataTable();
            adaptador.Fill(tabla);
            return tabla;
        }

        public static string Fecha(int anio, int mes, int dia)
        {
            // Gives the date part of the current culture's default DateTime text, cut at the first
            // space; in en-US this is month/day/year without leading zeros. A culture whose date
            // pattern contains a space gives only the first piece.
            return new DateTime(anio, mes, dia).ToString().Split(' ')[0];
        }
    }
}
