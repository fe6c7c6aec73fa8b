// Stand-in for the ReportViewer control (Microsoft.ReportViewer.WinForms): the renderer cannot be had here and is
// not rebuilt. It keeps the report definition as XML and shows the rows of the first data source in a read-only
// grid, so a person sees the rows the report would print. Only the members that ImpresionDeKardex calls.
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Microsoft.Reporting.WinForms
{
    public class ReportViewer : UserControl
    {
        private DataGridView renglones = new DataGridView();

        public ReportViewer()
        {
            LocalReport = new LocalReport(this);
            renglones.Dock = DockStyle.Fill;
            renglones.ReadOnly = true;
            renglones.AllowUserToAddRows = false;
            renglones.AllowUserToDeleteRows = false;
            Controls.Add(renglones);
        }

        public LocalReport LocalReport { get; private set; }

        /// <summary>
        /// Without a definition or a data source yet there is nothing to show. The grid is bound
        /// anew, so columns the data source gained since the last refresh show too.
        /// </summary>
        public void RefreshReport()
        {
            renglones.DataSource = null;
            if (LocalReport.definicion != null && LocalReport.DataSources.Count > 0)
                renglones.DataSource = LocalReport.DataSources[0].Value;
        }
    }

    public class LocalReport
    {
        private ReportViewer visor;
        internal XmlDocument definicion;

        internal LocalReport(ReportViewer visor)
        {
            this.visor = visor;
            DataSources = new Collection<ReportDataSource>();
        }

        public Collection<ReportDataSource> DataSources { get; private set; }

        /// <summary>
        /// A malformed definition throws XmlException, as the real control rejects it.
        /// </summary>
        public void LoadReportDefinition(Stream definicion_reporte)
        {
            XmlDocument documento = new XmlDocument();
            documento.Load(definicion_reporte);
            definicion = documento;
        }

        public void Refresh()
        {
            visor.RefreshReport();
        }
    }

    public class ReportDataSource
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
