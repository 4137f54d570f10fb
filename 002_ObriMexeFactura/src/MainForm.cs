/*
 * Shows a summary of an invoice handed in through the static CurrentInvoice and JsonFile
 * properties, and writes its e-invoice file into an eFactura folder beside JsonFile. Both
 * properties must be set before the form loads; with no invoice the text box stays empty and the
 * create button does nothing.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ObriMex.eFactura
{
   public partial class MainForm : Form
   {
      public static Factura CurrentInvoice { get; set; }
      public static string JsonFile { get; set; }

      public MainForm() { InitializeComponent(); }

      /// <summary>
      /// Appends series, number, both parties and TotalFactura formatted with two decimals; that
      /// total is the undiscounted sum of line prices.
      /// </summary>
      private void MainForm_Load(object sender, EventArgs e) {
         if (CurrentInvoice != null) {
            textBoxInvoice.Text += "Factura\r\n";
            textBoxInvoice.Text += String.Format("Seria: {0}, Nr: {1}\r\n", CurrentInvoice.SerieFactura, CurrentInvoice.NumarFactura);
            textBoxInvoice.Text += String.Format("Furnizor: {0}, CUI: {1}\r\n", CurrentInvoice.Furnizor.Nume, CurrentInvoice.Furnizor.Cui);
            textBoxInvoice.Text += String.Format("Cumpărător: {0}, CUI: {1}\r\n", CurrentInvoice.Cumparator.Nume, CurrentInvoice.Cumparator.Cui);
            textBoxInvoice.Text += String.Format("Total: {0}\r\n", CurrentInvoice.TotalFactura.ToString("n2"));
            // Puts the caret at the start so the read-only text does not appear selected.
            textBoxInvoice.SelectionStart = 0;
            textBoxInvoice.SelectionLength = 0;
         }
      }

      private void buttoneFactura_Click(object sender, EventArgs e) {
         if (CurrentInvoice != null) {
            try {
               // The output folder is the directory of JsonFile plus an eFactura subfolder,
               // created on first use.
               string crtDirWithFile = System.IO.Path.GetDirectoryName(JsonFile);
               string crtDir = crtDirWithFile + @"\";
               if (!String.IsNullOrEmpty(crtDir)) {
                  string destEfacturDir = crtDir + @"eFactura\";
                  if (!Directory.Exists(destEfacturDir)) {
                     Directory.CreateDirectory(destEfacturDir);
                  }
                  string fpath;
                  // Suppliers flagged NoVat get the document built by Invoice.eFacturaNoVat;
                  // whichever method runs returns the path the success check tests.
                  if (CurrentInvoice.Furnizor.NoVat) {
                     fpath = Invoice.eFacturaNoVat(CurrentInvoice, destEfacturDir);
                  } else {
                     fpath = Invoice.eFactura(CurrentInvoice, destEfacturDir);
                  }
                  // Success is reported only when a path came back and that file exists on disk;
                  // any exception along the way shows the same generic error.
                  if (!String.IsNullOrEmpty(fpath) && File.Exists(fpath)) {
                     MessageBox.Show("eFactura a fost creată cu succes!\r\n" + fpath, "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                  } else {
                     MessageBox.Show("A intervenit o eroare!", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                  }
               }
            } catch {
               MessageBox.Show("A intervenit o eroare!", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
         }
      }

      /// <summary>
      /// Only shows a notice that sending will come later and that the file can be uploaded
      /// manually on SPV; nothing is sent.
      /// </summary>
      private void buttonSendeFactura_Click(object sender, EventArgs e) {
         MessageBox.Show("Această funcție va fi disponibilă într-o versiune ulterioară!\r\nPână atunci, o puteți încărca manual pe SPV!", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }

      /// <summary>
      /// Application.Exit ends the whole application, not just this form.
      /// </summary>
      private void buttonClose_Click(object sender, EventArgs e) {
         Application.Exit();
      }
   }
}
