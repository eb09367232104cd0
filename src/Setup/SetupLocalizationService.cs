/*
 * Keeps the setup program's user-interface strings in one shared instance, seeded with built-in
 * default texts and optionally extended from a server. Callers ask Text or Format for a key with a
 * fallback, and each entry resolves through the selected language, then its "tr" text, then its
 * default, then the caller's fallback. SetLanguage and RefreshAsync both raise Changed when
 * lookups may return different text, so listeners can re-read their labels. RefreshAsync downloads
 * a JSON label set, merges it into the existing entries without removing any, and remembers the
 * host so repeat calls skip the download unless forced.
 */
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SetupBootstrapper;

/// <summary>
/// The Current property creates the one instance, and the private constructor blocks any other, so
/// every caller shares the same labels, language and loaded-host state.
/// </summary>
internal sealed class SetupLocalizationService
{
    public const string DefaultHost = "https://test.orderdesk.example";

    /// <summary>
    /// Label entries by key. The case-insensitive comparer means keys that differ only in case,
    /// whether built-in or from the server, land on the same entry.
    /// </summary>
    private readonly Dictionary<string, SetupLabelEntry> _labels = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// A fresh copy of the fixed language table for this instance, exposed read-only through
    /// Languages.
    /// </summary>
    private readonly List<SetupLanguage> _languages = BuildDefaultLanguages();
    /// <summary>
    /// Host of the last download that parsed and merged successfully, or null until then.
    /// RefreshAsync compares against it to skip repeat downloads.
    /// </summary>
    private string? _lastLoadedHost;
    /// <summary>
    /// Always one of the codes in the language table, since every assignment passes through
    /// NormalizeLanguageCode.
    /// </summary>
    private string _selectedLanguageCode;

    private SetupLocalizationService()
    {
        // The initial language comes from the operating system's UI culture, and an unsupported
        // culture falls back to "tr". No Changed event is raised here because no listener can be
        // attached yet.
        _selectedLanguageCode = ResolveInitialLanguageCode();
        // Seeds every built-in key so lookups work before, or without, any server refresh.
        foreach (var entry in BuildDefaultLabels())
        {
            _labels[entry.Key] = entry;
        }
    }

    /// <summary>
    /// Created when the type is first used, and the constructor reads CurrentUICulture at that
    /// moment.
    /// </summary>
    public static SetupLocalizationService Current { get; } = new();

    /// <summary>
    /// Raised after the selected language changes or a refresh actually altered label texts. It is
    /// not raised when nothing differs.
    /// </summary>
    public event EventHandler? Changed;

    public IReadOnlyList<SetupLanguage> Languages => _languages;
    public string SelectedLanguageCode => _selectedLanguageCode;

    /// <summary>
    /// Returns the caller's fallback directly only when the key is unknown. For a known key the
    /// entry's own resolution order applies, so the fallback is used there only if the entry has no
    /// non-blank text at all.
    /// </summary>
    public string Text(string key, string fallback)
    {
        return _labels.TryGetValue(key, out var entry)
            ? entry.Resolve(_selectedLanguageCode, fallback)
            : fallback;
    }

    /// <summary>
    /// Resolves the text as Text does, then fills "{name}" placeholders by plain, case-sensitive
    /// string replacement. For example, with values { "port": "5000" } the text "API portu {port}
    /// ..." becomes "API portu 5000 ...". Placeholders with no matching value stay in the text
    /// unchanged.
    /// </summary>
    public string Format(string key, string fallback, IReadOnlyDictionary<string, string>? values = null)
    {
        var text = Text(key, fallback);
        if (values is null)
        {
            return text;
        }

        // Pairs are applied in the dictionary's enumeration order, each one over the result of the
        // previous replacement. A null value becomes an empty string.
        foreach (var pair in values)
        {
            text = text.Replace("{" + pair.Key + "}", pair.Value ?? string.Empty);
        }

        return text;
    }

