namespace ImpresionDeKardex
{
    partial class FormImprimeKardex
    {
        /// <summary>
        /// Variable del diseñador requerida.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private escolarDataSet escolarDataSet;
        private System.Windows.Forms.BindingSource kardexBindingSource;
        private ImpresionDeKardex.escolarDataSetTableAdapters.KardexTableAdapter kardexTableAdapter;
        private System.Windows.Forms.Timer timerLimpiaKardex;
        private System.Windows.Forms.Timer timerCarga;
        private System.Windows.Forms.PictureBox pictureBoxEspera;
        private System.Windows.Forms.Label labelENCABEZADO_INSCRIPCIONES;
        private System.Windows.Forms.Timer timerprocesaKardex_Paso1_b;
        private System.Windows.Forms.ComboBox comboBoxOrdenacion;
        private System.Windows.Forms.TextBox textBoxOrdenacion;
        private System.Windows.Forms.Label labelOrdenadoPor;
        private Microsoft.Reporting.WinForms.ReportViewer ReportViewerKardex;
        private System.Windows.Forms.CheckBox checkBoxUsarClaveInterna;
        private System.Windows.Forms.CheckBox checkBoxUsarNombreMasRevalidada;
        /// <summary>
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben desechar; false en caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido de este método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormImprimeKardex));
            this.timerLimpiaKardex = new System.Windows.Forms.Timer(this.components);
            this.timerCarga = new System.Windows.Forms.Timer(this.components);
            this.labelENCABEZADO_INSCRIPCIONES = new System.Windows.Forms.Label();
            this.pictureBoxEspera = new System.Windows.Forms.PictureBox();
            this.timerprocesaKardex_Paso1_b = new System.Windows.Forms.Timer(this.components);
            this.comboBoxOrdenacion = new System.Windows.Forms.ComboBox();
            this.textBoxOrdenacion = new System.Windows.Forms.TextBox();
            this.labelOrdenadoPor = new System.Windows.Forms.Label();
            this.ReportViewerKardex = new Microsoft.Reporting.WinForms.ReportViewer();
            this.checkBoxUsarClaveInterna = new System.Windows.Forms.CheckBox();
            this.checkBoxUsarNombreMasRevalidada = new System.Windows.Forms.CheckBox();
            this.kardexBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.escolarDataSet = new ImpresionDeKardex.escolarDataSet();
            this.kardexTableAdapter = new ImpresionDeKardex.escolarDataSetTableAdapters.KardexTableAdapter();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxEspera)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kardexBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.escolarDataSet)).BeginInit();
            this.SuspendLayout();
            // 
            // timerLimpiaKardex
            // 
            this.timerLimpiaKardex.Tick += new System.EventHandler(this.timerLimpiaKardex_Tick);
            // 
            // timerCarga
            // 
            this.timerCarga.Tick += new System.EventHandler(this.timerCarga_Tick);
            // 
            // labelENCABEZADO_INSCRIPCIONES
            // 
            this.labelENCABEZADO_INSCRIPCIONES.AutoSize = true;
            this.labelENCABEZADO_INSCRIPCIONES.Font = new System.Drawing.Font("Arial", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelENCABEZADO_INSCRIPCIONES.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(73)))), ((int)(((byte)(73)))), ((int)(((byte)(73)))));
            this.labelENCABEZADO_INSCRIPCIONES.Location = new System.Drawing.Point(398, 22);
            this.labelENCABEZADO_INSCRIPCIONES.Name = "labelENCABEZADO_INSCRIPCIONES";
            this.labelENCABEZADO_INSCRIPCIONES.Size = new System.Drawing.Size(438, 40);
            this.labelENCABEZADO_INSCRIPCIONES.TabIndex = 156;
            this.labelENCABEZADO_INSCRIPCIONES.Text = "IMPRESIÓN DEL KARDEX";
            // 
            // pictureBoxEspera
            // 
            this.pictureBoxEspera.BackColor = System.Drawing.Color.White;
            this.pictureBoxEspera.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxEspera.Image = global::ImpresionDeKardex.Properties.Resources.RELOJ;
            this.pictureBoxEspera.Location = new System.Drawing.Point(12, 65);
            this.pictureBoxEspera.Name = "pictureBoxEspera";
            this.pictureBoxEspera.Size = new System.Drawing.Size(1178, 799);
            this.pictureBoxEspera.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxEspera.TabIndex = 1;
            this.pictureBoxEspera.TabStop = false;
            this.pictureBoxEspera.VisibleChanged += new System.EventHandler(this.pictureBoxEspera_VisibleChanged);
            // 
            // timerprocesaKardex_Paso1_b
            // 
            this.timerprocesaKardex_Paso1_b.Interval = 35;
            this.timerprocesaKardex_Paso1_b.Tick += new System.EventHandler(this.timerprocesaKardex_Paso1_b_Tick);
            // 
            // comboBoxOrdenacion
            // 
            this.comboBoxOrdenacion.BackColor = System.Drawing.Color.White;
            this.comboBoxOrdenacion.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBoxOrdenacion.ForeColor = System.Drawing.Color.Black;
            this.comboBoxOrdenacion.FormattingEnabled = true;
            this.comboBoxOrdenacion.Items.AddRange(new object[] {
            "Nivel",
            "Nombre",
            "Clave"});
            this.comboBoxOrdenacion.Location = new System.Drawing.Point(1034, 32);
            this.comboBoxOrdenacion.Name = "comboBoxOrdenacion";
            this.comboBoxOrdenacion.Size = new System.Drawing.Size(121, 23);
            this.comboBoxOrdenacion.TabIndex = 157;
            this.comboBoxOrdenacion.SelectedIndexChanged += new System.EventHandler(this.comboBoxOrdenacion_SelectedIndexChanged);
            // 
            // textBoxOrdenacion
            // 
            this.textBoxOrdenacion.BackColor = System.Drawing.Color.White;
            this.textBoxOrdenacion.Cursor = System.Windows.Forms.Cursors.Default;
            this.textBoxOrdenacion.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxOrdenacion.ForeColor = System.Drawing.Color.Black;
            this.textBoxOrdenacion.Location = new System.Drawing.Point(1034, 32);
            this.textBoxOrdenacion.Name = "textBoxOrdenacion";
            this.textBoxOrdenacion.ReadOnly = true;
            this.textBoxOrdenacion.Size = new System.Drawing.Size(103, 22);
            this.textBoxOrdenacion.TabIndex = 158;
            this.textBoxOrdenacion.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBoxOrdenacion.Enter += new System.EventHandler(this.textBoxOrdenacion_Enter);
            // 
            // labelOrdenadoPor
            // 
            this.labelOrdenadoPor.AutoSize = true;
            this.labelOrdenadoPor.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelOrdenadoPor.ForeColor = System.Drawing.Color.Black;
            this.labelOrdenadoPor.Location = new System.Drawing.Point(946, 36);
            this.labelOrdenadoPor.Name = "labelOrdenadoPor";
            this.labelOrdenadoPor.Size = new System.Drawing.Size(86, 16);
            this.labelOrdenadoPor.TabIndex = 159;
            this.labelOrdenadoPor.Text = "Ordenado por";
            // 
            // ReportViewerKardex
            // 
            this.ReportViewerKardex.Location = new System.Drawing.Point(12, 65);
            this.ReportViewerKardex.Name = "ReportViewerKardex";
            this.ReportViewerKardex.Size = new System.Drawing.Size(1178, 799);
            this.ReportViewerKardex.TabIndex = 160;
            // 
            // checkBoxUsarClaveInterna
            // 
            this.checkBoxUsarClaveInterna.AutoSize = true;
            this.checkBoxUsarClaveInterna.Font = new System.Drawing.Font("Arial", 9.75F);
            this.checkBoxUsarClaveInterna.ForeColor = System.Drawing.Color.Black;
            this.checkBoxUsarClaveInterna.Location = new System.Drawing.Point(226, 32);
            this.checkBoxUsarClaveInterna.Name = "checkBoxUsarClaveInterna";
            this.checkBoxUsarClaveInterna.Size = new System.Drawing.Size(132, 20);
            this.checkBoxUsarClaveInterna.TabIndex = 161;
            this.checkBoxUsarClaveInterna.Text = "Usar Clave Interna";
            this.checkBoxUsarClaveInterna.UseVisualStyleBackColor = true;
            this.checkBoxUsarClaveInterna.Visible = false;
            this.checkBoxUsarClaveInterna.CheckedChanged += new System.EventHandler(this.checkBoxUsarClaveInterna_CheckedChanged);
            // 
            // checkBoxUsarNombreMasRevalidada
            // 
            this.checkBoxUsarNombreMasRevalidada.AutoSize = true;
            this.checkBoxUsarNombreMasRevalidada.Font = new System.Drawing.Font("Arial", 9.75F);
            this.checkBoxUsarNombreMasRevalidada.ForeColor = System.Drawing.Color.Black;
            this.checkBoxUsarNombreMasRevalidada.Location = new System.Drawing.Point(18, 32);
            this.checkBoxUsarNombreMasRevalidada.Name = "checkBoxUsarNombreMasRevalidada";
            this.checkBoxUsarNombreMasRevalidada.Size = new System.Drawing.Size(197, 20);
            this.checkBoxUsarNombreMasRevalidada.TabIndex = 162;
            this.checkBoxUsarNombreMasRevalidada.Text = "Agregar Nombre Revalidación";
            this.checkBoxUsarNombreMasRevalidada.UseVisualStyleBackColor = true;
            this.checkBoxUsarNombreMasRevalidada.Visible = false;
            this.checkBoxUsarNombreMasRevalidada.CheckedChanged += new System.EventHandler(this.checkBoxUsarNombreMasRevalidada_CheckedChanged);
            // 
            // kardexBindingSource
            // 
            this.kardexBindingSource.DataMember = "Kardex";
            this.kardexBindingSource.DataSource = this.escolarDataSet;
            // 
            // escolarDataSet
            // 
            this.escolarDataSet.DataSetName = "escolarDataSet";
            this.escolarDataSet.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // kardexTableAdapter
            // 
            this.kardexTableAdapter.ClearBeforeFill = true;
            // 
            // FormImprimeKardex
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(204)))), ((int)(((byte)(230)))));
            this.ClientSize = new System.Drawing.Size(1202, 876);
            this.Controls.Add(this.checkBoxUsarNombreMasRevalidada);
            this.Controls.Add(this.checkBoxUsarClaveInterna);
            this.Controls.Add(this.pictureBoxEspera);
            this.Controls.Add(this.ReportViewerKardex);
            this.Controls.Add(this.labelOrdenadoPor);
            this.Controls.Add(this.textBoxOrdenacion);
            this.Controls.Add(this.comboBoxOrdenacion);
            this.Controls.Add(this.labelENCABEZADO_INSCRIPCIONES);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(1218, 915);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(1218, 915);
            this.Name = "FormImprimeKardex";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = " ";
            this.Load += new System.EventHandler(this.FormImprimeKardex_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxEspera)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kardexBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.escolarDataSet)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
