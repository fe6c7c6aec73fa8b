/*
 * Checks two calculations against the test database reached through CONEXION. The first is the
 * current and previous school cycle and period for a given date. The second is the per-student
 * figures stored in dbo.AlumnosDatosFacultad. The first test feeds boundary dates to
 * CiclosEscolaresFacade and compares the four keys it returns. The second clears and reseeds
 * Kardex and AlumnosCarreras rows for three students, runs CalculaDatosFacultad once per student,
 * and reads the stored rows back column by column through CIFRAS_FACULTAD.
 */
using System;
using System.Data;
using System.Linq;
using Calcular_Ciclo_Periodo;
using CalcularAlumnosDatosFacultad;
using Xunit;
using static ImpresionDeKardex.Tests.Ayudante;

namespace ImpresionDeKardex.Tests
{
    /// <summary>
    /// The current school period and the faculty figures computed from the Kardex.
    /// </summary>
    public class CalculoTests
    {
        /// <summary>
        /// Each pair of dates brackets one half of the year. August 1 and January 31 fall in period
        /// 1 of the cycle that starts that August, so the previous one is period 2 of the cycle
        /// before. February 1 and July 31 fall in period 2, so the previous one is period 1 of the
        /// same cycle.
        /// </summary>
        [Theory]
        [InlineData("2026-08-01", "2026-2027", "1", "2025-2026", "2")]
        [InlineData("2027-01-31", "2026-2027", "1", "2025-2026", "2")]
        [InlineData("2027-02-01", "2026-2027", "2", "2026-2027", "1")]
        [InlineData("2027-07-31", "2026-2027", "2", "2026-2027", "1")]
        public void CicloYPeriodoEnLosLimites(string fecha, string ciclo, string periodo, string ciclo_anterior, string periodo_anterior)
        {
            CiclosEscolaresResult ciclos = new CiclosEscolaresFacade(CONEXION).GetCicloEscolarActualYAnterior(6, DateTime.Parse(fecha), false);

            Assert.Equal(new[] { ciclo, periodo, ciclo_anterior, periodo_anterior },
                         new[] { ciclos.CicloEscolarActual.clave_ciclo_escolar, ciclos.CicloEscolarActual.periodo,
                                 ciclos.CicloEscolarAnterior.clave_ciclo_escolar, ciclos.CicloEscolarAnterior.periodo });
        }

        [Fact]
        public void CalculaLasCifrasDelAlumnoEInsertaSuRenglon()
        {
            // Deleting first lets the test run again over the same database. Student 200002 gets
            // Kardex rows but no AlumnosCarreras row.
            Consulta("DELETE FROM dbo.Kardex WHERE clave_unica IN (200001, 200002, 200003); DELETE FROM dbo.AlumnosCarreras WHERE clave_unica IN (200001, 200003); " +
                     "DELETE FROM dbo.AlumnosDatosFacultad WHERE clave_unica IN (200001, 200002, 200003); " +
                     "INSERT INTO dbo.AlumnosCarreras VALUES (200001, '014', 2011, 2021, 0), (200003, '014', 2011, 2021, 0); " +
                     "INSERT INTO dbo.Kardex VALUES " +
                     // Approved with 6, then with 9 on a second attempt: the later approving grade counts.
                     "(2001, 200001, '014', 2011, 1101, '2021-2022', '1', 'G1', 1, 1, 1, '6', 'A', '2021-12-01', 1, 'S'), " +
                     "(2002, 200001, '014', 2011, 1101, '2022-2023', '1', 'G1', 1, 12, 2, '9', 'A', '2022-12-01', 1, 'S'), " +
                     // Approved without a numeric grade.
                     "(2003, 200001, '014', 2011, 1102, '2021-2022', '1', 'G1', 1, 1, 1, 'AC', 'A', '2021-12-02', 1, 'S'), " +
                     "(2004, 200001, '014', 2011, 1103, '2021-2022', '1', 'G1', 1, 2, 1, '7', 'A', '2021-12-03', 1, 'S'), " +
                     "(2005, 200001, '014', 2011, 1201, '2021-2022', '2', 'G1', 1, 4, 1, '6', 'A', '2022-06-01', 1, 'S'), " +
                     "(2006, 200001, '014', 2011, 1203, '2021-2022', '2', 'G1', 1, 1, 1, '8', 'A', '2022-06-02', 1, 'S'), " +
                     "(2007, 200001, '014', 2011, 1302, '2021-2022', '2', 'G1', 1, 1, 1, '6', 'R', '2022-06-03', 1, 'S'), " +
                     "(2008, 200002, '014', 2011, 1101, '2021-2022', '1', 'G1', 1, 1, 1, '9', 'A', '2021-12-01', 1, 'S'), " +
                     // Weighted (8 × 6 + 7 × 6 + 8 × 4) / 16 = 7.625, which rounds up.
                     "(2009, 200003, '014', 2011, 1102, '2021-2022', '1', 'G1', 1, 1, 1, '8', 'A', '2021-12-01', 1, 'S'), " +
                     "(2010, 200003, '014', 2011, 1103, '2021-2022', '1', 'G1', 1, 1, 1, '7', 'A', '2021-12-02', 1, 'S'), " +
                     "(2011, 200003, '014', 2011, 1203, '2021-2022', '1', 'G1', 1, 1, 1, '8', 'A', '2021-12-03', 1, 'S'); ");
            // This fixed cycle is handed to every calculation in place of one taken from today's
            // date.
            CicloEscolar ciclo = new CicloEscolar { clave_ciclo_escolar = "2026-2027", periodo = "1" };

            new CalcularFacade(CONEXION, "015").CalculaDatosFacultad(200001, "014", 2011, 2021, 0, ciclo);
            new CalcularFacade(CONEXION, "015").CalculaDatosFacultad(200002, "014", 2011, 2021, 0, ciclo);
            new CalcularFacade(CONEXION, "015").CalculaDatosFacultad(200003, "014", 2011, 2021, 0, ciclo);

            DataRow datos = Consulta("SELECT * FROM dbo.AlumnosDatosFacultad WHERE clave_unica = 200001 AND clave_carrera = '014' AND clave_plan_estudios = 2011 AND generacion = 2021").Rows[0];
            // The first average traces from the seeded rows. The numeric approving grades are 9
            // (the later attempt at 1101), 7, 6 and 8, and (9 + 7 + 6 + 8) / 4 = 7.50. The 'AC'
            // pass adds no grade, and the failed 1302 is left out.
            Assert.Equal(new object[] { 11, 6, 5, 1, 4, 4, 36, 32, 8, 4, 5, 1, 0, 1, 7.50m, 7.46m },
                         CIFRAS_FACULTAD.Select(c => datos[c]));
            // Student 200002 has no AlumnosCarreras row, and the calculation is expected to store
            // nothing for them.
            Assert.Empty(Consulta("SELECT clave_unica FROM dbo.AlumnosDatosFacultad WHERE clave_unica = 200002").Rows);
            // Round-half-to-even would give 7.62 here and fail the assertion.
            Assert.Equal(7.63m, Consulta("SELECT promedio_ponderado FROM dbo.AlumnosDatosFacultad WHERE clave_unica = 200003").Rows[0][0]);
        }
    }
}
