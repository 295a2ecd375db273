using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    /// <summary>
    /// The caller's login and connection, handed to a report for one call. The report closes and
    /// disposes gcConn and moDataadapter and sets both to null on the way out.
    /// </summary>
    public class ldclasslibrary
    {
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;
        public string gcErrormessage;
        public string gcBranchid;
        public string gcBranchcode;
        public string gcFirmnumber;
        public string gcUserid;
        public int gnSubho;
        public int gnIndividuallogin;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;
        public int gnCurDealerfilter;
        public int gnAccessControl;
        public int gnFinancialyear;
        public string[] gaSubbranchho;
        public string[] gaSubbranchcode;

        /// <summary>
        /// Plain text error log in the program's folder.
        /// </summary>
        private static readonly string gcErrorlogfile = Path.Combine(AppContext.BaseDirectory, "errorlog.txt");

        /// <summary>
        /// Appends one dated entry with the failing method, its stack trace, the message, the
        /// user's firm and id, and the SQL text that was being run.
        /// </summary>
        public void WriteToErrorLog(string tcMethodname, string tcStacktrace, string tcErrormessage, string tcFirmnumber, string tcUserid, string tcSql)
        {
            string lcEntry = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine
                + "Method: " + tcMethodname + Environment.NewLine
                + "Message: " + tcErrormessage + Environment.NewLine
                + "Firm: " + tcFirmnumber + "  User: " + tcUserid + Environment.NewLine
                + "SQL: " + tcSql + Environment.NewLine
                + "Stack trace: " + tcStacktrace + Environment.NewLine + Environment.NewLine;
            File.AppendAllText(gcErrorlogfile, lcEntry);
        }
    }
}
