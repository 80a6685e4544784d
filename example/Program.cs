// A host program's part: it reads the settings, writes and reads lab results in EMR, reads the
// date of OBRINIA and shows a summary in a message box.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using RENVETRA;

class Program
{
    static void Main()
    {
        AppLib.CreateAppConfigFolder(@"C:\LabSpear");
        StringBuilder summary = new StringBuilder();
        foreach (KeyValuePair<string, string> setting in AppLib.GetConfig())
            summary.AppendLine(setting.Key + ": " + setting.Value);
        int added = AppLib.ExecuteQuery("EMR", "lab", "create table result (patient nvarchar(20), test nvarchar(20), value real); "
            + "insert into result values ('Kim', 'HbA1c', 5.4), ('Lee', 'HbA1c', 6.1)");
        summary.AppendLine("EMR rows added: " + added);
        foreach (DataRow row in AppLib.SelectQuery("EMR", "lab", "select patient, test, value from result").Rows)
            summary.AppendLine(string.Join(" ", row.ItemArray));
        summary.AppendLine("OBRINIA date: " + PublicLib.ServerDateTime("OBRINIA", "lab", 0));
        summary.AppendLine("Age of 19901231: " + PublicLib.GetAgeByBirth("19901231"));
        summary.AppendLine(PublicLib.GetRedirectScript("Saved", "result.aspx"));
        Console.Write(summary);
        PublicLib.ShowMessage(null, "RENVETRA example", summary.ToString(), null);
    }
}
