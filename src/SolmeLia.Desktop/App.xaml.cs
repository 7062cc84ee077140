using System.Windows;
using SolmeLia.Desktop.Licensing;
using SolmeLia.Desktop.Services;


namespace SolmeLia.Desktop;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        EnableModernWebBrowser();

        // تحديثٌ إلزاميّ إن كانت نسخةٌ أقدم من الحدّ الأدنى (failsafe: لا يمنع تعذّر الشبكة).
        if (IsUpdateRequired()) return;

        // The minimum-version gate runs first; when it blocks, neither the licence check nor any
        // main window runs.
        var gate = new LicenseGuard(new LicenseStore(null), LicenseKeyProvider.Cached());
        if (gate.Check() == LicenseState.Valid)
            new MainWindow().Show();
        else
            new WelcomeWindow().Show();   // العميل الجديد
    }

    /// <summary>يتحقّق من الحدّ الأدنى للإصدار عند الإقلاع (مهلة قصيرة؛ أي تعذّر = متابعة طبيعية).</summary>
    private static bool IsUpdateRequired()
    {
        try
        {
            // If the assembly has no version, 1.0.0 is used.
            var installed = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version ?? new Version(1, 0, 0);
            // Task.Run keeps the asynchronous check off the UI thread, so waiting on it with Wait
            // cannot deadlock the dispatcher.
            var task = System.Threading.Tasks.Task.Run(() => VersionGate.CheckAsync(installed));
            // After 8 seconds start-up carries on; the version check may still finish in the
            // background, but its result is ignored.
            if (!task.Wait(TimeSpan.FromSeconds(8))) return false;   // شبكة بطيئة → لا تمنع
            if (task.Result.Blocked)
            {
                new UpdateRequiredWindow(task.Result).Show();
                return true;
            }
        }
        catch { /* مبدأ الأمان: أي خطأ = المتابعة */ }
        return false;
    }

    /// <summary>يُمكِّن WebBrowser control من المحرّك الحديث IE11 ويُوحِّد دقّة القياس (96 DPI).
    /// 11001 = IE11 Edge mode. يُطبَّق على المستخدم الحالي فقط.
    /// أي خلل في التسجيل لا يُفشِل الإقلاع — يُتجاهَل ونتابع.</summary>
    private static void EnableModernWebBrowser()
    {
        try
        {
            // Registry values are keyed by the executable's file name, so a renamed executable
            // gets its own entry the next time it starts.
            var exe = System.IO.Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName ?? "SOLMELIA.exe");
            using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
                k?.SetValue(exe, 11001, Microsoft.Win32.RegistryValueKind.DWord);
            using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_96DPI_PIXEL"))
                k?.SetValue(exe, 1, Microsoft.Win32.RegistryValueKind.DWord);
        }
        catch { /* تنازلٌ آمن: تبقى WebBrowser على IE7 */ }
    }
}
