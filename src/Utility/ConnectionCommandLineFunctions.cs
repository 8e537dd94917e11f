using System;
using System.Diagnostics;
using Renci.SshNet;

namespace Calranex.Utility
{
    /// <summary>
    /// One SSH session to a Connection server's platform command line (prompt "admin:").
    /// </summary>
    public static class ConnectionCommandLineFunctions
    {
        private const string Prompt = "admin:";
        private static SshClient _sshClient;
        private static ShellStream _shellStream;

        /// <summary>
        /// Logs into the command line and waits for its first prompt; an earlier session is closed first.
        /// </summary>
        public static bool AttachToCli(string pServerName, string pLoginName, string pLoginPw)
        {
            Logger.Log("[debug] Entering AttachToCli in ConnectionCommandLineFunctions.cs", true, false, false, true);
            Detach();
            try
            {
                _sshClient = new SshClient(pServerName, pLoginName, pLoginPw);
                _sshClient.Connect();
                _shellStream = _sshClient.CreateShellStream("vt100", 200, 50, 1600, 800, 65536);
                if (_shellStream.Expect(Prompt, TimeSpan.FromSeconds(60)) == null)
                {
                    Logger.Log("(error) no command line prompt from server in AttachToCli on ConnectionCommandLineFunctions.cs");
                    Detach();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log($"(error) logging into command line of {pServerName} in AttachToCli on ConnectionCommandLineFunctions.cs:{ex.Message}");
                Detach();
                return false;
            }
        }

        /// <summary>
        /// Runs pCommand, waits for pExpectedText and then the next prompt; pResponse holds all text received.
        /// </summary>
        public static bool ExecuteCommand(string pCommand, string pExpectedText, out string pResponse, int pTimeoutMs)
        {
            Logger.Log("[debug] Entering ExecuteCommand in ConnectionCommandLineFunctions.cs:" + pCommand, true, false, false, true);
            pResponse = "";
            if (_shellStream == null)
            {
                Logger.Log("(error) ExecuteCommand on ConnectionCommandLineFunctions.cs called without a command line session");
                return false;
            }
            try
            {
                var stopwatch = Stopwatch.StartNew();
                _shellStream.WriteLine(pCommand);
                string expected = _shellStream.Expect(pExpectedText, TimeSpan.FromMilliseconds(pTimeoutMs));
                if (expected == null)
                {
                    Logger.Log($"(error) [{pExpectedText}] not returned for command [{pCommand}] in ExecuteCommand on ConnectionCommandLineFunctions.cs");
                    return false;
                }
                pResponse = expected;
                string rest = _shellStream.Expect(Prompt, TimeSpan.FromMilliseconds(Math.Max(1, pTimeoutMs - stopwatch.ElapsedMilliseconds)));
                if (rest == null)
                {
                    Logger.Log($"(error) prompt not returned after command [{pCommand}] in ExecuteCommand on ConnectionCommandLineFunctions.cs");
                    return false;
                }
                pResponse += rest;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log($"(error) running command [{pCommand}] in ExecuteCommand on ConnectionCommandLineFunctions.cs:{ex.Message}");
                return false;
            }
        }

        private static void Detach()
        {
            _shellStream?.Dispose();
            _shellStream = null;
            _sshClient?.Dispose();
            _sshClient = null;
        }
    }
}
