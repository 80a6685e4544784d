using System;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace RENVETRA
{
    public static class PublicLib
    {
        /// <summary>
        /// 현재 날짜(getdate)) 가져오기
        /// </summary>
        public static DateTime ServerDateTime(string dbKind, string orgName, int addDays)
        {
            // If the query fails, the local clock plus addDays is returned instead of the server time.
            DateTime dt = DateTime.MinValue;
            try
            {
                dt = DateTime.Now.AddDays(addDays);
                string sql = @"
select getdate() as sysDate";
                DataTable dataTable = AppLib.SelectQuery(dbKind, orgName, sql);
                if (dataTable != null)
                {
                    // Parses the server time from its text form with the current culture. A parse
                    // failure falls back to the local time, with addDays applied.
                    dt = DateTime.Parse(dataTable.Rows[0]["sysDate"].ToString());
                    if (addDays != 0) dt = dt.AddDays(addDays);
                }
                return dt;
            }
            catch (Exception ex)
            {
                return dt;
            }
        }

        /// <summary>
        /// 메세지 박스 표시
        /// </summary>
        public static void ShowMessage(Form form, string kind,  string message, Exception ex)
        {
            string exMessage = message;
            string errTitle = string.Empty;
            // The exception text goes on a new line only when there is a caller message before it.
            if (ex != null)
            exMessage = exMessage
                      + (!string.IsNullOrWhiteSpace(exMessage) ? Environment.NewLine : string.Empty)
                      + ex.Message;
            
            MessageBoxButtons buttons = MessageBoxButtons.OK;
            bool isWarning = kind == "오류";
            // kind is used as the title; an error shows the warning icon, every other kind Asterisk.
            MessageBox.Show(form, exMessage, kind, buttons, isWarning ? MessageBoxIcon.Warning : MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }

       

        /// <summary>
        /// 생년월일로 나이 구하기
        /// </summary>
        public static string GetAgeByBirth(string birthDay)
        {
            int val = 0;
            // Needs at least 8 characters that parse as an int, for example "19900515". A longer
            // string that overflows int is refused.
            if (birthDay.Length < 8 || !int.TryParse(birthDay, out val)) return string.Empty;

            int year = int.Parse(DateTime.Now.ToString("yyyy"));
            int birth = int.Parse(birthDay.Substring(0, 4));

            // One year less while this year's birthday (month and day) has not come yet.
            int ageCount = year - birth;
            if (string.CompareOrdinal(DateTime.Now.ToString("MMdd"), birthDay.Substring(4, 4)) < 0) ageCount--;

            return ageCount.ToString();            
        }

       public static string GetRedirectScript(string nextPageMessage, string nextPageUrl)
        {
           // Both values are escaped because they are placed inside single-quoted script string
           // literals.
           return "window.onload = function(){ alert('"+ JsString(nextPageMessage) + "');window.location = '"+ JsString(nextPageUrl) + "'; }";
        }

        private static string JsString(string s)
        {
            if (s == null) return string.Empty;
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c == '\\' || c == '\'' || c == '"' || c < ' ' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }

    
}
