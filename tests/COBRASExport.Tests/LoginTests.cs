using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Calranex.Unity.Connection.COBRASExport;
using Calranex.Utility;
using Xunit;

namespace COBRASExport.Tests
{
    public class LoginTests : StandInTest
    {
        [Fact]
        public void LoginWindowReachesTheMainWindowAndSavesTheLogin()
        {
            StandIn.Prepare();
            var login = new FormRemoteLoginForm();
            login.Show();
            login.txtServerName.Text = StandIn.Server;
            login.txtUserName.Text = StandIn.Login;
            login.txtPassword.Text = StandIn.Password;
            login.Ok_Click(login, EventArgs.Empty);
            Assert.True(StandIn.WaitFor(() => FormMain.Default.Visible, 30));
            FormMain.Default.Hide();

            var again = new FormRemoteLoginForm();
            again.Show();
            again.txtServerName.SelectedItem = StandIn.Server;
            Assert.Equal(StandIn.Login, again.txtUserName.Text);
            Assert.Equal(StandIn.Password, again.txtPassword.Text);
            again.Hide();
            login.Hide();
        }

        [Theory]
        [InlineData("", "backupadmin", "backupadmin", "You must provide a server name")]
        [InlineData("localhost", "", "backupadmin", "You must provide a user name")]
        [InlineData("localhost", "backupadmin", "", "You must provide a password")]
        [InlineData("localhost", "backupadmin", "wrong", "password authentication failed")]
        public void LoginProblemsShowTheirMessageAndEnableTheFormAgain(string pServer, string pUser, string pPassword, string pMessage)
        {
            StandIn.Prepare();
            var login = new FormRemoteLoginForm();
            login.Show();
            login.txtServerName.Text = pServer;
            login.txtUserName.Text = pUser;
            login.txtPassword.Text = pPassword;
            var shown = StandIn.MessagesShownBy(() =>
            {
                login.Ok_Click(login, EventArgs.Empty);
                StandIn.WaitFor(() => login.buttonOK.Enabled, 30);
            });
            Assert.Contains(pMessage, shown.Single());
            Assert.True(login.txtServerName.Enabled && login.txtPassword.Enabled);
            login.Hide();
        }

        [Theory]
        [InlineData("/HotModeTarget=[/nonexistent/missing.mdb] /Server=[localhost] /Login=[x] /PW=[y]", "could not find target Access database")]
        [InlineData("/Silent=[unknown]", "is not found in the settings")]
        public void CommandLineStartsLogTheErrorAndExit(string pArguments, string pLogged)
        {
            string logs = Path.Combine(StandIn.ProgramFolder, "Logs");
            Directory.CreateDirectory(logs);
            DateTime started = DateTime.Now.AddSeconds(-1);
            var start = new ProcessStartInfo("mono", "COBRASExport.exe " + pArguments)
            {
                WorkingDirectory = StandIn.ProgramFolder, UseShellExecute = false
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            string log = "";
            using (Process program = Process.Start(start))
            {
                // Hot mode also shows the error in a message box, which keeps the program open until it is closed.
                StandIn.WaitFor(() => (log = string.Concat(new DirectoryInfo(logs).GetFiles().Where(f => f.LastWriteTime >= started)
                    .Select(f => File.ReadAllText(f.FullName)))).Contains(pLogged) || program.HasExited, 60);
                if (!program.HasExited)
                {
                    program.Kill();
                }
            }
            Assert.Contains(pLogged, log);
        }
    }
}
