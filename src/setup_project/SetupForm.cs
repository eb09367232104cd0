/*
 * Shows a setup dialog that either collects install settings or, when an install already exists,
 * offers update or uninstall, and records the choice in public properties. The constructor fixes
 * the install drive and its derived folders, then builds one of two layouts. Each layout wires a
 * language selector whose texts are re-applied whenever the shared localization service raises
 * Changed. On the install layout, a register tab posts a new account to the entered host and
 * copies the returned credentials into the setup tab. The install click validates ports, drive and
 * host in a fixed order and may write a suggested free port back into a box; only after every
 * check passes does it copy values into the Selected properties and close with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SetupBootstrapper;

/// <summary>
/// The public properties are the dialog's outcome. Each starts at a default, and the click handlers
/// overwrite them. The register tab also writes the SelfQr properties on success, so they can
/// change even when the dialog is later cancelled. Confirmed stays false unless an install, update
/// or uninstall click completes.
/// </summary>
internal sealed class SetupForm : Form
{
    /// <summary>
    /// Port kept for the hosted web client. In full mode the install click rejects it as the API
    /// port, and it is passed as a reserved port when a replacement API port is suggested.
    /// </summary>
    private const int HostedWebPort = 8080;
    /// <summary>
    /// Shared localization instance. L and LF read texts from it, and its Changed event drives
    /// every label refresh in both layouts.
    /// </summary>
    private readonly SetupLocalizationService _localization = SetupLocalizationService.Current;
    /// <summary>
    /// Static, so it is computed once, before the instance initializers below read it to build the
    /// default install folders.
    /// </summary>
    private static readonly string DefaultInstallDriveRoot = DetectDefaultInstallDriveRoot();
    /// <summary>
    /// Chooses the manage layout (update or uninstall) over the install layout in BuildUi.
    /// </summary>
    private readonly bool _isInstalled;
    /// <summary>
    /// Only switches window titles and the manage description between the client and service
    /// wording.
    /// </summary>
    private readonly bool _isClientOnlyInstalled;
    /// <summary>
    /// Set while RefreshLanguageCombo rebuilds the list, so the commit handler ignores any
    /// selection the code itself makes.
    /// </summary>
    private bool _languageComboUpdating;
    public int         SelectedPort       { get; private set; } = 3313;
    public int         SelectedApiPort    { get; private set; } = 5000;
    /// <summary>
    /// A new random password for each dialog instance; it is shown pre-filled in the password box
    /// and replaced by the box's text on install.
    /// </summary>
    public string      SelectedDbPassword { get; private set; } = GenerateDbPassword();
    /// <summary>
    /// Pre-filled local IPv4 address. It is an empty string when detection finds no IPv4 address or
    /// fails.
    /// </summary>
    public string      SelectedLocalApiHost { get; private set; } = DetectSuggestedLocalApiHost();
    public string      SelectedSelfQrHost { get; private set; } = "https://test.tablehost.example";
    public string      SelectedSelfQrUsername { get; private set; } = string.Empty;
    public string      SelectedSelfQrPassword { get; private set; } = string.Empty;
    public string      SelectedInstallDriveRoot { get; private set; } = DefaultInstallDriveRoot;
    public string      SelectedBackendInstallDir { get; private set; } = BuildBackendInstallDir(DefaultInstallDriveRoot);
    public string      SelectedFrontendInstallDir { get; private set; } = BuildFrontendInstallDir(DefaultInstallDriveRoot);
    public string      SelectedAlpemixInstallDir { get; private set; } = BuildAlpemixInstallDir(DefaultInstallDriveRoot);
    public string      SelectedMariaDbDataDir { get; private set; } = BuildMariaDbDataDir(DefaultInstallDriveRoot);
    /// <summary>
    /// Client-only target host and port. They stay empty or default in full mode and are written
    /// only by a client-only install click.
    /// </summary>
    public string      SelectedClientServerHost { get; private set; } = string.Empty;
    public int         SelectedClientServerApiPort { get; private set; } = 5000;
    /// <summary>
    /// Changed both by the mode layout and by the install click; index 1 of the mode combo maps to
    /// ClientOnly, and any other index maps to Full.
    /// </summary>
    public SetupInstallMode SelectedInstallMode { get; private set; } = SetupInstallMode.Full;
    public SetupAction RequestedAction { get; private set; } = SetupAction.Install;
    public bool        Confirmed          { get; private set; }

    /// <summary>
    /// ApplyInstallDrive runs before BuildUi so the default drive and every derived folder are
    /// normalized before the drive combo looks for its initial match.
    /// </summary>
    public SetupForm(bool isInstalled, bool isClientOnlyInstalled = false, string? initialLocalizationHost = null)
    {
        _isInstalled = isInstalled;
        _isClientOnlyInstalled = isClientOnlyInstalled;
        // A whitespace-only or null host keeps the default; otherwise the trimmed value is used
        // both for the sync host box and for the first localization refresh.
        if (!string.IsNullOrWhiteSpace(initialLocalizationHost))
        {
            SelectedSelfQrHost = initialLocalizationHost.Trim();
        }

        ApplyInstallDrive(SelectedInstallDriveRoot);
        BuildUi();
    }

    private string L(string key, string fallback)
    {
        return _localization.Text(key, fallback);
    }

    /// <summary>
    /// Turns the (Key, Value) pairs into a map for the service's placeholder formatting.
    /// ToDictionary throws ArgumentException if two pairs share a key.
    /// </summary>
    private string LF(string key, string fallback, params (string Key, string Value)[] values)
    {
        var map = values.ToDictionary(item => item.Key, item => item.Value);
        return _localization.Format(key, fallback, map);
    }

    /// <summary>
    /// Always passes CancellationToken.None, so a refresh started from an event handler cannot be
    /// cancelled from here.
    /// </summary>
    private async Task RefreshLocalizationAsync(string host, bool force = false)
    {
        await _localization.RefreshAsync(host, force, CancellationToken.None);
    }

    /// <summary>
    /// Builds a label and a language combo. The label gets its text only through
    /// applyLocalizedTexts. resolveHost is called at commit time, so it sees whatever host is typed
    /// at that moment rather than the host at build time.
    /// </summary>
    private (Label Label, ComboBox Combo) CreateLanguageSelector(
        Point labelLocation,
        Point comboLocation,
        int comboWidth,
        Func<string> resolveHost,
        Action applyLocalizedTexts)
    {
        var label = new Label
        {
            Location = labelLocation,
            AutoSize = true,
        };

        var cmbLanguage = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Location = comboLocation,
            Width = comboWidth,
        };

        // SelectionChangeCommitted is raised only for user selections, not for the SelectedIndex
        // set in RefreshLanguageCombo. The flag check covers any change made while the list is
        // being rebuilt.
        cmbLanguage.SelectionChangeCommitted += async (_, _) =>
        {
            if (_languageComboUpdating || cmbLanguage.SelectedItem is not SetupLocalizationService.SetupLanguage language)
            {
                return;
            }

            // The catalog for the resolved host is refreshed before the language is switched.
            // ConfigureAwait(true) resumes on the UI thread, which the Changed handlers need
            // because they touch controls.
            await RefreshLocalizationAsync(resolveHost()).ConfigureAwait(true);
            _localization.SetLanguage(language.Code);
        };

        // Every Changed event first rebuilds the combo so the displayed languages and selection
        // match the service, then re-applies all texts of the calling layout.
        EventHandler localizationChangedHandler = (_, _) =>
        {
            RefreshLanguageCombo();
            applyLocalizedTexts();
        };
        _localization.Changed += localizationChangedHandler;
        // Unsubscribes when the form is disposed; otherwise the shared service would keep calling
        // into the controls of a disposed form.
        Disposed += (_, _) => _localization.Changed -= localizationChangedHandler;

        // Fills the combo once now; later fills happen only through the Changed handler.
        RefreshLanguageCombo();

        // Rebuilds the items from the service list and reselects the current code with a
        // case-insensitive match, so a code stored as "EN" still selects an entry coded "en". When
        // no entry matches, the first entry is selected.
        void RefreshLanguageCombo()
        {
            _languageComboUpdating = true;
            var selectedCode = _localization.SelectedLanguageCode;
            // BeginUpdate and EndUpdate keep the combo from redrawing for each cleared and added
            // item.
            cmbLanguage.BeginUpdate();
            cmbLanguage.Items.Clear();
            foreach (var language in _localization.Languages)
            {
                cmbLanguage.Items.Add(language);
            }

            var selectedIndex = _localization.Languages
                .ToList()
                .FindIndex(language => string.Equals(language.Code, selectedCode, StringComparison.OrdinalIgnoreCase));
            cmbLanguage.SelectedIndex = selectedIndex >= 0 ? selectedIndex : 0;
            cmbLanguage.EndUpdate();
            _languageComboUpdating = false;
        }

        return (label, cmbLanguage);
    }

    private void BuildUi()
    {
        // Initial title. The install layout's mode handler and the manage layout's
        // ApplyLocalizedTexts overwrite it later.
        Text = _isClientOnlyInstalled
            ? L("setup.window.title.client", "Adisyon Client Kurulumu")
            : L("setup.window.title.service", "Adisyon Service Kurulumu");
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox     = false;
        MinimizeBox     = false;
        StartPosition   = FormStartPosition.CenterScreen;
        Font            = new Font("Segoe UI", 9f);
        BackColor       = Color.White;

        if (_isInstalled)
            BuildUninstallUi();
        else
            BuildInstallUi();
    }

    /// <summary>
    /// Creates the controls of both tabs, then wires the handlers, then calls ApplyLocalizedTexts
    /// once so every label and the mode layout get text. Controls are added to their containers
    /// last.
    /// </summary>
    private void BuildInstallUi()
    {
        ClientSize = new Size(458, 590);

        // ===== Tab =====
        var tabs = new TabControl
        {
            Location = new Point(16, 48),
            Size = new Size(426, 424),
        };

        var setupTab = new TabPage
        {
            Text = L("setup.install.tab.setup", "Kurulum Yap"),
            BackColor = Color.White,
            Padding = new Padding(0),
        };
        var registerTab = new TabPage
        {
            Text = L("setup.install.tab.register", "Kayit Ol"),
            BackColor = Color.White,
            Padding = new Padding(0),
        };

        tabs.TabPages.Add(setupTab);
        tabs.TabPages.Add(registerTab);

        // ===== Kurulum Tipi =====
        Label lblInstallMode = new() { Location = new Point(18, 20), AutoSize = true };
        // Item order matters: index 0 is full install and index 1 is client-only, and both the
        // mode handler and the install click decode the index that way.
        ComboBox cmbInstallMode = new()
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Location = new Point(162, 16),
            Width = 240,
        };
        cmbInstallMode.Items.Add(L("setup.install.mode.full", "Tam kurulum (servis + MariaDB + client)"));
        cmbInstallMode.Items.Add(L("setup.install.mode.client_only", "Sadece client kurulumu"));
        cmbInstallMode.SelectedIndex = 0;

        Label lblInstallDrive = new() { Location = new Point(250, 84), AutoSize = true };
        ComboBox cmbInstallDrive = new()
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Location = new Point(330, 81),
            Width = 72,
        };
        // Fixed, ready drives sorted by root; the list has at least one entry because of the
        // system-drive fallback.
        var eligibleDriveRoots = GetEligibleInstallDriveRoots();
        foreach (var driveRoot in eligibleDriveRoots)
        {
            cmbInstallDrive.Items.Add(driveRoot);
        }
        // Finds the entry equal to the current drive root, ignoring case. If none matches, index 0
        // stays; for example, a default of C:\ that is absent from the list selects the first
        // listed drive.
        var selectedDriveIndex = 0;
        for (var i = 0; i < eligibleDriveRoots.Count; i++)
        {
            if (string.Equals(eligibleDriveRoots[i], SelectedInstallDriveRoot, StringComparison.OrdinalIgnoreCase))
            {
                selectedDriveIndex = i;
                break;
            }
        }
        cmbInstallDrive.SelectedIndex = selectedDriveIndex;
        // Re-applies the drive so the folders follow the drive actually shown, which differs from
        // the default when no match was found.
        if (cmbInstallDrive.SelectedItem is string selectedDrive)
        {
            ApplyInstallDrive(selectedDrive);
        }
        // Every later drive pick rebuilds all four install folders immediately, not only at
        // install time.
        cmbInstallDrive.SelectedIndexChanged += (_, _) =>
        {
            if (cmbInstallDrive.SelectedItem is string driveRoot)
            {
                ApplyInstallDrive(driveRoot);
            }
        };

        Label lblModeNote = new()
        {
            ForeColor = Color.FromArgb(120, 120, 120),
            Location = new Point(18, 50),
            Size = new Size(384, 30),
            Font = new Font("Segoe UI", 8f),
        };

        // ===== MariaDB =====
        Label lblPort = new() { Location = new Point(18, 84), AutoSize = true };
        // MaxLength 5 allows up to 99999; the install click narrows the value to 1024–65535.
        TextBox txtPort = new()
        {
            Text = SelectedPort.ToString(), Location = new Point(162, 81), Width = 80, MaxLength = 5,
        };

        Label lblApiPort = new() { Location = new Point(18, 120), AutoSize = true };
        TextBox txtApiPort = new()
        {
            Text = SelectedApiPort.ToString(), Location = new Point(162, 117), Width = 80, MaxLength = 5,
        };

        Label lblLocalApiHost = new() { Location = new Point(18, 152), AutoSize = true };
        TextBox txtLocalApiHost = new()
        {
            Text = SelectedLocalApiHost,
            Location = new Point(162, 149), Width = 184,
        };

        Label lblDbPass = new() { Location = new Point(18, 188), AutoSize = true };
        TextBox txtPass = new()
        {
            Text = SelectedDbPassword,
            Location = new Point(162, 185), Width = 184, PasswordChar = '●',
        };
        CheckBox chkShowPass = new()
        {
            Location = new Point(162, 210), AutoSize = true,
        };
        // '\0' as PasswordChar shows plain text, and the dot character masks it again.
        chkShowPass.CheckedChanged += (_, _) =>
            txtPass.PasswordChar = chkShowPass.Checked ? '\0' : '●';

        // ===== Sync Ayarları =====
        Panel syncSep = new()
        {
            BackColor = Color.FromArgb(225, 225, 225),
            Location  = new Point(18, 244),
            Size      = new Size(372, 1),
        };
        Label lblSyncTitle = new()
        {
            Font      = new Font("Segoe UI", 10f, FontStyle.Bold),
            ForeColor = Color.FromArgb(30, 90, 160),
            Location  = new Point(18, 256),
            AutoSize  = true,
        };
        Label lblSyncHost = new() { Location = new Point(18, 288), AutoSize = true };
        TextBox txtSyncHost = new()
        {
            Text = SelectedSelfQrHost,
            Location = new Point(162, 285), Width = 240,
        };
        Label lblSyncUser = new() { Location = new Point(18, 324), AutoSize = true };
        TextBox txtSyncUser = new()
        {
            Text = string.Empty,
            Location = new Point(162, 321), Width = 240,
        };
        Label lblSyncPass = new() { Location = new Point(18, 360), AutoSize = true };
        TextBox txtSyncPass = new()
        {
            Text = string.Empty,
            Location = new Point(162, 357), Width = 184, PasswordChar = '●',
        };
        CheckBox chkShowSyncPass = new()
        {
            Location = new Point(352, 359), AutoSize = true,
        };
        chkShowSyncPass.CheckedChanged += (_, _) =>
            txtSyncPass.PasswordChar = chkShowSyncPass.Checked ? '\0' : '●';

        Label lblNote = new()
        {
            ForeColor = Color.FromArgb(120, 120, 120),
            Location  = new Point(18, 398),
            Size      = new Size(390, 66),
            Font      = new Font("Segoe UI", 8f),
        };

        var btnInstall = new Button
        {
            Location = new Point(230, 524), Size = new Size(112, 28),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(30, 90, 160), ForeColor = Color.White,
        };
        btnInstall.FlatAppearance.BorderSize = 0;

        var btnCancel = new Button
        {
            Text = L("setup.common.cancel", "Iptal"), DialogResult = DialogResult.Cancel,
            Location     = new Point(356, 524), Size = new Size(74, 28),
        };

        Label lblRegisterHost = new()
        {
            Text = L("setup.register.field.torrodor_host", "SelfQR Host:"),
            Location = new Point(18, 22),
            AutoSize = true,
        };
        // Copies the sync host only at build time. Afterwards the two host boxes are independent
        // until a successful registration writes the normalized host into both.
        TextBox txtRegisterHost = new()
        {
            Text = txtSyncHost.Text,
            Location = new Point(162, 19),
            Width = 240,
        };

        Label lblRegisterRestaurant = new()
        {
            Text = L("setup.register.field.restaurant_name", "Restoran Adi:"),
            Location = new Point(18, 58),
            AutoSize = true,
        };
        TextBox txtRegisterRestaurant = new()
        {
            Location = new Point(162, 55),
            Width = 240,
        };

        Label lblRegisterDomain = new()
        {
            Text = L("setup.register.field.domain", "Alan Adi:"),
            Location = new Point(18, 94),
            AutoSize = true,
        };
        TextBox txtRegisterDomain = new()
        {
            Location = new Point(162, 91),
            Width = 240,
        };

        Label lblRegisterEmail = new()
        {
            Text = L("setup.register.field.email", "E-posta:"),
            Location = new Point(18, 130),
            AutoSize = true,
        };
        TextBox txtRegisterEmail = new()
        {
            Location = new Point(162, 127),
            Width = 240,
        };

        Label lblRegisterUser = new()
        {
            Text = L("setup.register.field.username", "Kullanici Adi:"),
            Location = new Point(18, 166),
            AutoSize = true,
        };
        TextBox txtRegisterUser = new()
        {
            Location = new Point(162, 163),
            Width = 240,
        };

        Label lblRegisterPassword = new()
        {
            Text = L("setup.register.field.password", "Sifre:"),
            Location = new Point(18, 202),
            AutoSize = true,
        };
        TextBox txtRegisterPassword = new()
        {
            Location = new Point(162, 199),
            Width = 184,
            PasswordChar = '●',
        };
        CheckBox chkRegisterShowPassword = new()
        {
            Location = new Point(352, 201),
            AutoSize = true,
        };
        chkRegisterShowPassword.CheckedChanged += (_, _) =>
            txtRegisterPassword.PasswordChar = chkRegisterShowPassword.Checked ? '\0' : '●';

        Label lblRegisterPasswordAgain = new()
        {
            Text = L("setup.register.field.password_again", "Sifre Tekrar:"),
            Location = new Point(18, 238),
            AutoSize = true,
        };
        TextBox txtRegisterPasswordAgain = new()
        {
            Location = new Point(162, 235),
            Width = 184,
            PasswordChar = '●',
        };
        CheckBox chkRegisterShowPasswordAgain = new()
        {
            Location = new Point(352, 237),
            AutoSize = true,
        };
        chkRegisterShowPasswordAgain.CheckedChanged += (_, _) =>
            txtRegisterPasswordAgain.PasswordChar = chkRegisterShowPasswordAgain.Checked ? '\0' : '●';

        Label registerNote = new()
        {
            Text = L("setup.register.note", "Bu sekmeden yeni bir SelfQR hesabi olusturabilirsiniz. Kayit basarili olursa kullanici adi ve sifre kurulum sekmesine otomatik aktarilir."),
            ForeColor = Color.FromArgb(120, 120, 120),
            Location = new Point(18, 274),
            Size = new Size(390, 44),
            Font = new Font("Segoe UI", 8f),
        };

        var btnRegister = new Button
        {
            Text = L("setup.register.action.submit", "Kayit Ol"),
            Location = new Point(290, 330),
            Size = new Size(112, 28),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(30, 90, 160),
            ForeColor = Color.White,
        };
        btnRegister.FlatAppearance.BorderSize = 0;

        // Last slug written into the domain box. It lets the restaurant handler tell its own value
        // from one the user typed.
        var autoGeneratedDomain = string.Empty;
        // Read by ApplyLocalizedTexts so that a language change during a running registration
        // keeps the button's "saving" text.
        var registerBusy = false;

        // Nullable and null-checked in ApplyLocalizedTexts, which can be reached from the Changed
        // handler. The tuple assignment fills it once CreateLanguageSelector returns.
        Label? lblLanguage = null;
        ComboBox cmbLanguage;
        (lblLanguage, cmbLanguage) = CreateLanguageSelector(
            new Point(18, 18),
            new Point(270, 14),
            160,
            () =>
            {
                // Host preference for language refreshes: the sync host if filled, then the
                // register host, then the stored SelfQr host.
                var syncHost = txtSyncHost.Text.Trim();
                if (!string.IsNullOrWhiteSpace(syncHost))
                {
                    return syncHost;
                }

                var registerHost = txtRegisterHost.Text.Trim();
                return string.IsNullOrWhiteSpace(registerHost) ? SelectedSelfQrHost : registerHost;
            },
            ApplyLocalizedTexts);

        // Re-applies all texts of both tabs and rebuilds the mode items in the current language,
        // then restores the mode and its dependent labels.
        void ApplyLocalizedTexts()
        {
            // Captured before the items are cleared, because clearing and re-adding can raise
            // SelectedIndexChanged, whose handler maps any index other than 1 to Full and would
            // overwrite SelectedInstallMode.
            var currentMode = SelectedInstallMode;
            if (lblLanguage is not null)
            {
                lblLanguage.Text = L("setup.common.language", "Dil:");
            }

            setupTab.Text = L("setup.install.tab.setup", "Kurulum Yap");
            registerTab.Text = L("setup.install.tab.register", "Kayit Ol");
            lblInstallMode.Text = L("setup.install.field.install_mode", "Kurulum Tipi:");
            lblInstallDrive.Text = L("setup.install.field.install_drive", "Kurulum Diski:");
            lblPort.Text = L("setup.install.field.db_port", "MariaDB Port:");
            lblDbPass.Text = L("setup.install.field.db_password", "MariaDB Root Parolasi:");
            chkShowPass.Text = L("setup.common.show", "Goster");
            lblSyncTitle.Text = L("setup.install.section.torrodor", "Web Veri Senkron Ayarlari (SelfQR)");
            lblSyncHost.Text = L("setup.install.field.torrodor_host", "SelfQR Host:");
            lblSyncUser.Text = L("setup.install.field.torrodor_username", "Web Kullanici Adi:");
            lblSyncPass.Text = L("setup.install.field.torrodor_password", "Web Sifre:");
            btnCancel.Text = L("setup.common.cancel", "Iptal");

            lblRegisterHost.Text = L("setup.register.field.torrodor_host", "SelfQR Host:");
            lblRegisterRestaurant.Text = L("setup.register.field.restaurant_name", "Restoran Adi:");
            lblRegisterDomain.Text = L("setup.register.field.domain", "Alan Adi:");
            lblRegisterEmail.Text = L("setup.register.field.email", "E-posta:");
            lblRegisterUser.Text = L("setup.register.field.username", "Kullanici Adi:");
            lblRegisterPassword.Text = L("setup.register.field.password", "Sifre:");
            lblRegisterPasswordAgain.Text = L("setup.register.field.password_again", "Sifre Tekrar:");
            chkRegisterShowPassword.Text = L("setup.common.show", "Goster");
            chkRegisterShowPasswordAgain.Text = L("setup.common.show", "Goster");
            registerNote.Text = L("setup.register.note", "Bu sekmeden yeni bir SelfQR hesabi olusturabilirsiniz. Kayit basarili olursa kullanici adi ve sifre kurulum sekmesine otomatik aktarilir.");
            btnRegister.Text = registerBusy
                ? L("setup.register.action.saving", "Kaydediliyor...")
                : L("setup.register.action.submit", "Kayit Ol");

            cmbInstallMode.Items.Clear();
            cmbInstallMode.Items.Add(L("setup.install.mode.full", "Tam kurulum (servis + MariaDB + client)"));
            cmbInstallMode.Items.Add(L("setup.install.mode.client_only", "Sadece client kurulumu"));
            // Reselects the saved mode among the re-added items; this can itself raise the mode
            // handler with the correct index.
            cmbInstallMode.SelectedIndex = currentMode == SetupInstallMode.ClientOnly ? 1 : 0;

            // Applied directly as well, so the mode-dependent labels get localized text whether or
            // not the index change raised the event.
            ApplyInstallModeLayout(currentMode);
        }

        // Keeps the domain box filled with a slug of the restaurant name while the user has not
        // typed a different domain.
        txtRegisterRestaurant.TextChanged += (_, _) =>
        {
            var generated = GenerateSlug(txtRegisterRestaurant.Text);
            // Text that yields no slug, such as only punctuation, leaves the domain box untouched.
            if (generated.Length == 0)
            {
                return;
            }

            // Overwrites only an empty box or one still holding the last generated slug; a domain
            // the user edited is kept even as the name changes.
            if (string.IsNullOrWhiteSpace(txtRegisterDomain.Text) || txtRegisterDomain.Text == autoGeneratedDomain)
            {
                autoGeneratedDomain = generated;
                txtRegisterDomain.Text = generated;
            }
        };

        // Validates the register tab in a fixed order, stopping at the first failure with a
        // warning and focus on the field. It then posts the account and, on success, moves the
        // returned credentials into the setup tab.
        btnRegister.Click += async (_, _) =>
        {
            var host = txtRegisterHost.Text.Trim();
            var restaurantName = txtRegisterRestaurant.Text.Trim();
            // Lowercased before the slug check, so "Cafe-1" is accepted as "cafe-1".
            var alanAdi = txtRegisterDomain.Text.Trim().ToLowerInvariant();
            var eposta = txtRegisterEmail.Text.Trim();
            var kullaniciAdi = txtRegisterUser.Text.Trim();
            var parola = txtRegisterPassword.Text;
            var parolaTekrar = txtRegisterPasswordAgain.Text;

            // The normalized form (scheme plus authority) is what gets posted to and later stored,
            // not the raw text.
            if (!TryNormalizeHost(host, out var normalizedHost))
            {
                MessageBox.Show(
                    L("setup.register.validation.host", "Kayit icin gecerli bir SelfQR host girin. Ornek: https://test.tablehost.example"),
                    L("setup.register.title", "Kayit Ol"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                txtRegisterHost.Focus();
                return;
            }

            // Whitespace-only values count as empty here. The passwords are not trimmed, so "a b"
            // keeps its space.
            if (string.IsNullOrWhiteSpace(restaurantName)
                || string.IsNullOrWhiteSpace(alanAdi)
                || string.IsNullOrWhiteSpace(eposta)
                || string.IsNullOrWhiteSpace(kullaniciAdi)
                || string.IsNullOrWhiteSpace(parola)
                || string.IsNullOrWhiteSpace(parolaTekrar))
            {
                MessageBox.Show(
                    L("setup.register.validation.all_fields", "Kayit olmak icin tum alanlari doldurun."),
                    L("setup.register.title", "Kayit Ol"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                return;
            }

            if (!IsValidDomainSlug(alanAdi))
            {
                MessageBox.Show(
                    L("setup.register.validation.domain", "Alan adi sadece kucuk harf, rakam ve tire icerebilir."),
                    L("setup.register.title", "Kayit Ol"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                txtRegisterDomain.Focus();
                return;
            }

            if (!LooksLikeEmail(eposta))
            {
                MessageBox.Show(
                    L("setup.register.validation.email", "Gecerli bir e-posta adresi girin."),
                    L("setup.register.title", "Kayit Ol"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                txtRegisterEmail.Focus();
                return;
            }

            if (!IsValidUsername(kullaniciAdi))
            {
                MessageBox.Show(
                    L("setup.register.validation.username", "Kullanici adi sadece harf, rakam, nokta ve @ karakterlerini icerebilir."),
                    L("setup.register.title", "Kayit Ol"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                txtRegisterUser.Focus();
                return;
            }

            // Length counts the untrimmed text, so spaces count toward the minimum of 6.
            if (parola.Length < 6)
            {
                MessageBox.Show(
                    L("setup.register.validation.password_length", "Sifre en az 6 karakter olmalidir."),
                    L("setup.register.title", "Kayit Ol"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                txtRegisterPassword.Focus();
                return;
            }

            if (parola != parolaTekrar)
            {
                MessageBox.Show(
                    L("setup.register.validation.password_match", "Sifreler birbiriyle uyusmuyor."),
                    L("setup.register.title", "Kayit Ol"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                txtRegisterPasswordAgain.Focus();
                return;
            }

            // Remembers the current label, then disables the button so a second click cannot start
            // another request while this one runs.
            var originalRegisterText = btnRegister.Text;
            registerBusy = true;
            btnRegister.Enabled = false;
            btnRegister.Text = L("setup.register.action.saving", "Kaydediliyor...");

            try
            {
                var result = await RegisterSetupAccountAsync(
                        normalizedHost,
                        new SetupRegistrationRequest
                        {
                            AlanAdi = alanAdi,
                            RestoranAdi = restaurantName,
                            Eposta = eposta,
                            KullaniciAdi = kullaniciAdi,
                            Parola = parola,
                        }
                    )
                    .ConfigureAwait(true);

                // Uses the credentials returned by the server, not the typed ones, for both the
                // boxes and the stored properties.
                txtSyncHost.Text = normalizedHost;
                txtSyncUser.Text = result.KullaniciAdi;
                txtSyncPass.Text = result.Parola;
                txtRegisterHost.Text = normalizedHost;

                SelectedSelfQrHost = normalizedHost;
                SelectedSelfQrUsername = result.KullaniciAdi;
                SelectedSelfQrPassword = result.Parola;

                // Forces a catalog reload for the newly registered host before the tab switch and
                // success message.
                await RefreshLocalizationAsync(normalizedHost, force: true).ConfigureAwait(true);

                tabs.SelectedTab = setupTab;
                txtSyncUser.Focus();
                txtSyncUser.SelectAll();

                MessageBox.Show(
                    L("setup.register.success.message", "Kayit basariyla olusturuldu. Kullanici adi ve sifreniz kurulum sekmesine aktarildi. Kuruluma devam edebilirsiniz."),
                    L("setup.register.success.title", "Kayit Tamamlandi"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
            }
            catch (Exception ex)
            {
                // Any failure, whether network, timeout, JSON parsing or the error thrown by
                // RegisterSetupAccountAsync, is shown as its message text.
                MessageBox.Show(
                    ex.Message,
                    L("setup.register.title", "Kayit Ol"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            }
            finally
            {
                // Runs on success and failure alike, restoring the button's label and enabled
                // state.
                registerBusy = false;
                btnRegister.Enabled = true;
                btnRegister.Text = originalRegisterText;
            }
        };

        // ===== Mod değişimi =====
        void ApplyInstallModeLayout(SetupInstallMode mode)
        {
            // Sets the mode, shows or hides the server-side controls, and retitles the shared host
            // and port boxes. Field values are swapped only when the mode actually changes, which
            // protects typed text when this is called for the current mode.
            var clientOnly = mode == SetupInstallMode.ClientOnly;
            var modeChanged = SelectedInstallMode != mode;
            SelectedInstallMode = mode;
            // The register tab is disabled in client-only mode, and if it was open the view moves
            // back to the setup tab.
            registerTab.Enabled = !clientOnly;
            if (clientOnly && ReferenceEquals(tabs.SelectedTab, registerTab))
            {
                tabs.SelectedTab = setupTab;
            }

            lblPort.Visible = !clientOnly;
            txtPort.Visible = !clientOnly;
            lblDbPass.Visible = !clientOnly;
            txtPass.Visible = !clientOnly;
            chkShowPass.Visible = !clientOnly;

            syncSep.Visible = !clientOnly;
            lblSyncTitle.Visible = !clientOnly;
            lblSyncHost.Visible = !clientOnly;
            txtSyncHost.Visible = !clientOnly;
            lblSyncUser.Visible = !clientOnly;
            txtSyncUser.Visible = !clientOnly;
            lblSyncPass.Visible = !clientOnly;
            txtSyncPass.Visible = !clientOnly;
            chkShowSyncPass.Visible = !clientOnly;

            // The same host and port boxes mean the local API address in full mode and the main
            // server address in client-only mode.
            lblApiPort.Text = clientOnly
                ? L("setup.install.field.server_api_port", "Ana Sunucu API Port:")
                : L("setup.install.field.api_port", "API Port:");
            lblLocalApiHost.Text = clientOnly
                ? L("setup.install.field.server_host", "Ana Sunucu IP/Host:")
                : L("setup.install.field.local_api_host", "Lokal API IP:");
            lblModeNote.Text = clientOnly
                ? L("setup.install.mode_note.client_only", "Bu mod sadece Adisyon Client kurar. Servis, MariaDB ve SelfQR senkron ayarlari kurulmaz.")
                : L("setup.install.mode_note.full", "Tam kurulumda bu bilgisayara servis, MariaDB ve istemci birlikte kurulur.");
            lblNote.Text = clientOnly
                ? L("setup.install.note.client_only", "Not: Bu kurulum yalnizca istemciyi yukler ve baglanacagi ana sunucu IP/host ile port bilgisini giris ekranina hazir getirir. Lisans kilidi ana makinede kalir.")
                : L("setup.install.note.full", "Not: Telefonun ayni agdan baglanabilmesi icin lokal API IP alanina bu bilgisayarin yerel IPv4 adresini girin. Servis secilen API portunda dis arayuze acilir ve bu adres webe kaydedilir.");
            btnInstall.Text = clientOnly
                ? L("setup.install.action.start_client", "Client Kurulumunu Baslat")
                : L("setup.install.action.start", "Kurulumu Baslat");
            Text = clientOnly
                ? L("setup.window.title.client", "Adisyon Client Kurulumu")
                : L("setup.window.title.service", "Adisyon Service Kurulumu");

            // Re-applying the same mode stops here, so labels are relocalized without overwriting
            // what the user typed.
            if (!modeChanged)
            {
                return;
            }

            // The boxes are refilled from the Selected properties, which only the install click
            // updates, so text typed before a mode switch is not carried back. For example,
            // switching to client-only and back restores the detected local IP.
            if (clientOnly)
            {
                txtLocalApiHost.Text = SelectedClientServerHost;
                txtApiPort.Text = SelectedClientServerApiPort.ToString();
            }
            else
            {
                // Runs detection again when no local host is stored, for example after a
                // client-only install click cleared it.
                txtLocalApiHost.Text = string.IsNullOrWhiteSpace(SelectedLocalApiHost)
                    ? DetectSuggestedLocalApiHost()
                    : SelectedLocalApiHost;
                txtApiPort.Text = SelectedApiPort.ToString();
            }
        }

        // Refreshes languages for the host as typed when focus leaves the box; the text is passed
        // untrimmed.
        txtSyncHost.Leave += async (_, _) =>
        {
            await RefreshLocalizationAsync(txtSyncHost.Text).ConfigureAwait(true);
        };

        txtRegisterHost.Leave += async (_, _) =>
        {
            await RefreshLocalizationAsync(txtRegisterHost.Text).ConfigureAwait(true);
        };

        // First catalog load for the initial host, after the window is visible.
        Shown += async (_, _) =>
        {
            await RefreshLocalizationAsync(SelectedSelfQrHost).ConfigureAwait(true);
        };

        cmbInstallMode.SelectedIndexChanged += (_, _) =>
        {
            var mode = cmbInstallMode.SelectedIndex == 1
                ? SetupInstallMode.ClientOnly
                : SetupInstallMode.Full;
            ApplyInstallModeLayout(mode);
        };

        // Called after all handlers are wired, so the mode layout and texts are in place before
        // the form is shown.
        ApplyLocalizedTexts();

        // Enter runs the install click and Escape the cancel button.
        AcceptButton = btnInstall;
        CancelButton = btnCancel;

        // Validates in a fixed order and returns at the first failure; in full mode several checks
        // also write a suggested port into a box. Only when every check passes are values stored,
        // RequestedAction set to Install, and the dialog closed with OK.
        btnInstall.Click += (_, _) =>
        {
            var selectedMode = cmbInstallMode.SelectedIndex == 1
                ? SetupInstallMode.ClientOnly
                : SetupInstallMode.Full;

            // An invalid database port blocks only full mode; in client-only mode, text such as
            // "80" is ignored because the database port is not used.
            if (!int.TryParse(txtPort.Text.Trim(), out int port) || port < 1024 || port > 65535)
            {
                if (selectedMode == SetupInstallMode.Full)
                {
                    MessageBox.Show(
                        L("setup.validation.db_port", "Gecerli bir MariaDB port numarasi girin (1024-65535)."),
                        L("setup.common.error_title", "Hata"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                    return;
                }
            }

            // The API port must be 1024–65535 in both modes; in client-only mode it is the main
            // server's port.
            if (!int.TryParse(txtApiPort.Text.Trim(), out int apiPort) || apiPort < 1024 || apiPort > 65535)
            {
                MessageBox.Show(
                    L("setup.validation.api_port", "Gecerli bir API port numarasi girin (1024-65535)."),
                    L("setup.common.error_title", "Hata"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                return;
            }

            // The selected item is always a string from the drive list; this check covers a combo
            // with no selection.
            if (cmbInstallDrive.SelectedItem is not string selectedDriveRoot
                || string.IsNullOrWhiteSpace(selectedDriveRoot))
            {
                MessageBox.Show(
                    L("setup.validation.install_drive_required", "Kurulum icin bir disk secin."),
                    L("setup.common.error_title", "Hata"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                return;
            }

            // Re-applied so the stored folders match the drive shown at the moment of install.
            ApplyInstallDrive(selectedDriveRoot);

            var localApiHost = txtLocalApiHost.Text.Trim();
            if (string.IsNullOrWhiteSpace(localApiHost) || Uri.CheckHostName(localApiHost) == UriHostNameType.Unknown)
            {
                MessageBox.Show(
                    selectedMode == SetupInstallMode.ClientOnly
                        ? L("setup.validation.server_host.client", "Baglanilacak ana sunucu icin gecerli bir IP veya host girin.")
                        : L("setup.validation.local_api_host.full", "Telefonlarin erisecegi gecerli bir lokal IP veya host girin."),
                    L("setup.common.error_title", "Hata"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                return;
            }

            // Full-mode checks run in this order: reserved web port, equal ports, database port in
            // use, API port in use, password, host, credentials.
            if (selectedMode == SetupInstallMode.Full)
            {
                if (apiPort == HostedWebPort)
                {
                    // The search starts one above the API port and skips the database port and the
                    // web port; for example, API 8080 with database 3313 searches from 8081
                    // upward.
                    var suggestedApiPort = FindNextAvailableTcpPort(apiPort, port, HostedWebPort);
                    if (suggestedApiPort is not null)
                    {
                        txtApiPort.Text = suggestedApiPort.Value.ToString();
                        txtApiPort.SelectAll();
                    }

                    txtApiPort.Focus();
                    MessageBox.Show(
                        suggestedApiPort is null
                            ? L("setup.validation.port_conflict.web_reserved.default", "8080 portu host edilen web client icin ayrilmistir. Lutfen API icin farkli bir port girin.")
                            : LF("setup.validation.port_conflict.web_reserved.suggested", "8080 portu host edilen web client icin ayrilmistir. API portu icin onerilen bos deger {port} olarak yazildi. Isterseniz degistirip tekrar deneyin.", ("port", suggestedApiPort.Value.ToString())),
                        L("setup.validation.port_conflict.title", "Port Cakismasi"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                    return;
                }

                // Equal ports are reported before the in-use checks, which would otherwise pass or
                // fail both ports together.
                if (port == apiPort)
                {
                    var suggestedApiPort = FindNextAvailableTcpPort(apiPort, port);
                    if (suggestedApiPort is not null)
                    {
                        txtApiPort.Text = suggestedApiPort.Value.ToString();
                        txtApiPort.SelectAll();
                    }

                    txtApiPort.Focus();
                    MessageBox.Show(
                        suggestedApiPort is null
                            ? L("setup.validation.port_conflict.same_port.default", "MariaDB ve API ayni portu kullanamaz. Lutfen API icin farkli bir port girin.")
                            : LF("setup.validation.port_conflict.same_port.suggested", "MariaDB ve API ayni portu kullanamaz. API portu icin onerilen bos deger {port} olarak yazildi. Isterseniz degistirip tekrar deneyin.", ("port", suggestedApiPort.Value.ToString())),
                        L("setup.validation.port_conflict.title", "Port Cakismasi"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                    return;
                }

                // Only the database port is checked here; the API port is checked next, so at most
                // one suggestion is written per click.
                if (!IsTcpPortAvailable(port))
                {
                    var suggestedPort = FindNextAvailableTcpPort(port, apiPort);
                    if (suggestedPort is not null)
                    {
                        txtPort.Text = suggestedPort.Value.ToString();
                        txtPort.SelectAll();
                    }

                    txtPort.Focus();
                    MessageBox.Show(
                        suggestedPort is null
                            ? LF("setup.validation.port_in_use.db.default", "MariaDB portu {port} su anda kullanimda. Lutfen farkli bir port girin.", ("port", port.ToString()))
                            : LF("setup.validation.port_in_use.db.suggested", "MariaDB portu {port} su anda kullanimda. Onerilen bos port {suggestedPort} alanina yazildi. Isterseniz bu degeri kullanip tekrar kurulum baslatabilirsiniz.", ("port", port.ToString()), ("suggestedPort", suggestedPort.Value.ToString())),
                        L("setup.validation.port_in_use.title", "Port Kullanimda"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                    return;
                }

                if (!IsTcpPortAvailable(apiPort))
                {
                    var suggestedApiPort = FindNextAvailableTcpPort(apiPort, port);
                    if (suggestedApiPort is not null)
                    {
                        txtApiPort.Text = suggestedApiPort.Value.ToString();
                        txtApiPort.SelectAll();
                    }

                    txtApiPort.Focus();
                    MessageBox.Show(
                        suggestedApiPort is null
                            ? LF("setup.validation.port_in_use.api.default", "API portu {port} su anda kullanimda. Lutfen farkli bir port girin.", ("port", apiPort.ToString()))
                            : LF("setup.validation.port_in_use.api.suggested", "API portu {port} su anda kullanimda. Onerilen bos port {suggestedPort} alanina yazildi. Isterseniz bu degeri kullanip tekrar kurulum baslatabilirsiniz.", ("port", apiPort.ToString()), ("suggestedPort", suggestedApiPort.Value.ToString())),
                        L("setup.validation.port_in_use.title", "Port Kullanimda"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                    return;
                }

                if (string.IsNullOrWhiteSpace(txtPass.Text))
                {
                    MessageBox.Show(
                        L("setup.validation.db_password_required", "MariaDB root parolasi bos birakilamaz."),
                        L("setup.common.error_title", "Hata"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                    return;
                }

                var selfQrHost = txtSyncHost.Text.Trim();
                var selfQrUser = txtSyncUser.Text.Trim();
                var selfQrPass = txtSyncPass.Text;
                if (string.IsNullOrWhiteSpace(selfQrHost))
                {
                    MessageBox.Show(
                        L("setup.validation.torrodor_host_required", "Webten veri cekebilmek icin SelfQR host alani zorunludur."),
                        L("setup.common.error_title", "Hata"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                    return;
                }

                // With missing credentials the message points the user to the register tab, and
                // focus goes to the user name box.
                if (string.IsNullOrWhiteSpace(selfQrUser) || string.IsNullOrWhiteSpace(selfQrPass))
                {
                    MessageBox.Show(
                        L("setup.validation.torrodor_credentials_required", "Lutfen kayit olun ya da kullanici adi ve sifrenizi girin."),
                        L("setup.validation.missing_info_title", "Eksik Bilgi"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                    txtSyncUser.Focus();
                    return;
                }

                // Full mode stores every server-side value and clears the client-only target;
                // SelectedPort is written only on this path.
                SelectedPort = port;
                SelectedApiPort = apiPort;
                SelectedDbPassword = txtPass.Text;
                SelectedLocalApiHost = localApiHost;
                SelectedSelfQrHost = selfQrHost;
                SelectedSelfQrUsername = selfQrUser;
                SelectedSelfQrPassword = selfQrPass;
                SelectedClientServerHost = string.Empty;
                SelectedClientServerApiPort = 5000;
            }
            else
            {
                // Client-only mode clears the database and sync values and keeps the entered host
                // and port as the server to connect to.
                SelectedApiPort = apiPort;
                SelectedDbPassword = string.Empty;
                SelectedLocalApiHost = string.Empty;
                SelectedSelfQrHost = string.Empty;
                SelectedSelfQrUsername = string.Empty;
                SelectedSelfQrPassword = string.Empty;
                SelectedClientServerHost = localApiHost;
                SelectedClientServerApiPort = apiPort;
            }

            // Confirmed and DialogResult are set only after all validation has passed and values
            // are stored.
            SelectedInstallMode = selectedMode;
            RequestedAction = SetupAction.Install;
            Confirmed = true;
            DialogResult = DialogResult.OK;
            Close();
        };

        // ===== Yerleştirme =====
        setupTab.Controls.AddRange(new Control[]
            {
                lblInstallMode, cmbInstallMode, lblModeNote,
                lblPort, txtPort,
                lblInstallDrive, cmbInstallDrive,
                lblApiPort, txtApiPort,
                lblLocalApiHost, txtLocalApiHost,
                lblDbPass, txtPass, chkShowPass,
                syncSep,
                lblSyncTitle, lblSyncHost, txtSyncHost,
                lblSyncUser, txtSyncUser,
                lblSyncPass, txtSyncPass, chkShowSyncPass,
                lblNote
            }
        );

        // Register controls live on their own tab; the language selector and action buttons sit
        // outside the tabs so both tabs share them.
        registerTab.Controls.AddRange(new Control[]
            {
                lblRegisterHost, txtRegisterHost,
                lblRegisterRestaurant, txtRegisterRestaurant,
                lblRegisterDomain, txtRegisterDomain,
                lblRegisterEmail, txtRegisterEmail,
                lblRegisterUser, txtRegisterUser,
                lblRegisterPassword, txtRegisterPassword, chkRegisterShowPassword,
                lblRegisterPasswordAgain, txtRegisterPasswordAgain, chkRegisterShowPasswordAgain,
                registerNote,
                btnRegister
            }
        );

        // lblLanguage is non-null by now, because the tuple from CreateLanguageSelector was
        // assigned above.
        Controls.AddRange(new Control[]
            {
                lblLanguage!, cmbLanguage,
                tabs,
                btnInstall, btnCancel
            }
        );
    }

    /// <summary>
    /// Manage layout for an existing install, with update, uninstall and cancel actions. Update and
    /// uninstall both set Confirmed and differ only in RequestedAction.
    /// </summary>
    private void BuildUninstallUi()
    {
        ClientSize = new Size(420, 228);

        // Placeholders until the tuple assignment below, which replaces both before they are added
        // to the form.
        Label lblLanguage = null!;
        ComboBox cmbLanguage = null!;
        Label lblTitle = new()
        {
            Font      = new Font("Segoe UI", 12f, FontStyle.Bold),
            ForeColor = Color.FromArgb(30, 90, 160),
            Location  = new Point(16, 58),
            AutoSize  = true,
        };
        Panel sep1 = new()
        {
            BackColor = Color.FromArgb(200, 200, 200),
            Location  = new Point(16, 86),
            Size      = new Size(388, 1),
        };
        Label lblMsg = new()
        {
            Location  = new Point(16, 98),
            Size      = new Size(388, 56),
            ForeColor = Color.FromArgb(60, 60, 60),
        };
        // Both action buttons carry DialogResult.OK; their Click handlers set RequestedAction
        // before the close.
        var btnUpdate = new Button
        {
            DialogResult = DialogResult.OK, Location = new Point(150, 170),
            Size = new Size(98, 30), FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(30, 90, 160), ForeColor = Color.White,
        };
        btnUpdate.FlatAppearance.BorderSize = 0;

        var btnUninstall = new Button
        {
            DialogResult = DialogResult.OK, Location = new Point(262, 170),
            Size = new Size(80, 30), FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(160, 40, 30), ForeColor = Color.White,
        };
        btnUninstall.FlatAppearance.BorderSize = 0;

        var btnCancel = new Button
        {
            DialogResult = DialogResult.Cancel,
            Location     = new Point(356, 170), Size = new Size(48, 30),
        };

        (lblLanguage, cmbLanguage) = CreateLanguageSelector(
            new Point(16, 18),
            new Point(244, 14),
            160,
            () => SelectedSelfQrHost,
            ApplyLocalizedTexts);

        void ApplyLocalizedTexts()
        {
            var title = _isClientOnlyInstalled
                ? L("setup.manage.title.client", "Adisyon Client Yonetimi")
                : L("setup.manage.title.service", "Adisyon Service Yonetimi");
            Text = title;
            lblTitle.Text = title;
            lblMsg.Text = _isClientOnlyInstalled
                ? L("setup.manage.description.client", "Bu bilgisayarda kurulu bir Adisyon Client bulundu. Guncelle secenegi mevcut baglanti ayarlarini koruyarak yeni paketi uygular; kaldir secenegi istemci dosyalarini ve kurulum kayitlarini siler.")
                : L("setup.manage.description.service", "Bu bilgisayarda kurulu bir Adisyon surumu bulundu. Guncelle secenegi mevcut ayarlari koruyarak yeni paketi uygular; kaldir secenegi servis, veritabani ve dosyalari siler.");
            btnUpdate.Text = L("setup.manage.action.update", "Guncelle");
            btnUninstall.Text = L("setup.manage.action.uninstall", "Kaldir");
            btnCancel.Text = L("setup.common.cancel", "Iptal");
            if (lblLanguage is not null)
            {
                lblLanguage.Text = L("setup.common.language", "Dil:");
            }
        }

        btnUpdate.Click += (_, _) =>
        {
            RequestedAction = SetupAction.Update;
            Confirmed = true;
            Close();
        };

        btnUninstall.Click += (_, _) =>
        {
            RequestedAction = SetupAction.Uninstall;
            Confirmed = true;
            Close();
        };

        Shown += async (_, _) =>
        {
            await RefreshLocalizationAsync(SelectedSelfQrHost).ConfigureAwait(true);
        };

        AcceptButton = btnUpdate;
        CancelButton = btnCancel;

        Controls.AddRange(new Control[]
            {
                lblLanguage, cmbLanguage,
                lblTitle, sep1, lblMsg,
                btnUpdate, btnUninstall, btnCancel
            }
        );

        // Called last, after all controls exist, to set the title, message and button texts in the
        // current language.
        ApplyLocalizedTexts();
    }

    // ===== Yardımcı metotlar =====

    private static string DetectSuggestedLocalApiHost()
    {
        // Returns the first private IPv4 address on an interface that is up and is neither
        // loopback nor a tunnel. Otherwise it returns the first other IPv4 address found, and
        // otherwise an empty string; any exception also gives an empty string.
        try
        {
            string? fallback = null;
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }

                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback || nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                {
                    continue;
                }

                foreach (var addressInfo in nic.GetIPProperties().UnicastAddresses)
                {
                    if (addressInfo.Address.AddressFamily != AddressFamily.InterNetwork)
                    {
                        continue;
                    }

                    var candidate = addressInfo.Address.ToString();
                    if (string.IsNullOrWhiteSpace(candidate) || IPAddress.IsLoopback(addressInfo.Address))
                    {
                        continue;
                    }

                    // The first private address wins at once, even if a public one was seen on an
                    // earlier interface.
                    if (IsPrivateIpv4(addressInfo.Address))
                    {
                        return candidate;
                    }

                    // ??= keeps only the first non-private candidate as the fallback.
                    fallback ??= candidate;
                }
            }

            return fallback ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Normalizes the root and rebuilds all four folders from it, so the drive and folder
    /// properties always agree.
    /// </summary>
    private void ApplyInstallDrive(string driveRoot)
    {
        var normalizedDriveRoot = NormalizeDriveRoot(driveRoot);
        SelectedInstallDriveRoot = normalizedDriveRoot;
        SelectedBackendInstallDir = BuildBackendInstallDir(normalizedDriveRoot);
        SelectedFrontendInstallDir = BuildFrontendInstallDir(normalizedDriveRoot);
        SelectedAlpemixInstallDir = BuildAlpemixInstallDir(normalizedDriveRoot);
        SelectedMariaDbDataDir = BuildMariaDbDataDir(normalizedDriveRoot);
    }

    /// <summary>
    /// Ready fixed drives with their roots normalized, duplicates removed ignoring case, and
    /// sorted. When enumeration fails or finds nothing, the system directory's root (or C:\) is
    /// returned as the only entry.
    /// </summary>
    private static IReadOnlyList<string> GetEligibleInstallDriveRoots()
    {
        try
        {
            var drives = DriveInfo.GetDrives()
                .Where(drive => drive.IsReady && drive.DriveType == DriveType.Fixed)
                .Select(drive => NormalizeDriveRoot(drive.RootDirectory.FullName))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(root => root, StringComparer.OrdinalIgnoreCase)
                .ToArray();

            if (drives.Length > 0)
            {
                return drives;
            }
        }
        catch
        {
        }

        return new[] { NormalizeDriveRoot(GetPathRoot(Environment.SystemDirectory) ?? "C:\\") };
    }

    /// <summary>
    /// Prefers the eligible drive holding Program Files, then the first eligible drive, then the
    /// Program Files root itself.
    /// </summary>
    private static string DetectDefaultInstallDriveRoot()
    {
        var programFilesRoot = NormalizeDriveRoot(GetPathRoot(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)));
        var drives = GetEligibleInstallDriveRoots();

        return drives.FirstOrDefault(root =>
                   string.Equals(root, programFilesRoot, StringComparison.OrdinalIgnoreCase))
               ?? drives.FirstOrDefault()
               ?? programFilesRoot;
    }

    /// <summary>
    /// Reduces a path to its root and ensures a trailing separator; for example "D:" and "D:\Data"
    /// both become "D:\". Null or whitespace input falls back to the system directory's root or
    /// C:\.
    /// </summary>
    private static string NormalizeDriveRoot(string? driveRoot)
    {
        var normalized = !string.IsNullOrWhiteSpace(driveRoot)
            ? Path.GetPathRoot(driveRoot) ?? driveRoot.Trim()
            : GetPathRoot(Environment.SystemDirectory) ?? "C:\\";

        return normalized.EndsWith(Path.DirectorySeparatorChar)
            ? normalized
            : $"{normalized}{Path.DirectorySeparatorChar}";
    }

    // .NET Framework/Mono bos yol icin hata firlatir; bos degerde null donup "C:\\" varsayilanina duser.
    private static string? GetPathRoot(string? path)
    {
        return string.IsNullOrEmpty(path) ? null : Path.GetPathRoot(path);
    }

    /// <summary>
    /// Backend, frontend and the third install folder share the same drive rule and differ only in
    /// folder name.
    /// </summary>
    private static string BuildBackendInstallDir(string driveRoot)
    {
        return BuildInstallDir(driveRoot, "SelmeTraServer");
    }

    private static string BuildFrontendInstallDir(string driveRoot)
    {
        return BuildInstallDir(driveRoot, "AdisyonClient");
    }

    private static string BuildAlpemixInstallDir(string driveRoot)
    {
        return BuildInstallDir(driveRoot, "Alpemix");
    }

    /// <summary>
    /// On the Program Files drive the folder goes under Program Files; on any other drive it sits
    /// directly under the root. For example, with Program Files on C:, picking D:\ gives "D:\"
    /// followed by the folder name.
    /// </summary>
    private static string BuildInstallDir(string driveRoot, string folderName)
    {
        var normalizedDriveRoot = NormalizeDriveRoot(driveRoot);
        var defaultProgramFilesRoot = NormalizeDriveRoot(GetPathRoot(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)));

        if (string.Equals(normalizedDriveRoot, defaultProgramFilesRoot, StringComparison.OrdinalIgnoreCase))
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), folderName);
        }

        return Path.Combine(normalizedDriveRoot, folderName);
    }

    /// <summary>
    /// Unlike the program folders, the data folder is always placed directly under the drive root,
    /// even on the Program Files drive.
    /// </summary>
    private static string BuildMariaDbDataDir(string driveRoot)
    {
        return Path.Combine(
            NormalizeDriveRoot(driveRoot),
            "SelmeTraEmbeddedDb",
            "data");
    }

    private static bool IsPrivateIpv4(IPAddress address)
    {
        var bytes = address.GetAddressBytes();
        if (bytes.Length != 4)
        {
            return false;
        }

        return bytes[0] == 10
            || (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31)
            || (bytes[0] == 192 && bytes[1] == 168);
    }

    /// <summary>
    /// Values collected from the register tab; RegisterSetupAccountAsync copies them into a
    /// dictionary under its own wire names.
    /// </summary>
    private sealed class SetupRegistrationRequest
    {
        public string AlanAdi { get; set; } = string.Empty;
        public string RestoranAdi { get; set; } = string.Empty;
        public string Eposta { get; set; } = string.Empty;
        public string KullaniciAdi { get; set; } = string.Empty;
        public string Parola { get; set; } = string.Empty;
    }

    /// <summary>
    /// JSON reply shape: a success flag, data on success, and an error text on failure.
    /// </summary>
    private sealed class SetupRegistrationEnvelope
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("data")]
        public SetupRegistrationResult? Data { get; set; }

        [JsonPropertyName("error")]
        public string? Error { get; set; }
    }

    /// <summary>
    /// Result of a successful registration; its user name and password are what the setup tab
    /// receives.
    /// </summary>
    private sealed class SetupRegistrationResult
    {
        [JsonPropertyName("message")]
        public string? Message { get; set; }

        [JsonPropertyName("kullanici_adi")]
        public string KullaniciAdi { get; set; } = string.Empty;

        [JsonPropertyName("parola")]
        public string Parola { get; set; } = string.Empty;
    }

    /// <summary>
    /// Fills 16 bytes from the cryptographic generator and maps each byte to the fixed alphabet by
    /// remainder, giving a 16-character password.
    /// </summary>
    private static string GenerateDbPassword()
    {
        const string chars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        var bytes = new byte[16];
        using var random = RandomNumberGenerator.Create();
        random.GetBytes(bytes);
        return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
    }

    /// <summary>
    /// Builds a lowercase slug: Turkish letters are mapped to ASCII, letters and digits kept, runs
    /// of spaces or dashes collapsed to one dash, other characters dropped, and edge dashes
    /// trimmed. For example, "Çay Bahçesi  Kafe" becomes "cay-bahcesi-kafe" and "A &amp; B" becomes
    /// "a-b".
    /// </summary>
    private static string GenerateSlug(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var normalized = new StringBuilder(value.Length);
        foreach (var ch in value.Trim())
        {
            normalized.Append(ch switch
            {
                'Ç' or 'ç' => 'c',
                'Ğ' or 'ğ' => 'g',
                'İ' or 'I' or 'ı' => 'i',
                'Ö' or 'ö' => 'o',
                'Ş' or 'ş' => 's',
                'Ü' or 'ü' => 'u',
                _ => ch,
            });
        }

        var lower = normalized.ToString().ToLowerInvariant();
        var builder = new StringBuilder(lower.Length);
        var lastDashCreated = false;

        foreach (var ch in lower)
        {
            // char.IsLetterOrDigit also keeps non-ASCII letters such as 'é'; IsValidDomainSlug
            // accepts them too, because char.IsLower is true for them.
            if (char.IsLetterOrDigit(ch))
            {
                builder.Append(ch);
                lastDashCreated = false;
                continue;
            }

            // A dropped symbol between two spaces does not reset the flag, so "a & b" still gets a
            // single dash.
            if (char.IsWhiteSpace(ch) || ch == '-')
            {
                if (!lastDashCreated)
                {
                    builder.Append('-');
                    lastDashCreated = true;
                }
            }
        }

        // Removes a dash left at either end by leading or trailing separators; for example "-x-"
        // becomes "x".
        return builder.ToString().Trim('-');
    }

    /// <summary>
    /// Accepts whatever MailAddress can parse; a parse exception means false.
    /// </summary>
    private static bool LooksLikeEmail(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        try
        {
            _ = new MailAddress(value);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Only lowercase letters, digits and dashes, with no dash at either end; "a--b" passes because
    /// inner double dashes are not checked.
    /// </summary>
    private static bool IsValidDomainSlug(string value)
    {
        return !string.IsNullOrWhiteSpace(value)
            && value.All(ch => char.IsLower(ch) || char.IsDigit(ch) || ch == '-')
            && !value.StartsWith('-')
            && !value.EndsWith('-');
    }

    /// <summary>
    /// Letters, digits, '.' and '@' only; a space or '_' fails.
    /// </summary>
    private static bool IsValidUsername(string value)
    {
        return !string.IsNullOrWhiteSpace(value) && value.All(ch => char.IsLetterOrDigit(ch) || ch == '.' || ch == '@');
    }

    private static bool TryNormalizeHost(string value, out string normalizedHost)
    {
        normalizedHost = string.Empty;
        var trimmed = value.Trim();
        if (trimmed.Length == 0)
        {
            return false;
        }

        if (!trimmed.Contains("://", StringComparison.Ordinal))
        {
            trimmed = $"https://{trimmed}";
        }

        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var uri) || string.IsNullOrWhiteSpace(uri.Host))
        {
            return false;
        }

        normalizedHost = uri.GetLeftPart(UriPartial.Authority).TrimEnd('/');
        return true;
    }

    /// <summary>
    /// Posts the account as JSON and returns the data part only when the reply reports success with
    /// data. Otherwise it throws InvalidOperationException carrying the reply's error, else its
    /// data message, else a text with the HTTP status.
    /// </summary>
    private async Task<SetupRegistrationResult> RegisterSetupAccountAsync(string host, SetupRegistrationRequest request)
    {
        // A new client for each call, with a 30-second timeout; a timeout surfaces as an exception
        // to the click handler.
        using var client = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(30),
        };

        // Wire names differ from the class's property names. The currency is fixed, and the
        // default language is whatever is selected at the time of the call.
        var payload = new Dictionary<string, object>
        {
            ["Alan_Adi"] = request.AlanAdi,
            ["Restoran_Adi"] = request.RestoranAdi,
            ["Eposta"] = request.Eposta,
            ["Kullanici_Adi"] = request.KullaniciAdi,
            ["Parola"] = request.Parola,
            ["Doviz"] = "TRY",
            ["Varsayilan_Dil"] = _localization.SelectedLanguageCode,
        };

        using var response = await client.PostAsync(
            $"{host.TrimEnd('/')}/api.php?endpoint=setup_kayit_olustur",
            new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json"));

        // The body is read and parsed whatever the status code, so an error reply carrying JSON
        // still supplies its own message.
        var body = await response.Content.ReadAsStringAsync();
        // Case-insensitive names on top of the attributes; a body that is not JSON makes
        // Deserialize throw, and that message reaches the user.
        var envelope = JsonSerializer.Deserialize<SetupRegistrationEnvelope>(body, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
        });

        if (envelope?.Success == true && envelope.Data is not null)
        {
            return envelope.Data;
        }

        var error = envelope?.Error;
        if (string.IsNullOrWhiteSpace(error))
        {
            error = envelope?.Data?.Message;
        }

        // Last-resort text; for example, a 409 reply with {"success":false} and no error yields a
        // message ending in "HTTP 409".
        if (string.IsNullOrWhiteSpace(error))
        {
            error = LF("setup.register.failure.http", "Kayit islemi basarisiz oldu. HTTP {statusCode}", ("statusCode", ((int)response.StatusCode).ToString()));
        }

        throw new InvalidOperationException(error);
    }

    /// <summary>
    /// A port counts as free when no active TCP listener on any local address uses it. Only if that
    /// query throws does it fall back to briefly binding the port on loopback.
    /// </summary>
    private static bool IsTcpPortAvailable(int port)
    {
        try
        {
            var properties = IPGlobalProperties.GetIPGlobalProperties();
            var listeners = properties.GetActiveTcpListeners();
            return listeners.All(endpoint => endpoint.Port != port);
        }
        catch
        {
            try
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Scans upward from one above startingPort (never below 1024), skipping reserved ports, and
    /// returns the first free one. Zero or negative reserved values are ignored, and null means
    /// nothing was free up to 65535; for example, startingPort 65535 checks nothing and returns
    /// null.
    /// </summary>
    private static int? FindNextAvailableTcpPort(int startingPort, params int[] reservedPorts)
    {
        var reserved = reservedPorts.Where(port => port > 0).ToHashSet();
        for (var candidate = Math.Max(1024, startingPort + 1); candidate <= 65535; candidate++)
        {
            if (reserved.Contains(candidate))
            {
                continue;
            }

            if (IsTcpPortAvailable(candidate))
            {
                return candidate;
            }
        }

        return null;
    }
}
