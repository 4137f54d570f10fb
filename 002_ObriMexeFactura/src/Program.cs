/*
 * Starts the invoice window, first loading an invoice from a JSON file named on the command line
 * when one is given.
 */
using System;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.IO;

namespace ObriMex.eFactura
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                string jsonFile = args[0];
                if (File.Exists(jsonFile))
                {

                    string jsonText = File.ReadAllText(jsonFile);
                    if (!string.IsNullOrEmpty(jsonText))
                    {
                        JavaScriptSerializer ser = new JavaScriptSerializer();

                        try
                        {
                            // On a parse error the message is shown, CurrentInvoice is not set
                            // here, and startup continues.
                            MainForm.CurrentInvoice = ser.Deserialize<Factura>(jsonText);
                        }
                        catch (Exception ee)
                        { MessageBox.Show(ee.Message); }

                        // Set even when parsing failed, since it comes after the catch.
                        MainForm.JsonFile = Path.GetFullPath(jsonFile);
                    }
                }
            }




            Application.EnableVisualStyles();
            // Must run before any window is created, so it stays ahead of new MainForm().
            Application.SetCompatibleTextRenderingDefault(false);

            Application.Run(new MainForm());
        }
    }
}
