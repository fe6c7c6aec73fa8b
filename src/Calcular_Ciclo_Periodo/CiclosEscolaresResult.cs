/*
 * Pairs the current and the previous school period worked out from one date.
 */
namespace Calcular_Ciclo_Periodo
{
    public class CiclosEscolaresResult
    {
        public CicloEscolar CicloEscolarActual;
        public CicloEscolar CicloEscolarAnterior;
    }
}
