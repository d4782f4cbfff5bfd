/*
 * Writes back-end settings to a registry key under the current user, then has
 * GeneralDatabase.Factory build the database object. It inserts one maildata row for each
 * remaining argument and prints every row's id and subject. The registry is written before Factory
 * is called.
 */
using System;
using Microsoft.Win32;
using XSearchLib.Utility;

namespace Example
{
    /// <summary>
    /// Does the calling program's part: stores the back end's settings where GeneralDatabase.Factory
    /// reads them, stores one maildata row for each SUBJECT and prints every stored row.
    /// Example.exe mysql HOST USER PASSWORD DATABASE [SUBJECT...] | Example.exe access [SUBJECT...]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Any first argument other than "mysql" takes the type "1" path, which writes no
            // connection settings.
            bool mysql = args[0] == "mysql";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("software\\TalreVo\\XOutlookSearch"))
            {
                key.SetValue("DATABASE_TYPE", mysql ? "2" : "1");
                if (mysql)
                {
                    key.SetValue("DATABASE_MYSQL_HOST", args[1]);
                    key.SetValue("DATABASE_MYSQL_USERNAME", args[2]);
                    key.SetValue("DATABASE_MYSQL_PASSWORD", args[3]);
                    key.SetValue("DATABASE_MYSQL_DATABASE", args[4]);
                }
            }

            GeneralDatabase db = GeneralDatabase.Factory();
            db.createConnection();
            string[] columns = { "folderpath", "fullfolderpath", "mailfrom", "fromname", "mailto", "mailsubject",
                "entryid", "mailbody", "dtCreationTime", "profilename", "storeid" };
            // Subjects follow the four mysql settings (index 5) or the type alone (index 1), so
            // "access a b" inserts two rows.
            for (int i = mysql ? 5 : 1; i < args.Length; i++)
            {
                // The literal supplies the first "?" and the separator the rest, giving "values
                // (?folderpath, ?fullfolderpath, ...)".
                db.createCmd("insert into maildata (" + string.Join(", ", columns) + ") values (?" + string.Join(", ?", columns) + ")");
                foreach (string column in columns)
                {
                    // Each column but mailsubject gets an empty string.
                    db.addCmdParam("?" + column, column == "mailsubject" ? args[i] : "");
                }
                db.executeNonQuery();
                db.closeCmd();
            }

            db.createCmd("select maildataid, mailsubject from maildata order by maildataid");
            db.executeReader();
            while (db.movenext())
            {
                Console.WriteLine(db.getInt(0) + " " + db.getString(1));
            }
            db.closeConnection();
        }
    }
}
