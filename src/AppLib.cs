/*
 * Reads settings from a fixed XML file and uses them to open SQL Server connections and run SQL
 * text against one of two databases. The two connection builders call GetConfigValue for each
 * setting, assemble a connection string and hand back an already open connection. SelectQuery and
 * ExecuteQuery pick a builder by dbKind, run the statement and close the connection in a finally
 * block. They report any failure as null or -1 rather than throwing. GetConfig reads the same file
 * on its own, taking every child of HospitalInfo.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using VAkos;




namespace RENVETRA
{
    public class AppLib
    {
        /// <summary>
        /// Builds a dictionary from the HospitalInfo settings, setting name to value.
        /// </summary>
        public static Dictionary<string, string> GetConfig()
        {
              
            Dictionary<string, string> dc = new Dictionary<string, string>(); 
            string fileXML = @"C:\LabSpear\RENVETRA.xml";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(fileXML);
            foreach (XmlNode aNode in xmlDoc.SelectNodes("/*/HospitalInfo/*"))
            {
                // Element names become keys, so a repeated name makes Dictionary.Add throw, and an
                // element without a value attribute fails on the null attribute; neither case is
                // caught here.
                dc.Add(aNode.Name, aNode.Attributes["value"].Value);
            }
            return dc;
        }
        public static string GetConfigValue(string group, string id)
        {
            try
            {                
                string fileXML = @"C:\LabSpear\RENVETRA.xml";
                Xmlconfig config = new Xmlconfig(fileXML, false);
                string key = group + "/" + id;
                // A missing file yields an empty string. The catch also turns any exception from
                // building the config or looking up the key into an empty string.
                if (!File.Exists(fileXML)) return string.Empty;
                // The key joins group and id with a slash, so ("DBInfo", "ip") looks up DBInfo/ip;
                // stored text such as "R amp D" comes back as "R & D", while "example" is
                // unchanged because amp sits inside a longer word.
                string value = config.Settings[key].Value;
                // Every "amp" that stands as a word of its own in the stored text becomes "&".
                if (value.Contains("amp")) value = Regex.Replace(value, @"\bamp\b", "&");
                return value;
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }

        public static void CreateAppConfigFolder(string fileName)
        {
            // The argument is treated as a directory path, and Create also builds any missing
            // parent directories.
            DirectoryInfo di = new DirectoryInfo(fileName);
            if (!di.Exists)
                di.Create();
        }

        /// <summary>
        /// EMR MSSSQL 연결
        /// </summary>
        public static SqlConnection GetConnEMR()
        {
            string ip, port, id, pw, name;
            string dbConect;
            ip = GetConfigValue("DBInfo", "ip");
            port = GetConfigValue("DBInfo", "port");
            id = GetConfigValue("DBInfo", "id");
            pw = GetConfigValue("DBInfo", "password");
            name = GetConfigValue("DBInfo", "name");

            // Settings that are missing come back as empty strings. A blank port leaves the server
            // as the bare ip; otherwise ip and port are joined with a comma, so dbhost and 5000
            // give Data Source=dbhost,5000;.
            if (string.IsNullOrWhiteSpace(port))
            {
                dbConect = string.Format("Data Source={0};", ip) +
                           string.Format("Initial Catalog={0};", name) +
                           string.Format("User Id={0};", id) +
                           string.Format("Password={0};", pw);
            }
            else
            {
                dbConect = string.Format("Data Source={0},{1};", ip, port) +
                           string.Format("Initial Catalog={0};", name) +
                           string.Format("User Id={0};", id) +
                           string.Format("Password={0};", pw);
            }
            // On success the caller owns an open connection and must close it; on failure the
            // error text appears in a message box and null is returned.
            try
            {                
                SqlConnection conn = new SqlConnection(dbConect);
                conn.Open(); // 연결  
                return conn;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }



        

        /// <summary>
        /// OBRINIA MSSQL 연결
        /// </summary>
        public static SqlConnection GetConnOBRINIA()
        {
            string ip, port, id, pw, name;
            ip = GetConfigValue("OBRINIA", "ip");
            // Only ip, id and password come from the OBRINIA group; an empty ip falls back to the
            // fixed address, and port and catalog are always the fixed values.
            if (string.IsNullOrWhiteSpace(ip)) ip = "203.0.113.10";
            port = "4433";
             id = GetConfigValue("OBRINIA", "id");
             pw = GetConfigValue("OBRINIA", "password");
            name = "LabSpearITG";

            string dbConect =  string.Format("Data Source={0},{1};", ip, port) +
                               string.Format("Initial Catalog={0};", name) +
                               string.Format("User Id={0};", id) +
                               string.Format("Password={0};", pw);
            try
            {
                SqlConnection conn = new SqlConnection(dbConect);
                conn.Open(); // 연결   
                return conn;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Opens a new connection for each call and always closes it before returning. Any dbKind
        /// other than "OBRINIA" goes to the EMR database.
        /// </summary>
        public static DataTable SelectQuery(string dbKind,  string orgName, string sql) // DataTabel 타입으로 결과 값 가져오기. 
        {
            try
            {
                SqlConnection conn;
                if (dbKind == "OBRINIA") conn = GetConnOBRINIA();
                else conn = GetConnEMR();
                try
                {
                    DataTable dataTable = new DataTable();
                    SqlDataAdapter adapter = new SqlDataAdapter(new SqlCommand()
                    {
                        Connection = conn,
                        CommandText = sql
                    });
                    // Fill runs the SQL text as given and, because the connection was already
                    // open, leaves it open for the finally block to close.
                    adapter.Fill(dataTable);

                    return dataTable;
                }
                catch (System.Exception ex)
                {
                    return null;
                }
                finally
                {
                    // When the builder returned null, the query throws, this check throws too, and
                    // the outer catch still returns null.
                    if ( conn.State == ConnectionState.Open)   conn.Close();
                }
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }

        public static int ExecuteQuery(string dbKind, string orgName, string sql)
        {
            try
            {
                SqlConnection conn;
                if (dbKind == "OBRINIA") conn = GetConnOBRINIA();
                else conn = GetConnEMR(); 
                try
                {
                    // A semicolon is appended, so "delete from T" is sent as "delete from T;".
                    string sqlFormat = sql + ";";

                    // The result is the count of affected rows; a failure at any step comes back
                    // as -1 through either catch.
                    return  new SqlCommand() { Connection = conn, CommandText = sqlFormat }.ExecuteNonQuery();                   
                }
                catch (System.Exception ex)
                {
                    return -1;
                }
                finally
                {
                    if ( conn.State == ConnectionState.Open) conn.Close();

                }
            }
            catch (System.Exception ex)
            {
                return -1;
            }           
        }

    }




}
