using System;
using System.Data;
using System.Globalization;
using crossmonth;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

// Runs the report the way its calling screen does.
// Arguments: an Oracle connection string, a start date and an end date (yyyy-MM-dd).
DateTime ldStartdate = DateTime.ParseExact(args[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
DateTime ldEnddate = DateTime.ParseExact(args[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);

// A head-office user: branch id "0000" adds no branch rights to the query.
ldclasslibrary loLdcommon = new ldclasslibrary();
loLdcommon.gcBranchid = "0000";
loLdcommon.gcFirmnumber = "123";
loLdcommon.gcUserid = "report";
loLdcommon.gnFinancialyear = ldStartdate.Year;
loLdcommon.gcConn = new OracleConnection(args[0]);
try
{
    loLdcommon.gcConn.Open();
}
catch (OracleException e)
{
    // The report reports an unopened database itself.
    Console.WriteLine(e.Message);
}

using (crmth loReport = new crmth())
{
    DataTable ldtResult = loReport.getdelayaedchargescrossmonth(1, "", ldStartdate, ldEnddate, 1, 0, 0, "", "", "", "", 0, ldStartdate.Year - 1, 1, "", 1, "", 1, "", "", loLdcommon, "");
    Console.WriteLine(loLdcommon.gcErrormessage);
    if (ldtResult != null)
    {
        foreach (DataRow loRow in ldtResult.Rows)
        {
            Console.WriteLine(string.Join("\t", loRow.ItemArray));
        }
    }
}
