/*
 * Checks the rules the printed Kardex depends on by opening FormImprimeKardex through Abre for
 * seeded students. Each test then inspects the bound data rows (Renglon, Renglones) or the report
 * definition XML (Definicion, Oculto, Valor). Most tests compare two openings, a default one and
 * one with a changed mode, student, plan or area, so each rule is seen switching on and off. Every
 * opened form is closed before the next one is opened.
 */
using System.Data;
using System.Linq;
using System.Xml;
using Xunit;
using static ImpresionDeKardex.Tests.Ayudante;

namespace ImpresionDeKardex.Tests
{
    /// <summary>
    /// The rules the jobs rest on: credit mode, column widths and visibility, the third attempt,
    /// the posgrado header, the plan key and the legend.
    /// </summary>
    public class ReglasTests
    {
        /// <summary>
        /// Looks up the report textbox whose Name attribute matches and returns the text of its
        /// first Value element. Single throws when no textbox, or more than one, has that name.
        /// </summary>
        private static string Valor(FormImprimeKardex forma, string cuadro_texto)
        {
            return Definicion(forma).GetElementsByTagName("Textbox").Cast<XmlElement>().Single(t => t.GetAttribute("Name") == cuadro_texto)
                                    .GetElementsByTagName("Value")[0].InnerText;
        }

        /// <summary>
        /// The default opening prints credits. The "CON CREDITOS " argument, trailing space
        /// included, is expected to give the layout without credits.
        /// </summary>
        [Fact]
        public void ElModoConCreditosAgregaCreditosYTotalesDeMaterias()
        {
            FormImprimeKardex creditos = Abre(100001);
            DataRow renglon = Renglon(creditos, "DISEÑO I");
            Assert.Equal(new object[] { "8", "1", "7 de 7" }, new[] { "cre", "modalidad_kardex", "mat_apr_obl" }.Select(c => renglon[c]));
            Assert.Contains("CRE = CRÉDITOS", renglon["nomenclatura"].ToString());
            Assert.Equal("false", Oculto(creditos, "TextboxCREDITOS"));
            // The 1.25123cm width is expected in the credit layout only; without credits,
            // 7.60123cm appears and this one is gone.
            Assert.Contains("1.25123cm", Definicion(creditos).OuterXml);
            creditos.Close();

            FormImprimeKardex sin_creditos = Abre(100001, modalidad: "CON CREDITOS ");
            renglon = Renglon(sin_creditos, "DISEÑO I");
            Assert.Equal(new object[] { "", "0", "7 de 340" }, new[] { "cre", "modalidad_kardex", "mat_apr_obl" }.Select(c => renglon[c]));
            Assert.DoesNotContain("CRE", renglon["nomenclatura"].ToString());
            Assert.Equal("true", Oculto(sin_creditos, "TextboxCREDITOS"));
            Assert.DoesNotContain("1.25123cm", Definicion(sin_creditos).OuterXml);
            Assert.Contains("7.60123cm", Definicion(sin_creditos).OuterXml);
            sin_creditos.Close();
        }

        [Fact]
        public void AnchosYVisibilidadDeLasColumnasSegunLoImpreso()
        {
            // Eleven printed pairs, the second attempt among them, and both condition and credits
            // in dependencia 015, which share their width.
            FormImprimeKardex todas = Abre(100001);
            string[] par = { "0.60cm", "1.00cm" }, oculto = { "0cm", "0cm" };
            // The expected list has five leading widths, then thirteen grade/date pairs. Of those,
            // eight are printed, four are zeroed and the last one is printed again, giving 31
            // widths in all.
            Assert.Equal(new[] { "0.60cm", "1.00cm", "7.40cm", "0.80cm", "0.80cm" }.Concat(Enumerable.Repeat(par, 8).SelectMany(p => p))
                                 .Concat(Enumerable.Repeat(oculto, 4).SelectMany(p => p)).Concat(par), AnchosDetalle(todas));
            // A hidden column's width is zero, and its textbox also carries Hidden true, as REG3
            // does here.
            Assert.Equal("false", Oculto(todas, "TextboxINSC2_CALIF_ORD_ENC"));
            Assert.Equal("true", Oculto(todas, "TextboxREG3_CALIF"));
            // With this many columns the rows print at 5.5pt; the narrower layout below uses 10pt.
            Assert.Equal("5.5pt", Renglones(todas)[0]["tam_letra"]);
            todas.Close();

            // Five pairs without the credits column, whose share goes to the name.
            FormImprimeKardex pocas = Abre(100003, "023", 2013, 2022, modalidad: "", area: 1);
            par = new[] { "0.85cm", "1.8cm" };
            // Here the leading credits column is 0cm, only three pairs follow, and the name widens
            // from 7.40cm to 13.55cm.
            Assert.Equal(new[] { "0.85cm", "1.8cm", "13.55cm", "0.85cm", "0cm" }.Concat(Enumerable.Repeat(par, 3).SelectMany(p => p))
                                 .Concat(Enumerable.Repeat(oculto, 10).SelectMany(p => p)), AnchosDetalle(pocas));
            Assert.Equal("true", Oculto(pocas, "TextboxINSC2_CALIF_ORD"));
            Assert.Equal("10pt", Renglones(pocas)[0]["tam_letra"]);
            pocas.Close();
        }

