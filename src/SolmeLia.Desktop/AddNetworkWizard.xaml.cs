/*
 * Runs a three-step modal wizard that either registers a new network from a token, optionally as a
 * gateway for a local CIDR, or adds an existing network from a JSON enrollment profile. A _step
 * counter drives RenderStep, which shows one page at a time, and Next_Click validates each step
 * before advancing. A new network finishes at step two, while an existing one passes through a
 * review page first. Results reach the caller only through the public properties, set just before
 * DialogResult closes the window. TenantFromToken supplies a default name that follows the token
 * as it is typed.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace SolmeLia.Desktop;

/// <summary>
/// معالج إضافة شبكة (3 خطوات): اختيار النوع ← الاسم/التوكن/الملف ← مراجعة وإضافة.
/// </summary>
public partial class AddNetworkWizard : Window
{
    /// <summary>true = شبكة جديدة (إنشاء في NetBird)، false = شبكة جاهزة (Enrollment Profile).</summary>
    public bool IsNew { get; private set; }
    public string NetworkName { get; private set; } = "";   // الاسم/التيننت — جديدة: يشتقّ من التوكن إن ترك فارغاً
    public string Token { get; private set; } = "";          // توكن NetBird (قد يحمل التيننت داخله)
    public string ProfileJson { get; private set; } = "";    // محتوى profile.json (للشبكة الجاهزة)
    public string SiteCidr { get; private set; } = "";       // CIDR الشبكة المحلية للبوابة (فارغ = عقدة عادية)

    /// <summary>
    /// Current page, from 1 to 3; only Next_Click raises it, and Back_Click never lowers it below
    /// 1.
    /// </summary>
    private int _step = 1;
    private string _autoName = ""; // آخر اسم اشتُقّ تلقائياً من التوكن

    public AddNetworkWizard()
    {
        InitializeComponent();
        DataContext = new BindingProxy<Loc>(Loc.Instance);
        RenderStep();
    }

    private string L(string k) => Loc.Instance.T(k);

    private void RenderStep()
    {
        Step1.Visibility = _step == 1 ? Visibility.Visible : Visibility.Collapsed;
        Step2.Visibility = _step == 2 ? Visibility.Visible : Visibility.Collapsed;
        Step3.Visibility = _step == 3 ? Visibility.Visible : Visibility.Collapsed;
        BackBtn.Visibility = _step > 1 ? Visibility.Visible : Visibility.Collapsed;
        if (_step == 1)
        {
            StepTitle.Text = L("net.wiz.t1");
            StepHint.Text = L("net.wiz.h1");
            NextBtn.Content = L("net.wiz.next");
        }
        else if (_step == 2)
        {
            // Step two shows the panel that matches the step-one choice, and Next_Click requires a
            // token and a name on both paths.
            var isNew = OptNew.IsChecked == true;
            ExistingPanel.Visibility = isNew ? Visibility.Collapsed : Visibility.Visible;
            NewPanel.Visibility = isNew ? Visibility.Visible : Visibility.Collapsed;
            StepTitle.Text = isNew ? L("net.wiz.t2new") : L("net.wiz.t2exist");
            StepHint.Text = isNew ? L("net.wiz.h2new") : L("net.wiz.h2exist");
            NextBtn.Content = L("net.wiz.next");
        }
        else
        {
            StepTitle.Text = L("net.wiz.t3");
            StepHint.Text = L("net.wiz.h3");
            NextBtn.Content = L("net.wiz.finish");
            // The review reads straight from the input boxes, so it reflects whatever step two
            // accepted.
            ReviewName.Text = NameBox.Text.Trim();
            ReviewKind.Text = OptNew.IsChecked == true ? L("net.wiz.new") : L("net.wiz.existing");
            // For a gateway, the trimmed CIDR text fills the localized template through
            // string.Format.
            ReviewDetail.Text = OptNew.IsChecked == true
                ? (GatewayChk.IsChecked == true ? string.Format(L("net.wiz.r.gateway"), CidrBox.Text.Trim()) : L("net.wiz.r.new"))
                : L("net.wiz.r.exist");
            BusyText.Text = "";
        }
    }

    private void Next_Click(object sender, RoutedEventArgs e)
    {
        if (_step == 1)
        {
            _step = 2;
            RenderStep();
            return;
        }
        if (_step == 2)
        {
            // تحقّق خفيف قبل الانتقال إلى المراجعة
            if (string.IsNullOrWhiteSpace(TokenBox.Text))
            {
                Warn("net.wiz.needtoken");
                return;
            }
            // Derived once here so that a blank name can fall back to the tenant; if the name is
            // blank and the token yields no tenant, the step stops with a warning.
            var derived = TenantFromToken(TokenBox.Text);     // الاسم تلقائياً من التوكن
            if (string.IsNullOrWhiteSpace(NameBox.Text))
            {
                if (string.IsNullOrEmpty(derived)) { Warn("net.add.name"); return; }
                NameBox.Text = derived;
            }
            // Publishes IsNew, SiteCidr, NetworkName and Token before closing; SiteCidr stays
            // empty unless the gateway box is ticked, and the CIDR text is only trimmed, not
            // parsed.
            if (OptNew.IsChecked == true)
            {
                IsNew = true;
                SiteCidr = GatewayChk.IsChecked == true ? CidrBox.Text.Trim() : "";
                // الخطوة 3 (مراجعة) للشبكة الجاهزة فقط؛ هنا موافقة المستخدم على الجديدة مُسبقاً
                NetworkName = NameBox.Text.Trim();
                Token = TokenBox.Text.Trim();
                DialogResult = true;
                return;
            }
            // An existing network needs profile text that parses as JSON; only syntax is checked,
            // not specific fields.
            var json = ProfileBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(json))
            {
                Warn("net.wiz.needjson");
                return;
            }
            try { using var _ = JsonDocument.Parse(json); }
            catch
            {
                Warn("net.add.badjson");
                return;
            }
            // IsNew and ProfileJson are stored now, while the name and token are read again on the
            // final confirm.
            IsNew = false;
            ProfileJson = json;
            _step = 3;
            RenderStep();
            return;
        }
        // خطوة 3 — تأكيد نهائي (الجاهزة)
        NetworkName = NameBox.Text.Trim();
        Token = TokenBox.Text.Trim();
        DialogResult = true;
    }

    private void Back_Click(object sender, RoutedEventArgs e)
    {
        // Only the counter moves back; properties that step two already set keep their values
        // until step two runs again.
        if (_step > 1) { _step--; RenderStep(); }
    }

    private void LoadFile_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Filter = "SOLMELIA profile (*.json)|*.json|All files (*.*)|*.*",
            Title = L("net.wiz.loadfile"),
        };
        // The dialog opens in the shared SOLMELIA data folder only when that folder exists;
        // otherwise the system default is used.
        var prog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SOLMELIA");
        if (Directory.Exists(prog)) dlg.InitialDirectory = prog;
        // ShowDialog returns false or null on cancel, so only an explicit true loads a file.
        if (dlg.ShowDialog(this) == true)
        {
            // The text is loaded raw and is validated as JSON only when Next leaves step two; a
            // read failure reuses the bad-JSON warning.
            try { ProfileBox.Text = File.ReadAllText(dlg.FileName); }
            catch { Warn("net.add.badjson"); }
        }
    }

    private void UseReady_Click(object sender, RoutedEventArgs e)
    {
        // ملفّ جاهز على القرص — يعبّئه تلقائياً إن وُجد.
        var candidates = new[]
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SOLMELIA", "profile.home-access.json"),
        };
        // Candidates are tried in order; a file that is missing, unreadable or invalid JSON is
        // skipped, and the first valid one fills the profile box.
        foreach (var p in candidates)
        {
            if (File.Exists(p))
            {
                try
                {
                    var txt = File.ReadAllText(p);
                    using var _ = JsonDocument.Parse(txt);
                    ProfileBox.Text = txt;
                    return;
                }
                catch { }
            }
        }
        // Reached only when no candidate produced valid JSON.
        MessageBox.Show(this, L("net.wiz.noready"), "SOLMELIA", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void TokenBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        var name = TenantFromToken(TokenBox.Text);
        if (string.IsNullOrEmpty(name)) return;                       // توكن ناقص: لا نلمس الحقل
        // _autoName lets the name follow the token until the user types something else. Example: a
        // token yielding "a" fills "a"; a later token yielding "b" replaces it, but if the user
        // changed the box to "office", that value stays.
        if (string.IsNullOrWhiteSpace(NameBox.Text) || NameBox.Text == _autoName)
        {
            _autoName = name;
            NameBox.Text = name;                                      // يتحدّث تلقائياً ما لم يحرّره المستخدم
        }
    }

    /// <summary>يفكّ توكن NetBird (v1/v2) ويستخرج التيننت من جزئه الثاني. بلا تبعيات.</summary>
    private static string TenantFromToken(string token)
    {
        try
        {
            // Only the first two dot-separated segments matter: the prefix must be v1 or v2, and
            // anything after the second segment is ignored.
            var parts = (token ?? "").Trim().Split('.');
            if (parts.Length < 2 || (parts[0] != "v1" && parts[0] != "v2")) return "";
            // Converts base64url to standard base64 and restores the padding: a 6-character
            // segment gets "==" to reach 8, and a 7-character one gets "=". A length of 1 mod 4
            // stays invalid, so the decode throws and the catch returns "".
            var seg = parts[1].Replace('-', '+').Replace('_', '/');
            switch (seg.Length % 4) { case 2: seg += "=="; break; case 3: seg += "="; break; }
            var bytes = Convert.FromBase64String(seg);
            var payload = Encoding.UTF8.GetString(bytes).Trim();
            // المحتوى داخل التوكن بياناتٌ يسيطر عليها المرسل: نرفض الأحرف الخفية والتفاف المسار
            // لأنه يُستعمل كاسم ملفّ تعريف.
            foreach (var ch in payload)
                if (char.IsControl(ch)) return "";
            if (payload.Contains("..") || payload.Contains('\\') || payload.Contains('\0')) return "";
            // Payloads over 128 characters are also rejected; every failure returns "", which both
            // callers treat as no tenant.
            return payload.Length <= 128 ? payload : "";
        }
        catch { return ""; }
    }

    private void Warn(string key) => MessageBox.Show(this, L(key), "SOLMELIA", MessageBoxButton.OK, MessageBoxImage.Warning);

    /// <summary>
    /// Setting DialogResult to false closes the dialog and makes ShowDialog return false.
    /// </summary>
    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
