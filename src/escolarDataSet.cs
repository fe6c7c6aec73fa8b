using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

namespace ImpresionDeKardex
{
    /// <summary>
    /// The report's dataset. Kardex takes its columns from the first Fill: the ImpresionKardex
    /// columns plus the six values the form passes to it.
    /// </summary>
    public class escolarDataSet : DataSet
    {
        public escolarDataSet()
        {
            Kardex = new KardexDataTable();
            Tables.Add(Kardex);
        }

        public KardexDataTable Kardex { get; private set; }

        public class KardexDataTable : DataTable
        {
            public KardexDataTable() : base("Kardex") { }
        }
    }
}

namespace ImpresionDeKardex.escolarDataSetTableAdapters
{
    public class KardexTableAdapter : Component
    {
        private SqlConnection conexion;

        public bool ClearBeforeFill { get; set; }

        /// <summary>
        /// Created on first use; the form sets its ConnectionString before the first Fill.
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                if (conexion == null) conexion = new SqlConnection();
                return conexion;
            }
        }

        /// <summary>
        /// Reads the rows that insertaRenglonKardex stored for one student and report number, in
        /// row number order. The first six values come back as columns of every row.
        /// </summary>
        public int Fill(escolarDataSet.KardexDataTable dataTable, string tam_letra, string nomenclatura, string total_materias_cursadas, string total_materias_aprobadas,
                        string total_creditos_cursados, string total_creditos_aprobados, string clave_unica, string no_reporte)
        {
            string consulta_kardex = " SELECT  *, @tam_letra AS tam_letra, @nomenclatura AS nomenclatura, @total_materias_cursadas AS total_materias_cursadas, ";
            consulta_kardex += "         @total_materias_aprobadas AS total_materias_aprobadas, @total_creditos_cursados AS total_creditos_cursados, @total_creditos_aprobados AS total_creditos_aprobados ";
            consulta_kardex += " FROM    dbo.ImpresionKardex ";
            consulta_kardex += " WHERE   (clave_unica = @clave_unica) AND (no_reporte = @no_reporte) ";
            consulta_kardex += " ORDER BY CAST(num AS INT) ";

            SqlDataAdapter adaptador = new SqlDataAdapter(consulta_kardex, Connection);
            adaptador.SelectCommand.Parameters.AddWithValue("@tam_letra", tam_letra);
            adaptador.SelectCommand.Parameters.AddWithValue("@nomenclatura", nomenclatura);
            adaptador.SelectCommand.Parameters.AddWithValue("@total_materias_cursadas", total_materias_cursadas);
            adaptador.SelectCommand.Parameters.AddWithValue("@total_materias_aprobadas", total_materias_aprobadas);
            adaptador.SelectCommand.Parameters.AddWithValue("@total_creditos_cursados", total_creditos_cursados);
            adaptador.SelectCommand.Parameters.AddWithValue("@total_creditos_aprobados", total_creditos_aprobados);
            adaptador.SelectCommand.Parameters.AddWithValue("@clave_unica", clave_unica);
            adaptador.SelectCommand.Parameters.AddWithValue("@no_reporte", no_reporte);

            if (ClearBeforeFill) dataTable.Clear();
            return adaptador.Fill(dataTable);
        }
    }
}
