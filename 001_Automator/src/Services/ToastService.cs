/*
 * Raises the static ShowBalloon event with a title, message and tray icon type for each processing
 * outcome, so subscribing UI code can show tray balloons. With no subscriber, every call does
 * nothing.
 */
using System.Windows.Forms;

namespace Automator.Services;

public static class ToastService
{
    public static event Action<string, string, ToolTipIcon>? ShowBalloon;

    /// <summary>
    /// The messages are Serbian user-facing text, and the icon type (Info, Error or Warning) marks
    /// the severity.
    /// </summary>
    public static void NotifySuccess(string pdfName, string xmlName) =>
        ShowBalloon?.Invoke("Faktura obrađena", $"✓ {pdfName} → {xmlName}", ToolTipIcon.Info);

    public static void NotifyApiError(string pdfName) =>
        ShowBalloon?.Invoke("Greška pri obradi", $"✗ {pdfName} — server nedostupan", ToolTipIcon.Error);

    public static void NotifyNeedsReview(string pdfName) =>
        ShowBalloon?.Invoke("Proveri rezultat", $"⚠ {pdfName} — nije siguran, sačuvano u folder 'provera'", ToolTipIcon.Warning);

    public static void NotifyInvalidToken() =>
        ShowBalloon?.Invoke("Token nije važeći", "✗ Otvorite Podešavanja i unesite ispravni token", ToolTipIcon.Error);

    public static void NotifyPageLimit() =>
        ShowBalloon?.Invoke("Limit stranica dostignut", "⚠ Dostigli ste limit stranica — obnovite pretplatu", ToolTipIcon.Warning);

    public static void NotifyNoSubscription() =>
        ShowBalloon?.Invoke("Nema aktivne pretplate", "⚠ Pretplata nije aktivna — kontaktirajte GalraLin IT", ToolTipIcon.Warning);
}
