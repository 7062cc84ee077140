/*
 * Tests localisation: Loc.Instance switching languages and notifying a BindingProxy,
 * LanguageService ignoring codes it has no table for, and HelpHtml building the help page with the
 * matching text direction. Loc.Instance is shared across the process, so the first test leaves it
 * set to "ar" in a finally block and checks that.
 */
using SolmeLia.Desktop;
using SolmeLia.Desktop.Services;
using Xunit;

namespace SolmeLia.Tests;

public class LocTests
{
    [Fact]
    public void Language_switch_changes_text_and_tells_bound_dialogs()
    {
        var loc = Loc.Instance;
        var proxy = new BindingProxy<Loc>(loc);   // the Add network dialogs' DataContext
        var notices = new List<string?>();
        // Records every property name the proxy raises; indexer bindings hear about new text
        // through the name "Item[]".
        proxy.PropertyChanged += (_, e) => notices.Add(e.PropertyName);
        try
        {
            loc.SelectedCode = "en";
            Assert.Equal("Connected", loc.T("state.connected"));
            Assert.Equal("Next", proxy["net.wiz.next"]);
            Assert.Contains("Item[]", notices);

            loc.SelectedCode = "tr";
            Assert.Equal("Bağlandı", loc.T("state.connected"));
            // Turkish has no svc.title: English fills in; a key no table has comes back as itself.
            Assert.Equal("SOLMELIA service", loc.T("svc.title"));
            Assert.Equal("no.such.key", loc.T("no.such.key"));
        }
        finally { loc.SelectedCode = "ar"; }
        Assert.Equal("متصل", loc.T("state.connected"));
    }

    [Fact]
    public void Unknown_language_code_is_ignored()
    {
        var svc = new LanguageService();
        // Neither the unknown "xx" nor the upper-case "FR" moves Current away from "fr".
        svc.Switch("fr");
        svc.Switch("xx");
        svc.Switch("FR");
        Assert.Equal("fr", svc.Current);
        Assert.Equal("Connecté", svc.T("state.connected"));
    }

    [Theory]
    [InlineData("ar", "rtl", "إعداد SOLMELIA وربط أجهزتك")]
    [InlineData("de", "ltr", "SOLMELIA einrichten und Geräte verbinden")]
    [InlineData("xx", "ltr", "Set up SOLMELIA & link your devices")]   // an unknown code gets the English guide
    public void Help_page_is_built_in_the_language_and_its_direction(string code, string dir, string title)
    {
        var html = HelpHtml.Build(code);
        // The html element carries the requested code as given, even an unknown one such as "xx",
        // next to the direction.
        Assert.Contains($"<html dir=\"{dir}\" lang=\"{code}\">", html);
        Assert.Contains(title, html);
    }
}
