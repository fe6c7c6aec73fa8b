namespace Calcular_Ciclo_Periodo
{
    /// <summary>
    /// A school period as the Kardex stores it: the cycle key, e.g. "2026-2027", and the period,
    /// "1" or "2".
    /// </summary>
    public class CicloEscolar
    {
        public string clave_ciclo_escolar;
        public string periodo;
    }
}
