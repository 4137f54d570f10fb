/*
 * Pairs a bank code with the name shown for it.
 */
namespace Automator.Models;

public sealed record BankOption(string Code, string DisplayName);
