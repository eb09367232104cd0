using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace SetupBootstrapper.Tests;

public class InstallTests
{
    private static FormDriver ReadyFullInstall()
    {
        var driver = new FormDriver();
        driver.Field("MariaDB Port:").Text = FormDriver.FreePort().ToString();
        driver.Field("API Port:").Text = FormDriver.FreePort().ToString();
        driver.Field("Lokal API IP:").Text = "127.0.0.1";
        driver.Field("Web Kullanici Adi:").Text = "demo";
        driver.Field("Web Sifre:").Text = "secret1";
        return driver;
    }

    private static void AssertRefused(FormDriver driver, string expected, string? message)
    {
        Assert.Equal(expected, message);
        Assert.False(driver.Form.Confirmed);
    }

    [Fact]
    public void Full_install_confirms_every_choice_with_folders_on_the_chosen_drive()
    {
        using var driver = ReadyFullInstall();
        var apiPort = int.Parse(driver.Field("API Port:").Text);
        var dbPassword = driver.Field("MariaDB Root Parolasi:").Text;

        Assert.Null(driver.Click("Kurulumu Baslat", () => driver.Form.Confirmed));

        var form = driver.Form;
        Assert.Equal(SetupAction.Install, form.RequestedAction);
        Assert.Equal(SetupInstallMode.Full, form.SelectedInstallMode);
        Assert.Equal(apiPort, form.SelectedApiPort);
        Assert.Equal(dbPassword, form.SelectedDbPassword);
        using (var other = new FormDriver())
        {
            Assert.NotEqual(dbPassword, other.Field("MariaDB Root Parolasi:").Text);
        }
        Assert.Equal(("demo", "secret1"), (form.SelectedSelfQrUsername, form.SelectedSelfQrPassword));
        Assert.Equal("/", form.SelectedInstallDriveRoot);
        Assert.Equal("/SelmeTraServer", form.SelectedBackendInstallDir);
        Assert.Equal("/AdisyonClient", form.SelectedFrontendInstallDir);
        Assert.Equal("/Alpemix", form.SelectedAlpemixInstallDir);
        Assert.Equal("/SelmeTraEmbeddedDb/data", form.SelectedMariaDbDataDir);
    }

    [Fact]
    public void Client_only_install_asks_for_the_main_server()
    {
        using var driver = new FormDriver();
        driver.Find<ComboBox>("Tam kurulum (servis + MariaDB + client)").SelectedIndex = 1;
        Assert.False(driver.Field("MariaDB Port:").Visible);
        Assert.False(driver.Tabs.TabPages[1].Enabled);
        driver.Field("Ana Sunucu IP/Host:").Text = "127.0.0.1";
        driver.Field("Ana Sunucu API Port:").Text = "5000";

        Assert.Null(driver.Click("Client Kurulumunu Baslat", () => driver.Form.Confirmed));

        Assert.Equal(SetupInstallMode.ClientOnly, driver.Form.SelectedInstallMode);
        Assert.Equal("127.0.0.1", driver.Form.SelectedClientServerHost);
        Assert.Equal(5000, driver.Form.SelectedClientServerApiPort);
        Assert.Equal(string.Empty, driver.Form.SelectedSelfQrHost);
    }

    [Fact]
    public void Manage_window_requests_update_or_uninstall_and_cancel_confirms_nothing()
    {
        using (var service = new FormDriver(isInstalled: true))
        {
            Assert.Equal("Adisyon Service Yonetimi", service.Form.Text);
            service.Click("Guncelle", () => service.Form.Confirmed);
            Assert.Equal(SetupAction.Update, service.Form.RequestedAction);
        }

        using (var client = new FormDriver(isInstalled: true, isClientOnlyInstalled: true))
        {
            Assert.Equal("Adisyon Client Yonetimi", client.Form.Text);
            client.Click("Kaldir", () => client.Form.Confirmed);
            Assert.Equal(SetupAction.Uninstall, client.Form.RequestedAction);
        }

        using var cancelled = new FormDriver(isInstalled: true);
        cancelled.Click("Iptal", () => true);
        Assert.False(cancelled.Form.Confirmed);
        Assert.Equal(DialogResult.Cancel, cancelled.Form.DialogResult);
    }

