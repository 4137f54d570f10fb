namespace Automator.Models;

/// <summary>
/// One watched folder and what becomes of its files. OutputMode is "output_folder" (XML into
/// OutputFolder) or "alongside" (XML beside the source file).
/// </summary>
public class TaskProfile
{
    public string   Id                 { get; set; } = "";
    public string   Name               { get; set; } = "";
    public TaskType Type               { get; set; }
    public string   WatchFolder        { get; set; } = "";
    public string   OutputFolder       { get; set; } = "";
    public string   OutputMode         { get; set; } = "output_folder";
    public bool     Enabled            { get; set; } = true;
    public string?  BankName           { get; set; }
    public int      MaxConcurrentFiles { get; set; } = 2;
}
