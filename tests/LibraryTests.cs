/*
 * Tests the RENVETRA AppLib and PublicLib calls against one shared settings file and two local SQL
 * Server processes, set up once for the test class through the Servers fixture. Servers first
 * writes the settings copy with port 1433, then starts one python script per port and blocks on
 * its first output line before the tests run. Tests that change or delete the settings file
 * restore it with WriteSettings("1433") in a finally block, because every test reads that same
 * file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using RENVETRA;
using Xunit;

// Writes the shipped settings file where AppLib reads it (under Mono: a file of that literal name
// in the output folder) and runs the SQL Server stand-in for EMR (1433) and OBRINIA (4433).
public class Servers : IDisposable
{
    public const string SettingsFile = @"C:\LabSpear\RENVETRA.xml";
    /// <summary>
    /// Resolved against the working directory; the shipped settings file and the server script are
    /// both found from it.
    /// </summary>
    static readonly string Root = Path.GetFullPath("../../../../");
    readonly Process[] processes;

    public Servers()
    {
        WriteSettings("1433");
        processes = new[] { Start(1433), Start(4433) };
    }

    static Process Start(int port)
    {
        Process process = Process.Start(new ProcessStartInfo("python3", Root + "stubs/sqlserver.py " + port)
        { UseShellExecute = false, RedirectStandardOutput = true });
        // ReadLine blocks until the script prints its first line, so the constructor returns only
        // after both scripts have produced output.
        process.StandardOutput.ReadLine();
        return process;
    }

    /// <summary>
    /// Only the quoted "1433" is replaced, so WriteSettings("4433") gives "4433" and
    /// WriteSettings("") leaves an empty port value.
    /// </summary>
    public static void WriteSettings(string port) => File.WriteAllText(SettingsFile,
        File.ReadAllText(Root + "example/RENVETRA.xml").Replace("\"1433\"", "\"" + port + "\""));

    public void Dispose()
    {
        foreach (Process process in processes) process.Kill();
    }
}

public class LibraryTests : IClassFixture<Servers>
{
    [Fact]
    public void ConfigValueIsReadWithAmpAsAmpersand()
    {
        Assert.Equal("127.0.0.1", AppLib.GetConfigValue("DBInfo", "ip"));
        // GetConfigValue is expected to turn the file's escaped ampersand into "&", while
        // GetConfig in the test below returns "amp" unchanged.
        Assert.Equal("Kim & Lee Hospital", AppLib.GetConfigValue("HospitalInfo", "name"));
        Assert.Equal("stamp", AppLib.GetConfigValue("DBInfo", "password"));
    }

    [Fact]
    public void ConfigValueIsEmptyForMissingKeyOrFile()
    {
        Assert.Equal("", AppLib.GetConfigValue("DBInfo", "missing"));
        // Deleting the file checks the empty-string result for a missing file; finally puts the
        // file back for the other tests.
        File.Delete(Servers.SettingsFile);
        try { Assert.Equal("", AppLib.GetConfigValue("DBInfo", "ip")); }
        finally { Servers.WriteSettings("1433"); }
    }

    [Fact]
    public void ConfigHoldsHospitalInfo()
    {
        var expected = new Dictionary<string, string> { { "name", "Kim amp Lee Hospital" }, { "code", "H0001" } };
        Assert.Equal(expected, AppLib.GetConfig());
    }

    [Fact]
    public void ConfigFolderExistsAfterwards()
    {
        // A fresh unique folder, created twice, checks that a second call on an existing folder
        // does not throw.
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        AppLib.CreateAppConfigFolder(folder);
        AppLib.CreateAppConfigFolder(folder);
        Assert.True(Directory.Exists(folder));
        Directory.Delete(folder);
    }

    [Fact]
    public void EmrOpensWithPortAndWithDefaultPort()
    {
        // The empty port checks that GetConnEMR still opens when the settings give no port.
        foreach (string port in new[] { "", "1433" })
        {
            Servers.WriteSettings(port);
            using (SqlConnection conn = AppLib.GetConnEMR()) Assert.Equal(ConnectionState.Open, conn.State);
        }
    }

    [Fact]
    public void ObriniaLogsInWithTheUserOfItsSettings()
    {
        File.WriteAllText(Servers.SettingsFile, File.ReadAllText(Servers.SettingsFile).Replace("DB_USER", "lab"));
        try
        {
            using (SqlConnection conn = AppLib.GetConnOBRINIA())
                Assert.Equal("lab", new SqlConnectionStringBuilder(conn.ConnectionString).UserID);
        }
        finally { Servers.WriteSettings("1433"); }
    }

    [Fact]
    public void CommandAndQueryReachTheirOwnDatabase()
    {
        Assert.Equal(2, AppLib.ExecuteQuery("EMR", "lab", "create table patient (id int, name nvarchar(20)); insert into patient values (1, 'Kim'), (2, null)"));
        DataTable table = AppLib.SelectQuery("EMR", "lab", "select id, name from patient order by id");
        // The test expects the id column back as the string "1", and SQL null as DBNull in the
        // next row.
        Assert.Equal(new object[] { "1", "Kim" }, table.Rows[0].ItemArray);
        Assert.Equal(DBNull.Value, table.Rows[1]["name"]);
        // Creating a table of the same name on OBRINIA succeeds, which shows that the two names
        // reach different servers.
        Assert.Equal(1, AppLib.ExecuteQuery("OBRINIA", "lab", "create table patient (id int); insert into patient values (3)"));
    }

    [Fact]
    public void FailedSqlGivesNullOrMinusOne()
    {
        Assert.Null(AppLib.SelectQuery("EMR", "lab", "select * from missing"));
        Assert.Equal(-1, AppLib.ExecuteQuery("EMR", "lab", "delete from missing"));
    }

    [Fact]
    public void ServerDateAddsDays()
    {
        DateTime date = PublicLib.ServerDateTime("OBRINIA", "lab", 1);
        // The server's time plus one day is compared with local time read after the call, so the
        // gap is just under 24 hours.
        Assert.InRange((date - DateTime.Now).TotalHours, 23.9, 24);
    }

    [Fact]
    public void AgeCountsOnlyBirthdaysPassed()
    {
        DateTime born = DateTime.Today.AddYears(-30);
        // Born 30 years and one day ago means the birthday has passed, giving "30"; one day later
        // gives "29".
        Assert.Equal("30", PublicLib.GetAgeByBirth(born.AddDays(-1).ToString("yyyyMMdd")));
        Assert.Equal("29", PublicLib.GetAgeByBirth(born.AddDays(1).ToString("yyyyMMdd")));
        // Seven digits do not make a yyyyMMdd date, so the age is empty.
        Assert.Equal("", PublicLib.GetAgeByBirth("1990051"));
    }

    [Fact]
    public void RedirectScriptEscapesMessageAndUrl()
    {
        Assert.Equal("window.onload = function(){ alert('Saved \\u0027A\\u0027');window.location = 'next.aspx?a=1\\u0026b=\\u003c'; }",
            PublicLib.GetRedirectScript("Saved 'A'", "next.aspx?a=1&b=<"));
    }
}
