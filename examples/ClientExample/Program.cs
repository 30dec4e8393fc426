/*
 * Drives one PdbSyncClientForm through a fixed series of helper operations from a window's Shown
 * handler and prints each result. The startup pipe name is the first argument, or a new name for a
 * PdbSyncHelper.exe started here from the program's folder. StartAsync must run first, since it
 * opens the operations pipe that the later calls use.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using PdbSyncClientLib;

namespace ClientExample
{
    /// <summary>
    /// A WinForms program that has the helper do its sync work. Its argument is the helper's
    /// startup pipe; with none, it starts the stand-in helper that the build puts beside it.
    /// </summary>
    static class Program
    {
        const string Region = "{0A000000-0000-0000-0000-00000000000A}";

        [STAThread]
        static void Main(string[] args)
        {
            Logging.ConfigureLog4net("ClientExample");

            Process helper = null;
            // Format "N" gives 32 hex digits without hyphens, so each run gets its own pipe name.
            string startupPipe = (args.Length > 0) ? args[0] : "ClientExample-" + Guid.NewGuid().ToString("N");
            if (args.Length == 0)
            {
                helper = Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PdbSyncHelper.exe"), startupPipe);
            }

            Form form = new Form { Text = "Client example" };
            // Operations run once the form is shown, since each one waits in a modal window over
            // it.
            form.Shown += async (sender, e) =>
            {
                using (PdbSyncClientForm client = new PdbSyncClientForm(startupPipe))
                {
                    // The operations pipe name is the startup name plus "-ops".
                    await client.StartAsync(form, startupPipe + "-ops");
                    Console.WriteLine("Started the helper's sync operations");

                    PdbUserInfo user = await client.PerformLoginAsync(form, "jdoe", "secret");
                    Console.WriteLine("Logged in: {0} ({1})", user.m_UserName, user.m_FullName);
                    Console.WriteLine("Login state: {0}", await client.GetLoginStateAsync(form));

                    PdbUserInfo[] accounts = await client.GetUserAccountsAsync(form, Region);
                    Console.WriteLine("Accounts in the region: {0}", string.Join(", ", accounts.Select(a => a.m_UserName)));

                    await client.DeleteUserAccountAsync(form, user.m_UserGUID);
                    // Single throws unless the user's GUID appears exactly once in the list.
                    Console.WriteLine("{0} deleted: {1}", user.m_UserName, (await client.GetUserAccountsAsync(form, Region)).Single(a => a.m_UserGUID == user.m_UserGUID).m_bDeleted);
                    await client.RestoreUserAccountAsync(form, user.m_UserGUID);
                    Console.WriteLine("{0} deleted after restore: {1}", user.m_UserName, (await client.GetUserAccountsAsync(form, Region)).Single(a => a.m_UserGUID == user.m_UserGUID).m_bDeleted);

                    Console.WriteLine("Schema: {0}", await client.ValidateSchemaAsync(form, 40, 50));
                    Console.WriteLine("Synced: {0}", await client.SyncAsync(form));
                }
                // Closing the form ends Application.Run.
                form.Close();
            };
            try
            {
                Application.Run(form);
            }
            finally
            {
                // Kill runs only for a helper started here, and it runs even when the message loop
                // throws.
                helper?.Kill();
            }
        }
    }
}
