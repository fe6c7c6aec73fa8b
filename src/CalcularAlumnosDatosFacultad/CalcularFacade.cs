/*
 * Recomputes one student's summary figures from the Kardex rows joined to the study plan and saves
 * them in a single batch. CalculaDatosFacultad reads the rows through consultaDatos and folds them
 * into one entry per subject, tallying exam kinds over every row as it goes. It then sums credits,
 * subject counts and two averages per subject, and works out the current semester from the given
 * cycle. It writes everything back through consultaDatos again. The only state shared between
 * calls is the connection string, and each query builds its own adapter, so calls do not depend on
 * one another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

using Calcular_Ciclo_Periodo;

namespace CalcularAlumnosDatosFacultad
{
    /// <summary>
    /// Recalculates a student's AlumnosDatosFacultad row from the Kardex.
    /// </summary>
    public class CalcularFacade
    {
        /// <summary>
        /// Set once by the constructor and handed to every adapter that consultaDatos builds.
        /// </summary>
        private string CADENA_CONEXION = "";

        /// <summary>
        /// The plan types counted as obligatory, the same list as obtenTotalMateriasObligatorias
        /// of the form; '2' is the optional type.
        /// </summary>
        private string[] TIPOS_OBLIGATORIOS = { "1", "3", "4", "6", "7", "9" };
        private const string TIPO_OPTATIVO  = "2";

        /// <summary>
        /// The figures are the same for every dependencia, so id_dependencia changes nothing.
        /// </summary>
        public CalcularFacade(string cadena_conexion, string id_dependencia)
        {
            CADENA_CONEXION = cadena_conexion;
        }

        /// <summary>
        /// A subject is taken if it has a row and approved if some row has estado_materia 'A'; its
        /// grade is that of its latest approving row. Credits and types come from the plan. The
        /// averages take the approved subjects with a numeric grade, so "AC" counts as approved
        /// but not in them. A missing row is inserted only when AlumnosCarreras holds the student
        /// in that career, plan and generation; otherwise nothing is written.
        /// </summary>
        public void CalculaDatosFacultad(long clave_unica, string clave_carrera, short clave_plan_estudios, short generacion, short clave_area_especializacion, CicloEscolar ciclo_escolar_actual)
        {
            // The inner join keeps only Kardex rows whose subject is in the plan of that career
            // with the given area, so any other row counts nowhere, not even in the exam tallies.
            string consulta_kardex = " SELECT   dbo.Kardex.clave_materia, dbo.Kardex.clave_tipo_examen, dbo.Kardex.calificacion, dbo.Kardex.estado_materia, ";
            consulta_kardex += "          dbo.MateriasxPlanEstudio.creditos, dbo.MateriasxPlanEstudio.clave_tipo ";
            consulta_kardex += " FROM     dbo.Kardex INNER JOIN ";
            consulta_kardex += "          dbo.MateriasxPlanEstudio ON dbo.Kardex.clave_materia = dbo.MateriasxPlanEstudio.clave_materia AND dbo.Kardex.cve_carrera = dbo.MateriasxPlanEstudio.clave_carrera AND ";
            consulta_kardex += "          dbo.Kardex.cve_plan_estudios = dbo.MateriasxPlanEstudio.clave_plan_estudios ";
            consulta_kardex += " WHERE    (dbo.Kardex.clave_unica = @clave_unica) AND (dbo.Kardex.cve_carrera = @clave_carrera) AND (dbo.Kardex.cve_plan_estudios = @clave_plan_estudios) AND ";
            consulta_kardex += "          (dbo.MateriasxPlanEstudio.Clave_Area_Especializacion = @clave_area_especializacion) ";
            // The loop below relies on this order: for each subject the latest row by cycle,
            // period and act date overwrites the earlier ones.
            consulta_kardex += " ORDER BY dbo.Kardex.clave_ciclo_escolar, dbo.Kardex.periodo, dbo.Kardex.fecha_acta ";

            DataTable kardex = new DataTable();
            consultaDatos(ref kardex, consulta_kardex,
                          new SqlParameter("@clave_unica", clave_unica),
                          new SqlParameter("@clave_carrera", clave_carrera),
                          new SqlParameter("@clave_plan_estudios", clave_plan_estudios),
                          new SqlParameter("@clave_area_especializacion", clave_area_especializacion));

            // One entry per subject taken, and one per approved subject with its grade.
            Dictionary<string, DataRow> cursadas = new Dictionary<string, DataRow>();
            // A subject approved once stays here even if a later row does not approve it; only its
            // stored grade can change.
            Dictionary<string, string> calificaciones_aprobadas = new Dictionary<string, string>();
            // These count every row, not every subject: a subject with one row of exam type "1"
            // and a later one of type "2" adds one to examenes_ordinarios and one to
            // examenes_extraordinarios.
            int examenes_ordinarios = 0, examenes_extraordinarios = 0, examenes_titulo = 0, examenes_regularizacion = 0;
            foreach (DataRow renglon in kardex.Rows)
            {
                string clave_materia = renglon["clave_materia"].ToString();
                // The subject's credits and plan type are read later from this latest row.
                cursadas[clave_materia] = renglon;
                // Rows come oldest first, so the last approving row wins.
                if (renglon["estado_materia"].ToString() == "A")
                    calificaciones_aprobadas[clave_materia] = renglon["calificacion"].ToString().Trim();

                // A row with an exam type not listed here still counts toward the taken and
                // approved figures but adds to no exam counter.
                switch (renglon["clave_tipo_examen"].ToString())
                {
                    case "1": case "12": case "13": examenes_ordinarios++;      break;
                    case "2":                       examenes_extraordinarios++; break;
                    case "3":                       examenes_titulo++;          break;
                    case "4":                       examenes_regularizacion++;  break;
                }
            }

            int materias_cursadas_obligatorias = 0, materias_aprobadas_obligatorias = 0;
            int creditos_cursados = 0, creditos_aprobados = 0, creditos_optativos_cursados = 0, creditos_optativos_pasados = 0;
            decimal suma_califs = 0, suma_califs_ponderadas = 0, n_califs = 0, suma_creditos_califs = 0;
            foreach (KeyValuePair<string, DataRow> materia in cursadas)
            {
                // A null credit value in the plan makes Convert throw, which ends the call before
                // anything is written.
                int creditos = Convert.ToInt32(materia.Value["creditos"]);
                string clave_tipo = materia.Value["clave_tipo"].ToString().Trim();
                // A type in neither list still adds to creditos_cursados and to the subject
                // counts, but to no optional or obligatory tally.
                bool optativa = (clave_tipo == TIPO_OPTATIVO), obligatoria = TIPOS_OBLIGATORIOS.Contains(clave_tipo);

                creditos_cursados += creditos;
                if (optativa) creditos_optativos_cursados += creditos;
                if (obligatoria) materias_cursadas_obligatorias++;
                // Subjects without an approving row stop here and add to the taken figures only;
                // cursadas.Count minus calificaciones_aprobadas.Count becomes materias_pendientes,
                // e.g. 12 taken and 10 approved give 2.
                if (!calificaciones_aprobadas.ContainsKey(materia.Key)) continue;

                creditos_aprobados += creditos;
                if (optativa) creditos_optativos_pasados += creditos;
                if (obligatoria) materias_aprobadas_obligatorias++;

                decimal calificacion;
                // Grades are parsed with the invariant culture, so the dot is the decimal
                // separator whatever the machine's settings; a grade that does not parse was still
                // counted above as approved.
                if (decimal.TryParse(calificaciones_aprobadas[materia.Key], NumberStyles.Number, CultureInfo.InvariantCulture, out calificacion))
                {
                    suma_califs += calificacion;
                    n_califs++;
                    // Each grade is weighted by its subject's credits: grades 8 with 6 credits and
                    // 10 with 4 credits give a weighted sum of 88 over 10 credits.
                    suma_califs_ponderadas += calificacion * creditos;
                    suma_creditos_califs += creditos;
                }
            }

            // A half rounds up, e.g. 7.625 gives 7.63.
            decimal promedio = (n_califs > 0) ? Math.Round(suma_califs / n_califs, 2, MidpointRounding.AwayFromZero) : 0;
            // With the figures above this gives 8.80, while the plain average is (8 + 10) / 2 =
            // 9.00; with no numeric grade both stay 0.
            decimal promedio_ponderado = (suma_creditos_califs > 0) ? Math.Round(suma_califs_ponderadas / suma_creditos_califs, 2, MidpointRounding.AwayFromZero) : 0;
            // E.g. generation 2020 in period "1" of 2026-2027 is in semester 13.
            int semestre_actual = (Convert.ToInt32(ciclo_escolar_actual.clave_ciclo_escolar.Substring(0, 4)) - generacion) * 2 + Convert.ToInt32(ciclo_escolar_actual.periodo);

            // The same key appears three times in the batch; each parameter is bound once and
            // serves every occurrence.
            string llave = " (clave_unica = @clave_unica) AND (clave_carrera = @clave_carrera) AND (clave_plan_estudios = @clave_plan_estudios) AND (generacion = @generacion) ";
            string consulta_guarda = " INSERT INTO dbo.AlumnosDatosFacultad (clave_unica, clave_carrera, clave_plan_estudios, generacion) ";
            consulta_guarda += " SELECT clave_unica, clave_carrera, clave_plan_estudios, generacion FROM dbo.AlumnosCarreras ";
            // The INSERT has to run before the UPDATE so that a row it has just created gets the
            // figures in the same batch.
            consulta_guarda += " WHERE " + llave + " AND NOT EXISTS (SELECT clave_unica FROM dbo.AlumnosDatosFacultad WHERE " + llave + "); ";
            consulta_guarda += " UPDATE dbo.AlumnosDatosFacultad SET semestre_actual = @semestre_actual, promedio = @promedio, promedio_ponderado = @promedio_ponderado, ";
            consulta_guarda += "        materias_cursadas = @materias_cursadas, materias_aprobadas = @materias_aprobadas, materias_pendientes = @materias_pendientes, ";
            consulta_guarda += "        materias_cursadas_obligatorias = @materias_cursadas_obligatorias, materias_aprobadas_obligatorias = @materias_aprobadas_obligatorias, ";
            consulta_guarda += "        creditos_cursados = @creditos_cursados, creditos_aprobados = @creditos_aprobados, ";
            consulta_guarda += "        creditos_optativos_cursados = @creditos_optativos_cursados, creditos_optativos_pasados = @creditos_optativos_pasados, ";
            consulta_guarda += "        examenes_ordinarios = @examenes_ordinarios, examenes_extraordinarios = @examenes_extraordinarios, ";
            consulta_guarda += "        examenes_titulo = @examenes_titulo, examenes_regularizacion = @examenes_regularizacion ";
            // Both statements travel as one command text in one round trip, with no explicit
            // transaction around them.
            consulta_guarda += " WHERE " + llave + "; ";

            // The batch returns no result set, so this table stays empty; Fill serves only to
            // execute the statements.
            DataTable guarda = new DataTable();
            // A SqlParameter built from a value infers its SQL type from that value's CLR type, so
            // the counts go as int and the averages as decimal.
            consultaDatos(ref guarda, consulta_guarda,
                          new SqlParameter("@clave_unica", clave_unica),
                          new SqlParameter("@clave_carrera", clave_carrera),
                          new SqlParameter("@clave_plan_estudios", clave_plan_estudios),
                          new SqlParameter("@generacion", generacion),
                          new SqlParameter("@semestre_actual", semestre_actual),
                          new SqlParameter("@promedio", promedio),
                          new SqlParameter("@promedio_ponderado", promedio_ponderado),
                          new SqlParameter("@materias_cursadas", cursadas.Count),
                          new SqlParameter("@materias_aprobadas", calificaciones_aprobadas.Count),
                          new SqlParameter("@materias_pendientes", cursadas.Count - calificaciones_aprobadas.Count),
                          new SqlParameter("@materias_cursadas_obligatorias", materias_cursadas_obligatorias),
                          new SqlParameter("@materias_aprobadas_obligatorias", materias_aprobadas_obligatorias),
                          new SqlParameter("@creditos_cursados", creditos_cursados),
                          new SqlParameter("@creditos_aprobados", creditos_aprobados),
                          new SqlParameter("@creditos_optativos_cursados", creditos_optativos_cursados),
                          new SqlParameter("@creditos_optativos_pasados", creditos_optativos_pasados),
                          new SqlParameter("@examenes_ordinarios", examenes_ordinarios),
                          new SqlParameter("@examenes_extraordinarios", examenes_extraordinarios),
                          new SqlParameter("@examenes_titulo", examenes_titulo),
                          new SqlParameter("@examenes_regularizacion", examenes_regularizacion));
        }

        /// <summary>
        /// Builds a fresh adapter for each call; Fill opens the connection if it is closed and
        /// closes it again afterwards, and any SqlException reaches the caller unchanged.
        /// </summary>
        private void consultaDatos(ref DataTable consulta, string txt_consulta, params SqlParameter[] parametros)
        {
            SqlDataAdapter registros = new SqlDataAdapter(txt_consulta, CADENA_CONEXION);
            // The parameters now belong to this command's collection, and adding the same
            // SqlParameter instance to another command throws, so every call must pass newly
            // created ones.
            registros.SelectCommand.Parameters.AddRange(parametros);
            registros.Fill(consulta);
        }
    }
}
