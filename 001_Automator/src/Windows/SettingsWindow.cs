/*
 * Runs a settings dialog that edits a list of extraction tasks (bank statements, invoices, fiscal
 * receipts) and an API token. Each task is copied into _taskEdits and edited there, so the
 * caller's AppSettings stays untouched until Save. The left navigation list holds one API entry
 * plus one entry per task, and choosing an entry shows either the token panel or the task panel.
 * Every text or mode change is written straight back to the selected task's copy. Save builds a
 * new AppSettings from those copies and hands it back through Result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Automator.Models;
using Automator.Services;

namespace Automator.Windows
{
    public partial class SettingsWindow : Window
    {
        private readonly AppSettings _settings;
        /// <summary>
        /// Supplied by the caller; receives the token to check and reports success, so this window
        /// does no network work itself.
        /// </summary>
        private readonly Func<string, Task<bool>> _testConnection;
        /// <summary>
        /// Id of the task shown in the task panel, or null while the API panel is shown;
        /// SaveCurrentTaskEdits and the remove button act on this id.
        /// </summary>
        private string? _currentTaskId;
        /// <summary>
        /// Set while BindTaskPanel fills the controls, because setting their Text raises
        /// TextChanged and would otherwise save half-bound values.
        /// </summary>
        private bool _isBinding;
        public AppSettings? Result { get; private set; }

        // Working copies of task edits
        private readonly Dictionary<string, TaskProfile> _taskEdits = new();

        public SettingsWindow(AppSettings settings, Func<string, Task<bool>> testConnection)
        {
            InitializeComponent();
            _settings = settings;
            _testConnection = testConnection;
            // Defaults to the original settings, so Result is unchanged when the dialog is
            // cancelled.
            Result = settings;

            // Clone tasks for editing
            foreach (var t in settings.Tasks)
            {
                // Copies only the listed fields; the dialog edits these copies and never mutates
                // the caller's TaskProfile objects.
                _taskEdits[t.Id] = new TaskProfile
                {
                    Id = t.Id, Name = t.Name, Type = t.Type,
                    WatchFolder = t.WatchFolder, OutputFolder = t.OutputFolder,
                    OutputMode = t.OutputMode, Enabled = t.Enabled,
                    BankName = t.BankName, MaxConcurrentFiles = t.MaxConcurrentFiles
                };
            }

            BuildNavList();

            // A row of 20 '•' characters only marks that a token exists; the test and save
            // handlers treat an all-'•' value as "keep the stored token".
            if (CredentialManager.HasToken())
                TokenBox.Password = new string('•', 20);
        }

        /// <summary>
        /// Rebuilds every nav entry and reselects by task id, preferring selectTaskId, then the
        /// current task; if neither is found, for example after a removal, index 0 (the API entry)
        /// is chosen.
        /// </summary>
        private void BuildNavList(string? selectTaskId = null)
        {
            var prevSelected = selectTaskId ?? _currentTaskId;
            // Detached while the items are cleared and re-added, so these changes don't call
            // ShowPanel repeatedly.
            NavList.SelectionChanged -= OnNavSelectionChanged;
            NavList.Items.Clear();

            NavList.Items.Add(new NavItem("API & Token", NavItemKind.Api, null));

            foreach (var t in _taskEdits.Values)
                NavList.Items.Add(new NavItem(GetTaskDisplayName(t), NavItemKind.Task, t.Id));

            NavList.SelectionChanged += OnNavSelectionChanged;

            var index = 0;
            if (prevSelected != null)
                for (int i = 0; i < NavList.Items.Count; i++)
                    if (NavList.Items[i] is NavItem n && n.TaskId == prevSelected) { index = i; break; }

            NavList.SelectedIndex = index;
            // Also shows the panel directly, so the visible panel and _currentTaskId match the
            // chosen entry.
            if (NavList.SelectedItem is NavItem item) ShowPanel(item);
        }

        /// <summary>
        /// Labels bank tasks by bank name rather than task name; a bank task with a null or blank
        /// BankName shows "🏦  Izvodi — Nova banka".
        /// </summary>
        private static string GetTaskDisplayName(TaskProfile task) => task.Type switch
        {
            TaskType.InvoiceExtraction => $"📄  {task.Name}",
            TaskType.FiscalReceiptExtraction => $"🧾  {task.Name}",
            _ => $"🏦  Izvodi — {(string.IsNullOrWhiteSpace(task.BankName) ? "Nova banka" : task.BankName)}"
        };

        private void OnNavSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (NavList.SelectedItem is not NavItem item) return;
            ShowPanel(item);
        }

        private void ShowPanel(NavItem item)
        {
            ApiPanel.Visibility = item.Kind == NavItemKind.Api ? Visibility.Visible : Visibility.Collapsed;
            TaskPanel.Visibility = item.Kind == NavItemKind.Task ? Visibility.Visible : Visibility.Collapsed;

            if (item.Kind == NavItemKind.Task && item.TaskId != null)
            {
                _currentTaskId = item.TaskId;
                // Switching tasks rebinds every field from that task's working copy, so edits from
                // the previous task are not carried over.
                BindTaskPanel(_taskEdits[item.TaskId]);
            }
            else
            {
                _currentTaskId = null;
            }
        }

        // ── Add buttons ───────────────────────────────────────────────────
        private void OnAddBankClick(object sender, RoutedEventArgs e)
        {
            // The prefix plus a GUID keeps ids unique, so adding several tasks of one type never
            // overwrites a dictionary entry.
            var id = $"bankstatements_{Guid.NewGuid():N}";
            _taskEdits[id] = new TaskProfile
            {
                Id = id, Name = "Izvodi",
                Type = TaskType.BankStatementExtraction,
                BankName = "", Enabled = true
            };
            // Passing the new id makes the rebuilt list select the new task and open it for
            // editing.
            BuildNavList(id);
        }

        private void OnAddInvoiceClick(object sender, RoutedEventArgs e)
        {
            var id = $"invoice_{Guid.NewGuid():N}";
            _taskEdits[id] = new TaskProfile
            {
                Id = id, Name = "Fakture",
                Type = TaskType.InvoiceExtraction, Enabled = true
            };
            BuildNavList(id);
        }

        private void OnAddFiscalClick(object sender, RoutedEventArgs e)
        {
            var id = $"fiscal_{Guid.NewGuid():N}";
            _taskEdits[id] = new TaskProfile
            {
                Id = id, Name = "Fiskalni računi",
                Type = TaskType.FiscalReceiptExtraction, Enabled = true
            };
            BuildNavList(id);
        }

        // ── Remove ────────────────────────────────────────────────────────
        private void OnRemoveBankClick(object sender, RoutedEventArgs e)
        {
            if (_currentTaskId == null) return;
            // Removes whichever task is selected, of any type; the task disappears from the result
            // only when the user saves.
            _taskEdits.Remove(_currentTaskId);
            _currentTaskId = null;
            BuildNavList();
        }

        // ── Update nav label live as user types ───────────────────────────
        private void UpdateCurrentNavLabel()
        {
            if (_currentTaskId == null) return;
            var task = _taskEdits[_currentTaskId];
            var displayName = GetTaskDisplayName(task);

            NavList.SelectionChanged -= OnNavSelectionChanged;
            for (int i = 0; i < NavList.Items.Count; i++)
            {
                if (NavList.Items[i] is NavItem n && n.TaskId == _currentTaskId)
                {
                    // A record is immutable, so a copy with the new label replaces the item;
                    // replacing it drops the selection, and the next line restores it.
                    NavList.Items[i] = n with { Label = displayName };
                    NavList.SelectedIndex = i;
                    break;
                }
            }
            NavList.SelectionChanged += OnNavSelectionChanged;
        }

        // ── Bind task panel ───────────────────────────────────────────────
        private void BindTaskPanel(TaskProfile task)
        {
            _isBinding = true;
            try
            {
                TaskTypeLabel.Text = task.Type switch
                {
                    TaskType.InvoiceExtraction => "📄  Fakture — PDF → XML faktura",
                    TaskType.FiscalReceiptExtraction => "🧾  Fiskalni računi — slika → XML faktura",
                    _ => "🏦  Izvodi — PDF → XML izvod"
                };

                WatchFolderBox.Text = task.WatchFolder;
                OutputFolderBox.Text = task.OutputFolder;
                // Only "alongside" maps to index 1; any other stored value shows index 0 and is
                // written back as "output_folder" on the next edit.
                OutputModeBox.SelectedIndex = task.OutputMode == "alongside" ? 1 : 0;

                bool isBank = task.Type == TaskType.BankStatementExtraction;
                BankNameLabel.Visibility = isBank ? Visibility.Visible : Visibility.Collapsed;
                BankNameBox.Visibility = isBank ? Visibility.Visible : Visibility.Collapsed;
                BankNameBox.Text = task.BankName ?? "";
                // The remove button is shown for every task type, not only bank tasks.
                RemoveBankBtn.Visibility = Visibility.Visible;
            }
            finally
            {
                _isBinding = false;
            }
        }

        // ── Save current task edits ───────────────────────────────────────
        private void SaveCurrentTaskEdits()
        {
            // Without this guard, binding task B would raise TextChanged on WatchFolderBox while
            // OutputFolderBox still showed task A's folder, and that folder would be saved into B.
            if (_isBinding) return;
            if (_currentTaskId == null || !_taskEdits.TryGetValue(_currentTaskId, out var task)) return;
            task.WatchFolder = WatchFolderBox.Text.Trim();
            task.OutputFolder = OutputFolderBox.Text.Trim();
            task.OutputMode = OutputModeBox.SelectedIndex == 1 ? "alongside" : "output_folder";
            if (task.Type == TaskType.BankStatementExtraction)
                task.BankName = string.IsNullOrWhiteSpace(BankNameBox.Text) ? null : BankNameBox.Text.Trim();
        }

        // ── TextChanged / SelectionChanged handlers ───────────────────────
        private void OnTaskTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isBinding) return;
            SaveCurrentTaskEdits();
            // Only the bank name affects the nav label, so other fields skip the relabel.
            if (sender == BankNameBox)
                UpdateCurrentNavLabel();
        }

        private void OnOutputModeChanged(object sender, SelectionChangedEventArgs e) => SaveCurrentTaskEdits();

        private void OnBrowseWatchFolder(object sender, RoutedEventArgs e) => BrowseFolder(WatchFolderBox);
        private void OnBrowseOutputFolder(object sender, RoutedEventArgs e) => BrowseFolder(OutputFolderBox);

        private static void BrowseFolder(TextBox target)
        {
            var dialog = new OpenFolderDialog
            {
                InitialDirectory = target.Text,
                Title = "Odaberite folder"
            };
            // Writing Text raises TextChanged, so a chosen folder is saved into the task like
            // typed input.
            if (dialog.ShowDialog() == true) target.Text = dialog.FolderName;
        }

        // ── Token ─────────────────────────────────────────────────────────
        private void OnClearTokenClick(object sender, RoutedEventArgs e)
        {
            TokenBox.Password = "";
            CredentialManager.DeleteToken();
        }

        private async void OnTestConnectionClick(object sender, RoutedEventArgs e)
        {
            var raw = TokenBox.Password.Trim();
            // An empty field or one holding only the '•' placeholder means the stored token is
            // tested instead of the field's text.
            var token = string.IsNullOrEmpty(raw) || raw.All(c => c == '•')
                ? CredentialManager.LoadToken() : raw;

            if (string.IsNullOrEmpty(token))
            {
                TestResultLabel.Foreground = System.Windows.Media.Brushes.OrangeRed;
                TestResultLabel.Text = "Unesite API token.";
                return;
            }

            // The button stays disabled during the awaited check, so a second click can't start an
            // overlapping test.
            TestBtn.IsEnabled = false;
            TestResultLabel.Foreground = System.Windows.Media.Brushes.Gray;
            TestResultLabel.Text = "Provjeravam...";

            var ok = await _testConnection(token);
            TestResultLabel.Foreground = ok ? System.Windows.Media.Brushes.Green : System.Windows.Media.Brushes.Red;
            TestResultLabel.Text = ok ? "✓ Konekcija uspješna" : "✗ Konekcija neuspješna — provjerite token";
            TestBtn.IsEnabled = true;
        }

        // ── Save ──────────────────────────────────────────────────────────
        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            // Flushes the visible panel first, so the edits on screen are included in the saved
            // tasks.
            SaveCurrentTaskEdits();

            var rawToken = TokenBox.Password.Trim();
            // The token is stored only when a real value was typed; an empty field or the
            // untouched placeholder keeps the stored token.
            if (!string.IsNullOrEmpty(rawToken) && !rawToken.All(c => c == '•'))
                CredentialManager.SaveToken(rawToken);

            var newSettings = new AppSettings
            {
                ApiBaseUrl = _settings.ApiBaseUrl,
                Tasks = _taskEdits.Values.ToList()
            };
            newSettings.Save();
            Result = newSettings;
            // Setting DialogResult closes the dialog and reports true; Result is assigned first so
            // the caller can read the new settings.
            DialogResult = true;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e) => DialogResult = false;

        private enum NavItemKind { Api, Task }
        /// <summary>
        /// TaskId is null for the API entry and is the key used to find a task in _taskEdits.
        /// </summary>
        private record NavItem(string Label, NavItemKind Kind, string? TaskId);
    }
}
