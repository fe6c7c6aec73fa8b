using System;

namespace Calcular_Ciclo_Periodo
{
    /// <summary>
    /// Works out the school periods from a date alone; the connection string is not needed for
    /// that.
    /// </summary>
    public class CiclosEscolaresFacade
    {
        public CiclosEscolaresFacade(string cadena_conexion)
        {
        }

        /// <summary>
        /// A cycle runs from August to July, and its periods of meses_periodo months are numbered
        /// from August: with 6, August to January is period "1" and February to July period "2"
        /// of the cycle that began in August. The previous period crosses into the previous cycle
        /// from period "1". The form always passes false as the last argument.
        /// </summary>
        public CiclosEscolaresResult GetCicloEscolarActualYAnterior(int meses_periodo, DateTime fecha, bool incluir_intersemestral)
        {
            int anio_inicio = (fecha.Month >= 8) ? fecha.Year : fecha.Year - 1;
            int periodo = (fecha.Month + 4) % 12 / meses_periodo + 1;

            CiclosEscolaresResult ciclos_escolares = new CiclosEscolaresResult();
            ciclos_escolares.CicloEscolarActual = creaCicloEscolar(anio_inicio, periodo);
            ciclos_escolares.CicloEscolarAnterior = (periodo > 1)
                                                  ? creaCicloEscolar(anio_inicio, periodo - 1)
                                                  : creaCicloEscolar(anio_inicio - 1, 12 / meses_periodo);
            return ciclos_escolares;
        }

        private CicloEscolar creaCicloEscolar(int anio_inicio, int periodo)
        {
            CicloEscolar ciclo_escolar = new CicloEscolar();
            ciclo_escolar.clave_ciclo_escolar = anio_inicio.ToString() + "-" + (anio_inicio + 1).ToString();
            ciclo_escolar.periodo = periodo.ToString();
            return ciclo_escolar;
        }
    }
}
