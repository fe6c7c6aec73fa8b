/*
 * Runs each job of the kardex printing program end to end. It opens FormImprimeKardex through Abre
 * as Program would start it, drives its controls with Campo and Espera, and checks both the bound
 * rows and the database. DIALOGOS collects every dialog shown while the form opens or works, and
 * the respuesta callback answers them. Every test works on seeded students and closes its form,
 * except the last, where the form is expected to dispose itself.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ImpresionDeKardex.Tests.Ayudante;

namespace ImpresionDeKardex.Tests
{
    /// <summary>
    /// One test per job of the program, through the form as Program starts it.
    /// </summary>
    public class TrabajosTests
    {
        [Fact]
        public void ImprimeElKardexDelAlumno()
        {
            FormImprimeKardex forma = Abre(100001);

            // Subjects come out in the default order, and num numbers them with two zero-padded
            // digits in that same order.
            Assert.Equal(new[] { "1101", "1103", "1102", "1201", "1204", "1202", "1203", "1301", "1302" }, Columna(forma, "clave"));
            Assert.Equal(new[] { "01", "02", "03", "04", "05", "06", "07", "08", "09" }, Columna(forma, "num"));

            DataRow historia = Renglon(forma, "HISTORIA DEL ARTE");
            // History of Art was failed at ordinary and extraordinary with 5, then passed at the
            // title exam with 8, so its state is APR.
            Assert.Equal(new object[] { "5", Fecha(2020, 12, 12), "5", Fecha(2021, 1, 16), "8", Fecha(2021, 1, 29), "APR" },
                         new[] { "eo", "fecha_eo", "ee", "fecha_ee", "et", "fecha_et", "con" }.Select(c => historia[c]));
            DataRow matematicas = Renglon(forma, "MATEMÁTICAS II");
            // Three failed 4s in the first enrollment are followed by an 8 in the
            // second-enrollment columns.
            Assert.Equal(new object[] { "4", "4", "4", "8", Fecha(2022, 6, 10) }, new[] { "eo", "ee", "et", "eo2", "fecha_eo2" }.Select(c => matematicas[c]));
            DataRow diseno = Renglon(forma, "DISEÑO II");
            Assert.Equal(new object[] { "5", Fecha(2021, 7, 1), "7", Fecha(2021, 12, 1) }, new[] { "reg", "fecha_reg", "reg2", "fecha_reg2" }.Select(c => diseno[c]));
            Assert.Equal("10", Renglon(forma, "PRÁCTICA PROFESIONAL")["pas"]);
            Assert.Equal("REP", Renglon(forma, "URBANISMO")["con"]);

            DataRow encabezado = Renglones(forma)[0];
            Assert.Equal("FACULTAD DEL HÁBITAT\r\nUNIVERSIDAD AUTÓNOMA", encabezado["nombre_facultad"]);
            Assert.Equal("GARCÍA LÓPEZ ANA", encabezado["nombre_alumno"]);
            Assert.Equal("LICENCIATURA EN DISEÑO EN INTERIORES", encabezado["nombre_carrera"]);
            Assert.Equal("2011", encabezado["clave_plan_estudios"]);
            Assert.Equal("8.43", encabezado["promedio"]);
            // The double space before "DER PAS" is part of the expected legend.
            Assert.Equal("CON = ESTADO DE LA MATERIA, APR = MATERIA APROBADA, REP = MATERIA REPROBADA, CRE = CRÉDITOS, EO = EXAMEN ORDINARIO, EE = EXAMEN EXTRAORDINARIO, "
                       + "ET = EXAMEN A TÍTULO, REG = EXAMEN DE REGULARIZACIÓN,  DER PAS = DERECHO DE PASANTÍA", encabezado["nomenclatura"]);

            // Printing is expected to leave no dbo.ImpresionKardex row for the student.
            Assert.Equal(0, Consulta("SELECT clave_unica FROM dbo.ImpresionKardex WHERE clave_unica = 100001").Rows.Count);
            forma.Close();
        }

        [Fact]
        public void RecalculaLosDatosDeLaFacultad()
        {
            // Removing the stored figures makes opening the form recompute them.
            Consulta("DELETE FROM dbo.AlumnosDatosFacultad WHERE clave_unica = 100001");

            FormImprimeKardex forma = Abre(100001);

            // Generation 2020 is in semester 13 from August 2026 to January 2027, 14 after it.
            DateTime hoy = DateTime.Today;
            // January counts as the odd semester of the previous year's cycle. In January 2027 the
            // year falls back to 2026, giving (2026 − 2020) × 2 + 1 = 13.
            int semestre = (((hoy.Month >= 8) ? hoy.Year : hoy.Year - 1) - 2020) * 2 + ((hoy.Month >= 8 || hoy.Month == 1) ? 1 : 2);
            DataRow datos = Consulta("SELECT * FROM dbo.AlumnosDatosFacultad WHERE clave_unica = 100001 AND clave_plan_estudios = 2011").Rows[0];
            Assert.Equal(new object[] { semestre, 9, 8, 1, 7, 7, 56, 52, 8, 4, 10, 3, 2, 2, 8.43m, 8.46m },
                         CIFRAS_FACULTAD.Select(c => datos[c]));

            DataRow resumen = Renglones(forma)[0];
            // The totals add up from the parts: 7 + 2 = 9 taken, 7 + 1 = 8 passed, 48 + 8 = 56
            // credits taken and 48 + 4 = 52 credits passed. They match the stored figures above.
            Assert.Equal(new object[] { "7", "2", "7 de 7", "1", "48", "8", "48 de 300", "4 de 40", "9", "8", "56", "52" },
                         new[] { "mat_cur_obl", "mat_cur_opt", "mat_apr_obl", "mat_apr_opt", "cre_cur_obl", "cre_cur_opt", "cre_apr_obl", "cre_apr_opt",
                                 "total_materias_cursadas", "total_materias_aprobadas", "total_creditos_cursados", "total_creditos_aprobados" }.Select(c => resumen[c]));
            forma.Close();
        }

        [Fact]
        public void ReordenaLasMaterias()
        {
            FormImprimeKardex forma = Abre(100001);
            ComboBox orden = Campo<ComboBox>(forma, "comboBoxOrdenacion");

            // Changing the index starts a reload; Espera lets the form finish before the rows are
            // read.
            orden.SelectedIndex = 1;
            Espera(forma);
            Assert.Equal(new[] { "1101", "1201", "1103", "1204", "1102", "1202", "1301", "1203", "1302" }, Columna(forma, "clave"));

            orden.SelectedIndex = 2;
            Espera(forma);
            // Index 2 sorts by numeric key, and the caption box shows "Clave".
            Assert.Equal(new[] { "1101", "1102", "1103", "1201", "1202", "1203", "1204", "1301", "1302" }, Columna(forma, "clave"));
            Assert.Equal("Clave", Campo<TextBox>(forma, "textBoxOrdenacion").Text);
            forma.Close();
        }

        [Fact]
        public void UsaLaClaveInternaSoloParaSupervisores()
        {
            FormImprimeKardex escolar = Abre(100001);
            // The internal-key option is hidden unless the group passed to the form is the
            // supervisor group.
            Assert.False(Campo<CheckBox>(escolar, "checkBoxUsarClaveInterna").Visible);
            escolar.Close();

            FormImprimeKardex supervisor = Abre(100001, grupo: "SUPERVISORESESCOLARVISUAL");
            CheckBox clave_interna = Campo<CheckBox>(supervisor, "checkBoxUsarClaveInterna");
            Assert.True(clave_interna.Visible);

            clave_interna.Checked = true;
            Espera(supervisor);
            // The internal keys keep the default subject order and replace only the key column.
            Assert.Equal(new[] { "H-117", "H-109", "H-102", "H-203", "H-210", "H-201", "H-208", "H-301", "H-302" }, Columna(supervisor, "clave"));
            supervisor.Close();
        }

        [Fact]
        public void AgregaLosNombresDeLaRevalidacion()
        {
            FormImprimeKardex forma = Abre(100001);

            Campo<CheckBox>(forma, "checkBoxUsarNombreMasRevalidada").Checked = true;
            Espera(forma);

            DataRow ingles = Renglon(forma, "INGLÉS I");
            Assert.Equal("1204\r\n(9001)", ingles["clave"]);
            Assert.Equal("INGLÉS I\r\n(ENGLISH I)", ingles["materia"]);
            Assert.Equal("1101", Renglon(forma, "DISEÑO I")["clave"]);
            forma.Close();
        }

        [Fact]
        public void EligeElPromedioUnaVezPorForma()
        {
            // The callback answers the average dialog by choosing the weighted average and
            // accepting.
            FormImprimeKardex forma = Abre(100001, grupo: "SUPERVISORESESCOLARVISUAL", respuesta: dialogo =>
            {
                Campo<RadioButton>(dialogo, "radioButtonPromedioPonderado").Checked = true;
                Campo<Button>(dialogo, "buttonAceptar").PerformClick();
            });
            Assert.IsType<FormConfiguracionPromedio>(Assert.Single(DIALOGOS));
            // The weighted choice gives 8.46, the weighted figure stored for this student, instead
            // of the default 8.43.
            Assert.Equal("8.46", Renglones(forma)[0]["promedio"]);

            Campo<ComboBox>(forma, "comboBoxOrdenacion").SelectedIndex = 1;
            Espera(forma);
            // Reordering reloads the rows without asking again, and the chosen average is kept.
            Assert.Single(DIALOGOS);
            Assert.Equal("8.46", Renglones(forma)[0]["promedio"]);
            forma.Close();
        }

        [Fact]
        public void CorrigeLasMateriasFueraDelPlan()
        {
            FormImprimeKardex plan_2011 = Abre(100004);
            // Opened on the default plan, student 100004 shows only subject 1101.
            Assert.Equal(new[] { "1101" }, Columna(plan_2011, "clave"));
            plan_2011.Close();

            DataTable geometria = Consulta("SELECT id, cve_plan_estudios FROM dbo.Kardex WHERE clave_unica = 100004 AND clave_materia = 1401");
            // After that opening, the Kardex row for subject 1401 is expected to carry plan 2006.
            Assert.Equal(new object[] { 41, 2006 }, geometria.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));

            FormImprimeKardex plan_2006 = Abre(100004, plan: 2006);
            // Opening the same student on plan 2006 lists that subject with its ordinary grade.
            Assert.Equal("9", Renglon(plan_2006, "GEOMETRÍA DESCRIPTIVA")["eo"]);
            plan_2006.Close();
        }

        [Fact]
        public void AvisaCuandoNoHayDatosDeLaFacultad()
        {
            FormImprimeKardex forma = Abre(100005);

            // With no faculty figures available, the form disposes itself during opening. Exactly
            // one message is shown, read through its msgbox_text field.
            Assert.True(forma.IsDisposed);
            Assert.Equal(new[] { "No se han podido calcular los Datos de la Facultad para este Alumno" }, DIALOGOS.Select(m => Campo<string>(m, "msgbox_text")));
        }
    }
}
