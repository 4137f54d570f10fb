namespace Automator.Models;

/// <summary>
/// One converted file for the main window's log; Type is "invoice", "fiscal" or "bank".
/// </summary>
public record ConversionEntry(string FileName, string TaskName, string Pages, string Type, DateTime Time);
