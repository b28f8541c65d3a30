/*
 * Checks that a new main window shows its title, opens on the passcode page rather than home, and
 * makes Connect its AcceptButton.
 */
using System.Linq;
using Xunit;

public class StartTests
{
    [Fact]
    public void MainWindowOpensOnPasscodePage()
    {
        using (var f = Ui.Main())
        {
            Assert.Equal("Melvatec Code", f.Text);
            var login = Ui.All<LoginPage>(f).Single();
            var home = Ui.All<HomePage>(f).Single();
            Assert.True(login.Visible);
            Assert.False(home.Visible);
            Assert.Same(login.Connect, f.AcceptButton);
        }
    }
}
