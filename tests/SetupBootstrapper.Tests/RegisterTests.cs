using System.Windows.Forms;
using Xunit;

namespace SetupBootstrapper.Tests;

public class RegisterTests
{
    private const string Registered = """{"success":true,"data":{"message":"ok","kullanici_adi":"cay.admin","parola":"secret12"}}""";

    private static FormDriver ReadyRegistration(FakeWebServer server)
    {
        var driver = new FormDriver(host: server.Url);
        driver.Tabs.SelectedIndex = 1;
        var tab = driver.Tabs.SelectedTab;
        driver.Field("Restoran Adi:", tab).Text = "Çay Ocağı Şube 1";
        driver.Field("E-posta:", tab).Text = "cay@example.com";
        driver.Field("Kullanici Adi:", tab).Text = "cay.admin";
        driver.Field("Sifre:", tab).Text = "secret12";
        driver.Field("Sifre Tekrar:", tab).Text = "secret12";
        return driver;
    }

    private static FakeWebServer Server(int status, string json) =>
        new(path => path == "/api.php" ? (status, json) : (404, "{}"));

    [Fact]
    public void Registering_fills_the_install_tab_with_the_new_account()
    {
        using var server = Server(200, Registered);
        using var driver = ReadyRegistration(server);

        Assert.Equal("cay-ocagi-sube-1", driver.Field("Alan Adi:", driver.Tabs.SelectedTab).Text);
        driver.Click("Kayit Ol");

        Assert.Equal("Kayit Tamamlandi", driver.Caption);
        var post = Assert.Single(server.Posts);
        Assert.StartsWith("POST /api.php?endpoint=setup_kayit_olustur ", post);
        Assert.Contains("\"Alan_Adi\":\"cay-ocagi-sube-1\"", post);
        Assert.Equal(0, driver.Tabs.SelectedIndex);
        Assert.Equal("cay.admin", driver.Field("Web Kullanici Adi:").Text);
        Assert.Equal("secret12", driver.Field("Web Sifre:").Text);
        Assert.Equal((server.Url, "cay.admin"), (driver.Form.SelectedSelfQrHost, driver.Form.SelectedSelfQrUsername));
    }

    [Theory]
    [InlineData(409, """{"success":false,"error":"Kullanici adi zaten kullaniliyor"}""", "Kullanici adi zaten kullaniliyor")]
    [InlineData(400, """{"success":false,"data":{"message":"Alan adi gecersiz"}}""", "Alan adi gecersiz")]
    [InlineData(500, "{}", "Kayit islemi basarisiz oldu. HTTP 500")]
    public void A_refused_registration_shows_the_server_reason(int status, string json, string expected)
    {
        using var server = Server(status, json);
        using var driver = ReadyRegistration(server);

        Assert.Equal(expected, driver.Click("Kayit Ol"));
        Assert.Equal(string.Empty, driver.Field("Web Kullanici Adi:").Text);
    }

    [Theory]
    [InlineData("TorroDor Host:", "", "Kayit icin gecerli bir TorroDor host girin. Ornek: https://test.orderdesk.example")]
    [InlineData("E-posta:", "", "Kayit olmak icin tum alanlari doldurun.")]
    [InlineData("Alan Adi:", "cay_ocagi", "Alan adi sadece kucuk harf, rakam ve tire icerebilir.")]
    [InlineData("E-posta:", "not-an-email", "Gecerli bir e-posta adresi girin.")]
    [InlineData("Kullanici Adi:", "cay admin", "Kullanici adi sadece harf, rakam, nokta ve @ karakterlerini icerebilir.")]
    [InlineData("Sifre:", "abc", "Sifre en az 6 karakter olmalidir.")]
    [InlineData("Sifre Tekrar:", "secret13", "Sifreler birbiriyle uyusmuyor.")]
    public void An_invalid_registration_is_not_sent(string label, string value, string expected)
    {
        using var server = Server(200, Registered);
        using var driver = ReadyRegistration(server);
        driver.Field(label, driver.Tabs.SelectedTab).Text = value;

        Assert.Equal(expected, driver.Click("Kayit Ol"));
        Assert.Empty(server.Posts);
    }

    [Fact]
    public void Domain_follows_the_restaurant_name_until_the_user_edits_it()
    {
        using var server = Server(200, Registered);
        using var driver = ReadyRegistration(server);
        var tab = driver.Tabs.SelectedTab;

        driver.Field("Restoran Adi:", tab).Text = "İnci Büfe";
        Assert.Equal("inci-bufe", driver.Field("Alan Adi:", tab).Text);

        driver.Field("Alan Adi:", tab).Text = "kendi-adim";
        driver.Field("Restoran Adi:", tab).Text = "Başka Ad";
        Assert.Equal("kendi-adim", driver.Field("Alan Adi:", tab).Text);
    }
}