        [Fact]
        public void LaTerceraOportunidadRenombraLosEncabezadosDeRegularizacion()
        {
            FormImprimeKardex regularizacion = Abre(100001);
            // With no third attempt, the REG4 headers keep their regularization captions.
            Assert.Equal(new[] { "4to", "REG" }, new[] { Valor(regularizacion, "TextboxREG4_CALIF_ENC"), Valor(regularizacion, "TextboxREG4_FECH_ENC") });
            regularizacion.Close();

            FormImprimeKardex tercera = Abre(100002, plan: 2006, generacion: 2019);
            // Student 100002 on plan 2006 has a second ordinary exam beside the first, which fills
            // the columns renamed below.
            Assert.Equal(new object[] { "5", "5", "7", Fecha(2020, 12, 10) }, new[] { "eo", "eo2", "reg4", "fecha_reg4" }.Select(c => Renglon(tercera, "DISEÑO I")[c]));
            // The "\r\n" in each caption splits it over two printed lines. Both renamed date
            // headers read the same third-enrollment caption.
            Assert.Equal(new[] { "EO", "3°\r\nINS", "ET", "3°\r\nINS" }, new[] { "TextboxREG4_CALIF_ENC", "TextboxREG4_FECH_ENC", "TextboxREG6_CALIF_ENC", "TextboxREG6_FECH_ENC" }.Select(t => Valor(tercera, t)));
            tercera.Close();
        }

        [Fact]
        public void CienciasDelHabitatImprimeElEncabezadoDePosgrado()
        {
            FormImprimeKardex licenciatura = Abre(100001);
            string definicion = Definicion(licenciatura).OuterXml;
            // A licenciatura prints the student-key header and none of the posgrado line.
            Assert.Contains("CLAVE ÚNICA", definicion);
            Assert.DoesNotContain("LÍNEA DE GENERACIÓN", definicion);
            licenciatura.Close();

            FormImprimeKardex posgrado = Abre(100003, "023", 2013, 2022, area: 1);
            // Carrera 023 with area 1 switches to the posgrado header and fills the area
            // description.
            Assert.Contains("LÍNEA DE GENERACIÓN Y APLICACIÓN DEL CONOCIMIENTO", Definicion(posgrado).OuterXml);
            Assert.Equal("GESTIÓN Y DISEÑO DEL HÁBITAT", Renglones(posgrado)[0]["desc_area_esp"]);
            Assert.Equal("MAESTRÍA EN CIENCIAS DEL HÁBITAT", Renglones(posgrado)[0]["nombre_carrera"]);
            posgrado.Close();
        }

        [Fact]
        public void ElPlanPorCreditosConCambioDeInglesImprimeLaClaveDelPlanNuevo()
        {
            FormImprimeKardex forma = Abre(100002, plan: 2006, generacion: 2019);
            DataRow renglon = Renglones(forma)[0];
            // The form opens on plan 2006, yet the header is expected to show 2009. The optional
            // count prints empty, leaving a leading space before "de 40".
            Assert.Equal(new object[] { "2009", "2 de 300", " de 40" }, new[] { "clave_plan_estudios", "mat_apr_obl", "mat_opt_nec" }.Select(c => renglon[c]));
            forma.Close();
        }

        [Fact]
        public void LaNomenclaturaSoloNombraLasAbreviacionesUsadas()
        {
            FormImprimeKardex forma = Abre(100003, "023", 2013, 2022, modalidad: "", area: 1);
            // This student and mode use no failed, credit, regularization or internship
            // abbreviation, so those entries are missing from the legend.
            Assert.Equal("CON = ESTADO DE LA MATERIA, APR = MATERIA APROBADA, EO = EXAMEN ORDINARIO, EE = EXAMEN EXTRAORDINARIO, ET = EXAMEN A TÍTULO",
                         Renglones(forma)[0]["nomenclatura"]);
            forma.Close();
        }
    }
}
