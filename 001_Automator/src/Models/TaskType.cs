namespace Automator.Models;

/// <summary>
/// What a task does with the files in its watch folder.
/// </summary>
public enum TaskType
{
    InvoiceExtraction,
    BankStatementExtraction,
    FiscalReceiptExtraction
}
