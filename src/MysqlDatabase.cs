/*
 * Backs the GeneralDatabase calls with MySQL, using a server, user, password and database read
 * from the current user's registry key. Building an instance checks whether the maildata table
 * exists and offers to create it, then closes the connection again. After that, callers follow the
 * same sequence as with Access: open, create a command, add parameters, execute, read, then close.
 * One connection, command and reader are held in fields and shared by all these calls.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using Utility.ModifyRegistry;
using MySql.Data.MySqlClient;



namespace XSearchLib.Utility
{
    public class MysqlDatabase : GeneralDatabase
    {


        private MySqlConnection _conn;
        private MySqlDataReader _reader;
        private MySqlCommand _cmd;

        public MysqlDatabase() {

            try
            {
                // The check opens its own connection and closes it at the end of
                // createMaildataTable, so a new instance starts without one.
                createMaildataTable();
            }
            catch
            {
                // A failed table check or create must not leave the connection open, as the caller
                // never gets this object to close it.
                closeConnection();
                throw;
            }

        }



        public override void createConnection()
        {
            ModifyRegistry mr = new ModifyRegistry();
            mr.BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
            mr.SubKey = "software\\TalreVo\\XOutlookSearch";

            string conStr = "server={0};user id={1}; password={2}; database={3}; pooling=false";
            // The four registry values fill the placeholders in order. Pooling is off, so each
            // Close ends the server connection instead of returning it to a pool.
            conStr = string.Format(conStr, mr.Read("DATABASE_MYSQL_HOST"), mr.Read("DATABASE_MYSQL_USERNAME"), mr.Read("DATABASE_MYSQL_PASSWORD"), mr.Read("DATABASE_MYSQL_DATABASE"));

            _conn = new MySqlConnection(conStr);
            _conn.Open();
        }

        public override void closeConnection()
        {
            // Same teardown order as the Access version: reader, then command, then connection,
            // with the field set to null so a repeat call does nothing.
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

        public override void executeReader()
        {
            _reader = _cmd.ExecuteReader();
        }

        public override bool movenext()
        {
            if (_reader == null)
            {
                return false;
            }
            return _reader.Read();
        }

        /// <summary>
        /// Null covers both a missing reader and a NULL column; call only after movenext returns
        /// true.
        /// </summary>
        public override string getString(int pos)
        {
            if (_reader == null)
            {
                return null;
            }
            if (_reader.IsDBNull(pos))
            {
                return null;
            }
            return _reader.GetString(pos);
        }

        /// <summary>
        /// Returns -1 when no reader has run or the column is NULL, the same as the Access version.
        /// </summary>
        public override int getInt(int pos)
        {
            if (_reader == null)
            {
                return -1;
            }
            if (_reader.IsDBNull(pos))
            {
                return -1;
            }
            return _reader.GetInt32(pos);
        }

        public override void closeReader()
        {
            if (_reader != null)
            {
                _reader.Close();
            }
            _reader = null;
        }


        public override void addCmdParam(string name, object param)
        {
            _cmd.Parameters.AddWithValue(name, param);
        }


        public override void createCmd(string sql)
        {
            _cmd = new MySqlCommand(sql, _conn);
            _cmd.CommandTimeout = 120; // 2 minutes command timeout
        }

        public override void closeCmd()
        {
            closeReader();

            if (_cmd != null)
            {
                _cmd.Dispose();
            }
            _cmd = null;
        }

        /// <summary>
        /// Use this function to determin if table maildata exists
        /// And if not to create it.
        /// </summary>
        private void createMaildataTable() {



            // Lists the tables of the connected database and scans the first column. The match is
            // case-insensitive, so 'MailData' also counts as found.
            bool found = false;
            string sql = "show tables";
            createConnection();
            createCmd(sql);
            executeReader();
            while (movenext()) {
                if (getString(0).ToLower() == "maildata")
                {
                    found = true;
                    break;
                }
            }

            // Closing the command also closes the reader, and MySQL needs that done before another
            // command can run on this connection.
            closeCmd();

            // If the user answers No, nothing is created and construction still succeeds, leaving
            // the table absent.
            if (!found)
            {
                // Ask the user if they wish to create the table
                if (MessageBox.Show("The table 'maildata' does not exists. Create?", "Table does not exists", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Dropping first ensures CREATE TABLE below cannot fail on an existing table
                    // with that name.
                    sql = "DROP TABLE IF EXISTS `maildata`;";
                    createCmd(sql);
                    executeNonQuery();
                    closeCmd();

                    sql = "CREATE TABLE `maildata` ("+
                    "`maildataid` int(10) unsigned NOT NULL AUTO_INCREMENT,"+
                    "`folderpath` text NOT NULL,"+
                    "`fullfolderpath` text NOT NULL,"+
                    "`attachments` int(10) unsigned NOT NULL DEFAULT '0',"+
                    "`mailfrom` text NOT NULL,"+
                    "`fromname` text NOT NULL,"+
                    "`mailto` text NOT NULL,"+
                    "`mailsubject` text NOT NULL,"+
                    "`entryid` text NOT NULL,"+
                    "`mailbody` text NOT NULL,"+
                    "`dtsent` timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,"+
                    "`dtCreationTime` text NOT NULL COMMENT 'formateret yyyy-mm-dd',"+
                    "`deletestatus` int(10) unsigned NOT NULL DEFAULT '1' COMMENT 'sættes til 1 inden hver gennemgang. Efter gennemgang bliver alle forekomster slettet som ikke er sat til 0',"+
                    "`profilename` text NOT NULL COMMENT 'Navnet på profilen',"+
                    "`storeid` text NOT NULL,"+
                    "PRIMARY KEY (`maildataid`)"+
                    ") ENGINE=MyISAM AUTO_INCREMENT=113614 DEFAULT CHARSET=latin1;";

                    

                    createCmd(sql);
                    executeNonQuery();
                    closeCmd();
                   

                }

            }



            // Runs whether or not the table was created, so the new object has no open connection
            // and callers must call createConnection before any command.
            closeConnection();

        }
        


    }


    
}
