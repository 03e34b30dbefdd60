using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Text
{
    /// <summary>
    /// Builds a presenter for the text with the given fonts.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface ITextPresenterFactory
    {
        TextPresenter CreatePresenter(string text, FontProvider fontProvider);
    }
}
