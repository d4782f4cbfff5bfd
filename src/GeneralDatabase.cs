/*
 * Base type for the database back ends, with a factory that uses a registry setting to choose
 * between MySQL and Access.
 */
using System;
using System.Data.OleDb;
using System.Data.Common;
using System.Windows.Forms;
using Utility.ModifyRegistry;
using MySql.Data.MySqlClient;


namespace XSearchLib.Utility
{
    public class GeneralDatabase
    {
 
        /// <summary>
        /// Reads DATABASE_TYPE under the current user's key: "2" builds a MysqlDatabase and any
        /// other result builds an AccessDatabase. The MySQL constructor already connects to check
        /// its table, so this call can show a dialog or throw.
        /// </summary>
        public static GeneralDatabase Factory() {
            ModifyRegistry mr = new ModifyRegistry();
            mr.BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
            mr.SubKey = "software\\TalreVo\\XOutlookSearch";
            if (mr.Read("DATABASE_TYPE") == "2")
            {
                return new MysqlDatabase();
            }
            else {
                return new AccessDatabase();
            }
        }

        /// <summary>
        /// Connection, execute and parameter calls do nothing here, while the read and command
        /// calls throw, so a plain GeneralDatabase cannot run a query.
        /// </summary>
        public virtual void createConnection() {
        }

        public virtual void closeConnection() {
        }
        public virtual void executeNonQuery(){
        }
        public virtual void executeReader(){
        }
        public virtual bool movenext() {
            throw new Exception("Not implemented!");
        }
        public virtual string getString(int pos) {
            throw new Exception("Not implemented!");
        }
        public virtual int getInt(int pos) {
            throw new Exception("Not implemented!");
        }
 
        public virtual void closeReader() {
            throw new Exception("Not implemented!");
        }


        public virtual void addCmdParam(string name, object param) {
        }

        public virtual void createCmd(string sql) {
            throw new Exception("Not implemented!");
        }

       

        public virtual void closeCmd() {
            throw new Exception("Not implemented!");
        }

    }
}
