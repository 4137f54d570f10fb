/*
 * Runs the real program entry point in-process, one run at a time, and records what its main
 * window showed and which dialogs appeared. Start resets the static MainForm state, arms two
 * timers and then calls the non-public Program.Main, which blocks until the window closes, so the
 * timers do all the work from inside its message loop. CopyExample gives each test its own copy of
 * factura.json in a fresh folder, so files written beside it stay apart between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ObriMex.eFactura;
using Xunit;

namespace ObriMexeFactura.Tests {
   /// <summary>
   /// Runs the program as it starts (Program.Main with its arguments) under the display, acts on the
   /// window by its controls, closes every dialog it shows and ends it with "Închide".
   /// </summary>
   public class ProgramTests {
      /// <summary>
      /// Serializes runs, since each one uses the shared Application message loop and the static
      /// MainForm fields.
      /// </summary>
      private static readonly object Display = new object();

      private sealed class Run {
         public string Text;
         /// <summary>
         /// Titles of every dialog closed during the run, in the order they were closed.
         /// </summary>
         public List<string> Dialogs = new List<string>();
      }

      private static Run Start(string[] args, string button = null) {
         lock (Display) {
            // Cleared so an invoice or file from an earlier run cannot show up in this one.
            MainForm.CurrentInvoice = null;
            MainForm.JsonFile = null;
            var run = new Run();
            bool acted = false;
            // Mono does not tick a timer again while its own handler waits in a dialog, so one
            // timer closes the dialogs and the other acts on the window.
            var dialogs = new Timer { Interval = 100 };
            dialogs.Tick += (s, e) => {
               // ToList takes a snapshot first, because closing a form removes it from OpenForms
               // during the loop.
               foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => !(f is MainForm)).ToList()) {
                  run.Dialogs.Add(dialog.Text);
                  dialog.Close();
               }
            };
            var window = new Timer { Interval = 100 };
            window.Tick += (s, e) => {
               MainForm main = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
               // Skips ticks until Main has created and shown the window.
               if (main == null || !main.Visible) return;
               // The first visible tick reads the text and clicks the requested button; a later
               // tick, after that click's handler and any dialog it opened have returned, closes
               // the window.
               if (!acted) {
                  acted = true;
                  run.Text = main.Controls["textBoxInvoice"].Text;
                  if (button != null) ((Button)main.Controls[button]).PerformClick();
                  return;
               }
               // Both timers stop before the close, so neither ticks again once the window goes
               // away.
               window.Stop();
               dialogs.Stop();
               ((Button)main.Controls["buttonClose"]).PerformClick();
            };
            dialogs.Start();
            window.Start();
            // Looked up by reflection because Program and its Main are not public; Invoke returns
            // only when the message loop ends.
            typeof(MainForm).Assembly.GetType("ObriMex.eFactura.Program")
               .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic)
               .Invoke(null, new object[] { args });
            return run;
         }
      }

      private static string CopyExample(string edit = null) {
         // Relative to the working folder, as a user passes it.
         string dir = Path.Combine("runs", Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(dir);
         string json = File.ReadAllText("factura.json");
         string path = Path.Combine(dir, "factura.json");
         // With edit, each "NoVat":false in the example becomes the given text, such as
         // "NoVat":true for a seller without VAT.
         File.WriteAllText(path, edit == null ? json : json.Replace("\"NoVat\":false", edit));
         return path;
      }

      [Fact]
      public void OpensTheInvoiceAndCloses() {
         Run run = Start(new[] { CopyExample() });

         Assert.Contains("Seria: OBX, Nr: 0001", run.Text);
         Assert.Contains("Furnizor: ObriMex Demo SRL, CUI: RO12345674", run.Text);
         Assert.Contains("Cumpărător: Client Exemplu SRL, CUI: 18547290", run.Text);
         Assert.Contains("Total: " + 151.70m.ToString("n2"), run.Text);
         Assert.Empty(run.Dialogs);
      }

      [Fact]
      public void UnreadableJsonShowsItsErrorAndNoArgumentOpensEmpty() {
         string path = CopyExample();
         // Truncated JSON that cannot be parsed.
         File.WriteAllText(path, "{\"Furnizor\": [");
         Run bad = Start(new[] { path }, "buttonCreateeFactura");
         Run none = Start(new string[0], "buttonCreateeFactura");

         Assert.Single(bad.Dialogs);
         Assert.Equal("", bad.Text);
         Assert.Empty(none.Dialogs);
         Assert.Equal("", none.Text);
         // A failed load must not create the eFactura output folder.
         Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(path), "eFactura")));
      }

      [Fact]
      public void CreateWritesTheEFacturaBesideTheJson() {
         string path = CopyExample();
         Run run = Start(new[] { path }, "buttonCreateeFactura");

         Assert.Equal(new[] { "Info" }, run.Dialogs);
         // The output is named by series and number, so OBX and 0001 give OBX0001.xml in an
         // eFactura folder beside the JSON.
         string xml = File.ReadAllText(Path.Combine(Path.GetDirectoryName(path), "eFactura", "OBX0001.xml"));
         Assert.Contains("<cbc:CompanyID>RO12345674</cbc:CompanyID>", xml);
      }

      [Fact]
      public void CreateForASellerWithoutVatWritesTheNoVatLayout() {
         string path = CopyExample("\"NoVat\":true");
         Run run = Start(new[] { path }, "buttonCreateeFactura");

         Assert.Equal(new[] { "Info" }, run.Dialogs);
         string xml = File.ReadAllText(Path.Combine(Path.GetDirectoryName(path), "eFactura", "OBX0001.xml"));
         Assert.Contains("VATEX-EU-O", xml);
         Assert.DoesNotContain("PartyTaxScheme", xml);
      }

      [Fact]
      public void CreateThatFailsShowsTheError() {
         string path = CopyExample();
         // Sets Produs to null and keeps its old object under Unused, so the JSON still loads but
         // creating the eFactura fails.
         File.WriteAllText(path, File.ReadAllText(path).Replace("\"Produs\":{", "\"Produs\":null,\"Unused\":{"));
         Run run = Start(new[] { path }, "buttonCreateeFactura");

         Assert.Equal(new[] { "Eroare" }, run.Dialogs);
      }

      [Fact]
      public void SendTellsItComesLater() {
         Run run = Start(new[] { CopyExample() }, "buttonSendeFactura");

         Assert.Equal(new[] { "Info" }, run.Dialogs);
      }
   }
}
