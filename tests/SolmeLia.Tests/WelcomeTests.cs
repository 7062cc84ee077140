/*
 * Tests WelcomeViewModel's trial and activation commands: missing or malformed input sets a
 * localised Status and returns at once, while complete input reaches the licence server, whose
 * refusal shows as "Server 403: ..." and never raises Licensed.
 */
using SolmeLia.Desktop;
using SolmeLia.Desktop.Licensing;
using Xunit;

namespace SolmeLia.Tests;

public class WelcomeTests
{
    [Theory]
    [InlineData("", "a@b.example")]
    [InlineData("Ann", " ")]
    public void Trial_without_name_or_email_asks_for_them_and_sends_nothing(string name, string email)
    {
        // An empty or whitespace-only field counts as missing.
        var vm = new WelcomeViewModel { FullName = name, Email = email };
        vm.StartTrialCommand.Execute(null);
        // The check returns before any await, so a finished command here has sent nothing.
        Assert.True(vm.StartTrialCommand.CanExecute(null));
        Assert.Equal(Loc.Instance.T("trial.required"), vm.Status);
    }

    [Theory]
    [InlineData("", "a@b.example", "activate.required")]
    [InlineData("KEY-1", "no-at-sign", "activate.email_required")]
    public void Activation_without_key_or_with_a_bad_email_shows_its_text_and_sends_nothing(string key, string email, string textKey)
    {
        var vm = new WelcomeViewModel { LicenseKey = key, ActEmail = email };
        // An empty key or an email without '@' is refused before any request, so the command is
        // already idle.
        vm.ActivateCommand.Execute(null);
        Assert.True(vm.ActivateCommand.CanExecute(null));
        Assert.Equal(Loc.Instance.T(textKey), vm.Status);
    }

    // Through the vendor-site stand-in, whose licence server refuses everything.
    [Fact]
    public async Task Trial_and_activation_show_the_licence_servers_refusal()
    {
        var vm = new WelcomeViewModel { FullName = "Ann", Email = "ann@example.com", LicenseKey = "KEY-1", ActEmail = "ann@example.com" };
        var licensed = false;
        // Licensed must stay unraised while the server refuses.
        vm.Licensed += _ => licensed = true;

        await TestSupport.RunAsync(vm.StartTrialCommand);
        Assert.StartsWith("Server 403: ", vm.Status);
        // Status is cleared so the next assertion reflects the activation reply, not the trial's.
        vm.Status = "";
        await TestSupport.RunAsync(vm.ActivateCommand);
        Assert.StartsWith("Server 403: ", vm.Status);
        Assert.False(licensed);
    }
}
