using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace KUService
{
    [WebService(Namespace = "KUService")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class KUService1 : System.Web.Services.WebService
    {
        public DataSet dataSet = new DataSet();
        IniFile INI = null;
        string pathDir = string.Empty;
        //one request at a time picks a free name and creates its file
        static readonly object fileLock = new object();

        public KUService1()
        {
        //----------------------------------------------------------------------
        //-------------------------Init setting by My.INI-----------------------
        //----------------------------------------------------------------------
        string path = "C:\\My.ini";
        //check if the ini file exists
        if (File.Exists(path) == false)
            pathDir = "c:\\shared";
        else
        {
            INI = new IniFile(path);
            //read the value of "dir" for the key path in the ini file
            //into the variable pathDir
            pathDir = INI.IniReadValue("path", "dir");
        }
        //check if the target directory exists,
        //otherwise create it
        CheckAndCreate(pathDir);
        //write the "back slash" (e.g. C:\public\) as separator
        //into the path string
        pathDir += Path.DirectorySeparatorChar;
        }

        #region Create xml (use For KU test)
        [WebMethod]
        public void KU(string str,string tname)
        {
            //---------------------------Get date
            DateTime now=DateTime.Now;
            string strdate=now.Day.ToString();
            string strmonth=now.Month.ToString();
            string stryear=now.Year.ToString();
            // Day and month are padded to two digits, so day 5 of month 3 gives "0503".
            if(strdate.Length==1)strdate="0"+strdate;
            if(strmonth.Length==1)strmonth="0"+strmonth;

            //------------------Set initial name of xml file
            string s=pathDir+tname+"-"+strdate+strmonth+stryear+".001";
            // Path.GetFullPath resolves ".." segments, so a tname that climbs out of pathDir or
            // holds a rooted path is refused before any file is touched.
            if (!IsInsideFolder(s + ".xml"))
                throw new ArgumentException("Invalid name.", "tname");
            string suffix = "";
            int num = 2;
            FileStream fs;
            // Choosing the free name and creating the file happen together, so two requests in
            // this process can't both claim the same counter.
            lock (fileLock)
            {
                while (File.Exists(s + ".xml") == true)
                {
                    if (num < 10)
                        suffix = ".00" + num.ToString();
                    else
                    {
                        if (num < 100)
                            suffix = ".0" + num.ToString();
                        else
                            suffix = "." + num.ToString();
                    }
                    // s has no ".xml" yet, so GetFileNameWithoutExtension drops the previous
                    // counter and the new one replaces it: "A-0503YYYY.001" becomes
                    // "A-0503YYYY.002". From 100 on, the counter simply grows to ".100", ".101"
                    // and so on.
                    s = pathDir + Path.GetFileNameWithoutExtension(s) + suffix;
                    num += 1;
                }
                s += ".xml";
                //------------Create file by initial name and write the xml
                fs = new FileStream(s, FileMode.Create, FileAccess.Write);
            }
            // The file already exists under its name, so writing can happen outside the lock.
            byte[] tmp = Encoding.UTF8.GetBytes(str);
            fs.Write(tmp, 0, tmp.Length);
            fs.Close();
        }

        private bool IsInsideFolder(string file)
        {
            string baseFull = Path.GetFullPath(pathDir);
            // A trailing separator keeps a sibling such as "C:\shared2\" from matching the base
            // "C:\shared".
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string fileFull = Path.GetFullPath(file);
            // The case-insensitive compare follows Windows path rules.
            return fileFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
        #region MD5
        private string GetMD5Hash(string input)
        {
            //------------Create New md5
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            //convert input string to byte
            byte[] data = Encoding.UTF8.GetBytes(input);
            //create md5 hash
            data = md5.ComputeHash(data);
            //Create new StringBuilder
            StringBuilder sBuilder = new StringBuilder();
            // "x2" gives two hex digits per byte, so the 16-byte hash becomes 32 characters.
            foreach(byte b in data)
                sBuilder.Append(b.ToString("x2").ToLower());
            //Return MD5
            return sBuilder.ToString();
        }
        #endregion

        #region Directory Exists
        /// <summary>
        /// check if the target directory exists,
        /// otherwise create it
        /// </summary>
        /// <param name="path"></param>
        private void CheckAndCreate(string path)
        {
            //check if the directory exists
            if (!Directory.Exists(path))
            {
                try
                {
                    //create the target directory if it does not exist
                    Directory.CreateDirectory(path);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        #endregion

        #region Sets DateTimeMode on columns of DataType DateTime contained in a DataTable and returns a copy of this DataTable in a DataSet
        private DataSet SetUtcDateTime(DataTable sr) {
            DataSet dataSet = new DataSet();
            dataSet.Locale = System.Globalization.CultureInfo.InvariantCulture;
            // Clone copies the schema without rows. DateTimeMode can only be switched to Utc while
            // the table is empty, so the rows are imported afterwards.
            DataTable dataTable = sr.Clone();
            Boolean columnsTypeDateTime = false;

            foreach(DataColumn dc in dataTable.Columns) {
                if(dc.DataType == System.Type.GetType("System.DateTime")) {
                    dc.DateTimeMode = DataSetDateTime.Utc;
                    columnsTypeDateTime = true;
                }
            }

            if(columnsTypeDateTime) {
                foreach(DataRow dr in sr.Rows)
                    dataTable.ImportRow(dr);
                dataSet.Tables.Add(dataTable);
            }
            else {
                // With no DateTime column there is nothing to change, so a plain copy is enough.
                dataSet.Tables.Add(sr.Copy());
            }
            return dataSet;
        }
        #endregion
    }
}
