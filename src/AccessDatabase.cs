/*
 * Keeps one Jet OLE DB connection to a per-user Access file, plus one command and one reader,
 * behind the GeneralDatabase calls. A caller opens the connection, builds a command with
 * createCmd, adds parameters, runs it, steps rows with movenext and reads columns by position,
 * then closes the command and connection. getDataBaseLocation puts the working file in place,
 * copying it from the program folder on first use.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace XSearchLib.Utility
{
    //http://csharp-station.com/Tutorial/AdoDotNet/lesson05
    public class AccessDatabase : GeneralDatabase
    {


        private OleDbConnection _conn;
        private OleDbCommand _cmd;
        private OleDbDataReader _reader;

        public override void createConnection()
        {

            // The Jet provider opens whatever path getDataBaseLocation returns, and that call may
            // first copy the seed file into place.
            _conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + getDataBaseLocation());
            _conn.Open();
        }

        public override void closeConnection()
        {
            // The reader and command are released before the connection, and the field is set to
            // null, so a second call does nothing.
            closeReader();
            closeCmd();

            if (_conn != null)
            {
                if (_conn.State != ConnectionState.Closed)
                {
                    _conn.Close();
                }

                _conn = null;
            }
        }



        public override void executeNonQuery()
        {
            _cmd.ExecuteNonQuery();
        }

        public override void executeReader() {
            _reader = _cmd.ExecuteReader();
        }

        public override bool movenext() {
            if (_reader == null) {
                return false;
            }
            return _reader.Read();
        }

        /// <summary>
        /// Returns null both when no reader has run and when the column is a database NULL;
        /// movenext must have returned true first.
        /// </summary>
        public override string getString(int pos) {
            if (_reader == null) {
                return null;
            }
            if (_reader.IsDBNull(pos)) {
                return null;
            }
            return _reader.GetString(pos);
        }

        /// <summary>
        /// The value -1 means no reader or a NULL column, so a stored -1 cannot be told apart from
        /// those cases.
        /// </summary>
        public override int getInt(int pos) {
            if (_reader == null) {
                return -1;
            }
            if (_reader.IsDBNull(pos)) {
                return -1;
            }
            return _reader.GetInt32(pos);
        }

        public override void closeReader() {
            if (_reader != null) {
                _reader.Close();
            }
            _reader = null;
        }


        /// <summary>
        /// OLE DB binds parameters by the order they are added, not by name, so calls must follow
        /// the order of the placeholders in the SQL.
        /// </summary>
        public override void addCmdParam(string name, object param) {
            // make sure the prameters never are in byname-mode!
            name = name.Replace('?', '@');
            _cmd.Parameters.AddWithValue(name, param);
        }


        public override void createCmd(string sql) {
            
            // make sure the prameters never are in byname-mode!
            sql = sql.Replace('?','@');
            

            _cmd = new OleDbCommand(sql, _conn);
        }

        public override void closeCmd() {
            closeReader();

            if (_cmd != null) {
                _cmd.Dispose();
            }
            _cmd = null;
        }

        /// <summary>
        /// Shortcut to the database path name
        /// </summary>
        protected string getDataBaseLocation() {


            // The seed file sits beside the entry program; the working copy goes in the user's
            // application data folder, for example <AppData>\indexdata.mdb.
            Assembly asm = Assembly.GetEntryAssembly();
            string baseFile = Path.GetDirectoryName(asm.Location) + "\\indexdata.mdb";
            string userFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\indexdata.mdb";

            // The copy happens only when the file is missing, so later runs keep the user's data;
            // File.Copy throws if the seed file is absent.
            if (!File.Exists(userFile)) {

                
                File.Copy(baseFile, userFile);

            }
            
            return userFile;
       

        }

       

    }
}
