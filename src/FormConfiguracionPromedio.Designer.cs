namespace ImpresionDeKardex
{
    partial class FormConfiguracionPromedio
    {
        /// <summary>
        /// Variable del diseñador requerida.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label labelENCABEZADO_PROMEDIO;
        private System.Windows.Forms.RadioButton radioButtonPromedio;
        private System.Windows.Forms.RadioButton radioButtonPromedioPonderado;
        private System.Windows.Forms.Button buttonAceptar;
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
            this.labelENCABEZADO_PROMEDIO = new System.Windows.Forms.Label();
            this.radioButtonPromedio = new System.Windows.Forms.RadioButton();
            this.radioButtonPromedioPonderado = new System.Windows.Forms.RadioButton();
            this.buttonAceptar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelENCABEZADO_PROMEDIO
            // 
            this.labelENCABEZADO_PROMEDIO.AutoSize = true;
            this.labelENCABEZADO_PROMEDIO.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelENCABEZADO_PROMEDIO.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(73)))), ((int)(((byte)(73)))), ((int)(((byte)(73)))));
            this.labelENCABEZADO_PROMEDIO.Location = new System.Drawing.Point(12, 12);
            this.labelENCABEZADO_PROMEDIO.Name = "labelENCABEZADO_PROMEDIO";
            this.labelENCABEZADO_PROMEDIO.Size = new System.Drawing.Size(250, 24);
            this.labelENCABEZADO_PROMEDIO.TabIndex = 0;
            this.labelENCABEZADO_PROMEDIO.Text = "PROMEDIO A IMPRIMIR";
            // 
            // radioButtonPromedio
            // 
            this.radioButtonPromedio.AutoSize = true;
            this.radioButtonPromedio.Checked = true;
            this.radioButtonPromedio.Font = new System.Drawing.Font("Arial", 9.75F);
            this.radioButtonPromedio.ForeColor = System.Drawing.Color.Black;
            this.radioButtonPromedio.Location = new System.Drawing.Point(18, 52);
            this.radioButtonPromedio.Name = "radioButtonPromedio";
            this.radioButtonPromedio.Size = new System.Drawing.Size(200, 20);
            this.radioButtonPromedio.TabIndex = 1;
            this.radioButtonPromedio.TabStop = true;
            this.radioButtonPromedio.Text = "Promedio: ";
            this.radioButtonPromedio.UseVisualStyleBackColor = true;
            // 
            // radioButtonPromedioPonderado
            // 
            this.radioButtonPromedioPonderado.AutoSize = true;
            this.radioButtonPromedioPonderado.Font = new System.Drawing.Font("Arial", 9.75F);
            this.radioButtonPromedioPonderado.ForeColor = System.Drawing.Color.Black;
            this.radioButtonPromedioPonderado.Location = new System.Drawing.Point(18, 80);
            this.radioButtonPromedioPonderado.Name = "radioButtonPromedioPonderado";
            this.radioButtonPromedioPonderado.Size = new System.Drawing.Size(200, 20);
            this.radioButtonPromedioPonderado.TabIndex = 2;
            this.radioButtonPromedioPonderado.Text = "Promedio ponderado: ";
            this.radioButtonPromedioPonderado.UseVisualStyleBackColor = true;
            // 
            // buttonAceptar
            // 
            this.buttonAceptar.Font = new System.Drawing.Font("Arial", 9.75F);
            this.buttonAceptar.Location = new System.Drawing.Point(176, 116);
            this.buttonAceptar.Name = "buttonAceptar";
            this.buttonAceptar.Size = new System.Drawing.Size(86, 28);
            this.buttonAceptar.TabIndex = 3;
            this.buttonAceptar.Text = "Aceptar";
            this.buttonAceptar.UseVisualStyleBackColor = true;
            this.buttonAceptar.Click += new System.EventHandler(this.buttonAceptar_Click);
            // 
            // FormConfiguracionPromedio
            // 
            this.AcceptButton = this.buttonAceptar;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(204)))), ((int)(((byte)(230)))));
            this.ClientSize = new System.Drawing.Size(280, 156);
            this.Controls.Add(this.buttonAceptar);
            this.Controls.Add(this.radioButtonPromedioPonderado);
            this.Controls.Add(this.radioButtonPromedio);
            this.Controls.Add(this.labelENCABEZADO_PROMEDIO);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormConfiguracionPromedio";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = " ";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
