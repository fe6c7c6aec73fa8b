/*
 * Builds, shows and then discards a printable kardex for one student, career, plan and generation.
 * Setting the sort choice starts a timer chain: timerCarga runs the faculty-data calculation and
 * reads header data, timerprocesaKardex_Paso1_b reads the cycle range and calls
 * procesaKardex_Paso2, which writes one ImpresionKardex row per subject, rewrites the embedded
 * report definition from the columns used and fills the viewer's dataset, and timerLimpiaKardex
 * then deletes those staging rows. The fields are shared state across these steps and are reused
 * on every rerun from the sort combo or check boxes. Subjects outside the plan lead to duplicate
 * Kardex rows being deleted and the rest moved to another career and plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;

using ImpresionDeKardex.Properties;
using Calcular_Ciclo_Periodo;
using CalcularAlumnosDatosFacultad;

namespace ImpresionDeKardex
{
    public partial class FormImprimeKardex : Form
    {
        #region VARIABLES GLOBALES

        /// <summary>
        /// Used both by consultaDatos for every query and by the table adapter, whose connection
        /// string is set to it in timerCarga_Tick.
        /// </summary>
        private string              CADENA_CONEXION      = "";
        /// <summary>
        /// Student key; it filters the Kardex, AlumnosCarreras, AlumnosDatosFacultad and
        /// ImpresionKardex queries and is written into their SQL text with ToString.
        /// </summary>
        private Int64               CLAVE_UNICA          = 0;
        private string              CLAVE_CARRERA        = "";
        /// <summary>
        /// Set by esCienciasDelHabitat; when true, cargaTablaEncabezado inserts the posgrado header
        /// table instead of the licenciatura one.
        /// </summary>
        private Boolean             CIENCIAS_DEL_HABITAT = false;
        /// <summary>
        /// Upper-cased area of specialization description, stored in every inserted row as
        /// desc_area_esp; it stays empty unless CIENCIAS_DEL_HABITAT is set.
        /// </summary>
        private string              DESC_AREA_ESPECIALIZACION = "";
        /// <summary>
        /// Plan key; written with ToString into query text and cast to short for
        /// CalculaDatosFacultad, which drops any fractional part.
        /// </summary>
        private decimal             CLAVE_PLAN_ESTUDIOS  = 0;
        /// <summary>
        /// Plan text printed on the report, set by calculaPlanEstudios during Load, which runs
        /// before any row is inserted.
        /// </summary>
        private string              CLAVE_PLAN_ESTUDIOS_CALCULADO = "";
        /// <summary>
        /// Area of specialization key; it narrows PlanesEstudios and MateriasxPlanEstudio lookups
        /// to the plan variant of that area.
        /// </summary>
        private Int16               CLAVE_AREA_ESPECIALIZACION = 0;
        /// <summary>
        /// Dependency id; several branches compare it with fixed literals to turn on
        /// dependency-specific behavior.
        /// </summary>
        private string              ID_DEPENDENCIA       = "";
        /// <summary>
        /// Generation value; filters AlumnosCarreras and AlumnosDatosFacultad, is cast to short for
        /// CalculaDatosFacultad and is printed in every row.
        /// </summary>
        private int                 GENERACION           = 0;
        /// <summary>
        /// Trimmed and upper-cased in the constructor; only tested for containing
        /// SUPERVISORESESCOLARVISUAL, which enables the average choice dialog and the internal-key
        /// check box.
        /// </summary>
        private string              GRUPO                = "";
        private string              ACTIVO               = "";
        /// <summary>
        /// ORDER BY clause chosen in mostrarKardexOrdenado and appended to the subject list query;
        /// it may only name columns that appear in that query's GROUP BY.
        /// </summary>
        private string              ORDEN_MATERIAS       = "";
        /// <summary>
        /// Compared with "CON CREDITOS" to decide whether the credits column, the credits legend
        /// and the subject totals are used, and how the summary width is set.
        /// </summary>
        private string              MODALIDAD_RESUMEN_KARDEX = "";
        /// <summary>
        /// Empty until the average dialog has run once; afterwards reruns reuse the stored choice
        /// without showing the dialog again.
        /// </summary>
        private string              TIPO_PROMEDIO_USANDO = "";

        /// <summary>
        /// Summary counters filled by tomaDatosAcademicosTablaFinal and copied into every inserted
        /// row and into the adapter Fill call.
        /// </summary>
        private ResumenKardex       RESUMEN_KARDEX       = new ResumenKardex();

        /// <summary>
        /// Must equal the number of ColumnasKardex members, 32, since it sizes CONFIG_COLUMNAS, the
        /// visibility string and the loops over both.
        /// </summary>
        private const int           N_COLUMNAS           = 32;

        /// <summary>
        /// Each member's value is the index of its cell in the per-subject array, its character in
        /// VISIBILIDAD_COLUMNAS and its CONFIG_COLUMNAS entry. From num on, the order must also
        /// match the ImpresionKardex column list in insertaRenglonKardex and the order of Width
        /// elements in the report's detail Tablix.
        /// </summary>
        enum ColumnasKardex
        {
            clave_materia,
            num,
            clave_habitat,
            nombre_materia,
            condicion,
            creditos,
            insc1_calf_ord,
            insc1_fech_ord,
            insc1_calf_ext,
            insc1_fech_ext,
            insc1_calf_tit,
            insc1_fech_tit,
            insc2_calf_ord,
            insc2_fech_ord,
            insc2_calf_ext,
            insc2_fech_ext,
            insc2_calf_tit,
            insc2_fech_tit,
            reg1_calf,
            reg1_fech,
            reg2_calf,
            reg2_fech,
            reg3_calf,
            reg3_fech,
            reg4_calf,
            reg4_fech,
            reg5_calf,
            reg5_fech,
            reg6_calf,
            reg6_fech,
            pas_calf,
            pas_fech
        };

        /// <summary>
        /// Layout for one report column: the textbox name searched for in the definition, its width
        /// as text with a cm suffix, and "true" or "false" as text for hiding.
        /// </summary>
        struct ConfiguracionColumnas
        {
            public ColumnasKardex columna;
            public string         nombre;
            public string         tama;
            public string         oculto;
        }
        /// <summary>
        /// Rebuilt on every run by obtenParamsConfigReporte and read by configuraColumnas and
        /// configuraCuadroTexto.
        /// </summary>
        private ConfiguracionColumnas[]  CONFIG_COLUMNAS      = new ConfiguracionColumnas[N_COLUMNAS];
        /// <summary>
        /// Font size in points as text, chosen from the visible column count and passed to Fill
        /// with a "pt" suffix.
        /// </summary>
        private string                   TAM_LETRA            = "";
        /// <summary>
        /// One '0' or '1' per ColumnasKardex value; reset to all zeros per run, set while subjects
        /// are filled, then read to size and show columns.
        /// </summary>
        private string                   VISIBILIDAD_COLUMNAS = "";
        
        /// <summary>
        /// Set when any subject has a third-attempt row; defineReporte then relabels the reg4 to
        /// reg6 headers. Only llenaInformacionExamenes sets it, and only to true.
        /// </summary>
        private Boolean TERCERA_OPORTUNIDAD = false;

        /// <summary>
        /// First and last "cycle - period" text in the student's Kardex; later queries compare the
        /// same concatenation as strings against these bounds.
        /// </summary>
        private string              CICLO_INI            = "";
        private string              CICLO_FIN            = "";
        
        /// <summary>
        /// Header values read in procesaKardex_Paso1 and written into every inserted row.
        /// </summary>
        private string              NOMBRE_FACULTAD      = "";
        private string              NOMBRE_ALUMNO        = "";
        private string              NOMBRE_CARRERA       = "";
        private string              PROMEDIO             = "";

        /// <summary>
        /// Legend with digit placeholders; each digit is replaced by its ABREVIACIONES definition
        /// the first time that abbreviation is used, and ajustaNomenclatura removes the digits left
        /// over. Plain Replace is used, so no other text here or in the definitions may contain
        /// those digits.
        /// </summary>
        private string              NOMENCLATURA         = "CON = ESTADO DE LA MATERIA, 0, 1, 2, EO = EXAMEN ORDINARIO, EE = EXAMEN EXTRAORDINARIO, ET = EXAMEN A TÍTULO, 3,  4, ";
        /// <summary>
        /// Each row pairs a placeholder digit in NOMENCLATURA with its legend text; rows are
        /// indexed through Abr.
        /// </summary>
        private string[,]           ABREVIACIONES        = { {"0", "APR = MATERIA APROBADA"}, 
                                                             {"1", "REP = MATERIA REPROBADA"}, 
                                                             {"2", "CRE = CRÉDITOS"}, 
                                                             {"3", "REG = EXAMEN DE REGULARIZACIÓN"},
                                                             {"4", "DER PAS = DERECHO DE PASANTÍA"} };
        /// <summary>
        /// Row indexes into ABREVIACIONES, in the same order as its rows.
        /// </summary>
        enum Abr
        {
            APR, REP, CRE, REG, DER_PAS
        };
        #endregion

        #region INICIALIZACIÓN DE LA FORMA

        /// <summary>
        /// Stores the parameters and resolves the habitat flag before InitializeComponent;
        /// esCienciasDelHabitat only queries the database and sets fields, so it does not touch any
        /// control.
        /// </summary>
        public FormImprimeKardex( string cadena_conexion, 
                                  long   clave_unica,
                                  string clave_carrera,
                                  decimal clave_plan_estudios,
                                  int    generacion,
                                  string grupo, 
                                  string id_dependencia,
                                  string modalidad_resumen_kardex,
                                  Int16  clave_area_especializacion,
                                  string activo)
        {
            CADENA_CONEXION = cadena_conexion;
            CLAVE_UNICA = clave_unica;
            CLAVE_CARRERA = clave_carrera;
            CLAVE_PLAN_ESTUDIOS = clave_plan_estudios;
            CLAVE_AREA_ESPECIALIZACION = clave_area_especializacion;
            ID_DEPENDENCIA = id_dependencia;
            GENERACION = generacion;
            MODALIDAD_RESUMEN_KARDEX = modalidad_resumen_kardex;
            // Normalised once so the later Contains checks match whatever spacing and letter case
            // the caller used.
            GRUPO = grupo.Trim().ToUpper();
            ACTIVO = activo;

            esCienciasDelHabitat();

            InitializeComponent();
        }

        /// <summary>
        /// Decides whether the student gets the posgrado header. Only for dependency "015" and
        /// careers outside the seven listed keys, it fetches the careers passing the name and
        /// short-name tests and, when the current career is among them, reads the student's area of
        /// specialization for this plan and generation.
        /// </summary>
        private void esCienciasDelHabitat()
        {
            CIENCIAS_DEL_HABITAT = false;
            DESC_AREA_ESPECIALIZACION = "";

            if (ID_DEPENDENCIA == "015")
            {
                if (CLAVE_CARRERA != "001" && CLAVE_CARRERA != "002" && CLAVE_CARRERA != "003" && CLAVE_CARRERA != "004" && CLAVE_CARRERA != "020" && CLAVE_CARRERA != "021" && CLAVE_CARRERA != "027")
                {
                    // AND binds tighter than OR, so this keeps careers with grade other than 'L'
                    // and plan 2003 or later whose name contains CIENCIAS DEL HÁBITAT, or whose
                    // short name contains ECH, MCH or DCH; the HAVING then keeps keys above '012'.
                    string consulta_carreras_habitat = " SELECT TOP(100) PERCENT dbo.Carreras.clave_carrera ";
                    consulta_carreras_habitat += "FROM dbo.Carreras INNER JOIN ";
                    consulta_carreras_habitat += "dbo.PlanesEstudios ON dbo.Carreras.clave_carrera = dbo.PlanesEstudios.clave_carrera ";
                    consulta_carreras_habitat += "WHERE (dbo.Carreras.clave_grado <> 'L') AND ";
                    consulta_carreras_habitat += "(dbo.PlanesEstudios.clave_plan_estudios >= 2003) AND ";
                    consulta_carreras_habitat += "(UPPER(dbo.Carreras.nombre) LIKE '%CIENCIAS DEL HÁBITAT%') OR ";
                    consulta_carreras_habitat += "(dbo.Carreras.clave_grado <> 'L') AND ";
                    consulta_carreras_habitat += "(dbo.PlanesEstudios.clave_plan_estudios >= 2003) AND ";
                    consulta_carreras_habitat += "(dbo.Carreras.nombrecorto LIKE '%ECH%' OR ";
                    consulta_carreras_habitat += "dbo.Carreras.nombrecorto LIKE '%MCH%' OR ";
                    consulta_carreras_habitat += "dbo.Carreras.nombrecorto LIKE '%DCH%') ";
                    consulta_carreras_habitat += "GROUP BY dbo.Carreras.clave_carrera ";
                    consulta_carreras_habitat += "HAVING (dbo.Carreras.clave_carrera > '012') OR ";
                    consulta_carreras_habitat += "(dbo.Carreras.clave_carrera > '012') ";
                    consulta_carreras_habitat += "ORDER BY dbo.Carreras.clave_carrera ";

                    DataTable carreras_habitat = new DataTable();
                    consultaDatos(ref carreras_habitat, consulta_carreras_habitat);
                    // Select uses DataTable expression syntax, where a quote inside a string
                    // literal is written as two quotes.
                    if (carreras_habitat.Select(" clave_carrera = '" + CLAVE_CARRERA.Replace("'", "''") + "' ").Length > 0)
                    {
                        string consulta_area_especializacion = " SELECT      ISNULL(dbo.AlumnosCarreras.Clave_area_especializacion,0) AS Clave_area_especializacion, dbo.AreasEspecializacionDescripcion.Descripcion_Area_Especializacion ";
                        consulta_area_especializacion += " FROM        dbo.AlumnosCarreras INNER JOIN dbo.AreasEspecializacionDescripcion ON dbo.AlumnosCarreras.Clave_area_especializacion = dbo.AreasEspecializacionDescripcion.Clave_Area_Especializacion ";
                        consulta_area_especializacion += " WHERE       (dbo.AlumnosCarreras.clave_unica = " + CLAVE_UNICA.ToString() + ") AND(dbo.AlumnosCarreras.clave_plan_estudios = " + CLAVE_PLAN_ESTUDIOS.ToString() + ") AND(dbo.AlumnosCarreras.generacion = " + GENERACION.ToString() + ") ";

                        DataTable area_especializacion = new DataTable();
                        consultaDatos(ref area_especializacion, consulta_area_especializacion);
                        if (area_especializacion.Rows.Count > 0)
                        {
                            // A key of "0" leaves the flag false and the description empty; only
                            // the first returned row is considered.
                            if (area_especializacion.Rows[0]["Clave_area_especializacion"].ToString() != "0")
                            {
                                CIENCIAS_DEL_HABITAT = true;
                                DESC_AREA_ESPECIALIZACION = area_especializacion.Rows[0]["Descripcion_Area_Especializacion"].ToString().ToUpper();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Setting SelectedIndex from -1 to 0 raises SelectedIndexChanged, which starts the first
        /// load; the real work waits for the timerCarga tick, so calculaPlanEstudios below runs
        /// first.
        /// </summary>
        private void FormImprimeKardex_Load(object sender, EventArgs e)
        {
            comboBoxOrdenacion.SelectedIndex = 0;

            calculaPlanEstudios();

            this.ReportViewerKardex.RefreshReport();
        }

        /// <summary>
        /// Reads the plan description and, when it contains the marker text, keeps what follows it
        /// as the printed plan. Example: "X-cambio inglés al plan 2011" becomes "X~2011", and
        /// Split('~')[1] gives "2011". With no row, Rows[0] throws and the catch falls back to the
        /// plan key as text.
        /// </summary>
        private void calculaPlanEstudios()
        {
            string consulta_plan = " SELECT descripcion FROM dbo.PlanesEstudios WHERE (clave_carrera = @clave_carrera) AND (clave_plan_estudios = " + CLAVE_PLAN_ESTUDIOS.ToString() + ") AND (Area_Especializacion = " + CLAVE_AREA_ESPECIALIZACION.ToString() + ") ";

            DataTable plan = new DataTable();
            consultaDatos(ref plan, consulta_plan, new SqlParameter("@clave_carrera", CLAVE_CARRERA));

            try
            {
                if (plan.Rows[0]["descripcion"].ToString().Contains("-cambio inglés al plan "))
                    CLAVE_PLAN_ESTUDIOS_CALCULADO = plan.Rows[0]["descripcion"].ToString().Replace("-cambio inglés al plan ", "~").Split('~')[1];
                else
                    CLAVE_PLAN_ESTUDIOS_CALCULADO = CLAVE_PLAN_ESTUDIOS.ToString();
            }
            catch
            {
                CLAVE_PLAN_ESTUDIOS_CALCULADO = CLAVE_PLAN_ESTUDIOS.ToString();
            }
        }

        #endregion
        
        #region ORDEN DEL KARDEX

        /// <summary>
        /// Also raised by the SelectedIndex assignment in Load, so this handler starts the first
        /// load as well as each re-sort.
        /// </summary>
        private void comboBoxOrdenacion_SelectedIndexChanged(object sender, EventArgs e)
        {
            mostrarKardexOrdenado();
        }

        /// <summary>
        /// Shows the wait picture, which hides the options through pictureBoxEspera_VisibleChanged,
        /// picks the ORDER BY from the combo index and the internal-key box, then starts timerCarga
        /// so the load runs on a later tick, after this handler returns.
        /// </summary>
        private void mostrarKardexOrdenado()
        {
            // The read-only text box sits at the combo's location and shows the chosen text.
            textBoxOrdenacion.Text = comboBoxOrdenacion.Text;

            pictureBoxEspera.Visible = true;

            // Index 0 sorts by level, 1 by name, 2 by key; the key is Materias.clave_habitat when
            // the internal-key box is checked and Kardex.clave_materia otherwise, and it also
            // breaks ties in the first two orders.
            switch (comboBoxOrdenacion.SelectedIndex)
            {
                case 0:
                    ORDEN_MATERIAS = (checkBoxUsarClaveInterna.Checked) 
                                   ? " ORDER BY    dbo.Materias.nivel, dbo.Materias.nombre, Materias.clave_habitat "
                                   : " ORDER BY    dbo.Materias.nivel, dbo.Materias.nombre, Kardex.clave_materia ";
                    break;
                case 1: ORDEN_MATERIAS = (checkBoxUsarClaveInterna.Checked) 
                                       ? " ORDER BY    dbo.Materias.nombre, dbo.Materias.nivel, Materias.clave_habitat "
                                       : " ORDER BY    dbo.Materias.nombre, dbo.Materias.nivel, Kardex.clave_materia ";
                    break;
                case 2: ORDEN_MATERIAS = (checkBoxUsarClaveInterna.Checked) 
                                       ? " ORDER BY    Materias.clave_habitat, dbo.Materias.nivel, dbo.Materias.nombre "
                                       : " ORDER BY    Kardex.clave_materia, dbo.Materias.nivel, dbo.Materias.nombre ";
                    break;
            }

            timerCarga.Start();
        }

        #endregion

        #region OBTENER DATOS Y CARGAR CONFIGURACIÓN DEL REPORTE

        /// <summary>
        /// Runs once per load; the timer is stopped first so it does not fire again during the
        /// load, which can include a modal dialog. Exceptions from here through procesaKardex_Paso1
        /// show the full exception text and close the form; the work started by
        /// timerprocesaKardex_Paso1_b runs in its own tick, outside this try.
        /// </summary>
        private void timerCarga_Tick(object sender, EventArgs e)
        {
            try
            {
                timerCarga.Stop();

                // The adapter must use the same database before Fill in procesaKardex_Paso2.
                this.kardexTableAdapter.Connection.ConnectionString = CADENA_CONEXION;

                // The current cycle and the facade are built per load from the stored connection
                // string and dependency.
                CicloEscolar ciclo_escolar_actual = ObtenCicloEscolarActual();
                CalcularFacade cf = new CalcularFacade(CADENA_CONEXION, ID_DEPENDENCIA);

                // Recomputes the student's faculty data for the current cycle before
                // procesaKardex_Paso1 and tomaDatosAcademicosTablaFinal read AlumnosDatosFacultad.
                cf.CalculaDatosFacultad(CLAVE_UNICA, CLAVE_CARRERA, (short)CLAVE_PLAN_ESTUDIOS, (short)GENERACION, CLAVE_AREA_ESPECIALIZACION, ciclo_escolar_actual);

                generaReporteImpreso();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString(), "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
        }

        /// <summary>
        /// Takes today's date from SQL Server in style 111, yyyy/mm/dd, and parses it with the
        /// invariant culture, so the server's clock rather than the client's decides the current
        /// cycle.
        /// </summary>
        private CicloEscolar ObtenCicloEscolarActual()
        {
            CiclosEscolaresFacade ce = new CiclosEscolaresFacade(CADENA_CONEXION);
            DataTable hoy = new DataTable();
            string consulta_ciclo = "SELECT CONVERT(VARCHAR, GETDATE(), 111) AS hoy";
            consultaDatos(ref hoy, consulta_ciclo);
            DateTime hoy_fecha = DateTime.ParseExact(hoy.Rows[0]["hoy"].ToString(), "yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);

            // Asks the cycle library for the current and previous cycles for that date and keeps
            // only the current one.
            CiclosEscolaresResult ciclos_escolares_result = ce.GetCicloEscolarActualYAnterior(6, hoy_fecha, false);
            return ciclos_escolares_result.CicloEscolarActual;
        }

        private void generaReporteImpreso()
        {
            procesaKardex_Paso1();
        }

        /// <summary>
        /// Deletes every placeholder digit still followed by ", " and trims separators from both
        /// ends. Example: after APR and REG were used, "..., APR = MATERIA APROBADA, 1, 2, EO =
        /// ..., REG = EXAMEN DE REGULARIZACIÓN,  4, " loses "1, ", "2, " and "4, ", and Trim drops
        /// the final ",  ".
        /// </summary>
        private void ajustaNomenclatura()
        {
            // ABREVIACIONES is 5 by 2, so Length is 10 and the loop visits its 5 rows.
            for (int i = 0; i < ABREVIACIONES.Length / 2; i++)
            {
                NOMENCLATURA = NOMENCLATURA.Replace(ABREVIACIONES[i, 0] + ", ", "");
            }
            NOMENCLATURA = NOMENCLATURA.Trim(new char[] { ',', ' ' } );
        }

        /// <summary>
        /// Only for dependency "015", plan 2011 and the six listed careers, shortens "con
        /// Orientación Terminal en" to "en" in four spellings. Example: "A CON ORIENTACIÓN TERMINAL
        /// EN B" becomes "A EN B"; every other name is returned unchanged.
        /// </summary>
        private string obtenNombreCarrera(string nombre_carrera, string id_dependencia, decimal clave_plan_estudios, string clave_carrera)
        {
            if (id_dependencia == "015" && clave_plan_estudios == 2011 && (clave_carrera == "014" || clave_carrera == "016" || clave_carrera == "017" || clave_carrera == "018" || clave_carrera == "019" || clave_carrera == "022"))
                nombre_carrera = nombre_carrera.Replace("con Orientación Terminal en", "en").Replace("con Orientacion Terminal en", "en")
                                                .Replace("CON ORIENTACIÓN TERMINAL EN", "EN").Replace("CON ORIENTACION TERMINAL EN", "EN");

            return nombre_carrera;
        }

        /// <summary>
        /// Reads the header data, applies the average choice and the credits legend, then hands off
        /// to timerprocesaKardex_Paso1_b; with no row it reports the failure and closes the form.
        /// It runs inside timerCarga_Tick's try.
        /// </summary>
        private void procesaKardex_Paso1()
        {
            DataTable datos_facultad_alumno = new DataTable();
            // The CROSS JOIN with Facultad repeats the student row for every Facultad row; only
            // the first row is read below.
            string consulta_info_alumno = " SELECT  UPPER(LTRIM(RTRIM(Facultad_1.nombre))) AS nombre_facultad, ";
            consulta_info_alumno += "         UPPER(LTRIM(RTRIM(dbo.Alumnos.apellido_paterno + ' ' + dbo.Alumnos.apellido_materno + ' ' + dbo.Alumnos.nombre))) AS nombre_alumno, ";
            consulta_info_alumno += "         UPPER(LTRIM(RTRIM(dbo.Carreras.nombre))) AS nombre_carrera, dbo.AlumnosDatosFacultad.promedio, dbo.PlanesEstudios.TotalCreditos, ";
            consulta_info_alumno += "         Facultad_1.id_dependencia, dbo.AlumnosDatosFacultad.promedio_ponderado, dbo.AlumnosDatosFacultad.semestre_actual ";
            consulta_info_alumno += " FROM    dbo.AlumnosDatosFacultad INNER JOIN ";
            consulta_info_alumno += "         dbo.AlumnosCarreras INNER JOIN ";
            consulta_info_alumno += "         dbo.Carreras ON dbo.AlumnosCarreras.clave_carrera = dbo.Carreras.clave_carrera INNER JOIN ";
            consulta_info_alumno += "         dbo.Alumnos ON dbo.AlumnosCarreras.clave_unica = dbo.Alumnos.clave_unica ON ";
            consulta_info_alumno += "         dbo.AlumnosDatosFacultad.clave_unica = dbo.AlumnosCarreras.clave_unica AND ";
            consulta_info_alumno += "         dbo.AlumnosDatosFacultad.clave_carrera = dbo.AlumnosCarreras.clave_carrera INNER JOIN ";
            consulta_info_alumno += "         dbo.PlanesEstudios ON dbo.AlumnosCarreras.clave_plan_estudios = dbo.PlanesEstudios.clave_plan_estudios AND ";
            consulta_info_alumno += "         dbo.AlumnosCarreras.clave_carrera = dbo.PlanesEstudios.clave_carrera AND dbo.Carreras.clave_carrera = dbo.PlanesEstudios.clave_carrera CROSS JOIN ";
            consulta_info_alumno += "         dbo.Facultad AS Facultad_1 ";
            consulta_info_alumno += " WHERE   (dbo.AlumnosCarreras.clave_carrera = @clave_carrera) AND ";
            consulta_info_alumno += "         (dbo.AlumnosCarreras.clave_unica = " + CLAVE_UNICA.ToString() + ") AND ";
            consulta_info_alumno += "         (dbo.AlumnosDatosFacultad.clave_plan_estudios = " + CLAVE_PLAN_ESTUDIOS.ToString() + ") AND ";
            consulta_info_alumno += "         (dbo.AlumnosDatosFacultad.generacion = " + GENERACION.ToString() + ")  AND ";
            consulta_info_alumno += "         (dbo.PlanesEstudios.Area_Especializacion = " + CLAVE_AREA_ESPECIALIZACION.ToString() + ")";

            consultaDatos(ref datos_facultad_alumno, consulta_info_alumno, new SqlParameter("@clave_carrera", CLAVE_CARRERA));

            if (datos_facultad_alumno.Rows.Count > 0)
            {
                
                // Hyphens in the faculty name become line breaks on the printed header.
                NOMBRE_FACULTAD = datos_facultad_alumno.Rows[0]["nombre_facultad"].ToString().Replace("-", "\r\n");
                NOMBRE_ALUMNO   = datos_facultad_alumno.Rows[0]["nombre_alumno"].ToString();
                // The dependency id passed here comes from the query's Facultad row, not from
                // ID_DEPENDENCIA.
                NOMBRE_CARRERA  = obtenNombreCarrera(datos_facultad_alumno.Rows[0]["nombre_carrera"].ToString(), datos_facultad_alumno.Rows[0]["id_dependencia"].ToString(), CLAVE_PLAN_ESTUDIOS, CLAVE_CARRERA);
                PROMEDIO        = datos_facultad_alumno.Rows[0]["promedio"].ToString();

                if (datos_facultad_alumno.Rows[0]["id_dependencia"].ToString() == "015")
                {
                    // For dependency "015" and this group only: the first run asks through a modal
                    // dialog which average to print and stores the choice; reruns reuse it,
                    // switching to promedio_ponderado when the stored choice is "Ponderado" and
                    // otherwise keeping the promedio column read above.
                    if (GRUPO.Contains("SUPERVISORESESCOLARVISUAL"))
                    {
                        if (TIPO_PROMEDIO_USANDO == "")
                        {
                            FormConfiguracionPromedio fcp = new FormConfiguracionPromedio(PROMEDIO, datos_facultad_alumno.Rows[0]["promedio_ponderado"].ToString());
                            fcp.ShowDialog();
                            PROMEDIO = fcp.PROMEDIO;
                            TIPO_PROMEDIO_USANDO = fcp.TIPO_PROMEDIO_USANDO;
                            fcp.Dispose();
                            fcp = null;
                        }
                        else if (TIPO_PROMEDIO_USANDO == "Ponderado")
                            PROMEDIO = datos_facultad_alumno.Rows[0]["promedio_ponderado"].ToString();
                    }
                }

                // Credit mode fills the "2" placeholder with the credits legend; without it that
                // digit is removed later by ajustaNomenclatura.
                if (MODALIDAD_RESUMEN_KARDEX == "CON CREDITOS")
                    NOMENCLATURA = NOMENCLATURA.Replace(ABREVIACIONES[(int)Abr.CRE, 0], ABREVIACIONES[(int)Abr.CRE, 1]);

                // The rest continues on a 35 ms timer tick, outside timerCarga_Tick's exception
                // handler.
                timerprocesaKardex_Paso1_b.Start();
            }
            else
            {
                MessageBox.Show("No se han podido calcular los Datos de la Facultad para este Alumno", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
        }

        /// <summary>
        /// Finds the first and last cycle-period pairs in the student's Kardex for this career and
        /// plan, then runs the second phase. With no Kardex rows, CICLO_INI and CICLO_FIN keep
        /// their earlier values, initially empty, and since no "cycle - period" text is &lt;= ""
        /// the subject query then returns nothing.
        /// </summary>
        private void timerprocesaKardex_Paso1_b_Tick(object sender, EventArgs e)
        {
            timerprocesaKardex_Paso1_b.Stop();

            DataTable info_ciclos_escolares = new DataTable();
            // GROUP BY lists each pair once and ORDER BY makes the first and last rows the range
            // ends; generation is not part of this filter.
            string consulta_ciclos_escolares = " SELECT   TOP (100) PERCENT clave_ciclo_escolar, periodo ";
            consulta_ciclos_escolares += " FROM     Kardex ";
            consulta_ciclos_escolares += " WHERE    (clave_unica = " + CLAVE_UNICA.ToString() + ") AND (cve_carrera = @clave_carrera) AND (cve_plan_estudios = " + CLAVE_PLAN_ESTUDIOS.ToString() + ") ";
            consulta_ciclos_escolares += " GROUP BY clave_ciclo_escolar, periodo ";
            consulta_ciclos_escolares += " ORDER BY clave_ciclo_escolar, periodo ";

            consultaDatos(ref info_ciclos_escolares, consulta_ciclos_escolares, new SqlParameter("@clave_carrera", CLAVE_CARRERA));

            if (info_ciclos_escolares.Rows.Count > 0)
            {
                // The text must follow the clave_ciclo_escolar + ' - ' + periodo form the later
                // queries compare against: cycle "A" and period "1" give "A - 1".
                CICLO_INI = info_ciclos_escolares.Rows[0]["clave_ciclo_escolar"].ToString() + " - " + info_ciclos_escolares.Rows[0]["periodo"].ToString();

                // Index of the last row; with a single row the range starts and ends at the same
                // pair.
                int n_renglones = info_ciclos_escolares.Rows.Count - 1;
                CICLO_FIN = info_ciclos_escolares.Rows[n_renglones]["clave_ciclo_escolar"].ToString() + " - " + info_ciclos_escolares.Rows[n_renglones]["periodo"].ToString();
            }
            procesaKardex_Paso2();
        }

        /// <summary>
        /// Order matters: the summary must be filled before obtenKardex, whose inserted rows copy
        /// it; obtenKardex sets the visibility marks that obtenParamsConfigReporte reads;
        /// defineReporte needs those sizes and TERCERA_OPORTUNIDAD; ajustaNomenclatura runs after
        /// every placeholder has had its chance to be replaced.
        /// </summary>
        private void procesaKardex_Paso2()
        {
            inicializaKardex();
            tomaDatosAcademicosTablaFinal();
            obtenKardex();

            obtenParamsConfigReporte();
            defineReporte();

            ajustaNomenclatura();    

            
            // Loads the staging rows into escolarDataSet.Kardex through the adapter, passing font
            // size, legend, combined totals as text, the student key and report number "001"; the
            // report reads this table through kardexBindingSource.
            this.kardexTableAdapter.Fill(this.escolarDataSet.Kardex,
                                            TAM_LETRA + "pt",
                                            NOMENCLATURA,
                                            (RESUMEN_KARDEX.materias_obligatorias_cursadas + RESUMEN_KARDEX.materias_optativas_cursadas).ToString(),
                                            (RESUMEN_KARDEX.materias_obligatorias_aprobadas + RESUMEN_KARDEX.materias_optativas_aprobadas).ToString(),
                                            (RESUMEN_KARDEX.creditos_obligatorios_cursados + RESUMEN_KARDEX.creditos_optativos_cursados).ToString(),
                                            (RESUMEN_KARDEX.creditos_obligatorios_aprobados + RESUMEN_KARDEX.creditos_optativos_aprobados).ToString(),
                                            CLAVE_UNICA.ToString(),
                                            "001");
                

            this.ReportViewerKardex.RefreshReport();

            // The data now sits in the dataset, so timerLimpiaKardex can delete the staging rows
            // on its next tick without emptying the report.
            timerLimpiaKardex.Start();
        }

        /// <summary>
        /// Resets per-run state: 32 zero characters for visibility and zero for every numeric
        /// summary member. The two string members are left as they were until
        /// tomaDatosAcademicosTablaFinal sets them.
        /// </summary>
        private void inicializaKardex()
        {
            VISIBILIDAD_COLUMNAS = "";
            for (int i = 0; i < N_COLUMNAS; i++) VISIBILIDAD_COLUMNAS += "0";

            RESUMEN_KARDEX.creditos_obligatorios_necesarios = 0;
            RESUMEN_KARDEX.creditos_optativos_necesarios = 0;
            RESUMEN_KARDEX.total_creditos_necesarios = 0;

            RESUMEN_KARDEX.creditos_obligatorios_cursados = 0;
            RESUMEN_KARDEX.creditos_optativos_cursados = 0;
            RESUMEN_KARDEX.total_creditos_cursados = 0;

            RESUMEN_KARDEX.creditos_obligatorios_aprobados = 0;
            RESUMEN_KARDEX.creditos_optativos_aprobados = 0;
            RESUMEN_KARDEX.total_creditos_aprobados = 0;

            RESUMEN_KARDEX.creditos_obligatorios_por_aprobar = 0;
            RESUMEN_KARDEX.creditos_optativos_por_aprobar = 0;
            RESUMEN_KARDEX.total_creditos_por_aprobar = 0;

            RESUMEN_KARDEX.materias_obligatorias_cursadas = 0;
            RESUMEN_KARDEX.materias_optativas_cursadas = 0;
            RESUMEN_KARDEX.total_materias_cursadas = 0;
            RESUMEN_KARDEX.materias_cursadas_reprobadas_que_no_promedian = 0;
            RESUMEN_KARDEX.materias_obligatorias_aprobadas = 0;
            RESUMEN_KARDEX.materias_optativas_aprobadas = 0;
            RESUMEN_KARDEX.total_materias_aprobadas = 0;
            RESUMEN_KARDEX.promedio = 0;
            RESUMEN_KARDEX.suma_califs = 0;
            RESUMEN_KARDEX.suma_mats_calif = 0;
        }

        /// <summary>
        /// Fills RESUMEN_KARDEX from the plan's required credits and the student's
        /// AlumnosDatosFacultad row. Obligatory values are derived by subtraction and pending
        /// credits are floored at zero. A null column in the student row throws in Convert.ToInt32,
        /// since DBNull converts to an empty string.
        /// </summary>
        private void tomaDatosAcademicosTablaFinal()
        {
            // ----- Planes y Programas ------- 

            DataTable planes = new DataTable();
            string consulta_planes = " SELECT     CreditosObligatorios, CreditosOptativosCursar ";
            consulta_planes += " FROM         dbo.PlanesEstudios ";
            consulta_planes += " WHERE     (clave_plan_estudios = " + CLAVE_PLAN_ESTUDIOS.ToString() + ") AND (clave_carrera = @clave_carrera) AND (Area_Especializacion = " + CLAVE_AREA_ESPECIALIZACION.ToString() + ") ";
            // No plan row leaves both needed credit values at 0.
            consultaDatos(ref planes, consulta_planes, new SqlParameter("@clave_carrera", CLAVE_CARRERA));
            if (planes.Rows.Count > 0)
            {
                RESUMEN_KARDEX.creditos_obligatorios_necesarios = Convert.ToInt32(planes.Rows[0]["CreditosObligatorios"].ToString());
                RESUMEN_KARDEX.creditos_optativos_necesarios = Convert.ToInt32(planes.Rows[0]["CreditosOptativosCursar"].ToString());
            }
            else
            {
                RESUMEN_KARDEX.creditos_obligatorios_necesarios = 0;
                RESUMEN_KARDEX.creditos_optativos_necesarios = 0;
            }
            // Example: 300 obligatory and 50 optional credits give 350 needed.
            RESUMEN_KARDEX.total_creditos_necesarios = RESUMEN_KARDEX.creditos_obligatorios_necesarios + RESUMEN_KARDEX.creditos_optativos_necesarios;

            // ----- Tabla Final ------- 

            DataTable datos_facultad_alumno = new DataTable();
            string consulta_datos_facultad_alumno = " SELECT        clave_unica, semestre_actual, promedio_inscripcion, promedio, promedio_ponderado, materias_cursadas, materias_aprobadas, materias_pendientes, creditos_cursados, ";
            consulta_datos_facultad_alumno += "               creditos_aprobados, creditos_optativos_pasados, creditos_optativos_cursados, examenes_ordinarios, examenes_extraordinarios, examenes_titulo, ";
            consulta_datos_facultad_alumno += "               examenes_regularizacion, realizo_tramite_inscripcion, realizo_colegiatura, materias_aprobadas_obligatorias, materias_cursadas_obligatorias ";
            consulta_datos_facultad_alumno += " FROM          AlumnosDatosFacultad ";
            consulta_datos_facultad_alumno += " WHERE         (clave_unica = " + CLAVE_UNICA.ToString() + ") AND " 
                                           + "  clave_carrera = @clave_carrera "
                                           + "AND clave_plan_estudios = " + CLAVE_PLAN_ESTUDIOS.ToString() + " "
                                           + "AND generacion = " + GENERACION.ToString();

            consultaDatos(ref datos_facultad_alumno, consulta_datos_facultad_alumno, new SqlParameter("@clave_carrera", CLAVE_CARRERA));
            if (datos_facultad_alumno.Rows.Count > 0)
            {
                //CREDITOS TOTALES
                RESUMEN_KARDEX.total_creditos_cursados = Convert.ToInt32(datos_facultad_alumno.Rows[0]["creditos_cursados"].ToString());
                RESUMEN_KARDEX.creditos_optativos_cursados = Convert.ToInt32(datos_facultad_alumno.Rows[0]["creditos_optativos_cursados"].ToString());
                // Example: 260 credits taken with 40 of them optional leaves 220 obligatory.
                RESUMEN_KARDEX.creditos_obligatorios_cursados = RESUMEN_KARDEX.total_creditos_cursados - RESUMEN_KARDEX.creditos_optativos_cursados;

                RESUMEN_KARDEX.total_creditos_aprobados = Convert.ToInt32(datos_facultad_alumno.Rows[0]["creditos_aprobados"].ToString());
                RESUMEN_KARDEX.creditos_optativos_aprobados = Convert.ToInt32(datos_facultad_alumno.Rows[0]["creditos_optativos_pasados"].ToString());
                RESUMEN_KARDEX.creditos_obligatorios_aprobados = RESUMEN_KARDEX.total_creditos_aprobados - RESUMEN_KARDEX.creditos_optativos_aprobados;

                //MATERIAS TOTALES
                RESUMEN_KARDEX.total_materias_cursadas = Convert.ToInt32(datos_facultad_alumno.Rows[0]["materias_cursadas"].ToString());
                RESUMEN_KARDEX.materias_obligatorias_cursadas = Convert.ToInt32(datos_facultad_alumno.Rows[0]["materias_cursadas_obligatorias"].ToString());
                // Here the obligatory count is read and the optional one derived: 48 taken with 42
                // obligatory gives 6 optional.
                RESUMEN_KARDEX.materias_optativas_cursadas = RESUMEN_KARDEX.total_materias_cursadas - RESUMEN_KARDEX.materias_obligatorias_cursadas;

                RESUMEN_KARDEX.total_materias_aprobadas = Convert.ToInt32(datos_facultad_alumno.Rows[0]["materias_aprobadas"].ToString());
                RESUMEN_KARDEX.materias_obligatorias_aprobadas = Convert.ToInt32(datos_facultad_alumno.Rows[0]["materias_aprobadas_obligatorias"].ToString());
                RESUMEN_KARDEX.materias_optativas_aprobadas = RESUMEN_KARDEX.total_materias_aprobadas - RESUMEN_KARDEX.materias_obligatorias_aprobadas;

                // Pending values never go below zero: 350 needed and 360 approved gives 0, not
                // -10.
                RESUMEN_KARDEX.total_creditos_por_aprobar = RESUMEN_KARDEX.total_creditos_necesarios - RESUMEN_KARDEX.total_creditos_aprobados;
                if (RESUMEN_KARDEX.total_creditos_por_aprobar < 0) RESUMEN_KARDEX.total_creditos_por_aprobar = 0;

                RESUMEN_KARDEX.creditos_obligatorios_por_aprobar = RESUMEN_KARDEX.creditos_obligatorios_necesarios - RESUMEN_KARDEX.creditos_obligatorios_aprobados;
                if (RESUMEN_KARDEX.creditos_obligatorios_por_aprobar < 0) RESUMEN_KARDEX.creditos_obligatorios_por_aprobar = 0;

                RESUMEN_KARDEX.creditos_optativos_por_aprobar = RESUMEN_KARDEX.creditos_optativos_necesarios - RESUMEN_KARDEX.creditos_optativos_aprobados;
                if (RESUMEN_KARDEX.creditos_optativos_por_aprobar < 0) RESUMEN_KARDEX.creditos_optativos_por_aprobar = 0;

                // An unparsable or null semester falls back to 0, which selects the regular
                // average below.
                Int32 semestre_actual = 0;
                try
                {
                    semestre_actual = Convert.ToInt32(datos_facultad_alumno.Rows[0]["semestre_actual"].ToString());
                }
                catch
                {
                    semestre_actual = 0;
                }
                // Only dependency "011" students at semester 12 or later use the weighted average
                // here.
                if (semestre_actual >= 12 && ID_DEPENDENCIA == "011")
                    RESUMEN_KARDEX.promedio = Convert.ToDecimal(datos_facultad_alumno.Rows[0]["promedio_ponderado"].ToString());
                else
                    RESUMEN_KARDEX.promedio = Convert.ToDecimal(datos_facultad_alumno.Rows[0]["promedio"].ToString());

                // The text is either a number or "A- de B"; splitting on '-' puts A in
                // total_materias_obligatorias and " de B", with its leading space, in
                // materias_optativos_necesarias. Example: "40- de 12" gives "40" and " de 12".
                string materias_obligatorias = obtenTotalMateriasObligatorias();
                if (materias_obligatorias.Contains('-'))
                {
                    var separados = materias_obligatorias.Split('-');
                    RESUMEN_KARDEX.total_materias_obligatorias = separados[0];
                    RESUMEN_KARDEX.materias_optativos_necesarias = separados[1];
                }
                else
                {
                    RESUMEN_KARDEX.total_materias_obligatorias = materias_obligatorias;
                    RESUMEN_KARDEX.materias_optativos_necesarias = "";
                }
            }
            else
            {
                // Without a student row every counter is zeroed, including
                // total_creditos_necesarios computed above, while the two plan credit values keep
                // what was read.
                RESUMEN_KARDEX.total_creditos_necesarios = 0;
                RESUMEN_KARDEX.creditos_obligatorios_cursados = 0;
                RESUMEN_KARDEX.creditos_optativos_cursados = 0;
                RESUMEN_KARDEX.total_creditos_cursados = 0;
                RESUMEN_KARDEX.creditos_obligatorios_aprobados = 0;
                RESUMEN_KARDEX.creditos_optativos_aprobados = 0;
                RESUMEN_KARDEX.total_creditos_aprobados = 0;
                RESUMEN_KARDEX.creditos_obligatorios_por_aprobar = 0;
                RESUMEN_KARDEX.creditos_optativos_por_aprobar = 0;
                RESUMEN_KARDEX.total_creditos_por_aprobar = 0;
                RESUMEN_KARDEX.materias_obligatorias_cursadas = 0;
                RESUMEN_KARDEX.materias_optativas_cursadas = 0;
                RESUMEN_KARDEX.total_materias_cursadas = 0;
                RESUMEN_KARDEX.materias_cursadas_reprobadas_que_no_promedian = 0;
                RESUMEN_KARDEX.materias_obligatorias_aprobadas = 0;
                RESUMEN_KARDEX.materias_optativas_aprobadas = 0;
                RESUMEN_KARDEX.total_materias_aprobadas = 0;
                RESUMEN_KARDEX.promedio = 0;
                RESUMEN_KARDEX.suma_califs = 0;
                RESUMEN_KARDEX.suma_mats_calif = 0;
            }

        }

        /// <summary>
        /// Turns the visibility marks into layout. First-attempt columns are always shown;
        /// second-attempt columns are shown or hidden as a block of six, and each regularization
        /// and pasantía grade-date pair as a block of two. It then counts visible column groups,
        /// picks widths and font size from that count, and fills CONFIG_COLUMNAS with width and
        /// hidden text for every column.
        /// </summary>
        private void obtenParamsConfigReporte()
        {
            // n colums (N_COLUMNAS) = 32
            ponVisibleColumna (ColumnasKardex.insc1_calf_ord);          // 6
            ponVisibleColumna (ColumnasKardex.insc1_fech_ord);          // 7
            ponVisibleColumna (ColumnasKardex.insc1_calf_ext);          // 8
            ponVisibleColumna (ColumnasKardex.insc1_fech_ext);          // 9
            ponVisibleColumna (ColumnasKardex.insc1_calf_tit);          // 10
            ponVisibleColumna (ColumnasKardex.insc1_fech_tit);          // 11
            // Substring from insc2_calf_ord with length 6 spans the six second-attempt cells; one
            // '1' among them shows the whole block.
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.insc2_calf_ord, 6).Contains('1'))
            {
                ponVisibleColumna(ColumnasKardex.insc2_calf_ord);       // 12
                ponVisibleColumna(ColumnasKardex.insc2_fech_ord);       // 13
                ponVisibleColumna(ColumnasKardex.insc2_calf_ext);       // 14
                ponVisibleColumna(ColumnasKardex.insc2_fech_ext);       // 15
                ponVisibleColumna(ColumnasKardex.insc2_calf_tit);       // 16
                ponVisibleColumna(ColumnasKardex.insc2_fech_tit);       // 17
            }
            else
            {
                ponNoVisibleColumna(ColumnasKardex.insc2_calf_ord);     // 12
                ponNoVisibleColumna(ColumnasKardex.insc2_fech_ord);     // 13
                ponNoVisibleColumna(ColumnasKardex.insc2_calf_ext);     // 14
                ponNoVisibleColumna(ColumnasKardex.insc2_fech_ext);     // 15
                ponNoVisibleColumna(ColumnasKardex.insc2_calf_tit);     // 16
                ponNoVisibleColumna(ColumnasKardex.insc2_fech_tit);     // 17
            }

            // Each pair is grade then date; if either was filled both are shown.
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.reg1_calf, 2).Contains('1'))
            {
                ponVisibleColumna(ColumnasKardex.reg1_calf);            // 18
                ponVisibleColumna(ColumnasKardex.reg1_fech);            // 19
            }
            else
            {
                ponNoVisibleColumna(ColumnasKardex.reg1_calf);          // 18
                ponNoVisibleColumna(ColumnasKardex.reg1_fech);          // 19
            }
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.reg2_calf, 2).Contains('1'))
            {
                ponVisibleColumna(ColumnasKardex.reg2_calf);            // 20
                ponVisibleColumna(ColumnasKardex.reg2_fech);            // 21
            }
            else
            {
                ponNoVisibleColumna(ColumnasKardex.reg2_calf);          // 20
                ponNoVisibleColumna(ColumnasKardex.reg2_fech);          // 21
            }
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.reg3_calf, 2).Contains('1'))
            {
                ponVisibleColumna(ColumnasKardex.reg3_calf);            // 22
                ponVisibleColumna(ColumnasKardex.reg3_fech);            // 23
            }
            else
            {
                ponNoVisibleColumna(ColumnasKardex.reg3_calf);          // 22
                ponNoVisibleColumna(ColumnasKardex.reg3_fech);          // 23
            }
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.reg4_calf, 2).Contains('1'))
            {
                ponVisibleColumna(ColumnasKardex.reg4_calf);            // 24
                ponVisibleColumna(ColumnasKardex.reg4_fech);            // 25
            }
            else
            {
                ponNoVisibleColumna(ColumnasKardex.reg4_calf);          // 24
                ponNoVisibleColumna(ColumnasKardex.reg4_fech);          // 25
            }
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.reg5_calf, 2).Contains('1'))
            {
                ponVisibleColumna(ColumnasKardex.reg5_calf);            // 26
                ponVisibleColumna(ColumnasKardex.reg5_fech);            // 27
            }
            else
            {
                ponNoVisibleColumna(ColumnasKardex.reg5_calf);          // 26
                ponNoVisibleColumna(ColumnasKardex.reg5_fech);          // 27
            }
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.reg6_calf, 2).Contains('1'))
            {
                ponVisibleColumna(ColumnasKardex.reg6_calf);            // 28
                ponVisibleColumna(ColumnasKardex.reg6_fech);            // 29
            }
            else
            {
                ponNoVisibleColumna(ColumnasKardex.reg6_calf);          // 28
                ponNoVisibleColumna(ColumnasKardex.reg6_fech);          // 29
            }
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.pas_calf, 2).Contains('1'))
            {
                ponVisibleColumna(ColumnasKardex.pas_calf);             // 30
                ponVisibleColumna(ColumnasKardex.pas_fech);             // 31
            }
            else
            {
                ponNoVisibleColumna(ColumnasKardex.pas_calf);           // 30
                ponNoVisibleColumna(ColumnasKardex.pas_fech);           // 31
            }

            // Counts groups, not columns: each two-character Substring covers a grade and its
            // date, num with clave_habitat, or condicion with creditos. The first-attempt groups
            // are always marked, so the count runs from 3 to 15.
            int n_columnas = 0;
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.num, 2).Contains('1')) n_columnas++;
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.condicion, 2).Contains('1')) n_columnas++;
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.insc1_calf_ord, 2).Contains('1')) n_columnas++;
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.insc1_calf_ext, 2).Contains('1')) n_columnas++;
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.insc1_calf_tit, 2).Contains('1')) n_columnas++;

            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.insc2_calf_ord, 2).Contains('1')) n_columnas++;
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.insc2_calf_ext, 2).Contains('1')) n_columnas++;
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.insc2_calf_tit, 2).Contains('1')) n_columnas++;

            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.reg1_calf, 2).Contains('1')) n_columnas++;
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.reg2_calf, 2).Contains('1')) n_columnas++;
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.reg3_calf, 2).Contains('1')) n_columnas++;
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.reg4_calf, 2).Contains('1')) n_columnas++;
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.reg5_calf, 2).Contains('1')) n_columnas++;
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.reg6_calf, 2).Contains('1')) n_columnas++;
            if (VISIBILIDAD_COLUMNAS.Substring((int)ColumnasKardex.pas_calf, 2).Contains('1')) n_columnas++;

            string TAM_COLUMNA = "", TAM_CON = "", TAM_NOMBRE = "";
            // Buckets are 11 or more, 9 to 10, 8, 7, and 6 or fewer; together they cover every
            // count, so each run sets all three sizes.
            if (n_columnas >= 11)
            {
                TAM_COLUMNA = "0.60";
                TAM_CON     = "1.00";
                TAM_LETRA   = "5.5";
            }
            else if (n_columnas == 10 || n_columnas == 9)
            {
                TAM_COLUMNA = "0.65";
                TAM_CON     = "1.3";
                TAM_LETRA   = "7";
            }
            else if (n_columnas == 8)
            {
                TAM_COLUMNA = "0.75";
                TAM_CON     = "1.5";
                TAM_LETRA   = "8";
            }
            else if (n_columnas == 7)
            {
                TAM_COLUMNA = "0.75";
                TAM_CON     = "1.7";
                TAM_LETRA   = "9";
            }
            else if (n_columnas <= 6)
            {
                TAM_COLUMNA = "0.85";
                TAM_CON     = "1.8";
                TAM_LETRA   = "10";
            }

            // When the credits column is hidden, its TAM_CON width is given back to the name
            // column.
            decimal tam_alt = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.creditos].ToString() == "1") ? 0 : Convert.ToDecimal(TAM_CON);
            // The name column gets what is left of 25 cm. Example: 6 groups with credits hidden
            // give 25 - (0.85 + 1.8) * 6 + 1.8 = 10.9; with credits shown, 9.1. With 11 groups and
            // credits shown: 25 - 1.6 * 11 = 7.4.
            TAM_NOMBRE = (25 - (Convert.ToDecimal(TAM_COLUMNA) + Convert.ToDecimal(TAM_CON)) * n_columnas + tam_alt).ToString();

            // The key column always gets 0cm; nothing in this class marks index 0 visible, so it
            // is hidden as well.
            CONFIG_COLUMNAS[(int)ColumnasKardex.clave_materia].columna = ColumnasKardex.clave_materia;
            CONFIG_COLUMNAS[(int)ColumnasKardex.clave_materia].nombre  = "TextboxCLAVE_MATERIA";
            CONFIG_COLUMNAS[(int)ColumnasKardex.clave_materia].tama    = "0cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.clave_materia].oculto  = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.clave_materia].ToString() == "1") ? "false" : "true";

            // Every entry follows one pattern: width is 0cm when the column's mark is '0', else
            // its bucket width; hidden text is "false" only for '1'. Grade columns, num and
            // condicion use TAM_COLUMNA; date columns, clave_habitat and creditos use TAM_CON.
            CONFIG_COLUMNAS[(int)ColumnasKardex.num].columna = ColumnasKardex.num;
            CONFIG_COLUMNAS[(int)ColumnasKardex.num].nombre  = "TextboxNUM";
            CONFIG_COLUMNAS[(int)ColumnasKardex.num].tama    = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.num].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.num].oculto  = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.num].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.clave_habitat].columna = ColumnasKardex.clave_habitat;
            CONFIG_COLUMNAS[(int)ColumnasKardex.clave_habitat].nombre  = "TextboxCLAVE_HABITAT";
            CONFIG_COLUMNAS[(int)ColumnasKardex.clave_habitat].tama    = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.clave_habitat].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.clave_habitat].oculto  = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.clave_habitat].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.nombre_materia].columna = ColumnasKardex.nombre_materia;
            CONFIG_COLUMNAS[(int)ColumnasKardex.nombre_materia].nombre  = "TextboxNOMBRE_MATERIA";
            CONFIG_COLUMNAS[(int)ColumnasKardex.nombre_materia].tama    = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.nombre_materia].ToString() == "0") ? "0cm" : TAM_NOMBRE + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.nombre_materia].oculto  = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.nombre_materia].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.condicion].columna = ColumnasKardex.condicion;
            CONFIG_COLUMNAS[(int)ColumnasKardex.condicion].nombre  = "TextboxCONDICION";
            CONFIG_COLUMNAS[(int)ColumnasKardex.condicion].tama    = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.condicion].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.condicion].oculto  = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.condicion].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.creditos].columna = ColumnasKardex.creditos;
            CONFIG_COLUMNAS[(int)ColumnasKardex.creditos].nombre  = "TextboxCREDITOS";
            CONFIG_COLUMNAS[(int)ColumnasKardex.creditos].tama    = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.creditos].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.creditos].oculto  = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.creditos].ToString() == "1") ? "false" : "true";

            // For dependency "015" with both shown, condicion and creditos share their total width
            // equally. Example: 0.85cm and 1.8cm become 1.325cm each, so the row width does not
            // change.
            if (ID_DEPENDENCIA == "015" && VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.condicion].ToString() == "1" && VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.creditos].ToString() == "1")
            {
                decimal val_prom_c = (Convert.ToDecimal(CONFIG_COLUMNAS[(int)ColumnasKardex.condicion].tama.Replace("cm", "")) + Convert.ToDecimal(CONFIG_COLUMNAS[(int)ColumnasKardex.creditos].tama.Replace("cm", ""))) / 2;
                CONFIG_COLUMNAS[(int)ColumnasKardex.condicion].tama = val_prom_c.ToString() + "cm";
                CONFIG_COLUMNAS[(int)ColumnasKardex.creditos].tama  = val_prom_c.ToString() + "cm";
            }

            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_calf_ord].columna = ColumnasKardex.insc1_calf_ord;
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_calf_ord].nombre  = "TextboxINSC1_CALIF_ORD";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_calf_ord].tama    = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc1_calf_ord].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_calf_ord].oculto  = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc1_calf_ord].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_fech_ord].columna = ColumnasKardex.insc1_fech_ord;
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_fech_ord].nombre  = "TextboxINSC1_FECH_ORD";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_fech_ord].tama    = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc1_fech_ord].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_fech_ord].oculto  = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc1_fech_ord].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_calf_ext].columna = ColumnasKardex.insc1_calf_ext;
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_calf_ext].nombre  = "TextboxINSC1_CALIF_EXT";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_calf_ext].tama    = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc1_calf_ext].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_calf_ext].oculto  = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc1_calf_ext].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_fech_ext].columna = ColumnasKardex.insc1_fech_ext;
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_fech_ext].nombre  = "TextboxINSC1_FECH_EXT";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_fech_ext].tama    = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc1_fech_ext].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_fech_ext].oculto  = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc1_fech_ext].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_calf_tit].columna = ColumnasKardex.insc1_calf_tit;
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_calf_tit].nombre  = "TextboxINSC1_CALIF_TIT";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_calf_tit].tama    = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc1_calf_tit].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_calf_tit].oculto  = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc1_calf_tit].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_fech_tit].columna = ColumnasKardex.insc1_fech_tit;
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_fech_tit].nombre  = "TextboxINSC1_FECH_TIT";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_fech_tit].tama    = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc1_fech_tit].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc1_fech_tit].oculto  = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc1_fech_tit].ToString() == "1") ? "false" : "true";

            // ------------------------------------------------------------------------------------------------------------------------------
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_calf_ord].columna = ColumnasKardex.insc2_calf_ord;
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_calf_ord].nombre  = "TextboxINSC2_CALIF_ORD";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_calf_ord].tama    = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc2_calf_ord].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_calf_ord].oculto  = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc2_calf_ord].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_fech_ord].columna = ColumnasKardex.insc2_fech_ord;
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_fech_ord].nombre  = "TextboxINSC2_FECH_ORD";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_fech_ord].tama    = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc2_fech_ord].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_fech_ord].oculto  = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc2_fech_ord].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_calf_ext].columna = ColumnasKardex.insc2_calf_ext;
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_calf_ext].nombre = "TextboxINSC2_CALIF_EXT";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_calf_ext].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc2_calf_ext].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_calf_ext].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc2_calf_ext].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_fech_ext].columna = ColumnasKardex.insc2_fech_ext;
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_fech_ext].nombre = "TextboxINSC2_FECH_EXT";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_fech_ext].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc2_fech_ext].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_fech_ext].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc2_fech_ext].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_calf_tit].columna = ColumnasKardex.insc2_calf_tit;
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_calf_tit].nombre = "TextboxINSC2_CALIF_TIT";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_calf_tit].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc2_calf_tit].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_calf_tit].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc2_calf_tit].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_fech_tit].columna = ColumnasKardex.insc2_fech_tit;
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_fech_tit].nombre = "TextboxINSC2_FECH_TIT";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_fech_tit].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc2_fech_tit].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.insc2_fech_tit].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.insc2_fech_tit].ToString() == "1") ? "false" : "true";

            //------------------------------------------------------------------------------------------------------------------------------
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg1_calf].columna = ColumnasKardex.reg1_calf;
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg1_calf].nombre = "TextboxREG1_CALIF";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg1_calf].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg1_calf].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg1_calf].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg1_calf].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.reg1_fech].columna = ColumnasKardex.reg1_fech;
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg1_fech].nombre = "TextboxREG1_FECH";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg1_fech].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg1_fech].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg1_fech].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg1_fech].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.reg2_calf].columna = ColumnasKardex.reg2_calf;
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg2_calf].nombre = "TextboxREG2_CALIF";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg2_calf].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg2_calf].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg2_calf].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg2_calf].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.reg2_fech].columna = ColumnasKardex.reg2_fech;
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg2_fech].nombre = "TextboxREG2_FECH";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg2_fech].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg2_fech].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg2_fech].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg2_fech].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.reg3_calf].columna = ColumnasKardex.reg3_calf;
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg3_calf].nombre = "TextboxREG3_CALIF";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg3_calf].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg3_calf].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg3_calf].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg3_calf].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.reg3_fech].columna = ColumnasKardex.reg3_fech;
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg3_fech].nombre = "TextboxREG3_FECH";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg3_fech].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg3_fech].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg3_fech].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg3_fech].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.reg4_calf].columna = ColumnasKardex.reg4_calf;
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg4_calf].nombre = "TextboxREG4_CALIF";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg4_calf].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg4_calf].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg4_calf].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg4_calf].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.reg4_fech].columna = ColumnasKardex.reg4_fech;
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg4_fech].nombre = "TextboxREG4_FECH";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg4_fech].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg4_fech].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg4_fech].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg4_fech].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.reg5_calf].columna = ColumnasKardex.reg5_calf;
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg5_calf].nombre = "TextboxREG5_CALIF";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg5_calf].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg5_calf].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg5_calf].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg5_calf].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.reg5_fech].columna = ColumnasKardex.reg5_fech;
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg5_fech].nombre = "TextboxREG5_FECH";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg5_fech].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg5_fech].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg5_fech].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg5_fech].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.reg6_calf].columna = ColumnasKardex.reg6_calf;
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg6_calf].nombre = "TextboxREG6_CALIF";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg6_calf].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg6_calf].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg6_calf].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg6_calf].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.reg6_fech].columna = ColumnasKardex.reg6_fech;
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg6_fech].nombre = "TextboxREG6_FECH";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg6_fech].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg6_fech].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.reg6_fech].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.reg6_fech].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.pas_calf].columna = ColumnasKardex.pas_calf;
            CONFIG_COLUMNAS[(int)ColumnasKardex.pas_calf].nombre = "TextboxPAS_CALIF";
            CONFIG_COLUMNAS[(int)ColumnasKardex.pas_calf].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.pas_calf].ToString() == "0") ? "0cm" : TAM_COLUMNA + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.pas_calf].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.pas_calf].ToString() == "1") ? "false" : "true";

            CONFIG_COLUMNAS[(int)ColumnasKardex.pas_fech].columna = ColumnasKardex.pas_fech;
            CONFIG_COLUMNAS[(int)ColumnasKardex.pas_fech].nombre = "TextboxPAS_FECH";
            CONFIG_COLUMNAS[(int)ColumnasKardex.pas_fech].tama = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.pas_fech].ToString() == "0") ? "0cm" : TAM_CON + "cm";
            CONFIG_COLUMNAS[(int)ColumnasKardex.pas_fech].oculto = (VISIBILIDAD_COLUMNAS[(int)ColumnasKardex.pas_fech].ToString() == "1") ? "false" : "true";
        }

        /// <summary>
        /// Returns the plan's subject total as text for the summary. A plan row with TotalCreditos
        /// exactly 0 returns CreditosObligatorios, with "- de " and CreditosOptativosCursar
        /// appended when that value is above 0. Otherwise, including no row or an unparsable total,
        /// it counts the plan's subjects of the listed clave_tipo values for this area.
        /// </summary>
        private string obtenTotalMateriasObligatorias()
        {
            DataTable creditos = new DataTable();
            string consulta_creditos = " SELECT     TotalCreditos, CreditosObligatorios, CreditosOptativosCursar ";
            consulta_creditos += " FROM         dbo.PlanesEstudios ";
            consulta_creditos += " WHERE     (clave_plan_estudios = " + CLAVE_PLAN_ESTUDIOS.ToString() + ") AND (clave_carrera = @clave_carrera) AND (Area_Especializacion = " + CLAVE_AREA_ESPECIALIZACION.ToString() + ")";

            consultaDatos(ref creditos, consulta_creditos, new SqlParameter("@clave_carrera", CLAVE_CARRERA));
            if (creditos.Rows.Count > 0)
            {
                // -1 marks an unparsable total so it can't be taken for 0 and enter the branch
                // below.
                Int32 total_creditos = -1;
                try
                {
                    total_creditos = Convert.ToInt32(creditos.Rows[0]["TotalCreditos"].ToString());
                }
                catch
                {
                    total_creditos = -1;
                }
                if (total_creditos == 0)
                {
                    Int32 credito_optativo_cursar = -1;
                    try
                    {
                        credito_optativo_cursar = Convert.ToInt32(creditos.Rows[0]["CreditosOptativosCursar"].ToString());
                    }
                    catch
                    {
                        credito_optativo_cursar = -1;
                    }
                    // Example: 40 and 12 give "40- de 12", which tomaDatosAcademicosTablaFinal
                    // splits at the hyphen.
                    if (credito_optativo_cursar > 0)
                        return creditos.Rows[0]["CreditosObligatorios"].ToString() + "- de " + creditos.Rows[0]["CreditosOptativosCursar"].ToString();
                    else
                        return creditos.Rows[0]["CreditosObligatorios"].ToString();
                }
            }
                       
            // COUNT without GROUP BY returns one row even when nothing matches, so this yields "0"
            // rather than reaching the empty-string branch.
            DataTable materias_plan_estudio = new DataTable();
            string consulta_materias_plan_estudio = " SELECT     COUNT(clave_materia) AS N ";
            consulta_materias_plan_estudio += " FROM         dbo.MateriasxPlanEstudio ";
            consulta_materias_plan_estudio += " WHERE     (clave_carrera = @clave_carrera) AND (clave_plan_estudios = " + CLAVE_PLAN_ESTUDIOS.ToString() + ") ";
            consulta_materias_plan_estudio += " AND (Clave_Area_Especializacion = " + CLAVE_AREA_ESPECIALIZACION.ToString() + ") ";
            consulta_materias_plan_estudio += " AND (clave_tipo = '1' OR clave_tipo = '3' OR clave_tipo = '4' OR clave_tipo = '6' OR clave_tipo = '7' OR clave_tipo = '9') ";
            

            consultaDatos(ref materias_plan_estudio, consulta_materias_plan_estudio, new SqlParameter("@clave_carrera", CLAVE_CARRERA));
            if (materias_plan_estudio.Rows.Count > 0)
                return materias_plan_estudio.Rows[0]["N"].ToString();
            else
                return "";
        }

        /// <summary>
        /// Builds the report definition text in memory and loads it into the viewer. The data
        /// source name "escolar" must match the dataset name the definition uses. Header and
        /// summary tables are inserted at their markers first, so their textboxes also pass through
        /// the width and visibility steps that follow.
        /// </summary>
        private void defineReporte()
        {
            ReportDataSource rds = new ReportDataSource();
            rds.Name = "escolar";
            rds.Value = this.kardexBindingSource;
            this.ReportViewerKardex.LocalReport.DataSources.Add(rds);

            System.Reflection.Assembly assembly = this.GetType().Assembly;
            // A missing resource gives a null stream, and the StreamReader constructor then
            // throws.
            Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".definicion_reporte.txt");
            var reader = new StreamReader(stream);
            string definicion = reader.ReadToEnd();

            cargaTablaEncabezado(ref definicion);

            cargaTablasResumen(ref definicion);

            // Widths first, then visibility; the width step only edits the detail Tablix column
            // list, while the visibility step walks every textbox.
            string definicion_ancho_columnas = defineTamaColumnas(definicion);
            string definicion_configurada = defineVisibilidadColumnas(definicion_ancho_columnas);

            // Outside credit mode every occurrence of the exact width text 1.25123cm is widened to
            // 7.60123cm.
            if (MODALIDAD_RESUMEN_KARDEX != "CON CREDITOS")
                definicion_configurada = definicion_configurada.Replace("1.25123cm", "7.60123cm");

            // With a third attempt, the reg4 to reg6 columns hold third-attempt ordinary, type 2
            // and type 3 grades (see llenaInformacionExamenes), so their headers read EO, EE and
            // ET over "3°" and "INS" on two lines; otherwise they read 4to, 5to and 6to over REG.
            string[,] textos_juntos = (TERCERA_OPORTUNIDAD) 
                                    ?  new string[3,2]{ { "EO", "3°\r\nINS"}, {"EE","3°\r\nINS"}, {"ET","3°\r\nINS"} }
                                    :  new string[3, 2] { { "4to", "REG" }, { "5to", "REG" }, { "6to", "REG" } };

            // Each placeholder is matched together with its Value tags, so only a value that is
            // exactly _4a_ and so on gets replaced.
            definicion_configurada = definicion_configurada.Replace("<Value>_4a_</Value>", "<Value>" + textos_juntos[0,0] + "</Value>");
            definicion_configurada = definicion_configurada.Replace("<Value>_4b_</Value>", "<Value>" + textos_juntos[0, 1] + "</Value>");

            definicion_configurada = definicion_configurada.Replace("<Value>_5a_</Value>", "<Value>" + textos_juntos[1, 0] + "</Value>");
            definicion_configurada = definicion_configurada.Replace("<Value>_5b_</Value>", "<Value>" + textos_juntos[1, 1] + "</Value>");

            definicion_configurada = definicion_configurada.Replace("<Value>_6a_</Value>", "<Value>" + textos_juntos[2, 0] + "</Value>");
            definicion_configurada = definicion_configurada.Replace("<Value>_6b_</Value>", "<Value>" + textos_juntos[2, 1] + "</Value>");

            // The edited text is loaded from an in-memory UTF-8 copy, then the local report is
            // refreshed.
            byte[] byteArray = Encoding.UTF8.GetBytes(definicion_configurada);
            MemoryStream newStream = new MemoryStream(byteArray);

            this.ReportViewerKardex.LocalReport.LoadReportDefinition(newStream);
            this.ReportViewerKardex.LocalReport.Refresh();

        }

        /// <summary>
        /// Chooses the summary block by whether the plan has any subject of clave_tipo '2' and
        /// inserts it at its marker; this check ignores the area of specialization.
        /// </summary>
        private void cargaTablasResumen(ref string definicion_base)
        {
            string consulta_materias_optativas = "SELECT TOP(1) clave_tipo FROM   dbo.MateriasxPlanEstudio WHERE (clave_plan_estudios = " + CLAVE_PLAN_ESTUDIOS.ToString() + ") AND(clave_carrera = @clave_carrera) AND(clave_tipo = '2') ";
            DataTable materias_optativas = new DataTable();
            consultaDatos(ref materias_optativas, consulta_materias_optativas, new SqlParameter("@clave_carrera", CLAVE_CARRERA));

            string texto_tablas_resumenes = (materias_optativas.Rows.Count > 0)
                                          ? Resources.TABLAS_RESUMEN
                                          : Resources.TABLA_RESUMEN_SIN_OPT;

            definicion_base = definicion_base.Replace("/***AGREGAR TABLAS RESUMEN***/", texto_tablas_resumenes);
        }

        /// <summary>
        /// Chooses the licenciatura or posgrado header by CIENCIAS_DEL_HABITAT, restores accents on
        /// three fixed labels and inserts it at its marker. If a marker is absent, Replace leaves
        /// the definition unchanged.
        /// </summary>
        private void cargaTablaEncabezado(ref string definicion_base)
        {
            string tabla_encabezado = ( !CIENCIAS_DEL_HABITAT ) ? ".tabla_licenciatura.txt" : ".tabla_posgrado.txt";

            System.Reflection.Assembly assembly = this.GetType().Assembly;
            Stream stream_tabla = assembly.GetManifestResourceStream(assembly.GetName().Name + tabla_encabezado);
            var reader_tabla = new StreamReader(stream_tabla);

            string encabezado = reader_tabla.ReadToEnd();

            // Only Value elements whose whole text matches are changed.
            encabezado = encabezado.Replace("<Value>CLAVE UNICA</Value>", "<Value>CLAVE ÚNICA</Value>");
            encabezado = encabezado.Replace("<Value>GENERACION</Value>", "<Value>GENERACIÓN</Value>");
            encabezado = encabezado.Replace("<Value>LINEA DE GENERACION Y APLICACION DEL CONOCIMIENTO</Value>", "<Value>LÍNEA DE GENERACIÓN Y APLICACIÓN DEL CONOCIMIENTO</Value>");
            
            definicion_base = definicion_base.Replace("/***AGREGAR TABLA ENCABEZADO***/", encabezado);
        }

        /// <summary>
        /// Edits widths only inside the column list of the Tablix named TablixDETALLE, so Width
        /// elements elsewhere stay untouched. 16 is the length of "&lt;/TablixColumns&gt;", making
        /// pos_fin the index just past it. Both must be present; a -1 from the first IndexOf
        /// becomes a negative start for the next one, which throws.
        /// </summary>
        private string defineTamaColumnas(string definicion)
        {
            int pos_ini          = definicion.IndexOf("<Tablix Name=\"TablixDETALLE\">");
            pos_ini              = definicion.IndexOf("<TablixColumns>", pos_ini);
            int pos_fin          = definicion.IndexOf("</TablixColumns>", pos_ini) + 16;

            string definicion_1  = definicion.Substring(0, pos_ini);
            string definicion_2  = definicion.Substring(pos_ini, pos_fin - pos_ini);
            string definicion_3  = definicion.Substring(pos_fin, definicion.Length - pos_fin);

            configuraColumnas(ref definicion_2);

            return definicion_1 + definicion_2 + definicion_3;
        }

        /// <summary>
        /// Gives successive Width elements the widths of the CONFIG_COLUMNAS entries from num to
        /// pas_fech in enum order; each search starts where the previous replacement ended, so the
        /// Tablix must list those 31 columns in that order.
        /// </summary>
        private void configuraColumnas(ref string text)
        {
            int posicion_ultima_editada = 0;
            for (int i = 0; i < N_COLUMNAS; i++)
            {
                // Skipping the key column means the first Width element found gets num's width.
                if (CONFIG_COLUMNAS[i].nombre == "TextboxCLAVE_MATERIA") continue;

                posicion_ultima_editada = buscaEtiquetaYRemplazaValor(ref text, "Width", CONFIG_COLUMNAS[i].tama, posicion_ultima_editada);
            }
        }

        /// <summary>
        /// Copies the definition textbox by textbox, letting configuraCuadroTexto edit each one,
        /// and appends the tail after the last textbox. The closing tag used is the first one after
        /// the previous textbox's end. With no textbox at all the result is empty, since the tail
        /// is only captured inside the loop.
        /// </summary>
        private string defineVisibilidadColumnas(string definicion)
        {
            string nueva_definicion = "";

            int anterior_pos_ini = 0;
            int pos_ini          = 0;
            int pos_fin          = 0;

            string definicion_1  = "";
            string definicion_2  = "";
            string definicion_3  = "";
            Boolean hay_cuadros_texto = true;
            while (hay_cuadros_texto)
            {                
                pos_ini = definicion.IndexOf("<Textbox Name=\"", anterior_pos_ini);
                if (pos_ini >= 0)
                {
                    // 10 is the length of "</Textbox>".
                    pos_fin = definicion.IndexOf("</Textbox>", anterior_pos_ini) + 10;

                    definicion_1 = definicion.Substring(anterior_pos_ini, pos_ini - anterior_pos_ini);
                    definicion_2 = definicion.Substring(pos_ini, pos_fin - pos_ini);
                    definicion_3 = definicion.Substring(pos_fin, definicion.Length - pos_fin);

                    configuraCuadroTexto(ref definicion_2);

                    // Everything between the previous textbox and this one is copied unchanged.
                    nueva_definicion += definicion_1 + definicion_2;
                    anterior_pos_ini = pos_fin;
                }
                else
                    hay_cuadros_texto = false;
                
            }
            nueva_definicion += definicion_3;

            return nueva_definicion;
        }

        /// <summary>
        /// Finds the first column, in enum order, whose textbox name occurs in this textbox's text,
        /// and sets its first Hidden element to false when the column is visible. Hidden columns
        /// keep whatever Hidden value the definition has. A visible column's textbox must contain a
        /// Hidden element, or buscaEtiquetaYRemplazaValor throws on the -1 start.
        /// </summary>
        private void configuraCuadroTexto(ref string text)
        {
            for (int i = 0; i < N_COLUMNAS; i++)
            {
                // A plain substring test: a textbox whose name merely contains a column's textbox
                // name also matches.
                if (text.Contains(CONFIG_COLUMNAS[i].nombre))
                {
                    if (CONFIG_COLUMNAS[i].oculto == "false")
                    {
                        buscaEtiquetaYRemplazaValor(ref text, "Hidden", "false", 0);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces the inner text of the first etiqueta element at or after pos and returns the
        /// index just past its closing tag, measured before the replacement; 3 + etiqueta.Length is
        /// that tag's length. Example: "&lt;Width&gt;2cm&lt;/Width&gt;", "Width", "0.85cm", 0 gives
        /// "&lt;Width&gt;0.85cm&lt;/Width&gt;" and returns 18.
        /// </summary>
        private int buscaEtiquetaYRemplazaValor(ref string text, string etiqueta, string nuevo_valor, int pos)
        {
            int pos_ini = text.IndexOf("<" + etiqueta + ">", pos);
            int pos_fin = text.IndexOf("</" + etiqueta + ">", pos_ini) + 3 + etiqueta.Length;

            if (pos_ini >= 0 && pos_fin >= 0)
                text = text.Substring(0, pos_ini) + "<" + etiqueta + ">" + nuevo_valor + "</" + etiqueta + ">" + text.Substring(pos_fin, text.Length - pos_fin);

            return pos_fin;
        }

        /// <summary>
        /// Lists each subject of the student's Kardex within the cycle range, career and plan once,
        /// leaving out clave_tipo '10'. plan_carrera_ok comes from the LEFT OUTER JOIN and is NULL,
        /// so empty text, when the subject is not in the row's plan. nivel and nombre are grouped
        /// so ORDEN_MATERIAS may sort by them.
        /// </summary>
        private DataTable obtenMateriasAlumno()
        {
            DataTable info_materias_alumno = new DataTable();
            string consulta_materias_alumno = " SELECT   dbo.Kardex.clave_materia, dbo.Materias.clave_habitat, dbo.MateriasxPlanEstudio.clave_materia AS plan_carrera_ok ";
            consulta_materias_alumno += " FROM     dbo.Kardex INNER JOIN ";
            consulta_materias_alumno += "           dbo.Materias ON dbo.Kardex.clave_materia = dbo.Materias.clave_materia LEFT OUTER JOIN ";
            consulta_materias_alumno += "           dbo.MateriasxPlanEstudio ON dbo.Kardex.cve_plan_estudios = dbo.MateriasxPlanEstudio.clave_plan_estudios AND dbo.Kardex.cve_carrera = dbo.MateriasxPlanEstudio.clave_carrera AND ";
            consulta_materias_alumno += "           dbo.Kardex.clave_materia = dbo.MateriasxPlanEstudio.clave_materia ";
            // The range test compares concatenated text, so it follows string ordering of the
            // cycle and period values.
            consulta_materias_alumno += " WHERE   (dbo.Kardex.clave_unica = " + CLAVE_UNICA.ToString() + ") AND(dbo.Kardex.clave_ciclo_escolar + ' - ' + dbo.Kardex.periodo >= @ciclo_ini) AND(dbo.Kardex.clave_ciclo_escolar + ' - ' + dbo.Kardex.periodo <= @ciclo_fin) AND ";
            consulta_materias_alumno += "           (dbo.Kardex.cve_carrera = @clave_carrera) AND(dbo.Kardex.cve_plan_estudios = " + CLAVE_PLAN_ESTUDIOS.ToString() + ") AND ";
            consulta_materias_alumno += "           (dbo.Materias.clave_tipo NOT IN ('10')) ";
            consulta_materias_alumno += " GROUP BY dbo.Kardex.clave_materia, dbo.Materias.clave_habitat, dbo.Materias.nivel, dbo.Materias.nombre, dbo.MateriasxPlanEstudio.clave_materia ";
            // Appended last, so nothing may follow the GROUP BY in this text except the chosen
            // ORDER BY.
            consulta_materias_alumno += ORDEN_MATERIAS;

            consultaDatos(ref info_materias_alumno, consulta_materias_alumno,
                          new SqlParameter("@ciclo_ini", CICLO_INI),
                          new SqlParameter("@ciclo_fin", CICLO_FIN),
                          new SqlParameter("@clave_carrera", CLAVE_CARRERA));

            return info_materias_alumno;
        }

        /// <summary>
        /// Returns every Kardex row of one subject for the student within the cycle range, activo
        /// value, career and plan, with exam type name, credits and subject type. Inner joins drop
        /// rows lacking a TiposExamen, Materias or TiposMaterias match; the revalidation columns
        /// come through outer joins and are NULL when there is none.
        /// </summary>
        private DataTable obtenInfoKardexPorMateria( string clave_materia)
        {
            string fecha_inscripcion = "( dbo.Kardex.clave_ciclo_escolar + ' - ' + dbo.Kardex.periodo >= @ciclo_ini) AND(dbo.Kardex.clave_ciclo_escolar + ' - ' + dbo.Kardex.periodo <= @ciclo_fin) AND ";

            DataTable info_kardex_alumno = new DataTable();
            string consulta_kardex_alumno = " SELECT  dbo.Kardex.clave_materia, Materias_1.nombre AS nombre_materia, dbo.Kardex.estado_materia, dbo.MateriasxPlanEstudio.creditos, dbo.TiposExamen.nombre AS nombre_examen, dbo.Kardex.calificacion, ";
            consulta_kardex_alumno += " dbo.Kardex.fecha_acta, dbo.Kardex.numero_oportunidad, dbo.Kardex.clave_tipo_examen, Materias_1.clave_habitat, dbo.TiposMaterias.clave_tipo, dbo.Kardex.id_tipo_modalidad, ";
            consulta_kardex_alumno += " dbo.Materias.nombre AS nombre_materia_revalidada, dbo.Materias.clave_materia AS clave_materia_revalidada, dbo.Materias.clave_habitat AS clave_habitat_revalidada ";
            consulta_kardex_alumno += " FROM    dbo.MateriasxPlanEstudio RIGHT OUTER JOIN ";
            consulta_kardex_alumno += "         dbo.Materias INNER JOIN ";
            consulta_kardex_alumno += "         dbo.RevalidacionesTemporales INNER JOIN ";
            consulta_kardex_alumno += "         dbo.AlumnosInscripciones ON dbo.RevalidacionesTemporales.clave_unica = dbo.AlumnosInscripciones.clave_unica AND ";
            consulta_kardex_alumno += "         dbo.RevalidacionesTemporales.clave_ciclo_escolar = dbo.AlumnosInscripciones.clave_ciclo_escolar AND dbo.RevalidacionesTemporales.periodo = dbo.AlumnosInscripciones.periodo AND ";
            consulta_kardex_alumno += "         dbo.RevalidacionesTemporales.clave_carrera = dbo.AlumnosInscripciones.cve_carrera AND dbo.RevalidacionesTemporales.clave_plan_estudios = dbo.AlumnosInscripciones.cve_plan_estudios AND ";
            consulta_kardex_alumno += "         dbo.RevalidacionesTemporales.clave_materia_revalidada = dbo.AlumnosInscripciones.clave_materia ON dbo.Materias.clave_materia = dbo.RevalidacionesTemporales.clave_materia_revalidada RIGHT OUTER JOIN ";
            consulta_kardex_alumno += "         dbo.Kardex INNER JOIN ";
            consulta_kardex_alumno += "         dbo.TiposExamen ON dbo.Kardex.clave_tipo_examen = dbo.TiposExamen.clave_tipo_examen INNER JOIN ";
            consulta_kardex_alumno += "         dbo.Materias AS Materias_1 ON dbo.Kardex.clave_materia = Materias_1.clave_materia INNER JOIN ";
            consulta_kardex_alumno += "         dbo.TiposMaterias ON Materias_1.clave_tipo = dbo.TiposMaterias.clave_tipo ON dbo.AlumnosInscripciones.clave_unica = dbo.Kardex.clave_unica AND ";
            consulta_kardex_alumno += "         dbo.AlumnosInscripciones.clave_materia_revalidacion_normal = dbo.Kardex.clave_materia AND dbo.AlumnosInscripciones.clave_ciclo_escolar = dbo.Kardex.clave_ciclo_escolar AND ";
            consulta_kardex_alumno += "         dbo.AlumnosInscripciones.periodo = dbo.Kardex.periodo AND dbo.AlumnosInscripciones.clave_grupo = dbo.Kardex.clave_grupo AND dbo.AlumnosInscripciones.cve_carrera = dbo.Kardex.cve_carrera AND ";
            consulta_kardex_alumno += "         dbo.AlumnosInscripciones.cve_plan_estudios = dbo.Kardex.cve_plan_estudios ON dbo.MateriasxPlanEstudio.clave_materia = dbo.Kardex.clave_materia AND ";
            consulta_kardex_alumno += "         dbo.MateriasxPlanEstudio.clave_carrera = dbo.Kardex.cve_carrera AND dbo.MateriasxPlanEstudio.clave_plan_estudios = dbo.Kardex.cve_plan_estudios ";
            consulta_kardex_alumno += " WHERE  (dbo.Kardex.clave_unica = " + CLAVE_UNICA.ToString() + ") AND(dbo.Kardex.clave_materia = @clave_materia) AND" + fecha_inscripcion;
            consulta_kardex_alumno += "        (dbo.Kardex.activo = @activo) AND(dbo.Kardex.cve_carrera = @clave_carrera) AND(dbo.Kardex.cve_plan_estudios = " + CLAVE_PLAN_ESTUDIOS.ToString() + ") ";
            // Rows come by cycle, period, exam type and act date, so when two rows fill the same
            // slot in llenaInformacionExamenes the later one wins.
            consulta_kardex_alumno += " ORDER BY dbo.Kardex.clave_ciclo_escolar, dbo.Kardex.periodo, dbo.Kardex.clave_tipo_examen, dbo.Kardex.fecha_acta ";

            consultaDatos(ref info_kardex_alumno, consulta_kardex_alumno,
                          new SqlParameter("@clave_materia", clave_materia),
                          new SqlParameter("@ciclo_ini", CICLO_INI),
                          new SqlParameter("@ciclo_fin", CICLO_FIN),
                          new SqlParameter("@activo", ACTIVO),
                          new SqlParameter("@clave_carrera", CLAVE_CARRERA));

            return info_kardex_alumno;
        }

        /// <summary>
        /// Rebuilds the string with '1' at the column's index. Example: "000" and index 1 give "0"
        /// + "1" + "0" = "010"; the length stays N_COLUMNAS for any valid index.
        /// </summary>
        private void ponVisibleColumna(ColumnasKardex columna)
        {
            string primera_parte = VISIBILIDAD_COLUMNAS.Substring(0, (int)columna);
            string segunda_parte = ((int)columna + 1 <= VISIBILIDAD_COLUMNAS.Length) ? VISIBILIDAD_COLUMNAS.Substring((int)columna + 1) : "";

            VISIBILIDAD_COLUMNAS = primera_parte + "1" + segunda_parte;
        }

        /// <summary>
        /// Same as ponVisibleColumna but writes '0'.
        /// </summary>
        private void ponNoVisibleColumna(ColumnasKardex columna)
        {
            string primera_parte = VISIBILIDAD_COLUMNAS.Substring(0, (int)columna);
            string segunda_parte = ((int)columna + 1 <= VISIBILIDAD_COLUMNAS.Length) ? VISIBILIDAD_COLUMNAS.Substring((int)columna + 1) : "";

            VISIBILIDAD_COLUMNAS = primera_parte + "0" + segunda_parte;
        }

        /// <summary>
        /// Chooses the printed key and name from one attempt row. The internal-key box picks
        /// clave_habitat over clave_materia; with the revalidation box a non-empty revalidated key
        /// or name is added in parentheses on a second line. Names have ¥ and Ð mapped to Ñ and |
        /// to Ü. Example: name "A" with revalidated name "B" prints "A", a line break, then "(B)".
        /// </summary>
        private void ajustaClavesYNombres(DataRow info_materia, ref string clave_habitat, ref string nombre_materia)
        {
            if (checkBoxUsarClaveInterna.Checked)
            {
                if (!checkBoxUsarNombreMasRevalidada.Checked)
                    clave_habitat = info_materia["clave_habitat"].ToString();
                else
                {
                    // A NULL column also gives "" through ToString, so a missing revalidation
                    // falls back to the plain key.
                    if (info_materia["clave_habitat_revalidada"].ToString() == "")
                        clave_habitat = info_materia["clave_habitat"].ToString();
                    else
                        clave_habitat = info_materia["clave_habitat"].ToString() + "\r\n(" + info_materia["clave_habitat_revalidada"].ToString() + ")";
                }
            }
            else
            {
                if (!checkBoxUsarNombreMasRevalidada.Checked)
                    clave_habitat = info_materia["clave_materia"].ToString();
                else
                {
                    if (info_materia["clave_materia_revalidada"].ToString() == "")
                        clave_habitat = info_materia["clave_materia"].ToString();
                    else
                        clave_habitat = info_materia["clave_materia"].ToString() + "\r\n(" + info_materia["clave_materia_revalidada"].ToString() + ")";
                }
            }

            if (!checkBoxUsarNombreMasRevalidada.Checked)
                nombre_materia = info_materia["nombre_materia"].ToString().Replace("¥", "Ñ").Replace("Ð", "Ñ").Replace("|", "Ü");
            else
            {
                if (info_materia["nombre_materia_revalidada"].ToString() == "")
                    nombre_materia = info_materia["nombre_materia"].ToString().Replace("¥", "Ñ").Replace("Ð", "Ñ").Replace("|", "Ü");
                else
                    nombre_materia = info_materia["nombre_materia"].ToString().Replace("¥", "Ñ").Replace("Ð", "Ñ").Replace("|", "Ü") + "\r\n(" +
                                        info_materia["nombre_materia_revalidada"].ToString().Replace("¥", "Ñ").Replace("Ð", "Ñ").Replace("|", "Ü") + ")";
            }
        }

        /// <summary>
        /// Fills the general columns from the first attempt row, the key and name from the first
        /// one with a revalidation if there is one, and marks them visible. kardex[0]
        /// holds the subject key, but insertaRenglonKardex starts from index 1, so that key is not
        /// stored.
        /// </summary>
        private void llenaInformacionGeneral(DataTable info_materia, int n_renglon, ref string[] kardex)
        {
            string clave_habitat = "", nombre_materia = "";
            // A revalidation may come with a later attempt than the first.
            DataRow[] revalidada = info_materia.Select("clave_materia_revalidada IS NOT NULL");
            ajustaClavesYNombres((revalidada.Length > 0) ? revalidada[0] : info_materia.Rows[0], ref clave_habitat, ref nombre_materia);
            
            // Numbering uses the count of printed rows, padded to two digits: 0 gives "01", 9
            // gives "10", and 99 gives "100", since PadLeft never truncates.
            kardex[(int)ColumnasKardex.num] = (n_renglon + 1).ToString().PadLeft(2, '0');
            ponVisibleColumna(ColumnasKardex.num);

            kardex[(int)ColumnasKardex.clave_habitat] = clave_habitat;
            ponVisibleColumna(ColumnasKardex.clave_habitat);

            kardex[(int)ColumnasKardex.clave_materia] = info_materia.Rows[0]["clave_materia"].ToString();

            kardex[(int)ColumnasKardex.nombre_materia] = nombre_materia;
            ponVisibleColumna(ColumnasKardex.nombre_materia);

            // Credits are filled and marked only in credit mode; otherwise that column stays
            // hidden.
            if (MODALIDAD_RESUMEN_KARDEX == "CON CREDITOS")
            {
                kardex[(int)ColumnasKardex.creditos] = info_materia.Rows[0]["creditos"].ToString();
                ponVisibleColumna(ColumnasKardex.creditos);
            }

            // Any row with estado_materia 'A' marks the subject APR, otherwise REP. The Contains
            // check lets each legend replacement happen only once.
            DataRow[] estado_materia = info_materia.Select("estado_materia = 'A'");
            if (estado_materia.Length > 0)
            {
                kardex[(int)ColumnasKardex.condicion] = "APR";
                if (NOMENCLATURA.Contains(ABREVIACIONES[(int)Abr.APR, 0]))
                    NOMENCLATURA = NOMENCLATURA.Replace(ABREVIACIONES[(int)Abr.APR, 0], ABREVIACIONES[(int)Abr.APR, 1]);
            }
            else
            {
                kardex[(int)ColumnasKardex.condicion] = "REP";
                if (NOMENCLATURA.Contains(ABREVIACIONES[(int)Abr.REP, 0]))
                    NOMENCLATURA = NOMENCLATURA.Replace(ABREVIACIONES[(int)Abr.REP, 0], ABREVIACIONES[(int)Abr.REP, 1]);
            }
                
            // condicion is marked visible for every printed subject.
            ponVisibleColumna(ColumnasKardex.condicion);
        }

        /// <summary>
        /// Places each attempt row in a slot by numero_oportunidad and clave_tipo_examen:
        /// opportunities 1 and 2 fill the insc1 and insc2 blocks, with ordinary types, type 2 in
        /// the _ext pair and type 3 in the _tit pair; type 4 with opportunity 1 to 6 fills reg1 to
        /// reg6; type 5 fills the pasantía pair at any opportunity; third-opportunity ordinary,
        /// type 2 and type 3 rows fill reg4, reg5 and reg6. Unmatched rows are skipped.
        /// </summary>
        private void llenaInformacionExamenes(DataTable calificaciones_materia, int n_renglon, ref string[] kardex)
        {
            for (int i = 0; i < calificaciones_materia.Rows.Count; i++)
            {                
                if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "1"
                    && esExamenOrdinario(calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString()))
                {
                    kardex[(int)ColumnasKardex.insc1_calf_ord] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.insc1_calf_ord);
                    // Only the text before the first space of fecha_acta is kept, which drops the
                    // time part of its text.
                    kardex[(int)ColumnasKardex.insc1_fech_ord] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.insc1_fech_ord);
                }
                else if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "1" && calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString() == "2")
                {
                    kardex[(int)ColumnasKardex.insc1_calf_ext] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.insc1_calf_ext);
                    kardex[(int)ColumnasKardex.insc1_fech_ext] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.insc1_fech_ext);
                }
                else if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "1" && calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString() == "3")
                {
                    kardex[(int)ColumnasKardex.insc1_calf_tit] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.insc1_calf_tit);
                    kardex[(int)ColumnasKardex.insc1_fech_tit] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.insc1_fech_tit);
                }
                else if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "2" 
                    && esExamenOrdinario(calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString()))
                {
                    kardex[(int)ColumnasKardex.insc2_calf_ord] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.insc2_calf_ord);
                    kardex[(int)ColumnasKardex.insc2_fech_ord] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.insc2_fech_ord);
                }
                else if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "2" && calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString() == "2")
                {
                    kardex[(int)ColumnasKardex.insc2_calf_ext] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.insc2_calf_ext);
                    kardex[(int)ColumnasKardex.insc2_fech_ext] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.insc2_fech_ext);
                }
                else if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "2" && calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString() == "3")
                {
                    kardex[(int)ColumnasKardex.insc2_calf_tit] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.insc2_calf_tit);
                    kardex[(int)ColumnasKardex.insc2_fech_tit] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.insc2_fech_tit);
                }
                else if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "1" && calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString() == "4")
                {
                    // Each regularization branch fills the "3" legend placeholder on its first
                    // use.
                    if (NOMENCLATURA.Contains(ABREVIACIONES[(int)Abr.REG, 0]))
                        NOMENCLATURA = NOMENCLATURA.Replace(ABREVIACIONES[(int)Abr.REG, 0], ABREVIACIONES[(int)Abr.REG, 1]);

                    kardex[(int)ColumnasKardex.reg1_calf] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.reg1_calf);
                    kardex[(int)ColumnasKardex.reg1_fech] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.reg1_fech);
                }
                else if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "2" && calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString() == "4")
                {
                    if (NOMENCLATURA.Contains(ABREVIACIONES[(int)Abr.REG, 0]))
                        NOMENCLATURA = NOMENCLATURA.Replace(ABREVIACIONES[(int)Abr.REG, 0], ABREVIACIONES[(int)Abr.REG, 1]);

                    kardex[(int)ColumnasKardex.reg2_calf] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.reg2_calf);
                    kardex[(int)ColumnasKardex.reg2_fech] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.reg2_fech);
                }
                else if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "3" && calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString() == "4")
                {
                    if (NOMENCLATURA.Contains(ABREVIACIONES[(int)Abr.REG, 0]))
                        NOMENCLATURA = NOMENCLATURA.Replace(ABREVIACIONES[(int)Abr.REG, 0], ABREVIACIONES[(int)Abr.REG, 1]);

                    kardex[(int)ColumnasKardex.reg3_calf] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.reg3_calf);
                    kardex[(int)ColumnasKardex.reg3_fech] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.reg3_fech);
                }
                else if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "4" && calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString() == "4")
                {
                    if (NOMENCLATURA.Contains(ABREVIACIONES[(int)Abr.REG, 0]))
                        NOMENCLATURA = NOMENCLATURA.Replace(ABREVIACIONES[(int)Abr.REG, 0], ABREVIACIONES[(int)Abr.REG, 1]);

                    kardex[(int)ColumnasKardex.reg4_calf] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.reg4_calf);
                    kardex[(int)ColumnasKardex.reg4_fech] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.reg4_fech);
                }
                else if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "5" && calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString() == "4")
                {
                    if (NOMENCLATURA.Contains(ABREVIACIONES[(int)Abr.REG, 0]))
                        NOMENCLATURA = NOMENCLATURA.Replace(ABREVIACIONES[(int)Abr.REG, 0], ABREVIACIONES[(int)Abr.REG, 1]);

                    kardex[(int)ColumnasKardex.reg5_calf] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.reg5_calf);
                    kardex[(int)ColumnasKardex.reg5_fech] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.reg5_fech);
                }
                else if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "6" && calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString() == "4")
                {
                    if (NOMENCLATURA.Contains(ABREVIACIONES[(int)Abr.REG, 0]))
                        NOMENCLATURA = NOMENCLATURA.Replace(ABREVIACIONES[(int)Abr.REG, 0], ABREVIACIONES[(int)Abr.REG, 1]);

                    kardex[(int)ColumnasKardex.reg6_calf] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.reg6_calf);
                    kardex[(int)ColumnasKardex.reg6_fech] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.reg6_fech);
                }
                else if (calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString() == "5")
                {
                    // This branch comes before the opportunity-3 ones, so a type 5 row at
                    // opportunity 3 lands in the pasantía pair and does not set
                    // TERCERA_OPORTUNIDAD.
                    if (NOMENCLATURA.Contains(ABREVIACIONES[(int)Abr.DER_PAS, 0]))
                        NOMENCLATURA = NOMENCLATURA.Replace(ABREVIACIONES[(int)Abr.DER_PAS, 0], ABREVIACIONES[(int)Abr.DER_PAS, 1]);

                    kardex[(int)ColumnasKardex.pas_calf] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.pas_calf);
                    kardex[(int)ColumnasKardex.pas_fech] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.pas_fech);
                }
                else if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "3" 
                    && esExamenOrdinario(calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString()))
                {
                    // Third-attempt rows reuse the reg4 to reg6 slots, and defineReporte relabels
                    // those headers when this flag is set. A type 4 row at opportunity 3 was
                    // already taken by the reg3 branch.
                    TERCERA_OPORTUNIDAD = true;
                    kardex[(int)ColumnasKardex.reg4_calf] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.reg4_calf);
                    kardex[(int)ColumnasKardex.reg4_fech] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.reg4_fech);
                }
                else if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "3" && calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString() == "2")
                {
                    TERCERA_OPORTUNIDAD = true;
                    kardex[(int)ColumnasKardex.reg5_calf] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.reg5_calf);
                    kardex[(int)ColumnasKardex.reg5_fech] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.reg5_fech);
                }
                else if (calificaciones_materia.Rows[i]["numero_oportunidad"].ToString() == "3" && calificaciones_materia.Rows[i]["clave_tipo_examen"].ToString() == "3")
                {
                    TERCERA_OPORTUNIDAD = true;
                    kardex[(int)ColumnasKardex.reg6_calf] = calificaciones_materia.Rows[i]["calificacion"].ToString().Trim();
                    ponVisibleColumna(ColumnasKardex.reg6_calf);
                    kardex[(int)ColumnasKardex.reg6_fech] = calificaciones_materia.Rows[i]["fecha_acta"].ToString().Split(' ')[0];
                    ponVisibleColumna(ColumnasKardex.reg6_fech);
                }
            }
        }

        /// <summary>
        /// Types "1", "12" and "13" all count as ordinary exams for slot placement.
        /// </summary>
        private Boolean esExamenOrdinario(string clave_tipo_examen)
        {
            return ( clave_tipo_examen == "1" || clave_tipo_examen == "12" || clave_tipo_examen == "13");
        }

        /// <summary>
        /// Clears old staging rows, then inserts one ImpresionKardex row per subject that is in the
        /// plan and has attempt rows. Subjects outside the plan are collected and passed to
        /// ajustaKardex after the loop, so its deletes and updates do not alter the rows inserted
        /// in this run.
        /// </summary>
        private void obtenKardex()
        {
            limpiaKardex();

            DateTime hoy = DateTime.Now;
            // The time uses the 24-hour Hour padded to two digits, so 9:05 prints "09:05 hrs.";
            // the date part follows the current culture's long date format.
            string fecha_impresion = "Impresión: " + hoy.ToLongDateString() + " a las " + hoy.Hour.ToString().PadLeft(2, '0') + ":" + hoy.Minute.ToString().PadLeft(2, '0') + " hrs.";

            string materias_problema = "";

            DataTable materias_alumno = obtenMateriasAlumno();
            // i walks every listed subject, while n_renglon advances only for printed ones.
            for (int i = 0, n_renglon = 0; i < materias_alumno.Rows.Count; i++)
            {
                if (materias_alumno.Rows[i]["plan_carrera_ok"].ToString() != "")
                {
                    // The remaining cells start empty so slots never filled insert as empty text.
                    string[] kardex = { "-1", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

                    DataTable info_materia = obtenInfoKardexPorMateria(materias_alumno.Rows[i]["clave_materia"].ToString());

                    if (info_materia.Rows.Count > 0)
                    {
                        // n_renglon counts only printed rows, so numbering has no gaps when
                        // subjects are skipped; insertaRenglonKardex gets the loop index i
                        // instead.
                        llenaInformacionGeneral(info_materia, n_renglon, ref kardex);
                        n_renglon++;
                        llenaInformacionExamenes(info_materia, i, ref kardex);
                        insertaRenglonKardex(i, kardex, fecha_impresion);
                    }
                }
                else
                    materias_problema += materias_alumno.Rows[i]["clave_materia"].ToString() + ",";
            }

            // TrimEnd drops the trailing comma: "12,34," becomes "12,34".
            if (materias_problema != "") ajustaKardex(materias_problema.TrimEnd(','));
        }

        /// <summary>
        /// Duplicates are deleted before the plan update, so the update only moves the rows left
        /// afterwards.
        /// </summary>
        private void ajustaKardex(string claves_materias_error)
        {
            ajustaKardex_RegistrosRepetidos(claves_materias_error);
            ajustaKardex_PlanesIncorrectos(claves_materias_error);
        }

        /// <summary>
        /// For each problem subject that has Kardex rows in this career, plan and cycle range,
        /// chooses a plan link for it, preferring the current career and else the lowest
        /// clave_carrera, and moves those rows to that career and plan. All updates run as one
        /// batch with shared parameter numbering; any failure is ignored.
        /// </summary>
        private void ajustaKardex_PlanesIncorrectos(string claves_materias_error)
        {
            string[] claves = claves_materias_error.Split(',');

            List<SqlParameter> parametros_planes = new List<SqlParameter>();
            string consulta_planes = " SELECT    clave_materia, clave_carrera, clave_plan_estudios ";
            consulta_planes       += " FROM      dbo.MateriasxPlanEstudio ";
            consulta_planes       += " WHERE    (clave_materia IN(" + listaParametros(parametros_planes, claves) + ")) ";

            DataTable planes = new DataTable();
            // Fetches every plan link of the problem subjects in one query, across all careers.
            consultaDatos(ref planes, consulta_planes, parametros_planes.ToArray());

            string consulta = "";
            List<SqlParameter> parametros_actualiza = new List<SqlParameter>();
            for (int i = 0; i < claves.Length; i++)
            {
                // Ids of this subject's rows under the same filters the report used.
                string consulta_materia = " SELECT   id FROM dbo.Kardex ";
                consulta_materia       += " WHERE   (clave_materia = @clave_materia) AND ";
                consulta_materia       += "          (Kardex.clave_unica = " + CLAVE_UNICA.ToString() + ") AND ";
                consulta_materia       += "          (Kardex.clave_ciclo_escolar + ' - ' + Kardex.periodo >= @ciclo_ini) AND ";
                consulta_materia       += "          (Kardex.clave_ciclo_escolar + ' - ' + Kardex.periodo <= @ciclo_fin) AND ";
                consulta_materia       += "          (Kardex.cve_carrera = @clave_carrera) AND ";
                consulta_materia       += "          (Kardex.cve_plan_estudios = " + CLAVE_PLAN_ESTUDIOS.ToString() + ") ";

                DataTable materia = new DataTable();
                consultaDatos(ref materia, consulta_materia,
                              new SqlParameter("@clave_materia", claves[i]),
                              new SqlParameter("@ciclo_ini", CICLO_INI),
                              new SqlParameter("@ciclo_fin", CICLO_FIN),
                              new SqlParameter("@clave_carrera", CLAVE_CARRERA));

                if (materia.Rows.Count > 0)
                {
                    // The subject key goes unquoted into the DataTable filter; the career value
                    // has its quotes doubled.
                    DataRow[] plan_corto = planes.Select(" clave_materia = " + claves[i] + " AND clave_carrera = '" + CLAVE_CARRERA.Replace("'", "''") + "'");

                    // The second argument sorts by clave_carrera, so [0] below is the lowest
                    // career key.
                    if (plan_corto.Length == 0)
                        plan_corto = planes.Select(" clave_materia = " + claves[i], " clave_carrera ");

                    if (plan_corto.Length > 0)
                    {
                        List<object> ids_del_plan = new List<object>();
                        for (int j = 0; j < materia.Rows.Count; j++)
                            ids_del_plan.Add(materia.Rows[j]["id"]);

                        if (ids_del_plan.Count > 0)
                        {
                            // All UPDATE statements share parametros_actualiza, so listaParametros
                            // keeps numbering across them: @p0 career, @p1 plan, then the first
                            // subject's ids, and so on for each next subject.
                            string param_carrera = listaParametros(parametros_actualiza, new object[] { plan_corto[0]["clave_carrera"] });
                            string param_plan    = listaParametros(parametros_actualiza, new object[] { plan_corto[0]["clave_plan_estudios"] });
                            consulta += " UPDATE dbo.Kardex SET cve_carrera = " + param_carrera + ", cve_plan_estudios = " + param_plan + " WHERE id IN (" + listaParametros(parametros_actualiza, ids_del_plan) + "); ";
                        }
                    }
                }
            }

            // Nothing runs when no subject found both rows and a plan link.
            if (consulta != "")
            {
                DataTable ejecuta = new DataTable();
                try
                {
                    consultaDatos(ref ejecuta, consulta, parametros_actualiza.ToArray());
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Finds groups of identical rows for the problem subjects and deletes rows of each group,
        /// highest id first, until one is left, before the rest are moved to another plan. The
        /// group search spans all careers, but the id lookup is limited to the current career and
        /// plan, so rows elsewhere are left alone.
        /// </summary>
        private void ajustaKardex_RegistrosRepetidos(string claves_materias_error)
        {
            // Groups the student's Kardex rows on every compared column across all careers and
            // keeps groups of more than one row among the problem subjects.
            string consulta_materias_duplicadas = " SELECT clave_materia, clave_grupo, rpe_profesor, clave_tipo_examen, calificacion, clave_ciclo_escolar, periodo, COUNT(*) AS n ";
            consulta_materias_duplicadas        += " FROM dbo.Kardex ";
            consulta_materias_duplicadas        += " WHERE(clave_unica = " + CLAVE_UNICA.ToString() + ") ";
            consulta_materias_duplicadas        += " GROUP BY clave_materia, clave_grupo, rpe_profesor, clave_tipo_examen, calificacion, clave_ciclo_escolar, periodo ";
            List<SqlParameter> parametros_duplicadas = new List<SqlParameter>();
            // The keys become @p0, @p1 and onward in parametros_duplicadas.
            consulta_materias_duplicadas        += " HAVING(clave_materia IN(" + listaParametros(parametros_duplicadas, claves_materias_error.Split(',')) + ")) AND(COUNT(*) > 1) ";

            DataTable materias_duplicadas = new DataTable();
            consultaDatos(ref materias_duplicadas, consulta_materias_duplicadas, parametros_duplicadas.ToArray());

            List<object> ids = new List<object>();
            for (int i = 0; i < materias_duplicadas.Rows.Count; i++)
            {
                string consulta_repetidas = " SELECT id FROM dbo.Kardex  WHERE   (clave_materia = @clave_materia) AND ";
                consulta_repetidas += "          (clave_grupo = @clave_grupo) AND ";
                consulta_repetidas += "          (rpe_profesor = @rpe_profesor) AND";
                consulta_repetidas += "         (clave_tipo_examen = @clave_tipo_examen) AND ";
                consulta_repetidas += "          (calificacion = @calificacion) AND ";
                consulta_repetidas += "          (clave_unica = " + CLAVE_UNICA.ToString() + ") AND ";
                consulta_repetidas += "          (clave_ciclo_escolar = @clave_ciclo_escolar) AND ";
                consulta_repetidas += "          (periodo = @periodo) AND ";
                consulta_repetidas += "          (cve_carrera = @clave_carrera) AND ";
                consulta_repetidas += "          (cve_plan_estudios = " + CLAVE_PLAN_ESTUDIOS.ToString() + ") ";
                consulta_repetidas += " ORDER BY id DESC; ";

                DataTable repetidas = new DataTable();
                // Each value of the group row is sent back as a parameter; the group's own count n
                // caps the deletions below.
                consultaDatos(ref repetidas, consulta_repetidas,
                              new SqlParameter("@clave_materia", materias_duplicadas.Rows[i]["clave_materia"]),
                              new SqlParameter("@clave_grupo", materias_duplicadas.Rows[i]["clave_grupo"].ToString()),
                              new SqlParameter("@rpe_profesor", materias_duplicadas.Rows[i]["rpe_profesor"]),
                              new SqlParameter("@clave_tipo_examen", materias_duplicadas.Rows[i]["clave_tipo_examen"]),
                              new SqlParameter("@calificacion", materias_duplicadas.Rows[i]["calificacion"].ToString()),
                              new SqlParameter("@clave_ciclo_escolar", materias_duplicadas.Rows[i]["clave_ciclo_escolar"].ToString()),
                              new SqlParameter("@periodo", materias_duplicadas.Rows[i]["periodo"].ToString()),
                              new SqlParameter("@clave_carrera", CLAVE_CARRERA));

                // The rows come highest id first. Of a group of n identical rows, n - 1 are
                // deleted, at most those found here.
                for (int j = 0; j < Math.Min(repetidas.Rows.Count, Convert.ToInt32(materias_duplicadas.Rows[i]["n"]) - 1); j++)
                    ids.Add(repetidas.Rows[j]["id"]);
            }

            // All ids go into one DELETE; any failure is ignored and the rows stay in place.
            if (ids.Count > 0)
            {
                DataTable ejecuta = new DataTable();
                List<SqlParameter> parametros_borra = new List<SqlParameter>();
                string lista_ids = listaParametros(parametros_borra, ids);
                try
                {
                    consultaDatos(ref ejecuta, " DELETE FROM dbo.Kardex WHERE id IN (" + lista_ids + "); ", parametros_borra.ToArray());
                }
                catch
                { }
            }
        }        

        /// <summary>
        /// Runs any SQL text through SqlDataAdapter.Fill, which opens and closes the connection
        /// itself; statements that return no result set leave the table empty, so it also serves
        /// INSERT, UPDATE and DELETE. A SqlParameter can belong to only one collection, so each
        /// call must receive fresh parameter objects.
        /// </summary>
        private void consultaDatos(ref DataTable consulta, string txt_consulta, params SqlParameter[] parametros)
        {
            SqlDataAdapter registros = new SqlDataAdapter(txt_consulta, this.CADENA_CONEXION);
            registros.SelectCommand.Parameters.AddRange(parametros);
            registros.Fill(consulta);
        }

        private string listaParametros(List<SqlParameter> parametros, IEnumerable<object> valores)
        {
            List<string> nombres = new List<string>();
            foreach (object valor in valores)
            {
                string nombre = "@p" + parametros.Count.ToString();
                parametros.Add(new SqlParameter(nombre, valor ?? DBNull.Value));
                nombres.Add(nombre);
            }
            return string.Join(", ", nombres);
        }

        /// <summary>
        /// Deletes this student's staging rows for report 001, both before inserting and after the
        /// report has been filled.
        /// </summary>
        private void limpiaKardex()
        {
            DataTable limpia_kardex = new DataTable();
            string consulta_limpieza = " DELETE FROM ImpresionKardex  WHERE        (clave_unica = " + CLAVE_UNICA.ToString() + ") AND (no_reporte = 001) ";
            consultaDatos(ref limpia_kardex, consulta_limpieza);
        }

        private void insertaRenglonKardex(int n_renglon, string[] kardex, string fecha_impresion)
        {
            DataTable inserta_kardex = new DataTable();
                       
            // "1" in credit mode, else "0"; outside credit mode the obligatory total shown is the
            // needed credits. Example: 30 approved subjects with 350 needed credits give "30 de
            // 350".
            string materias_obligatorias = (MODALIDAD_RESUMEN_KARDEX == "CON CREDITOS") ? "1" : "0";
            string total_materias_obligatorias = (materias_obligatorias == "1") 
                                               ? RESUMEN_KARDEX.total_materias_obligatorias 
                                               : RESUMEN_KARDEX.total_creditos_necesarios.ToString();

            List<string> valores = new List<string> { CLAVE_UNICA.ToString(), "001", NOMBRE_FACULTAD, NOMBRE_ALUMNO, NOMBRE_CARRERA, GENERACION.ToString(), CLAVE_PLAN_ESTUDIOS_CALCULADO, PROMEDIO, fecha_impresion };
            // Starts at 1, so cells num through pas_fech map to [num] through [fecha_pas].
            for (int i = 1; i < N_COLUMNAS; i++)
                valores.Add(kardex[i]);
            valores.Add(ID_DEPENDENCIA);
            valores.Add(materias_obligatorias);
            valores.Add(RESUMEN_KARDEX.materias_obligatorias_cursadas.ToString());
            valores.Add(RESUMEN_KARDEX.materias_optativas_cursadas.ToString());
            // Texts such as "30 de 40" go into mat_apr_obl; the approved credit pairs below use
            // the same approved de needed form.
            valores.Add(RESUMEN_KARDEX.materias_obligatorias_aprobadas.ToString() + " de " + total_materias_obligatorias);
            valores.Add(RESUMEN_KARDEX.materias_optativas_aprobadas.ToString());
            valores.Add(RESUMEN_KARDEX.creditos_obligatorios_cursados.ToString());
            valores.Add(RESUMEN_KARDEX.creditos_optativos_cursados.ToString());
            valores.Add(RESUMEN_KARDEX.creditos_obligatorios_aprobados.ToString() + " de " + RESUMEN_KARDEX.creditos_obligatorios_necesarios.ToString());
            valores.Add(RESUMEN_KARDEX.creditos_optativos_aprobados.ToString() + " de " + RESUMEN_KARDEX.creditos_optativos_necesarios.ToString());
            valores.Add(RESUMEN_KARDEX.materias_optativos_necesarias);
            valores.Add(DESC_AREA_ESPECIALIZACION);

            SqlParameter[] parametros = new SqlParameter[valores.Count];
            string[] nombres_parametros = new string[valores.Count];
            for (int i = 0; i < valores.Count; i++)
            {
                nombres_parametros[i] = "@p" + i.ToString();
                // Null values, such as summary strings never set, are sent as empty text.
                parametros[i] = new SqlParameter(nombres_parametros[i], valores[i] ?? "");
            }

            string consulta_inserta_kardex_alumno = "INSERT INTO [ImpresionKardex] ([clave_unica], [no_reporte], [nombre_facultad], [nombre_alumno], [nombre_carrera], [generacion], [clave_plan_estudios], [promedio], [fecha_impresion], [num], [clave], [materia], [con], [cre], [eo], [fecha_eo], [ee], [fecha_ee], [et], [fecha_et], [eo2], [fecha_eo2], [ee2], [fecha_ee2], [et2], [fecha_et2], [reg], [fecha_reg], [reg2], [fecha_reg2], [reg3], [fecha_reg3], [reg4], [fecha_reg4], [reg5], [fecha_reg5], [reg6], [fecha_reg6], [pas], [fecha_pas], [id_dependencia], [modalidad_kardex], [mat_cur_obl], [mat_cur_opt], [mat_apr_obl], [mat_apr_opt], [cre_cur_obl], [cre_cur_opt], [cre_apr_obl], [cre_apr_opt], [mat_opt_nec], [desc_area_esp])  VALUES ( " + string.Join(", ", nombres_parametros) + " ) ";

            // Executed through consultaDatos like the queries; the returned table stays empty.
            consultaDatos(ref inserta_kardex, consulta_inserta_kardex_alumno, parametros);
        }

        /// <summary>
        /// Runs once after the report is shown: deletes the staging rows and hides the wait
        /// picture, which brings the options back.
        /// </summary>
        private void timerLimpiaKardex_Tick(object sender, EventArgs e)
        {
            timerLimpiaKardex.Stop();

            limpiaKardex();

            pictureBoxEspera.Visible = false;
        }

        /// <summary>
        /// Entering the read-only box calls Focus on the title label.
        /// </summary>
        private void textBoxOrdenacion_Enter(object sender, EventArgs e)
        {
            labelENCABEZADO_INSCRIPCIONES.Focus();
        }
        #endregion

        /// <summary>
        /// Either check box reruns the whole load, since both change the sort key or the printed
        /// key and name.
        /// </summary>
        private void checkBoxUsarClaveInterna_CheckedChanged(object sender, EventArgs e)
        {
            mostrarKardexOrdenado();
        }

        private void checkBoxUsarNombreMasRevalidada_CheckedChanged(object sender, EventArgs e)
        {
            mostrarKardexOrdenado();
        }

        /// <summary>
        /// The wait picture shares the viewer's location and size and is shown during each load;
        /// the option controls appear only while it is hidden, and the internal-key box only for
        /// groups containing SUPERVISORESESCOLARVISUAL.
        /// </summary>
        private void pictureBoxEspera_VisibleChanged(object sender, EventArgs e)
        {
            checkBoxUsarNombreMasRevalidada.Visible = comboBoxOrdenacion.Visible = textBoxOrdenacion.Visible = labelOrdenadoPor.Visible = !pictureBoxEspera.Visible;
            checkBoxUsarClaveInterna.Visible =  !pictureBoxEspera.Visible
                                                             && GRUPO.Contains("SUPERVISORESESCOLARVISUAL");
        }

        /// <summary>
        /// Held in a field, so assignments such as RESUMEN_KARDEX.promedio = 0 change the field
        /// itself; copying it into a local would change only the copy.
        /// </summary>
        private struct ResumenKardex
        {
            public int creditos_obligatorios_necesarios;
            public int creditos_optativos_necesarios;
            public int total_creditos_necesarios;
            /// <summary>
            /// Text, not a number: " de B" from obtenTotalMateriasObligatorias, or empty.
            /// </summary>
            public string materias_optativos_necesarias;

            public int creditos_obligatorios_cursados;
            public int creditos_optativos_cursados;
            public int total_creditos_cursados;

            public int creditos_obligatorios_aprobados;
            public int creditos_optativos_aprobados;
            public int total_creditos_aprobados;

            public int creditos_obligatorios_por_aprobar;
            public int creditos_optativos_por_aprobar;
            public int total_creditos_por_aprobar;

            public int materias_obligatorias_cursadas;
            public int materias_optativas_cursadas;
            public int total_materias_cursadas;
            public int materias_cursadas_reprobadas_que_no_promedian;

            public int materias_obligatorias_aprobadas;
            public int materias_optativas_aprobadas;
            public int total_materias_aprobadas;

            /// <summary>
            /// Text holding either a whole count or the part before the hyphen of
            /// obtenTotalMateriasObligatorias's result.
            /// </summary>
            public string total_materias_obligatorias;

            public decimal promedio;
            public decimal suma_califs;
            public decimal suma_mats_calif;
        }
    }
}
