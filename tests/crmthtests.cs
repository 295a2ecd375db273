/*
 * Two checks on the report's contract with its caller: a call on a connection that was never
 * opened returns null, puts the not-open text in gcErrormessage and leaves gcConn and
 * moDataadapter null, and WriteToErrorLog appends an entry holding each value it is given.
 */
using System;
using System.IO;
using crossmonth;
using DALInitconnect;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace crossmonth.tests
{
    public class crmthtests
    {
        [Fact]
        public void unopenedconnectionreturnsnullandclearsthecaller()
        {
            ldclasslibrary loLdcommon = new ldclasslibrary();
            loLdcommon.gcBranchid = "0000";
            // Built but never opened, so the report takes its unopened-database path without
            // reaching a server.
            loLdcommon.gcConn = new OracleConnection("Data Source=localhost:1521/ORCLPDB1;User Id=report;Password=report");
            using (crmth loReport = new crmth())
            {
                Assert.Null(loReport.getdelayaedchargescrossmonth(1, "", new DateTime(2024, 4, 1), new DateTime(2025, 3, 31), 1, 0, 0, "", "", "", "", 0, 2023, 1, "", 1, "", 1, "", "", loLdcommon, ""));
            }
            Assert.Equal(iguconstants.databasenotopened, loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            Assert.Null(loLdcommon.moDataadapter);
        }

        [Fact]
        public void errorlogholdstheentry()
        {
            // A fresh GUID makes this SQL unique, so an older entry in the appended log cannot
            // satisfy the check.
            string lcSql = "select * from ltserverttylins.aplnprcs where yearid=" + Guid.NewGuid().ToString("N");
            new ldclasslibrary().WriteToErrorLog("getdelayaedchargescrossmonth", "at crmth:line 42", "ORA-00942: table or view does not exist", "123", "report", lcSql);
            string lcLog = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "errorlog.txt"));
            // Each entry begins with its timestamp, so cutting from today's last date keeps only
            // the newest entry.
            string lcEntry = lcLog.Substring(lcLog.LastIndexOf(DateTime.Now.ToString("yyyy-MM-dd")));
            Assert.Contains(lcSql, lcEntry);
            Assert.Contains("getdelayaedchargescrossmonth", lcEntry);
            Assert.Contains("ORA-00942: table or view does not exist", lcEntry);
            Assert.Contains("123", lcEntry);
            Assert.Contains("report", lcEntry);
        }
    }
}
