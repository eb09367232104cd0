using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SetupBootstrapper.Tests;

public class LocalizationTests
{
    private const string Labels = """
        {"success":true,"data":{"labellar":[
          {"label_key":"setup.install.tab.setup","varsayilan_metin":"Kurulum Yap","ceviriler":[{"dil_kodu":"en","metin":"Install"}]},
          {"label_key":"setup.install.field.torrodor_username","ceviriler":[{"dil_kodu":"en","metin":"Web User Name:"}]},
          {"label_key":"setup.common.cancel","ceviriler":[{"dil_kodu":"de","metin":"Abbrechen"},{"dil_kodu":"ja","metin":"Kyanseru"}]}]}}
        """;

    private static SetupLocalizationService Service => SetupLocalizationService.Current;

    private static void Choose(ComboBox languages, string code)
    {
        languages.SelectedItem = languages.Items.Cast<SetupLocalizationService.SetupLanguage>().Single(language => language.Code == code);
        typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(languages, new object[] { EventArgs.Empty });
    }

    [Fact]
    public void Choosing_a_language_applies_the_served_labels_with_turkish_fallback()
    {
        Service.SetLanguage("tr");
        using var server = new FakeWebServer(path => path == "/admin.php" ? (200, Labels) : (404, "{}"));
        using var driver = new FormDriver(host: server.Url);
        var languages = driver.Find<ComboBox>("Turkce (TR)");
        driver.Field("API Port:").Text = "5055";
        try
        {
            Choose(languages, "en");
            FormDriver.WaitUntil(() => driver.Tabs.TabPages[0].Text == "Install");

            Assert.Equal("Install", driver.Tabs.TabPages[0].Text);
            Assert.NotNull(driver.Field("Web User Name:"));
            Assert.Equal("Iptal", driver.Find<Button>("Iptal").Text);
            Assert.Equal("5055", driver.Field("API Port:").Text);
            Assert.Contains(server.Requests, request => request.StartsWith("GET /admin.php?endpoint=ui_label_bootstrap&areas=setup"));

            Choose(languages, "tr");
            FormDriver.WaitUntil(() => driver.Tabs.TabPages[0].Text == "Kurulum Yap");
            Assert.Equal("Kurulum Yap", driver.Tabs.TabPages[0].Text);
        }
        finally
        {
            Service.SetLanguage("tr");
        }
    }

    [Fact]
    public void Format_fills_every_placeholder_of_the_label_or_the_fallback()
    {
        var values = new Dictionary<string, string> { ["port"] = "3313", ["suggestedPort"] = "3314" };

        Assert.Equal(
            "MariaDB portu 3313 su anda kullanimda. Onerilen bos port 3314 alanina yazildi. Isterseniz bu degeri kullanip tekrar kurulum baslatabilirsiniz.",
            Service.Format("setup.validation.port_in_use.db.suggested", "unused", values));
        Assert.Equal("3313 -> 3314", Service.Format("setup.no_such_key", "{port} -> {suggestedPort}", values));
    }

    [Fact]
    public void An_unknown_language_code_resolves_to_turkish()
    {
        Service.SetLanguage("en");
        Service.SetLanguage("xx");

        Assert.Equal("tr", Service.SelectedLanguageCode);
    }

    [Fact]
    public async Task Refresh_fails_on_an_empty_host_and_on_an_http_error()
    {
        using var server = new FakeWebServer(_ => (500, Labels));

        Assert.False(await Service.RefreshAsync(" "));
        Assert.False(await Service.RefreshAsync(server.Url, force: true));
    }
}