    /// <summary>
    /// Input is trimmed and lowercased first, so " DE " selects "de". Null, blank or unsupported
    /// codes resolve to "tr".
    /// </summary>
    public void SetLanguage(string? languageCode)
    {
        var normalized = NormalizeLanguageCode(languageCode);
        // Selecting the language already in use does nothing and raises no event.
        if (string.Equals(_selectedLanguageCode, normalized, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        _selectedLanguageCode = normalized;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Returns true when labels from the host are in place, either downloaded and merged now or
    /// already loaded from the same host earlier with force false. Returns false for an empty or
    /// unparsable host, an HTTP error status, an envelope without success or data, or any
    /// exception.
    /// </summary>
    public async Task<bool> RefreshAsync(string? host, bool force = false, CancellationToken cancellationToken = default)
    {
        var normalizedHost = NormalizeHost(host);
        if (string.IsNullOrWhiteSpace(normalizedHost))
        {
            return false;
        }

        // The cache key is the normalized host, so inputs that differ only in path, letter case or
        // a missing scheme count as the same host.
        if (!force && string.Equals(_lastLoadedHost, normalizedHost, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        try
        {
            // Each call uses a new client with a five-second timeout. A timeout surfaces as an
            // exception, ends in the catch below and returns false.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            using var response = await client.GetAsync(
                normalizedHost.TrimEnd('/') + "/admin.php?endpoint=ui_label_bootstrap&areas=setup",
                cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }

            var json = await response.Content.ReadAsStringAsync(cancellationToken);
            // Property names are also matched case-insensitively, on top of the explicit
            // JsonPropertyName attributes on the response types.
            var envelope = JsonSerializer.Deserialize<SetupBootstrapEnvelope>(
                json,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            // A missing "success" field deserializes to false, so the response must state success
            // explicitly and carry a data object.
            if (envelope?.Success != true || envelope.Data is null)
            {
                return false;
            }

            // Merging only adds or overwrites texts. Labels absent from the response keep their
            // current values, including the built-in defaults.
            var changed = MergeLabels(envelope.Data.Labels);
            // Recorded after a good response even when it held no labels, so the next non-forced
            // call for this host returns true without downloading.
            _lastLoadedHost = normalizedHost;

            if (changed)
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }

            return true;
        }
        catch
        {
            // Any failure, including cancellation through the token, is reported as false rather
            // than thrown. _lastLoadedHost stays as it was, so a later call retries.
            return false;
        }
    }

    /// <summary>
    /// Uses the two-letter ISO name of the current UI culture, for example "de" for German
    /// cultures.
    /// </summary>
    private static string ResolveInitialLanguageCode()
    {
        return NormalizeLanguageCode(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
    }

    /// <summary>
    /// Lowercases with the invariant culture and checks against the code table. Anything not
    /// listed, including an empty string, maps to "tr".
    /// </summary>
    private static string NormalizeLanguageCode(string? languageCode)
    {
        var normalized = (languageCode ?? string.Empty).Trim().ToLowerInvariant();
        // Builds a new copy of the language table on each call and compares codes with ordinal
        // equality, which matches because the table's codes are already lowercase.
        if (!BuildDefaultLanguages().Any(language => language.Code == normalized))
        {
            return "tr";
        }

        return normalized;
    }

    /// <summary>
    /// Reduces user input to scheme, host and port, dropping any path, query or trailing slash.
    /// Returns null for blank input or when no absolute URI with a host can be formed.
    /// </summary>
    private static string? NormalizeHost(string? host)
    {
        var trimmed = (host ?? string.Empty).Trim();
        if (trimmed.Length == 0)
        {
            return null;
        }

        if (!trimmed.Contains("://", StringComparison.Ordinal))
        {
            trimmed = "https://" + trimmed;
        }

        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var uri) || string.IsNullOrWhiteSpace(uri.Host))
        {
            return null;
        }

        // GetLeftPart(UriPartial.Authority) keeps only scheme, host and port. RefreshAsync appends
        // the request path later.
        return uri.GetLeftPart(UriPartial.Authority).TrimEnd('/');
    }

    /// <summary>
    /// Returns true if at least one label was added or any entry's texts changed. A null list
    /// changes nothing.
    /// </summary>
    private bool MergeLabels(IEnumerable<SetupBootstrapLabel>? remoteLabels)
    {
        var changed = false;
        if (remoteLabels is null)
        {
            return changed;
        }

        foreach (var label in remoteLabels)
        {
            var key = (label.LabelKey ?? string.Empty).Trim();
            // Keys are trimmed, and labels with a blank key are ignored.
            if (key.Length == 0)
            {
                continue;
            }

            // An unknown key gets a new entry whose default text, if non-blank, also becomes its
            // "tr" text. The lookup is case-insensitive through the dictionary comparer.
            if (!_labels.TryGetValue(key, out var entry))
            {
                entry = new SetupLabelEntry(key, label.DefaultText?.Trim() ?? string.Empty);
                _labels[key] = entry;
                changed = true;
            }

            // Merge also runs for new entries so their translations are stored. Its default-text
            // step then finds nothing to change, because the entry was just built from the same
            // trimmed text.
            if (entry.Merge(label.DefaultText, label.Translations))
            {
                changed = true;
            }
        }

        return changed;
    }

    /// <summary>
    /// Describes one selectable language. Order values rise in steps of ten in the table, and only
    /// the "ar" row is marked right-to-left.
    /// </summary>
    internal sealed record SetupLanguage(
        string Code,
        string NativeName,
        string EnglishName,
        bool IsRightToLeft,
        int Order)
    {
        /// <summary>
        /// Shows the native name with the upper-cased code, for example "Deutsch (DE)".
        /// </summary>
        public override string ToString()
        {
            return $"{NativeName} ({Code.ToUpperInvariant()})";
        }
    }

    /// <summary>
    /// Returns a new list on each call, so the instance field and NormalizeLanguageCode each work
    /// on their own copy. The "tr" row is also the fallback code used throughout.
    /// </summary>
    private static List<SetupLanguage> BuildDefaultLanguages() => new()
    {
        new("tr", "Turkce", "Turkish", false, 10),
        new("en", "English", "English", false, 20),
        new("de", "Deutsch", "German", false, 30),
        new("ru", "Russkiy", "Russian", false, 40),
        new("el", "Ellinika", "Greek", false, 50),
        new("es", "Espanol", "Spanish", false, 60),
        new("it", "Italiano", "Italian", false, 70),
        new("fr", "Francais", "French", false, 80),
        new("bg", "Balgarski", "Bulgarian", false, 90),
        new("ar", "Al-Arabiyya", "Arabic", true, 100),
        new("pt", "Portugues", "Portuguese", false, 110),
        new("ro", "Romana", "Romanian", false, 120),
        new("sk", "Slovencina", "Slovak", false, 130),
        new("id", "Bahasa Indonesia", "Indonesian", false, 140),
        new("ms", "Bahasa Melayu", "Malay", false, 150),
        new("th", "Thai", "Thai", false, 160)
    };

    /// <summary>
    /// Holds one key's default text and its per-language texts. The "tr" slot mirrors the default
    /// text whenever the default is set from non-blank input, and Resolve relies on it as the
    /// second choice.
    /// </summary>
    private sealed class SetupLabelEntry
    {
        /// <summary>
        /// Maps language code to text. Codes are matched case-insensitively, so a server "DE" and a
        /// selected "de" meet.
        /// </summary>
        private readonly Dictionary<string, string> _translations = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A blank default leaves the "tr" slot empty, so Resolve then falls through to DefaultText
        /// and finally to the caller's fallback.
        /// </summary>
        public SetupLabelEntry(string key, string defaultText)
        {
            Key = key;
            DefaultText = defaultText;
            if (!string.IsNullOrWhiteSpace(defaultText))
            {
                _translations["tr"] = defaultText;
            }
        }

        public string Key { get; }
        public string DefaultText { get; private set; }

        /// <summary>
        /// Applies a server label to this entry and returns true if any stored text changed. The
        /// default text is applied first and translations second, so a "tr" translation in the same
        /// response overwrites the "tr" slot the default just set, while DefaultText keeps the
        /// default.
        /// </summary>
        public bool Merge(string? defaultText, IEnumerable<SetupBootstrapTranslation>? translations)
        {
            var changed = false;
            var trimmedDefault = (defaultText ?? string.Empty).Trim();
            // A blank or identical incoming default leaves the current default in place. The
            // comparison is ordinal, so a change in case alone counts as a change.
            if (trimmedDefault.Length > 0 && !string.Equals(DefaultText, trimmedDefault, StringComparison.Ordinal))
            {
                DefaultText = trimmedDefault;
                _translations["tr"] = trimmedDefault;
                changed = true;
            }

            if (translations is null)
            {
                return changed;
            }

            foreach (var translation in translations)
            {
                var languageCode = (translation.LanguageCode ?? string.Empty).Trim();
                var text = (translation.Text ?? string.Empty).Trim();
                // Blank texts are skipped, so a server can add or replace a translation but never
                // clear one.
                if (text.Length == 0)
                {
                    continue;
                }

                // Only differing texts are written and flagged, so a repeated refresh with the
                // same data returns false and raises no Changed event.
                if (!_translations.TryGetValue(languageCode, out var existing) ||
                    !string.Equals(existing, text, StringComparison.Ordinal))
                {
                    _translations[languageCode] = text;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Picks the first non-blank text in this order: the selected language, "tr", DefaultText,
        /// then fallback. For example, with "de" selected and only a "tr" text stored, the "tr"
        /// text is returned.
        /// </summary>
        public string Resolve(string languageCode, string fallback)
        {
            if (_translations.TryGetValue(languageCode, out var selected) &&
                !string.IsNullOrWhiteSpace(selected))
            {
                return selected;
            }

            if (_translations.TryGetValue("tr", out var turkish) &&
                !string.IsNullOrWhiteSpace(turkish))
            {
                return turkish;
            }

            return string.IsNullOrWhiteSpace(DefaultText) ? fallback : DefaultText;
        }
    }

    /// <summary>
    /// Response shape for the label download: a success flag and a data object.
    /// </summary>
    private sealed class SetupBootstrapEnvelope
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("data")]
        public SetupBootstrapData? Data { get; set; }
    }

    /// <summary>
    /// The "labellar" array. It is null when the field is absent, and MergeLabels treats that as no
    /// labels.
    /// </summary>
    private sealed class SetupBootstrapData
    {
        [JsonPropertyName("labellar")]
        public List<SetupBootstrapLabel>? Labels { get; set; }
    }

    /// <summary>
    /// One label from the server with its key, default text and translations. Any field may be
    /// null, and each is trimmed or skipped during merging.
    /// </summary>
    private sealed class SetupBootstrapLabel
    {
        [JsonPropertyName("label_key")]
        public string? LabelKey { get; set; }

        [JsonPropertyName("varsayilan_metin")]
        public string? DefaultText { get; set; }

        [JsonPropertyName("ceviriler")]
        public List<SetupBootstrapTranslation>? Translations { get; set; }
    }

    /// <summary>
    /// One translation, a language code and its text. Entries match it to their slots by code,
    /// case-insensitively.
    /// </summary>
    private sealed class SetupBootstrapTranslation
    {
        [JsonPropertyName("dil_kodu")]
        public string? LanguageCode { get; set; }

        [JsonPropertyName("metin")]
        public string? Text { get; set; }
    }

    /// <summary>
    /// Built-in texts for the keys listed here, stored as each entry's default and "tr" text. Brace
    /// placeholders such as {port}, {path} or {versionInfo} are filled by Format from the caller's
    /// values, and "\n" sequences put line breaks into the resolved text.
    /// </summary>
    private static List<SetupLabelEntry> BuildDefaultLabels() => new()
    {
        new("setup.common.language", "Dil:"),
        new("setup.common.show", "Goster"),
        new("setup.common.cancel", "Iptal"),
        new("setup.common.error_title", "Hata"),

        new("setup.window.title.service", "Adisyon Service Kurulumu"),
        new("setup.window.title.client", "Adisyon Client Kurulumu"),

        new("setup.install.tab.setup", "Kurulum Yap"),
        new("setup.install.tab.register", "Kayit Ol"),

        new("setup.install.field.install_mode", "Kurulum Tipi:"),
        new("setup.install.field.install_drive", "Kurulum Diski:"),
        new("setup.install.mode.full", "Tam kurulum (servis + MariaDB + client)"),
        new("setup.install.mode.client_only", "Sadece client kurulumu"),
        new("setup.install.mode_note.full", "Tam kurulumda bu bilgisayara servis, MariaDB ve istemci birlikte kurulur."),
        new("setup.install.mode_note.client_only", "Bu mod sadece Adisyon Client kurar. Servis, MariaDB ve TorroDor senkron ayarlari kurulmaz."),
        new("setup.install.field.db_port", "MariaDB Port:"),
        new("setup.install.field.api_port", "API Port:"),
        new("setup.install.field.server_api_port", "Ana Sunucu API Port:"),
        new("setup.install.field.local_api_host", "Lokal API IP:"),
        new("setup.install.field.server_host", "Ana Sunucu IP/Host:"),
        new("setup.install.field.db_password", "MariaDB Root Parolasi:"),
        new("setup.install.section.torrodor", "Web Veri Senkron Ayarlari (TorroDor)"),
        new("setup.install.field.torrodor_host", "TorroDor Host:"),
        new("setup.install.field.torrodor_username", "Web Kullanici Adi:"),
        new("setup.install.field.torrodor_password", "Web Sifre:"),
        new("setup.install.note.full", "Not: Telefonun ayni agdan baglanabilmesi icin lokal API IP alanina bu bilgisayarin yerel IPv4 adresini girin. Servis secilen API portunda dis arayuze acilir ve bu adres webe kaydedilir."),
        new("setup.install.note.client_only", "Not: Bu kurulum yalnizca istemciyi yukler ve baglanacagi ana sunucu IP/host ile port bilgisini giris ekranina hazir getirir. Lisans kilidi ana makinede kalir."),
        new("setup.install.action.start", "Kurulumu Baslat"),
        new("setup.install.action.start_client", "Client Kurulumunu Baslat"),

        new("setup.validation.db_port", "Gecerli bir MariaDB port numarasi girin (1024-65535)."),
        new("setup.validation.api_port", "Gecerli bir API port numarasi girin (1024-65535)."),
        new("setup.validation.install_drive_required", "Kurulum icin bir disk secin."),
        new("setup.validation.server_host.client", "Baglanilacak ana sunucu icin gecerli bir IP veya host girin."),
        new("setup.validation.local_api_host.full", "Telefonlarin erisecegi gecerli bir lokal IP veya host girin."),
        new("setup.validation.port_conflict.title", "Port Cakismasi"),
        new("setup.validation.port_conflict.web_reserved.suggested", "8080 portu host edilen web client icin ayrilmistir. API portu icin onerilen bos deger {port} olarak yazildi. Isterseniz degistirip tekrar deneyin."),
        new("setup.validation.port_conflict.web_reserved.default", "8080 portu host edilen web client icin ayrilmistir. Lutfen API icin farkli bir port girin."),
        new("setup.validation.port_conflict.same_port.suggested", "MariaDB ve API ayni portu kullanamaz. API portu icin onerilen bos deger {port} olarak yazildi. Isterseniz degistirip tekrar deneyin."),
        new("setup.validation.port_conflict.same_port.default", "MariaDB ve API ayni portu kullanamaz. Lutfen API icin farkli bir port girin."),
        new("setup.validation.port_in_use.title", "Port Kullanimda"),
        new("setup.validation.port_in_use.db.suggested", "MariaDB portu {port} su anda kullanimda. Onerilen bos port {suggestedPort} alanina yazildi. Isterseniz bu degeri kullanip tekrar kurulum baslatabilirsiniz."),
        new("setup.validation.port_in_use.db.default", "MariaDB portu {port} su anda kullanimda. Lutfen farkli bir port girin."),
        new("setup.validation.port_in_use.api.suggested", "API portu {port} su anda kullanimda. Onerilen bos port {suggestedPort} alanina yazildi. Isterseniz bu degeri kullanip tekrar kurulum baslatabilirsiniz."),
        new("setup.validation.port_in_use.api.default", "API portu {port} su anda kullanimda. Lutfen farkli bir port girin."),
        new("setup.validation.db_password_required", "MariaDB root parolasi bos birakilamaz."),
        new("setup.validation.torrodor_host_required", "Webten veri cekebilmek icin TorroDor host alani zorunludur."),
        new("setup.validation.torrodor_credentials_required", "Lutfen kayit olun ya da kullanici adi ve sifrenizi girin."),
        new("setup.validation.missing_info_title", "Eksik Bilgi"),

        new("setup.register.title", "Kayit Ol"),
        new("setup.register.field.torrodor_host", "TorroDor Host:"),
        new("setup.register.field.restaurant_name", "Restoran Adi:"),
        new("setup.register.field.domain", "Alan Adi:"),
        new("setup.register.field.email", "E-posta:"),
        new("setup.register.field.username", "Kullanici Adi:"),
        new("setup.register.field.password", "Sifre:"),
        new("setup.register.field.password_again", "Sifre Tekrar:"),
        new("setup.register.note", "Bu sekmeden yeni bir TorroDor hesabi olusturabilirsiniz. Kayit basarili olursa kullanici adi ve sifre kurulum sekmesine otomatik aktarilir."),
        new("setup.register.action.submit", "Kayit Ol"),
        new("setup.register.action.saving", "Kaydediliyor..."),
        new("setup.register.validation.host", "Kayit icin gecerli bir TorroDor host girin. Ornek: https://test.orderdesk.example"),
        new("setup.register.validation.all_fields", "Kayit olmak icin tum alanlari doldurun."),
        new("setup.register.validation.domain", "Alan adi sadece kucuk harf, rakam ve tire icerebilir."),
        new("setup.register.validation.email", "Gecerli bir e-posta adresi girin."),
        new("setup.register.validation.username", "Kullanici adi sadece harf, rakam, nokta ve @ karakterlerini icerebilir."),
        new("setup.register.validation.password_length", "Sifre en az 6 karakter olmalidir."),
        new("setup.register.validation.password_match", "Sifreler birbiriyle uyusmuyor."),
        new("setup.register.success.message", "Kayit basariyla olusturuldu. Kullanici adi ve sifreniz kurulum sekmesine aktarildi. Kuruluma devam edebilirsiniz."),
        new("setup.register.success.title", "Kayit Tamamlandi"),
        new("setup.register.failure.http", "Kayit islemi basarisiz oldu. HTTP {statusCode}"),

        new("setup.manage.title.client", "Adisyon Client Yonetimi"),
        new("setup.manage.title.service", "Adisyon Service Yonetimi"),
        new("setup.manage.description.client", "Bu bilgisayarda kurulu bir Adisyon Client bulundu. Guncelle secenegi mevcut baglanti ayarlarini koruyarak yeni paketi uygular; kaldir secenegi istemci dosyalarini ve kurulum kayitlarini siler."),
        new("setup.manage.description.service", "Bu bilgisayarda kurulu bir Adisyon surumu bulundu. Guncelle secenegi mevcut ayarlari koruyarak yeni paketi uygular; kaldir secenegi servis, veritabani ve dosyalari siler."),
        new("setup.manage.action.update", "Guncelle"),
        new("setup.manage.action.uninstall", "Kaldir"),

        new("setup.progress.title.install.service", "Adisyon Kuruluyor"),
        new("setup.progress.title.install.client", "Adisyon Client Kuruluyor"),
        new("setup.progress.title.update.service", "Adisyon Guncelleniyor"),
        new("setup.progress.title.update.client", "Adisyon Client Guncelleniyor"),
        new("setup.progress.message.install.start.service", "Kurulum baslatiliyor..."),
        new("setup.progress.message.install.start.client", "Client kurulumu baslatiliyor..."),
        new("setup.progress.message.update.start.service", "Guncelleme baslatiliyor..."),
        new("setup.progress.message.update.start.client", "Client guncelleme baslatiliyor..."),
        new("setup.progress.message.install.done.service", "Kurulum tamamlandi."),
        new("setup.progress.message.install.done.client", "Client kurulumu tamamlandi."),
        new("setup.progress.message.update.done.service", "Guncelleme tamamlandi."),
        new("setup.progress.message.update.done.client", "Client guncelleme tamamlandi."),
        new("setup.progress.steps_title", "Kurulum Adimlari"),
        new("setup.progress.hint", "Kurulum tamamlanana kadar bu pencereyi kapatmayin."),

        new("setup.error.caption", "Adisyon Setup"),
        new("setup.error.payload_missing", "payload.zip kaynagi bulunamadi."),
        new("setup.error.payload_stream", "Gomulu payload akisi acilamadi."),
        new("setup.error.install_info_missing", "Kurulum bilgileri alinamadi."),
        new("setup.error.update_config_missing", "Mevcut kurulum ayarlari okunamadi. Guncellemeden once kurulu appsettings.json dosyasini kontrol edin."),
        new("setup.error.script_missing", "Kurulum scripti cikartilamadi."),
        new("setup.error.command_start_failed", "Kurulum komutu baslatilamadi."),
        new("setup.error.failed.temp", "Kurulum basarisiz oldu. Gecici klasor: {path}"),
        new("setup.error.failed.log", "Kurulum basarisiz oldu. Log dosyasi: {path}"),
        new("setup.error.exception.temp", "{message}\n\nGecici klasor: {path}"),
        new("setup.error.exception.log", "{message}\n\nLog dosyasi: {path}"),
        new("setup.error.last_error", "Son hata: {summary}"),

        new("setup.success.install.client.message", "Client kurulumu basariyla tamamlandi!\n\nHazir sunucu: http://{host}:{port}"),
        new("setup.success.install.client.title", "Adisyon Client Kurulumu"),
        new("setup.success.install.service.message", "Kurulum basariyla tamamlandi!\n\nYerel Ag API: http://{host}:{apiPort}\nYerel Web: {webUrl}\nMariaDB Port: {dbPort}"),
        new("setup.success.install.service.title", "Adisyon Service Kurulumu"),
        new("setup.success.update.version_info", "\n\nBu setup paket surumu: {packageVersion}\nKurulu client surumu: {installedVersion}"),
        new("setup.success.update.client.message", "Client guncelleme basariyla tamamlandi.{versionInfo}"),
        new("setup.success.update.service.message", "Guncelleme basariyla tamamlandi.{versionInfo}"),
        new("setup.success.update.client.title", "Adisyon Client Guncelleme"),
        new("setup.success.update.service.title", "Adisyon Service Guncelleme"),

        new("setup.update_dialog.title", "Guncelleme Ayarlari"),
        new("setup.update_dialog.header", "Kurulu appsettings.json bulunamadi"),
        new("setup.update_dialog.info", "Guncelleme ayarlari install-state.json dosyasindan geri yuklendi. Gerekirse TorroDor alanlarini duzeltin. Kullanici adi veya sifre bos kalirsa web senkronu yeniden ayar gerektirebilir."),
        new("setup.update_dialog.field.torrodor_host", "TorroDor Host:"),
        new("setup.update_dialog.field.torrodor_username", "Web Kullanici Adi:"),
        new("setup.update_dialog.field.torrodor_password", "Web Sifre:"),
        new("setup.update_dialog.action.update", "Guncelle"),
        new("setup.update_dialog.validation.invalid_host.message", "TorroDor host alanina https://test.orderdesk.example gibi gecerli bir adres girin ya da alani bos birakin."),
        new("setup.update_dialog.validation.invalid_host.title", "Gecersiz host"),
        new("setup.update_dialog.validation.missing_credentials.message", "TorroDor kullanici adi veya sifre bos. Devam ederseniz web senkronu yeniden ayar gerektirebilir. Yine de guncelleme devam etsin mi?"),
        new("setup.update_dialog.validation.missing_credentials.title", "Eksik TorroDor bilgisi")
    };
}
