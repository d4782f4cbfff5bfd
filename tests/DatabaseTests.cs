/*
 * Tests the database back ends through registry settings under the current user's key. Each test
 * writes DATABASE_* values, then builds a back end by factory or constructor, or runs Example.exe
 * under mono as a separate process and checks what it prints. MySQL results are checked by
 * querying the local server directly through sql. Dialogs that the constructors show are answered
 * by a background thread that watches open forms. Settings persist in the registry between tests,
 * so the constructor restores the MySQL connection values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using Xunit;
using XSearchLib.Utility;

// The tests share the registry key and the MariaDB database that .ci/run makes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XSearchLib.Tests
{
    public class DatabaseTests
    {
        private const string KEY = "software\\TalreVo\\XOutlookSearch";

        /// <summary>
        /// xUnit builds a new instance for each test, so these values are reset before every test,
        /// undoing for example the empty database name left by
        /// mysqlAsksBeforeCreatingMissingMaildata.
        /// </summary>
        public DatabaseTests()
        {
            setting("DATABASE_MYSQL_HOST", "localhost");
            setting("DATABASE_MYSQL_USERNAME", "xsearch");
            setting("DATABASE_MYSQL_PASSWORD", "xsearch");
            setting("DATABASE_MYSQL_DATABASE", "xsearch");
        }

        [Fact]
        public void factoryPicksBackEndByDatabaseType()
        {
            // The MysqlDatabase constructor may show the missing-table dialog, so it runs under
            // answering with Yes and the call cannot hang on the dialog.
            setting("DATABASE_TYPE", "2");
            GeneralDatabase db = null;
            answering(DialogResult.Yes, () => db = GeneralDatabase.Factory());
            Assert.IsType<MysqlDatabase>(db);

            setting("DATABASE_TYPE", "1");
            Assert.IsType<AccessDatabase>(GeneralDatabase.Factory());
            // With the value deleted, Factory still yields AccessDatabase, so Access is what an
            // unset type gives.
            setting("DATABASE_TYPE", null);
            Assert.IsType<AccessDatabase>(GeneralDatabase.Factory());
        }

        [Fact]
        public void mysqlAsksBeforeCreatingMissingMaildata()
        {
            // Dropping maildata makes the first constructor show the dialog. Answering No leaves
            // the table absent, so the scalar is null. Yes creates it, and the third constructor
            // finds it and shows nothing, so answering returns false.
            sql("drop table if exists maildata");
            Assert.True(answering(DialogResult.No, () => new MysqlDatabase()));
            Assert.Null(sql("show tables like 'maildata'"));

            Assert.True(answering(DialogResult.Yes, () => new MysqlDatabase()));
            Assert.Equal("maildata", sql("show tables like 'maildata'"));
            Assert.False(answering(DialogResult.No, () => new MysqlDatabase()));

            // With no database chosen the server refuses the table listing; the connection must not stay open.
            setting("DATABASE_MYSQL_DATABASE", "");
            // Counting the server processes of user xsearch before and after the failing
            // constructor shows whether it left a connection open.
            string count = "select count(*) from information_schema.processlist where user = 'xsearch'";
            object open = sql(count);
            Assert.Throws<MySqlException>(() => new MysqlDatabase());
            Assert.Equal(open, sql(count));
        }

        [Fact]
        public void mysqlRunsCommandCycle()
        {
            MysqlDatabase db = null;
            answering(DialogResult.Yes, () => db = new MysqlDatabase());
            string subject = Guid.NewGuid().ToString();
            // The child process writes a row with a fresh subject through the mysql back end. Its
            // output is expected as the id, a space, the subject and a newline.
            Assert.Matches("\\d+ " + subject + "\n", example("", "mysql", "localhost", "xsearch", "xsearch", "xsearch", subject));

            // Before any reader is executed, movenext returns false rather than throwing.
            Assert.False(db.movenext());
            db.createConnection();
            db.createCmd("select mailsubject, maildataid, null, null from maildata where mailsubject = ?subject");
            db.addCmdParam("?subject", subject);
            db.executeReader();
            Assert.True(db.movenext());
            Assert.Equal(subject, db.getString(0));
            Assert.True(db.getInt(1) > 0);
            // A null column reads as null from getString and as -1 from getInt.
            Assert.Null(db.getString(2));
            Assert.Equal(-1, db.getInt(3));
            Assert.False(db.movenext());
            db.closeConnection();
            // A second close is tolerated, and after closing movenext is false again.
            db.closeConnection();
            Assert.False(db.movenext());
        }

        [Fact]
        public void accessCopiesTemplateOnceAndRunsCommandCycle()
        {
            // A fresh temporary folder serves as the application-data folder, so indexdata.mdb
            // does not exist yet. The second run reuses the copied file, so Two gets id 2 after
            // One.
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(config);
            Assert.Equal("1 One\n", example(config, "access", "One"));
            Assert.True(File.Exists(Path.Combine(config, "indexdata.mdb")));
            Assert.Equal("1 One\n2 Two\n", example(config, "access", "Two"));
        }

        private static void setting(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY))
            {
                if (value == null)
                {
                    // Passing false makes DeleteValue do nothing when the value is absent.
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }

        private static object sql(string text)
        {
            using (MySqlConnection conn = new MySqlConnection("server=localhost;user id=xsearch;password=xsearch;database=xsearch"))
            {
                conn.Open();
                // ExecuteScalar returns the first column of the first row, or null when there are
                // no rows, which is what show tables like yields for a missing table.
                return new MySqlCommand(text, conn).ExecuteScalar();
            }
        }

        /// <summary>
        /// Runs work while another thread gives answer to the maildata dialog; true where it was shown.
        /// </summary>
        private static bool answering(DialogResult answer, Action work)
        {
            bool shown = false;
            bool done = false;
            // Every 100 ms this thread looks for a form with the dialog's title and sets its
            // DialogResult through Invoke on the form's own thread, which closes the modal dialog.
            Thread answerer = new Thread(() =>
            {
                while (!shown && !Volatile.Read(ref done))
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form.Text == "Table does not exists")
                        {
                            form.Invoke((Action)(() => form.DialogResult = answer));
                            shown = true;
                        }
                    }
                    Thread.Sleep(100);
                }
            });
            answerer.Start();
            work();
            // done is set only after work returns, so the poller watches for the whole call. Join
            // ensures shown is final before it is returned.
            Volatile.Write(ref done, true);
            answerer.Join();
            return shown;
        }

        /// <summary>
        /// Runs the example program, with config as its application-data folder where given; returns its output.
        /// </summary>
        private static string example(string config, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe") + "\" " + string.Join(" ", args));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // MONO_IOMAP=all lets mono resolve Windows-style paths, with backslashes and any
            // letter case.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (config != "")
            {
                start.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
            }
            using (Process process = Process.Start(start))
            {
                // All output is read before WaitForExit, so the child cannot block on a full pipe.
                // The argument line serves as the failure message.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, start.Arguments);
                return output;
            }
        }
    }
}
