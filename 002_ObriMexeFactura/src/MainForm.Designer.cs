namespace ObriMex.eFactura
{
   partial class MainForm
   {
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.textBoxInvoice = new System.Windows.Forms.TextBox();
         this.buttonCreateeFactura = new System.Windows.Forms.Button();
         this.label1 = new System.Windows.Forms.Label();
         this.buttonSendeFactura = new System.Windows.Forms.Button();
         this.buttonClose = new System.Windows.Forms.Button();
         this.SuspendLayout();
         // 
         // textBoxInvoice
         // 
         this.textBoxInvoice.Location = new System.Drawing.Point(23, 12);
         this.textBoxInvoice.Multiline = true;
         this.textBoxInvoice.Name = "textBoxInvoice";
         this.textBoxInvoice.ReadOnly = true;
         this.textBoxInvoice.Size = new System.Drawing.Size(385, 213);
         this.textBoxInvoice.TabIndex = 0;
         // 
         // buttonCreateeFactura
         // 
         this.buttonCreateeFactura.Location = new System.Drawing.Point(414, 40);
         this.buttonCreateeFactura.Name = "buttonCreateeFactura";
         this.buttonCreateeFactura.Size = new System.Drawing.Size(75, 23);
         this.buttonCreateeFactura.TabIndex = 1;
         this.buttonCreateeFactura.Text = "Creează";
         this.buttonCreateeFactura.UseVisualStyleBackColor = true;
         this.buttonCreateeFactura.Click += new System.EventHandler(this.buttoneFactura_Click);
         // 
         // label1
         // 
         this.label1.AutoSize = true;
         this.label1.Location = new System.Drawing.Point(417, 15);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(52, 13);
         this.label1.TabIndex = 2;
         this.label1.Text = "eFactura:";
         // 
         // buttonSendeFactura
         // 
         this.buttonSendeFactura.Location = new System.Drawing.Point(414, 164);
         this.buttonSendeFactura.Name = "buttonSendeFactura";
         this.buttonSendeFactura.Size = new System.Drawing.Size(75, 23);
         this.buttonSendeFactura.TabIndex = 3;
         this.buttonSendeFactura.Text = "Trimite";
         this.buttonSendeFactura.UseVisualStyleBackColor = true;
         this.buttonSendeFactura.Click += new System.EventHandler(this.buttonSendeFactura_Click);
         // 
         // buttonClose
         // 
         this.buttonClose.Location = new System.Drawing.Point(414, 202);
         this.buttonClose.Name = "buttonClose";
         this.buttonClose.Size = new System.Drawing.Size(75, 23);
         this.buttonClose.TabIndex = 4;
         this.buttonClose.Text = "Închide";
         this.buttonClose.UseVisualStyleBackColor = true;
         this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
         // 
         // MainForm
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(501, 237);
         this.Controls.Add(this.buttonClose);
         this.Controls.Add(this.buttonSendeFactura);
         this.Controls.Add(this.label1);
         this.Controls.Add(this.buttonCreateeFactura);
         this.Controls.Add(this.textBoxInvoice);
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "MainForm";
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
         this.Text = "eFactura";
         this.TopMost = true;
         this.Load += new System.EventHandler(this.MainForm_Load);
         this.ResumeLayout(false);
         this.PerformLayout();

      }

      #endregion

      private System.Windows.Forms.TextBox textBoxInvoice;
      private System.Windows.Forms.Button buttonCreateeFactura;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.Button buttonSendeFactura;
      private System.Windows.Forms.Button buttonClose;
   }
}
