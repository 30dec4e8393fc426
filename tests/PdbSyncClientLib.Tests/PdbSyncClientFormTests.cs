using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

using Xunit;

using PdbSyncClientLib;

namespace PdbSyncClientLib.Tests
{
    /// <summary>
    /// The stand-in helper, started once for the class, serving its startup pipe.
    /// </summary>
    public sealed class HelperProcess : IDisposable
    {
        public string PipeName { get; } = "PdbSyncTest-" + Guid.NewGuid().ToString("N");
        Process m_Process;

        public HelperProcess()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PdbSyncHelper.exe");
            // The pipe name is the helper's single argument; with any other count of arguments it
            // exits with code 2.
            m_Process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {PipeName}") { UseShellExecute = false });
        }

        public void Dispose()
        {
            // Kill is needed because the helper sleeps forever and never exits on its own.
            m_Process.Kill();
            m_Process.Dispose();
        }
    }

    public class PdbSyncClientFormTests : IClassFixture<HelperProcess>
    {
        const string RegionA = "{0A000000-0000-0000-0000-00000000000A}";
        const string JdoeGUID = "{00000000-0000-0000-0000-000000000002}";

        HelperProcess m_Helper;

        public PdbSyncClientFormTests(HelperProcess helper)
        {
            m_Helper = helper;
        }

        /// <summary>
        /// Runs the scenario on a UI thread with a shown owner form and a started client.
        /// </summary>
        void WithStartedClient(Action<PdbSyncClientForm, Form> scenario)
        {
            // The scenario's exception is caught on the UI thread and kept here, because an
            // exception left unhandled on a plain thread would end the whole process instead of
            // failing the test.
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    using (Form owner = new Form { Text = "Owner" })
                    using (PdbSyncClientForm client = new PdbSyncClientForm(m_Helper.PipeName))
                    {
                        owner.Show();
                        client.StartAsync(owner, "PdbSyncTestOps-" + Guid.NewGuid().ToString("N")).GetAwaiter().GetResult();
                        scenario(client, owner);
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            // WinForms windows need a single-threaded apartment, which the test thread is not
            // guaranteed to have.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                // Rethrowing through ExceptionDispatchInfo keeps the scenario's original stack
                // trace in the failing test.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        [Fact]
        public void LoginFindsTheUserAndCachesItForTheLoginStateAndSwitchUser()
        {
            WithStartedClient((client, owner) =>
            {
                PdbUserInfo user = client.PerformLoginAsync(owner, "jdoe", "secret").Result;
                Assert.Equal(JdoeGUID, user.m_UserGUID);
                // Neither failed login (an unknown name, then an empty password) replaces the
                // cached jdoe, because the helper caches only a user it found, so the login state
                // below still names jdoe.
                Assert.Null(client.PerformLoginAsync(owner, "nobody", "secret").Result);
                Assert.Null(client.PerformLoginAsync(owner, "jdoe", "").Result);

                Assert.Equal("jdoe", client.GetLoginStateAsync(owner).Result.CachedCredentials.m_UserName);
                Assert.Equal("jdoe", client.SwitchUserDlgAsync(owner).Result.m_UserName);
                client.ConfigureLoginDlgAsync(owner).Wait();
                client.LogoutAsync(owner).Wait();
                Assert.Null(client.GetLoginStateAsync(owner).Result.CachedCredentials);
            });
        }

        [Fact]
        public void AccountsByRegionCanBeEditedAndShowDeleteAndRestore()
        {
            WithStartedClient((client, owner) =>
            {
                PdbUserInfo[] accounts = client.GetUserAccountsAsync(owner, RegionA).Result;
                // The helper's seed list holds admin and jdoe in region A and asmith in region B,
                // in that order, so filtering by region A gives exactly these two names.
                Assert.Equal(new[] { "admin", "jdoe" }, accounts.Select(a => a.m_UserName));

                // The helper answers with whether the account exists and the request is not
                // read-only; both hold here, so the answer is true.
                Assert.True(client.EditUserAccountAsync(owner, JdoeGUID, false).Result);

                client.DeleteUserAccountAsync(owner, JdoeGUID).Wait();
                Assert.True(client.GetUserAccountsAsync(owner, RegionA).Result.Single(a => a.m_UserGUID == JdoeGUID).m_bDeleted);
                client.RestoreUserAccountAsync(owner, JdoeGUID).Wait();
                Assert.False(client.GetUserAccountsAsync(owner, RegionA).Result.Single(a => a.m_UserGUID == JdoeGUID).m_bDeleted);
            });
        }

        [Fact]
        public void ValidateSchemaGivesTheNumberInRangeAndTheHelpersErrorOutside()
        {
            WithStartedClient((client, owner) =>
            {
                Assert.Equal(42, client.ValidateSchemaAsync(owner, 40, 50).Result);
                // 43 is above the helper's schema number 42, so the operation throws.
                // GetAwaiter().GetResult() rethrows that error itself rather than an
                // AggregateException, so its message can be checked.
                Exception ex = Assert.ThrowsAny<Exception>(() => client.ValidateSchemaAsync(owner, 43, 50).GetAwaiter().GetResult());
                Assert.Contains("not in [43, 50]", ex.Message);
            });
        }

        [Fact]
        public void SyncAndPackageChangesAnswerAfterPolling()
        {
            WithStartedClient((client, owner) =>
            {
                Stopwatch watch = Stopwatch.StartNew();
                Assert.True(client.SyncAsync(owner).Result);
                Assert.True(client.PackageChangesAsync(owner, "changes").Result);
                // The helper delays each of these operations by 1500 ms, and they run one after
                // the other, so together they take at least 3000 ms.
                Assert.True(watch.ElapsedMilliseconds >= 3000);
            });
        }

        /// <summary>
        /// Records the activations that the parent window forwards.
        /// </summary>
        class ActivationRecorder : IBaseIPC
        {
            public int Activations;
            public void KeepAlive() { }
            public void SetKeepAliveTimeout(int seconds) { }
            public bool IsComplete(Guid operationID) { return false; }
            public string GetResults(Guid operationID) { return "{}"; }
            public int GetProcessID() { return 0; }
            public void Activate(Guid operationID) { Activations++; }
        }

        [Fact]
        public void ParentFormForwardsTheAppsActivationButNotItsDeactivation()
        {
            const int WM_ACTIVATEAPP = 0x001C;
            ActivationRecorder recorder = new ActivationRecorder();
            // ClientParentForm is not public, so the test finds its type and its protected WndProc
            // by name and builds the form from an IBaseIPC and an operation ID.
            Type formType = typeof(PdbSyncClientForm).Assembly.GetType("PdbSyncClientLib.ClientParentForm");
            MethodInfo wndProc = formType.GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            using (Form form = (Form)Activator.CreateInstance(formType, recorder, Guid.NewGuid()))
            {
                // For WM_ACTIVATEAPP, a zero wParam means the application is being deactivated and
                // a nonzero one that it is being activated; reading form.Handle here also creates
                // the window.
                wndProc.Invoke(form, new object[] { Message.Create(form.Handle, WM_ACTIVATEAPP, IntPtr.Zero, IntPtr.Zero) });
                Assert.Equal(0, recorder.Activations);
                wndProc.Invoke(form, new object[] { Message.Create(form.Handle, WM_ACTIVATEAPP, (IntPtr)1, IntPtr.Zero) });
                Assert.Equal(1, recorder.Activations);
            }
        }

        [Fact]
        public void SiteLicenceRequestIsRefusedWithTheHelpersMessage()
        {
            WithStartedClient((client, owner) =>
            {
                Exception ex = Assert.ThrowsAny<Exception>(() => client.HandleSiteLicenseRequestAsync(owner, new byte[] { 1, 2, 3 }).GetAwaiter().GetResult());
                // The exact equality shows that the client raises the helper's error with its
                // message unchanged.
                Assert.Equal("The site licence request was refused", ex.Message);
            });
        }
    }
}
