/*
 * Shows the conversion log and the current status, and opens the settings dialog. The list starts
 * as a copy of the log's entries and then follows the log's EntryAdded event. The status,
 * processing-list and log updates come from the file workers, so each one is run on the window's
 * thread through Dispatcher.Invoke. Settings accepted in the dialog go to the save callback first
 * and then become the settings the next dialog opens with.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Automator.Models;
using Automator.Services;

namespace Automator.Windows
{
    public partial class MainWindow : Window
    {
        private AppSettings _settings;
        private readonly Func<string, Task<bool>> _onTestConnection;
        private readonly Action<AppSettings> _onSave;
        private readonly ObservableCollection<ConversionEntry> _conversions;

        public MainWindow(AppSettings settings, ConversionLogService convLog,
                          Func<string, Task<bool>> onTestConnection, Action<AppSettings> onSave)
        {
            InitializeComponent();
            _settings = settings;
            _onTestConnection = onTestConnection;
            _onSave = onSave;

            // The log's snapshot is already newest first, which matches the Insert(0, ...) in
            // OnEntryAdded.
            _conversions = new ObservableCollection<ConversionEntry>(convLog.Entries);
            ConversionList.ItemsSource = _conversions;
            // Unsubscribed on close, so a closed window is not kept alive by the log.
            convLog.EntryAdded += OnEntryAdded;
            Closed += (_, _) => convLog.EntryAdded -= OnEntryAdded;
        }

        // ── Pushed from the file workers, so marshalled to this window's thread ──
        public void PushStatus(string text, string colorName) => Dispatcher.Invoke(() =>
        {
            StatusText.Text = text;
            // colorName is any string BrushConverter accepts, such as a color name or a "#RRGGBB"
            // value.
            StatusDot.Fill = (Brush)new BrushConverter().ConvertFromString(colorName)!;
        });

        /// <summary>Takes the names of the files being processed as a JSON array.</summary>
        public void PushProcessingList(string json) => Dispatcher.Invoke(() =>
            ProcessingList.ItemsSource = JsonSerializer.Deserialize<string[]>(json));

        /// <summary>
        /// Invoke blocks the worker until the UI thread has inserted the entry at the top, keeping
        /// the list newest first.
        /// </summary>
        private void OnEntryAdded(ConversionEntry entry) => Dispatcher.Invoke(() => _conversions.Insert(0, entry));

        // ── Settings ──────────────────────────────────────────────────────
        private void OnSettingsClick(object sender, RoutedEventArgs e)
        {
            var dialog = new SettingsWindow(_settings, _onTestConnection) { Owner = this };
            if (dialog.ShowDialog() == true && dialog.Result != null)
            {
                // The callback gets the new settings before this window keeps them, so the next
                // dialog opens with what was saved.
                _onSave(dialog.Result);
                _settings = dialog.Result;
            }
        }
    }
}