    [Theory]
    [InlineData("MariaDB Port:", "80", "Hata", "Gecerli bir MariaDB port numarasi girin (1024-65535).")]
    [InlineData("API Port:", "70000", "Hata", "Gecerli bir API port numarasi girin (1024-65535).")]
    [InlineData("Lokal API IP:", "bad host!", "Hata", "Telefonlarin erisecegi gecerli bir lokal IP veya host girin.")]
    [InlineData("MariaDB Root Parolasi:", "", "Hata", "MariaDB root parolasi bos birakilamaz.")]
    [InlineData("TorroDor Host:", " ", "Hata", "Webten veri cekebilmek icin TorroDor host alani zorunludur.")]
    [InlineData("Web Sifre:", "", "Eksik Bilgi", "Lutfen kayit olun ya da kullanici adi ve sifrenizi girin.")]
    public void Install_refuses_an_invalid_field(string label, string value, string caption, string expected)
    {
        using var driver = ReadyFullInstall();
        driver.Field(label).Text = value;

        AssertRefused(driver, expected, driver.Click("Kurulumu Baslat"));
        Assert.Equal(caption, driver.Caption);
    }

    [Fact]
    public void Api_port_8080_is_reserved_and_a_free_port_is_suggested()
    {
        using var driver = ReadyFullInstall();
        var apiPort = driver.Field("API Port:");
        apiPort.Text = "8080";

        var message = driver.Click("Kurulumu Baslat");

        Assert.True(int.Parse(apiPort.Text) > 8080);
        AssertRefused(driver, $"8080 portu host edilen web client icin ayrilmistir. API portu icin onerilen bos deger {apiPort.Text} olarak yazildi. Isterseniz degistirip tekrar deneyin.", message);
    }

    [Fact]
    public void Api_port_equal_to_db_port_is_refused_and_another_is_suggested()
    {
        using var driver = ReadyFullInstall();
        var dbPort = driver.Field("MariaDB Port:").Text;
        var apiPort = driver.Field("API Port:");
        apiPort.Text = dbPort;

        var message = driver.Click("Kurulumu Baslat");

        Assert.NotEqual(dbPort, apiPort.Text);
        AssertRefused(driver, $"MariaDB ve API ayni portu kullanamaz. API portu icin onerilen bos deger {apiPort.Text} olarak yazildi. Isterseniz degistirip tekrar deneyin.", message);
    }

    [Fact]
    public void Db_port_in_use_is_refused_and_a_free_port_is_suggested()
    {
        var held = new TcpListener(IPAddress.Loopback, FormDriver.FreePort());
        held.Start();
        try
        {
            using var driver = ReadyFullInstall();
            var port = ((IPEndPoint)held.LocalEndpoint).Port;
            var dbPort = driver.Field("MariaDB Port:");
            dbPort.Text = port.ToString();

            var message = driver.Click("Kurulumu Baslat");

            Assert.True(int.Parse(dbPort.Text) > port);
            AssertRefused(driver, $"MariaDB portu {port} su anda kullanimda. Onerilen bos port {dbPort.Text} alanina yazildi. Isterseniz bu degeri kullanip tekrar kurulum baslatabilirsiniz.", message);
        }
        finally
        {
            held.Stop();
        }
    }

    [Fact]
    public void Client_only_install_refuses_an_invalid_server_host()
    {
        using var driver = new FormDriver();
        driver.Find<ComboBox>("Tam kurulum (servis + MariaDB + client)").SelectedIndex = 1;
        driver.Field("Ana Sunucu IP/Host:").Text = "not a host";

        AssertRefused(driver, "Baglanilacak ana sunucu icin gecerli bir IP veya host girin.", driver.Click("Client Kurulumunu Baslat"));
    }
}
