/*
 * Builds one Oracle query for delayed loan charges, runs it, and returns the rows as a table. The
 * query joins four selects with union: a current-year part, a part labelled previous year, a part
 * built on aflapp, and a part built on aplnprcsb. The result is sorted by branchcode, then by
 * delayed_days descending. The shared ldclasslibrary object supplies the open connection and the
 * user's firm, branch and role settings, and it receives the status message and the adapter.
 * Guards on connection state, process bitness and date order run before any SQL is built. The
 * finally block always disposes the connection and leaves gcConn null, so every call needs a newly
 * opened connection.
 */
using BLL;
using Ldcommon;
using System;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using DALInitconnect;
using Oracle.ManagedDataAccess.Client;

namespace crossmonth
{
    public partial class crmth : BLL.BllDisposable
    {
        /// <summary>
        /// The int flags tnEntireexchange, tnIgnorefirmnumber, tnEntireZone, tnEntireregion and
        /// tnEntirebranch add their filter only when they are 0; any other value leaves that filter
        /// out. On any rejected input or exception the method returns null and writes the reason to
        /// loLdcommon.gcErrormessage, so callers should test for null before reading that message.
        /// On success that message holds a constant followed by the row count.
        /// </summary>
        public DataTable getdelayaedchargescrossmonth(int tnEntireexchange, string tcExchangecode, DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcDbfalias, string tcMainstring, string tcSubstring, int tnIgnoreexchange, int tnPreviousyear, int tnEntireZone, string tcZonefilter, int tnEntireregion, string tcRegionfilter, int tnEntirebranch, string tcBranchfilter, string tcFirmFilter, ldclasslibrary loLdcommon, string tcProductFilter)
        {
            // The adapter fills this table, but the caller never gets it directly; the caller gets
            // a copy made from its DefaultView.
            DataTable ldt_regisdetail = new DataTable();
            // This is declared outside the try block so the catch block can pass the SQL text, as
            // far as it was built, to the error log.
            string ls_sql = "";
            try
            {
                // This check runs before any SQL is built. Even on this early return the finally
                // block still disposes gcConn and sets it to null.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    // No Close call is needed here because the connection is already not open.
                    loLdcommon.gcErrormessage = DALInitconnect.iguconstants.databasenotopened;
                    
                    return null;
                }
                // Only a 32-bit process on a 64-bit OS is rejected. On a 32-bit OS this whole
                // check is skipped.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        // This closes the connection before returning null. The finally block then
                        // disposes it.
                        loLdcommon.gcErrormessage = DALInitconnect.iguconstants.serveratx64andiguinx86;
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Equal start and end dates pass this check. Only a start date later than the end
                // date returns null, for example a start on the 10th with an end on the 5th of the
                // same month.
                if (tdStartdate > tdEnddate)
                {
                    loLdcommon.gcErrormessage = DALInitconnect.iguconstants.startdategreatenddatefo;
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // These fragments start empty so that an unused filter adds nothing to the SQL.
                // firmf goes into the firmdet subqueries of the first two parts, and role goes
                // into the WHERE clause of the fourth part.
                string firmf = "";
                string branchf = "";
                string role = "";
                string productf = "";
                // The filter strings are placed inside a single quoted IN list, so a value like
                // A','B becomes IN ('A','B') because the caller already put the inner quotes and
                // commas in place; any other single quote is doubled, which keeps one quote in a
                // value from ending the literal early.
                if (tnIgnorefirmnumber == 0)
                {
                    // firmf is appended right after the two to_date expressions inside each
                    // firmdet subquery, not after a WHERE, so its leading "and" continues that
                    // subquery text.
                    firmf = firmf + "and firmdet.firmnumber IN ('" + tcFirmFilter.Replace("\'", "\'\'").Replace("\'\',\'\'", "\',\'") + "') ";
                    // This holds the same firm list as firmf but is written against the udet
                    // alias. It is used only in the WHERE clause of the fourth part.
                    role = role + "and udet.firmnumber IN('" + tcFirmFilter.Replace("\'", "\'\'").Replace("\'\',\'\'", "\',\'") + "') ";
                }
                // This branch list targets firmdet and feeds the first two parts. The identical
                // list at bfilter targets bdet and feeds the third part. Both depend on the same
                // tnEntirebranch flag.
                if (tnEntirebranch == 0)
                {
                    branchf = branchf + "and firmdet.branchid IN ('" + tcBranchfilter.Replace("\'", "\'\'").Replace("\'\',\'\'", "\',\'") + "') ";
                }
                // An empty array makes the AddRange call below add nothing when there is no
                // product filter.
                OracleParameter[] productParams = new OracleParameter[0];
                // Trim is used only for this emptiness test; each item is trimmed on its own
                // below. A null tcProductFilter throws here, so the catch block returns null.
                if (!string.IsNullOrEmpty(tcProductFilter.Trim()))
                {
                    // Splitting "P1, P2" gives two items. After the loop, productnames is
                    // ":prod0,:prod1" and the two parameters hold "P1" and "P2".
                    string[] products = tcProductFilter.Split(',');
                    productParams = new OracleParameter[products.Length];
                    string productnames = "";
                    for (int p = 0; p < products.Length; p++)
                    {
                        // Each value is sent as a bound Varchar2 parameter instead of being pasted
                        // into the SQL, so a product value needs no quote handling.
                        productParams[p] = new OracleParameter("prod" + p.ToString(), OracleDbType.Varchar2, products[p].Trim(), ParameterDirection.Input);
                        productnames = productnames + (p > 0 ? "," : "") + ":prod" + p.ToString();
                    }
                    // In Oracle, substr with start 0 acts like start 1, so this compares the first
                    // six characters of firmdet.securityid with the bound values. The same
                    // productf text is added to both of the first two parts, so the same
                    // placeholder names appear twice.
                    productf = productf + "and substr(firmdet.securityid,0,6) in (" + productnames + ") ";
                }

                // zfilter and regionf are appended only in the WHERE clause of the third part.
                string zfilter = string.Empty;
                string regionf = string.Empty;
                if (tnEntireZone == 0)
                {
                    // The zone list is checked against regiondet.zonecode, while the third part
                    // joins zonedet through exdet.zone_code.
                    zfilter = "and regiondet.zonecode IN ('" + tcZonefilter.Replace("\'", "\'\'").Replace("\'\',\'\'", "\',\'") + "') ";
                }
                if (tnEntireregion == 0)
                {
                    regionf = "and regiondet.regioncode IN ('" + tcRegionfilter.Replace("\'", "\'\'").Replace("\'\',\'\'", "\',\'") + "') ";
                }

                string bfilter = string.Empty;
                if (tnEntirebranch == 0)
                {
                    // This is the same list as branchf, but on the bdet alias, because the third
                    // part has no firmdet alias.
                    bfilter = bfilter + "and bdet.branchid IN ('" + tcBranchfilter.Replace("\'", "\'\'").Replace("\'\',\'\'", "\',\'") + "') ";
                }

                // The exchange filter is used only in the first two parts, together with
                // rolebranch.
                string exchangecodepf = tnEntireexchange == 0 ? "and exdet.exchangecode IN ('" + tcExchangecode.Replace("\'", "\'\'").Replace("\'\',\'\'", "\',\'") + "') " : "";
                // rolebranch restricts the first two parts. brancho restricts the third and fourth
                // parts. Both stay empty unless the branch checks below set them.
                string rolebranch = "";
                string brancho = "";

                // Only branch ids that start with "0" and are not "0000" get a branch restriction.
                // For example, "0123" is restricted, while "0000" and "1123" are not. An empty
                // gcBranchid makes Substring throw, and the catch block then returns null.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "0")
                {
                    if (loLdcommon.gcBranchid != "0000")
                    {
                        // With gnSubho set, the restriction lists the sub-branches. Otherwise it
                        // falls to the single branch code test in the else branch.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i;
                            // Up to 75 sub-branches, or an individual login, get an inline literal
                            // list. A longer list is replaced by a subquery on gtroleright for the
                            // same firm and user.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                rolebranch = "and bdet.branchid IN (";
                                // The list stops at the first blank entry after the current one.
                                // For {"B1","B2","",...} the text becomes "and bdet.branchid IN
                                // ('B1','B2')" and the loop breaks.
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    // Each value's single quotes are doubled so that a quote
                                    // inside a branch id stays within its literal.
                                    rolebranch = rolebranch + "'" + loLdcommon.gaSubbranchho[i].Replace("\'", "\'\'") + "'";
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            rolebranch = rolebranch + ",";
                                        }
                                        else
                                        {
                                            rolebranch = rolebranch + ")";
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // This matches the (branchid, branchcode) pair as a whole against
                                // the rows granted to this firm and user, rather than each column
                                // separately.
                                rolebranch = "and (bdet.branchid,bdet.branchcode) in(select branchid,branchcode from ltserverttylins.gtroleright ";
                                // Firm number and user id have their quotes doubled just like the
                                // list values.
                                rolebranch = rolebranch + "where firmnumber='" + loLdcommon.gcFirmnumber.Replace("\'", "\'\'") + "' and userid='" + loLdcommon.gcUserid.Replace("\'", "\'\'") + "'";
                                rolebranch = rolebranch + ")";
                            }
                            // Any one of these seven flags builds brancho from gaSubbranchcode.
                            // Every arm of the chain below appends the same quoted code, so the
                            // resulting text depends only on the array, not on which flag is set.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                brancho = brancho + "and bdet.branchid IN (";
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        brancho = brancho + "'" + loLdcommon.gaSubbranchcode[i].Replace("\'", "\'\'") + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        brancho = brancho + "'" + loLdcommon.gaSubbranchcode[i].Replace("\'", "\'\'") + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        brancho = brancho + "'" + loLdcommon.gaSubbranchcode[i].Replace("\'", "\'\'") + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        brancho = brancho + "'" + loLdcommon.gaSubbranchcode[i].Replace("\'", "\'\'") + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        brancho = brancho + "'" + loLdcommon.gaSubbranchcode[i].Replace("\'", "\'\'") + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        brancho = brancho + "'" + loLdcommon.gaSubbranchcode[i].Replace("\'", "\'\'") + "'";
                                    }
                                    else
                                    {
                                        brancho = brancho + "'" + loLdcommon.gaSubbranchcode[i].Replace("\'", "\'\'") + "'";
                                    }

                                    // The same close-on-blank rule as the rolebranch loop applies
                                    // here. A following blank entry ends the list with ")" and
                                    // stops the loop.
                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            brancho = brancho + ",";
                                        }
                                        else
                                        {
                                            brancho = brancho + ")";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without gnSubho, the restriction is one equality on the user's own
                            // branch code, with its quotes doubled.
                            rolebranch = "and bdet.branchcode = '" + loLdcommon.gcBranchcode.Replace("\'", "\'\'") + "'";
                        }
                    }
                }



                // ***current year security part*** 
                ls_sql = ls_sql + "select * from ( ";
                // koid joins five columns with no separator. delayed_days is negated, so a stored
                // 3 becomes -3 and a stored 10 becomes -10. The final descending sort then puts -3
                // before -10.
                ls_sql = ls_sql + "select distinct (aplappl.application_no|| aplappl.venture_id|| aplappl.branch_id|| aplappl.account_number|| aplappl.account_type) as koid, ";
                ls_sql = ls_sql + "aplappl.dueamt,(0-aplappl.delayed_days) as delayed_days,aplappl.charges, ";
                ls_sql = ls_sql + "aplappl.payment_amount,aplappl.next_due_amt,to_char(aplappl.due_date,'dd-MM-yyyy') as next_due_date,aplappl.last_paid_amt, ";
                ls_sql = ls_sql + "aplappl.instl_number as nextinstl,aplappl.instl_amount as nextinstl_amount,to_char(aplappl.last_paid_date,'dd-MM-yyyy') as last_paid_date, ";
                // sanctionaddonamount is a constant 0 here, in the second part and in the fourth
                // part. Only the third part fills it from sanctionadditionalloanamount.
                ls_sql = ls_sql + "aplappl.borroweragreementrepaymentscheduleno, aplappl.sanctionloanamount,0 as sanctionaddonamount,aplappl.khataid,aplappl.securityid,aplappl.firmnumber ";
                // A tnAngleselection of 1 takes branchcode from the recovery office number, and
                // any other value takes it from bdet. Every union part repeats the same choice, so
                // the column that the final sort uses means the same thing in all rows.
                if (tnAngleselection == 1)
                {
                    ls_sql = ls_sql + ",trim(exdet.recoveryofficenumber) as branchcode ";
                }
                else
                {
                    ls_sql = ls_sql + ",trim(bdet.branchcode) as branchcode ";
                }
                ls_sql = ls_sql + "from ltserverttylins.aplnprcs aplappl ";
                // The trimmed recovery office number and exchange code are concatenated and
                // compared with firmnumber as one string.
                ls_sql = ls_sql + "left join ltserverttylins.gtexdet exdet on aplappl.firmnumber = trim(exdet.recoveryofficenumber) || trim(exdet.exchangecode) ";
                // udet is joined only when access control is on, and the join is limited to the
                // current user.
                if (loLdcommon.gnAccessControl == 1)
                {
                    ls_sql = ls_sql + "left join ltserverttylins.gtusraxp udet ";
                    ls_sql = ls_sql + "on ltrim(rtrim(udet.firmnumber))=ltrim(rtrim(exdet.recoveryofficenumber)) and ltrim(rtrim(udet.userid))='" + loLdcommon.gcUserid.Replace("\'", "\'\'") + "' ";
                }
                ls_sql = ls_sql + "left join ( ";
                ls_sql = ls_sql + "select * from ( ";
                // ToString("dd-MMM-yyyy") takes the month abbreviation from the thread's culture,
                // and Oracle parses it with 'dd-Mon-yyyy' in the session's date language. The two
                // languages must agree.
                ls_sql = ls_sql + "select application_no,account_type, to_date('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-Mon-yyyy') ";
                ls_sql = ls_sql + ",to_date('" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-Mon-yyyy') " + firmf + " ";
                ls_sql = ls_sql + ")firmdet )firmdet on firmdet.application_no=aplappl.application_no and firmdet.account_type=aplappl.account_type ";

                ls_sql = ls_sql + "left join ( ";
                // The current-year part reads otconvserv for gnFinancialyear. The previous-year
                // part reads otconvservb for gnFinancialyear - 1.
                ls_sql = ls_sql + "select accountno as account_id, securityid from ltserverttylins.otconvserv where year='" + loLdcommon.gnFinancialyear.ToString() + "' ";
                ls_sql = ls_sql + ")convserv ";
                ls_sql = ls_sql + "on aplappl.account_number =convserv.account_id ";

                ls_sql = ls_sql + "left join( ";
                ls_sql = ls_sql + "select mst.account_type as security_type, mst.product_code,mst.product_name ";
                // This subquery uses distinct and group by on all three columns, so each account
                // type, product code and name combination appears once.
                ls_sql = ls_sql + "from ( select distinct account_type, trim(product_code) as product_code,product_name from ltserverttylins.aplmst ";
                ls_sql = ls_sql + "group by account_type ,product_code ,product_name)mst )prdmst ";
                ls_sql = ls_sql + "on prdmst.product_code=convserv.securityid ";
                // Most joins from here on trim both sides, so padded and unpadded codes still
                // match.
                ls_sql = ls_sql + "left join ltserverttylins.gtrdon regiondet on ltrim(rtrim(regiondet.regioncode))=ltrim(rtrim(exdet.region_code)) ";
                ls_sql = ls_sql + "left join ltserverttylins.gtbrnch bdet on trim(firmdet.firmnumber)=trim(bdet.firmnumber) ";
                ls_sql = ls_sql + "left join ltserverttylins.gtblgen bname on ltrim(rtrim(firmdet.firmnumber))=ltrim(rtrim(bname.firmnumber)) and ltrim(rtrim(bdet.branchid))=ltrim(rtrim(bname.branchid)) ";
                ls_sql = ls_sql + "left join ltserverttylins.gtacbl custdet on ltrim(rtrim(custdet.firmnumber))=ltrim(rtrim(firmdet.firmnumber)) and ltrim(rtrim(firmdet.branchid))=ltrim(rtrim(custdet.branchid)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(firmdet.acctypecode))=ltrim(rtrim(custdet.acctypecode)) and ltrim(rtrim(firmdet.acctypedesc))=ltrim(rtrim(custdet.acctypedesc)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(firmdet.ledgerfolio))=ltrim(rtrim(custdet.ledgerfolio)) and ltrim(rtrim(firmdet.subledgerfolio))=ltrim(rtrim(custdet.subledgerfolio)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(firmdet.customerid))=ltrim(rtrim(custdet.customerid)) ";
                ls_sql = ls_sql + "left join ( ";
                // The cus subquery finds the highest custdetailsequenceno for each customer key,
                // then joins back to gtcusdet to fetch that one row's name and c_o.
                ls_sql = ls_sql + "select aaa.firmnumber,aaa.branchid,aaa.acctypecode,aaa.acctypedesc,aaa.ledgerfolio,aaa.subledgerfolio,aaa.customerid,aaa.name as customername, ";
                ls_sql = ls_sql + "nvl(trim(aaa.fathername),trim(aaa.husorfathername)) as c_o from ltserverttylins.gtcusdet aaa ";
                ls_sql = ls_sql + "inner join ( ";
                ls_sql = ls_sql + "select firmnumber,branchid,acctypecode,acctypedesc,ledgerfolio,subledgerfolio,customerid,max(custdetailsequenceno) as custdetailsequenceno from ltserverttylins.gtcusdet ";
                // Rows with blank key fields, with a proprietororsurittyind other than 'P', with
                // acctypedesc 'Sample Mutual Benefit Society' or with a blank name are left out
                // before the maximum is taken.
                ls_sql = ls_sql + "where ltrim(rtrim(firmnumber))<>'' and ltrim(rtrim(branchid))<>'' and ltrim(rtrim(acctypecode))<>'' and ltrim(rtrim(ledgerfolio))<>'' and ltrim(rtrim(subledgerfolio))<>'' ";
                ls_sql = ls_sql + "and  ltrim(rtrim(customerid))<>'' and ltrim(rtrim(proprietororsurittyind))='P' and ltrim(rtrim(acctypedesc))<>'Sample Mutual Benefit Society' and ltrim(rtrim(name))<>'' group by firmnumber,branchid,acctypecode,acctypedesc,ledgerfolio,subledgerfolio,customerid ";
                ls_sql = ls_sql + "    )bbb on aaa.firmnumber=bbb.firmnumber and aaa.branchid=bbb.branchid and aaa.acctypecode=bbb.acctypecode and aaa.acctypedesc=bbb.acctypedesc and aaa.ledgerfolio=bbb.ledgerfolio ";
                ls_sql = ls_sql + "    and aaa.subledgerfolio=bbb.subledgerfolio and aaa.customerid=bbb.customerid and aaa.custdetailsequenceno=bbb.custdetailsequenceno )cus  ";
                ls_sql = ls_sql + "on ltrim(rtrim(cus.firmnumber))=ltrim(rtrim(firmdet.firmnumber)) and ltrim(rtrim(cus.branchid))=ltrim(rtrim(firmdet.branchid)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(cus.acctypecode))=ltrim(rtrim(firmdet.acctypecode)) and ltrim(rtrim(cus.acctypedesc))=ltrim(rtrim(firmdet.acctypedesc)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(cus.ledgerfolio))=ltrim(rtrim(firmdet.ledgerfolio)) and ltrim(rtrim(cus.subledgerfolio))=ltrim(rtrim(firmdet.subledgerfolio)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(cus.customerid))=ltrim(rtrim(firmdet.customerid)) ";
                ls_sql = ls_sql + "left join ltserverttylins.gtznon zonedet on ltrim(rtrim(zonedet.zonecode))=ltrim(rtrim(regiondet.zonecode)) and ltrim(rtrim(zonedet.firmnumber))='123' ";
                ls_sql = ls_sql + "left join ltserverttylins.gtcodm codem on ltrim(rtrim(codem.code))=ltrim(rtrim(custdet.introocode)) and ltrim(rtrim(custdet.introocategory))=ltrim(rtrim(codem.category)) ";
                ls_sql = ls_sql + "left join ( ";
                // Demand is summed only for rows with schemerepaymentflag 'R' and statusflag 'Y'.
                // Because the grouping also uses afterduedate, year and exchangecode, one account
                // can match several charge rows and repeat its aplappl row. The distinct in the
                // select then merges rows only where every selected column is equal.
                ls_sql = ls_sql + "    select accountno, sum(demand) as demand,afterduedate,year,exchangecode from ltservertt.otdemnd ";
                ls_sql = ls_sql + "    where trim(schemerepaymentflag) = 'R' and trim(statusflag) = 'Y' group by accountno,afterduedate,year,exchangecode ";
                ls_sql = ls_sql + "    )charges on charges.accountno=aplappl.account_number ";
                ls_sql = ls_sql + "where au.alloid not like '%^0^%' ";
                // These fragments are concatenated directly after the WHERE condition, and each
                // one starts with "and ". Any fragment that is empty adds nothing.
                ls_sql = ls_sql + " " + branchf + productf + " ";
                ls_sql = ls_sql + exchangecodepf + rolebranch;
                // union, not union all, so identical rows from the two parts appear once in the
                // result.
                ls_sql = ls_sql + "union ";
                // ***previous year query through union***
                ls_sql = ls_sql + "select distinct (aplappl.application_no|| aplappl.venture_id|| aplappl.branch_id|| aplappl.account_number|| aplappl.account_type) as koid, ";
                ls_sql = ls_sql + "aplappl.dueamt,(0-aplappl.delayed_days) as delayed_days,aplappl.charges, ";
                ls_sql = ls_sql + "aplappl.payment_amount,aplappl.next_due_amt,to_char(aplappl.due_date,'dd-MM-yyyy') as next_due_date,aplappl.last_paid_amt, ";
                ls_sql = ls_sql + "aplappl.instl_number as nextinstl,aplappl.instl_amount as nextinstl_amount,to_char(aplappl.last_paid_date,'dd-MM-yyyy') as last_paid_date, ";
                ls_sql = ls_sql + "aplappl.borroweragreementrepaymentscheduleno, aplappl.sanctionloanamount,0 as sanctionaddonamount,aplappl.khataid,aplappl.securityid,aplappl.firmnumber ";
                if (tnAngleselection == 1)
                {
                    ls_sql = ls_sql + ",trim(exdet.recoveryofficenumber) as branchcode ";
                }
                else
                {
                    ls_sql = ls_sql + ",trim(bdet.branchcode) as branchcode ";
                }
                // This part mirrors the first one, but it reads the tables with a trailing b
                // (aplnprcsb, otconvservb, otdemndb), uses dates shifted back twelve months, and
                // adds a yearid condition.
                ls_sql = ls_sql + "from ltserverttylins.aplnprcsb aplappl ";
                ls_sql = ls_sql + "left join ltserverttylins.gtexdet exdet on aplappl.firmnumber = trim(exdet.recoveryofficenumber) || trim(exdet.exchangecode) ";
                if (loLdcommon.gnAccessControl == 1)
                {
                    ls_sql = ls_sql + "left join ltserverttylins.gtusraxp udet ";
                    ls_sql = ls_sql + "on ltrim(rtrim(udet.firmnumber))=ltrim(rtrim(exdet.recoveryofficenumber)) and ltrim(rtrim(udet.userid))='" + loLdcommon.gcUserid.Replace("\'", "\'\'") + "' ";
                }
                ls_sql = ls_sql + "left join ( ";
                ls_sql = ls_sql + "select * from ( ";
                // AddMonths(-12) keeps the day of the month when it can and clamps it to the last
                // day of a shorter month. So a 29 February start moves to 28 February of the year
                // before.
                ls_sql = ls_sql + "select application_no,account_type, to_date('" + tdStartdate.AddMonths(-12).ToString("dd-MMM-yyyy") + "','dd-Mon-yyyy') ";
                ls_sql = ls_sql + ",to_date('" + tdEnddate.AddMonths(-12).ToString("dd-MMM-yyyy") + "','dd-Mon-yyyy') " + firmf + " ";
                ls_sql = ls_sql + ")firmdet )firmdet on firmdet.application_no=aplappl.application_no and firmdet.account_type=aplappl.account_type ";

                ls_sql = ls_sql + "left join ( ";
                // The year filter is one less than gnFinancialyear and is written into the SQL as
                // a quoted literal.
                ls_sql = ls_sql + "select accountno as account_id, securityid from ltserverttylins.otconvservb where year='" + (loLdcommon.gnFinancialyear - 1).ToString() + "' ";
                ls_sql = ls_sql + ")convserv ";
                ls_sql = ls_sql + "on aplappl.account_number =convserv.account_id ";

                ls_sql = ls_sql + "left join( ";
                ls_sql = ls_sql + "select mst.account_type as security_type, mst.product_code,mst.product_name ";
                ls_sql = ls_sql + "from ( select distinct account_type, trim(product_code) as product_code,product_name from ltserverttylins.aplmst ";
                ls_sql = ls_sql + "group by account_type ,product_code ,product_name)mst )prdmst ";
                ls_sql = ls_sql + "on prdmst.product_code=convserv.securityid ";
                ls_sql = ls_sql + "left join ltserverttylins.gtrdon regiondet on ltrim(rtrim(regiondet.regioncode))=ltrim(rtrim(exdet.region_code)) ";
                ls_sql = ls_sql + "left join ltserverttylins.gtbrnch bdet on trim(firmdet.firmnumber)=trim(bdet.firmnumber) ";
                ls_sql = ls_sql + "left join ltserverttylins.gtblgen bname on ltrim(rtrim(firmdet.firmnumber))=ltrim(rtrim(bname.firmnumber)) and ltrim(rtrim(bdet.branchid))=ltrim(rtrim(bname.branchid)) ";
                ls_sql = ls_sql + "left join ltserverttylins.gtacbl custdet on ltrim(rtrim(custdet.firmnumber))=ltrim(rtrim(firmdet.firmnumber)) and ltrim(rtrim(firmdet.branchid))=ltrim(rtrim(custdet.branchid)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(firmdet.acctypecode))=ltrim(rtrim(custdet.acctypecode)) and ltrim(rtrim(firmdet.acctypedesc))=ltrim(rtrim(custdet.acctypedesc)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(firmdet.ledgerfolio))=ltrim(rtrim(custdet.ledgerfolio)) and ltrim(rtrim(firmdet.subledgerfolio))=ltrim(rtrim(custdet.subledgerfolio)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(firmdet.customerid))=ltrim(rtrim(custdet.customerid)) ";

                ls_sql = ls_sql + "left join ( ";
                ls_sql = ls_sql + "select aaa.firmnumber,aaa.branchid,aaa.acctypecode,aaa.acctypedesc,aaa.ledgerfolio,aaa.subledgerfolio,aaa.customerid,aaa.name as customername, ";
                ls_sql = ls_sql + "nvl(trim(aaa.fathername),trim(aaa.husorfathername)) as c_o from ltserverttylins.gtcusdet aaa ";
                ls_sql = ls_sql + "inner join ( ";
                ls_sql = ls_sql + "select firmnumber,branchid,acctypecode,acctypedesc,ledgerfolio,subledgerfolio,customerid,max(custdetailsequenceno) as custdetailsequenceno from ltserverttylins.gtcusdet ";
                ls_sql = ls_sql + "where ltrim(rtrim(firmnumber))<>'' and ltrim(rtrim(branchid))<>'' and ltrim(rtrim(acctypecode))<>'' and ltrim(rtrim(ledgerfolio))<>'' and ltrim(rtrim(subledgerfolio))<>'' ";
                ls_sql = ls_sql + "and  ltrim(rtrim(customerid))<>'' and ltrim(rtrim(proprietororsurittyind))='P' and ltrim(rtrim(acctypedesc))<>'Sample Mutual Benefit Society' and ltrim(rtrim(name))<>'' group by firmnumber,branchid,acctypecode,acctypedesc,ledgerfolio,subledgerfolio,customerid ";
                ls_sql = ls_sql + "    )bbb on aaa.firmnumber=bbb.firmnumber and aaa.branchid=bbb.branchid and aaa.acctypecode=bbb.acctypecode and aaa.acctypedesc=bbb.acctypedesc and aaa.ledgerfolio=bbb.ledgerfolio ";
                ls_sql = ls_sql + "    and aaa.subledgerfolio=bbb.subledgerfolio and aaa.customerid=bbb.customerid and aaa.custdetailsequenceno=bbb.custdetailsequenceno )cus  ";
                ls_sql = ls_sql + "on ltrim(rtrim(cus.firmnumber))=ltrim(rtrim(firmdet.firmnumber)) and ltrim(rtrim(cus.branchid))=ltrim(rtrim(firmdet.branchid)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(cus.acctypecode))=ltrim(rtrim(firmdet.acctypecode)) and ltrim(rtrim(cus.acctypedesc))=ltrim(rtrim(firmdet.acctypedesc)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(cus.ledgerfolio))=ltrim(rtrim(firmdet.ledgerfolio)) and ltrim(rtrim(cus.subledgerfolio))=ltrim(rtrim(firmdet.subledgerfolio)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(cus.customerid))=ltrim(rtrim(firmdet.customerid)) ";


                ls_sql = ls_sql + "left join ltserverttylins.gtznon zonedet on ltrim(rtrim(zonedet.zonecode))=ltrim(rtrim(regiondet.zonecode)) and ltrim(rtrim(zonedet.firmnumber))='123' ";
                ls_sql = ls_sql + "left join ltserverttylins.gtcodm codem on ltrim(rtrim(codem.code))=ltrim(rtrim(custdet.introocode)) and ltrim(rtrim(custdet.introocategory))=ltrim(rtrim(codem.category)) ";
                ls_sql = ls_sql + "left join ( ";
                // The charges for this part come from otdemndb with the same 'R' and 'Y' flags as
                // the current-year part.
                ls_sql = ls_sql + "    select accountno, sum(demand) as demand,afterduedate,year,exchangecode from ltservertt.otdemndb ";
                ls_sql = ls_sql + "    where trim(schemerepaymentflag) = 'R' and trim(statusflag) = 'Y' group by accountno,afterduedate,year,exchangecode ";
                ls_sql = ls_sql + "    )charges on charges.accountno=aplappl.account_number ";
                ls_sql = ls_sql + "where au.alloid not like '%^0^%' ";
                ls_sql = ls_sql + " " + branchf + productf + " ";
                ls_sql = ls_sql + exchangecodepf + rolebranch;
                // This is the only place tnPreviousyear is used. It is appended with no trailing
                // space, and the next step adds the leading space before union.
                ls_sql = ls_sql + "and aplappl.yearid=" + tnPreviousyear.ToString();

                ls_sql = ls_sql + " union ";
                // This part selects the same columns as the first two, in the same order, since
                // union needs matching column counts and types.
                ls_sql = ls_sql + "select distinct koid,dueamt,delayed_days,charges,payment_amount,next_due_amt,next_due_date,last_paid_amt,nextinstl,nextinstl_amount,last_paid_date, ";
                ls_sql = ls_sql + "borroweragreementrepaymentscheduleno,sanctionloanamount,sanctionaddonamount,khataid,securityid,firmnumber,branchcode from ( ";

                // In the third part, koid is the account_id from rec, built below as
                // venture_id;accounttype;account_id with semicolons. That format differs from the
                // separator-free koid in the other parts.
                ls_sql = ls_sql + "select distinct (rec.account_id) as koid,rec.ilinstlamt as ventureilinstlamt,rec.dueamt,rec.delayed_days,rec.charges,0 as payment_amount, ";
                // The typed null and zero casts give these constant columns types that can line up
                // with the real columns of the other union parts.
                ls_sql = ls_sql + "cast(null as varchar2(10)) as next_due_date, cast(0  as number(15,2)) as  last_paid_amt,0 as nextinstl,cast(0  as number(15,2)) as nextinstl_amount, ";
                // The outer select picks columns by name from this inner select, and the union
                // then pairs them by position. So next_due_amt here carries the nextduedateira
                // text.
                ls_sql = ls_sql + "'' as last_paid_date,rec.nextduedateira as next_due_amt,rec.borroweragreementrepaymentscheduleno,rec.sanctionloanamount, ";
                ls_sql = ls_sql + "rec.sanctionadditionalloanamount as sanctionaddonamount,rec.khataid,'' as securityid,rec.firmnumber ";
                ls_sql = ls_sql + (tnAngleselection == 1 ? ",trim(exdet.recoveryofficenumber) as branchcode " : ",trim(bdet.branchcode) as branchcode ");
                ls_sql = ls_sql + "from ( ";
                ls_sql = ls_sql + "select distinct (aaa.venture_id) || ';' || (aaa.accounttype) ||';'|| (aaa.account_id) as account_id, ";
                ls_sql = ls_sql + "aaa.venture_id,aaa.accounttype, aaa.basicinstlamt as ilinstlamt,aaa.nextduedateira,aaa.borroweragreementrepaymentscheduleno, ";
                // delayed_days here is dayswhendue times instlno and is not negated. For example,
                // 30 days with instlno 2 gives 60, while the other parts give negative values.
                ls_sql = ls_sql + "aaa.sanctionloanamount,aaa.sanctionadditionalloanamount,aaa.instllop as dueamt,aaa.dayswhendue * instlno as delayed_days,dmd.charges, ";
                ls_sql = ls_sql + "dmd.charges + aaa.instllop, ";
                ls_sql = ls_sql + "aaa.khataid,aaa.securityid,aaa.firmnumber ";
                ls_sql = ls_sql + "from ( ";
                ls_sql = ls_sql + "select aflapp.account_id,aflapp.venture_id,aflapp.accounttype,aflapp.displaysanctionloanamount as sanctionloanamount, ";
                ls_sql = ls_sql + "aflapp.displaysanctionadditionalloanamount as sanctionadditionalloanamount,aflapp.borroweragreementrepaymentscheduleno,aflapp.instlno,to_char(aflapp.rpsdpe,'dd-MM-yyyy') as nextduedateira, ";
                // dayswhendue comes from the latest-demand subquery when an account has a row
                // there. Otherwise it falls back to erpscalculationdays. instllop and
                // basicinstlamt default to 0 when null.
                ls_sql = ls_sql + "nvl(last.dayswhendue,aflapp.erpscalculationdays) as dayswhendue,aflapp.khataid,aflapp.securityid,aflapp.firmnumber,nvl(aflapp.instllop,0) as instllop ,aflapp.erpscalculationdays, ";
                ls_sql = ls_sql + "nvl(aflapp.basicinstlamt,0) as basicinstlamt ";
                ls_sql = ls_sql + "from ltsoftreport.aflapp aflapp left join lt.holmas holmas on aflapp.branchid=holmas.branchid and aflapp.rpsdpe = holmas.Date_ ";
                ls_sql = ls_sql + "left join ltsoftreport.aflnprcsb nnn ";
                ls_sql = ls_sql + "on aflapp.account_id=nnn.account_number and aflapp.accounttype=nnn.account_type ";
                ls_sql = ls_sql + "left join ( ";
                ls_sql = ls_sql + "select chr5_accountid, chr5_scheduleno as borroweragreementrepaymentscheduleno, ";
                // Subtracting a date from current_date gives days with a fraction, and trunc keeps
                // only the whole days.
                ls_sql = ls_sql + "(trunc(current_date - to_date(num15_demanddate_ddmmyyyy,'dd-mm-yyyy'))) as dayswhendue ";
                // Only demand rows dated on the single latest demand date are kept. That date is
                // found among accounts in aflnprcsb that have no cancel date.
                ls_sql = ls_sql + "from ldqbn where   to_date(num15_demanddate_ddmmyyyy,'dd-mm-yyyy') = ( ";
                ls_sql = ls_sql + "select max(TO_DATE(num15_demanddate_ddmmyyyy,'dd-mm-yyyy')) as maxdate ";
                ls_sql = ls_sql + "from ldqbn where chr5_accountid in ";
                ls_sql = ls_sql + "(select distinct account_number from  ltsoftreport.aflnprcsb where canceldate is null)  ";
                ls_sql = ls_sql + "and TO_DATE(num15_demanddate_ddmmyyyy, 'dd-mm-yyyy') < (select fromdate + 1 ";
                // Only aflapp rows with cancelind 'N' are kept.
                ls_sql = ls_sql + ") ) group by chr5_accountid,chr5_scheduleno,num15_demanddate_ddmmyyyy )last on last.chr5_accountid=aflapp.account_id where  aflapp.cancelind='N' ";
                // The rpsdpe window is the financial year in fyearsub that contains today: after
                // fromdate and up to and including todate. This part does not use tdStartdate or
                // tdEnddate.
                ls_sql = ls_sql + "    and to_date(rpsdpe,'dd-Mon-yyyy') <= (select todate from lt.fyearsub where current_date between fromdate and todate)                                                  ";
                ls_sql = ls_sql + "    and to_date(rpsdpe,'dd-Mon-yyyy') >  (select fromdate from lt.fyearsub where current_date between fromdate and todate)       ";
                ls_sql = ls_sql + ")aaa     ";
                ls_sql = ls_sql + "left join ( ";
                // dmd sums demand for each accountno and afterduedate, so an account with several
                // due dates brings several charge rows into rec.
                ls_sql = ls_sql + "select accountno,afterduedate,sum(demand) as charges from ltservertt.otdemnd where trim(schemerepaymentflag)='R' and trim(statusflag)='Y' ";
                ls_sql = ls_sql + "group by accountno,afterduedate)dmd on  aaa.account_id=dmd.accountno ";
                ls_sql = ls_sql + ") rec ";

                // Characters 7 to 10 of rec.securityid are matched against the branch code. For
                // example, "ABCDEF1234XY" yields "1234".
                ls_sql = ls_sql + "left join ltserverttylins.gtbrnch fdet on trim(rec.firmnumber)=trim(fdet.firmnumber) and trim(substr(rec.securityid,7,4))=trim(fdet.branchcode) ";
                // Here exdet is joined on firmnumber directly, not on the recovery office and
                // exchange code concatenation used in the other parts.
                ls_sql = ls_sql + "left join ltserverttylins.gtexdet exdet on trim(rec.firmnumber)=trim(exdet.firmnumber) ";
                ls_sql = ls_sql + "left join ( ";
                ls_sql = ls_sql + "select aaa.firmnumber,aaa.branchid,aaa.acctypecode,aaa.acctypedesc,aaa.ledgerfolio,aaa.subledgerfolio,aaa.customerid,aaa.name as customername, ";
                ls_sql = ls_sql + "nvl(trim(aaa.fathername), trim(aaa.husorfathername)) as c_o, ";
                // custaddress joins each non-blank address part, trimmed, followed by a carriage
                // return and line feed (chr 13, chr 10). Blank parts add nothing. If only parts p1
                // and p3 have text, the result begins "p1\r\np3\r\n".
                ls_sql = ls_sql + "case when nvl(aaa.door_nameorflatnooraptname, '')       = '' ";
                ls_sql = ls_sql + "                      then '' ";
                ls_sql = ls_sql + "                      else ltrim(rtrim(nvl(aaa.door_nameorflatnooraptname, ''))) || cast(chr (13) as varchar2(100)) || cast(chr (10) as varchar2(100)) ";
                ls_sql = ls_sql + "                 end || case ";
                ls_sql = ls_sql + "                             when nvl(aaa.buildingbankorcompanynameorhousenameorzzorlegalhei, '')       = '' ";
                ls_sql = ls_sql + "                               then '' ";
                ls_sql = ls_sql + "                               else ltrim(rtrim(nvl(aaa.buildingbankorcompanynameorhousenameorzzorlegalhei, ''))) || cast(chr (13) as varchar2(100)) || cast(chr (10) as varchar2(100)) ";
                ls_sql = ls_sql + "                          end || case ";
                ls_sql = ls_sql + "                                    when nvl(aaa.road_streetnooroffaddress, '')       = '' ";
                ls_sql = ls_sql + "                                       then '' ";
                ls_sql = ls_sql + "                                       else ltrim(rtrim(nvl(aaa.road_streetnooroffaddress, ''))) || cast(chr (13) as varchar2(100)) || cast(chr (10) as varchar2(100)) ";
                ls_sql = ls_sql + "                                 end || case ";
                ls_sql = ls_sql + "                                           when nvl(aaa.addressline1, '')       = '' ";
                ls_sql = ls_sql + "                                               then '' ";
                ls_sql = ls_sql + "                                               else ltrim(rtrim(nvl(aaa.addressline1, ''))) || cast(chr (13) as varchar2(100)) || cast(chr (10) as varchar2(100)) ";
                ls_sql = ls_sql + "                                        end || case ";
                ls_sql = ls_sql + "                                                  when nvl(aaa.addressline2, '')       = '' ";
                ls_sql = ls_sql + "                                                       then '' ";
                ls_sql = ls_sql + "                                                       else ltrim(rtrim(nvl(aaa.addressline2, ''))) || cast(chr (13) as varchar2(100)) || cast(chr (10) as varchar2(100)) ";
                ls_sql = ls_sql + "                                                end || case ";
                ls_sql = ls_sql + "                                                          when nvl(upper(aaa.cityindesc), '')       = '' ";
                ls_sql = ls_sql + "                                                            then '' ";
                ls_sql = ls_sql + "                                                            else ltrim(rtrim(nvl(upper(aaa.cityindesc), ''))) || cast(chr (13) as varchar2(100)) || cast(chr (10) as varchar2(100)) ";
                ls_sql = ls_sql + "                                                      end || case ";
                ls_sql = ls_sql + "                                                                when nvl(upper(aaa.district), '')       = '' ";
                ls_sql = ls_sql + "                                                                  then '' ";
                ls_sql = ls_sql + "                                                                  else ltrim(rtrim(nvl(upper(aaa.district), ''))) || cast(chr (13) as varchar2(100)) || cast(chr (10) as varchar2(100)) ";
                ls_sql = ls_sql + "                                                             end || case ";
                ls_sql = ls_sql + "                                                                       when nvl(upper(aaa.state), '')       = '' ";
                ls_sql = ls_sql + "                                                                         then '' ";
                ls_sql = ls_sql + "                                                                         else ltrim(rtrim(nvl(upper(aaa.state), ''))) || cast(chr (13) as varchar2(100)) || cast(chr (10) as varchar2(100)) ";
                ls_sql = ls_sql + "                                                                    end || case ";
                ls_sql = ls_sql + "                                                                              when nvl(aaa.pincode, '')       = '' ";
                ls_sql = ls_sql + "                                                                                then '' ";
                // pincode comes last and gets no line break after it.
                ls_sql = ls_sql + "                                                                                else ltrim(rtrim(pincode)) ";
                ls_sql = ls_sql + "                                                                           end as custaddress ";
                // This applies the same latest-sequence selection of customer detail rows, and the
                // same exclusions, as the cus subqueries in the other parts.
                ls_sql = ls_sql + "from ltserverttylins.gtcusdet aaa ";
                ls_sql = ls_sql + "inner join ( ";
                ls_sql = ls_sql + "select firmnumber,branchid,acctypecode,acctypedesc,ledgerfolio,subledgerfolio,customerid, ";
                ls_sql = ls_sql + "max(custdetailsequenceno) as custdetailsequenceno from ltserverttylins.gtcusdet ";
                ls_sql = ls_sql + "where ltrim(rtrim(firmnumber))<>'' and ltrim(rtrim(branchid))<>'' and ltrim(rtrim(acctypecode))<>'' and ltrim(rtrim(ledgerfolio))<>'' ";
                ls_sql = ls_sql + "and ltrim(rtrim(subledgerfolio))<>'' and ltrim(rtrim(customerid))<>'' and ltrim(rtrim(proprietororsurittyind))='P' ";
                ls_sql = ls_sql + "and ltrim(rtrim(acctypedesc))<>'Sample Mutual Benefit Society' and ltrim(rtrim(name))<>'' ";
                ls_sql = ls_sql + "group by firmnumber,branchid,acctypecode,acctypedesc,ledgerfolio,subledgerfolio,customerid   ";
                ls_sql = ls_sql + ")bbb on aaa.firmnumber=bbb.firmnumber and aaa.branchid=bbb.branchid and aaa.acctypecode=bbb.acctypecode and aaa.acctypedesc=bbb.acctypedesc ";
                ls_sql = ls_sql + "and aaa.ledgerfolio=bbb.ledgerfolio and aaa.subledgerfolio=bbb.subledgerfolio and aaa.customerid=bbb.customerid ";
                ls_sql = ls_sql + "and aaa.custdetailsequenceno=bbb.custdetailsequenceno )cus  ";
                ls_sql = ls_sql + "on ltrim(rtrim(cus.firmnumber))   =ltrim(rtrim(rec.firmnumber))    and ltrim(rtrim(cus.branchid))     =ltrim(rtrim(fdet.branchid))                                         ";
                ls_sql = ls_sql + "and ltrim(rtrim(cus.acctypecode)) =ltrim(rtrim(rec.account_type)) and ltrim(rtrim(cus.acctypedesc))   =ltrim(rtrim(fdet.acctypedesc))                                   ";
                ls_sql = ls_sql + "and ltrim(rtrim(cus.ledgerfolio)) =ltrim(rtrim(rec.ledgerno))      and ltrim(rtrim(cus.subledgerfolio))=ltrim(rtrim(rec.subledgerno))                  ";
                ls_sql = ls_sql + "and ltrim(rtrim(cus.customerid))  =ltrim(rtrim(rec.customerid)) ";

                // The zone comes from exdet.zone_code, and only zone rows whose firmnumber is
                // '123' take part in the join.
                ls_sql = ls_sql + "left join ltserverttylins.gtznon zonedet on ltrim(rtrim(zonedet.zonecode))=ltrim(rtrim(exdet.zone_code)) and ltrim(rtrim(zonedet.firmnumber))='123' ";
                ls_sql = ls_sql + "left join ltserverttylins.gtrdon regiondet on ltrim(rtrim(regiondet.regioncode))=ltrim(rtrim(exdet.region_code)) ";
                ls_sql = ls_sql + "left join ltserverttylins.gtacbl custdet on ltrim(rtrim(custdet.firmnumber))=ltrim(rtrim(fdet.firmnumber)) and ltrim(rtrim(fdet.branchid))=ltrim(rtrim(custdet.branchid)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(fdet.acctypecode))=ltrim(rtrim(custdet.acctypecode)) and ltrim(rtrim(fdet.acctypedesc))=ltrim(rtrim(custdet.acctypedesc)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(fdet.ledgerfolio))=ltrim(rtrim(custdet.ledgerfolio)) and ltrim(rtrim(fdet.subledgerfolio))=ltrim(rtrim(custdet.subledgerfolio)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(fdet.customerid))=ltrim(rtrim(custdet.customerid)) ";

                ls_sql = ls_sql + "left join ltserverttylins.gtbrnch bdet on trim(rec.firmnumber)=trim(bdet.firmnumber) and ltrim(rtrim(bdet.branchcode))=ltrim(rtrim(substr(rec.securityid,7,4))) ";
                ls_sql = ls_sql + "left join ltserverttylins.gtblgen bname on ltrim(rtrim(rec.firmnumber))=ltrim(rtrim(bname.firmnumber)) and ltrim(rtrim(bdet.branchid))=ltrim(rtrim(bname.branchid)) ";
                ls_sql = ls_sql + "left join ltserverttylins.gtcodm codem on ltrim(rtrim(codem.code))=ltrim(rtrim(custdet.introocode)) and ltrim(rtrim(custdet.introocategory))=ltrim(rtrim(codem.category)) ";

                ls_sql = ls_sql + "left join ( ";
                ls_sql = ls_sql + "select borroweragreementno,borroweragreementrepaymentscheduleno as borroweragreementrepaymentscheduleno, ";
                ls_sql = ls_sql + "sanctionloanamount,branchidrecovery,ventureid,accounttype,applicationno,applicantsequenceno,coapplicantsequenceno  from ( ";
                // The agreement subquery keeps gtaplagg rows with recordstatus 'V',
                // borroweragreementtypeind 'M' and a sanctionrejectiondate on or before today. It
                // then joins back on the grouped key together with the max schedule number.
                ls_sql = ls_sql + "select aaa.* from ltserverttylins.aplagg   aaa ";
                ls_sql = ls_sql + "inner join ( ";
                // The grouped agreement number is the trimmed agreement number and the trimmed
                // schedule number joined with ';'. That combined text is then compared with the
                // trimmed aaa.borroweragreementno.
                ls_sql = ls_sql + "select  (ltrim(rtrim(aa.borroweragreementno)) ||';'|| ltrim(rtrim(aa.borroweragreementrepaymentscheduleno))) as borroweragreementno, ";
                ls_sql = ls_sql + "branchidrecovery, ventureid,accounttype, applicationno,applicantsequenceno,coapplicantsequenceno ,max(borroweragreementrepaymentscheduleno) as borroweragreementrepaymentscheduleno ";
                ls_sql = ls_sql + "from ltserverttylins.aplagg aa ";
                ls_sql = ls_sql + "where trim(aa.recordstatus)='V' and to_date(aa.sanctionrejectiondate,'dd-MM-yyyy') <= current_date and trim(borroweragreementtypeind)='M' ";
                ls_sql = ls_sql + "group by ltrim(rtrim(aa.borroweragreementno)) ,ltrim(rtrim(aa.borroweragreementrepaymentscheduleno)), branchidrecovery, ventureid,accounttype, applicationno,applicantsequenceno, coapplicantsequenceno ";
                ls_sql = ls_sql + ")bbb on trim(aaa.borroweragreementno)=trim(bbb.borroweragreementno) and aaa.branchidrecovery= bbb.branchidrecovery and aaa.ventureid=bbb.ventureid and aaa.accounttype=bbb.accounttype and aaa.applicationno=bbb.applicationno ";
                ls_sql = ls_sql + "and aaa.applicantsequenceno=bbb.applicantsequenceno and aaa.coapplicantsequenceno=bbb.coapplicantsequenceno and aaa.borroweragreementrepaymentscheduleno=bbb.borroweragreementrepaymentscheduleno ";
                ls_sql = ls_sql + "    )agg ";
                ls_sql = ls_sql + "left join ltserverttylins.gtrecoveryofficenumberexchangecodeinfo gso on gso.recoveryofficenumber = agg.recoveryofficenumber) aaa ";
                // Agreement rows are matched to rec on branch, venture, account type, application
                // and schedule number.
                ls_sql = ls_sql + "on rec.branch_id=aaa.branchidrecovery and rec.venture_id=aaa.ventureid  and rec.account_type=aaa.accounttype and rec.application_no=aaa.applicationno ";
                ls_sql = ls_sql + "and aaa.borroweragreementrepaymentscheduleno=rec.borroweragreementrepaymentscheduleno ";
                // The third part is the only one restricted by zone, region and the bdet branch
                // list, and it also takes brancho.
                ls_sql = ls_sql + "where au.alloid not like '%^0^%' " + zfilter + regionf + bfilter + brancho;
                ls_sql = ls_sql + ")rec ";
                ls_sql = ls_sql + "union ";
                // The fourth part again reads aplnprcsb, but with no date range and no year
                // filter. Its firmdet subquery reads from aplnprcsb itself.
                ls_sql = ls_sql + "select distinct koid,dueamt,delayed_days,charges,payment_amount,next_due_amt,next_due_date,last_paid_amt,nextinstl,nextinstl_amount,last_paid_date, ";
                ls_sql = ls_sql + "borroweragreementrepaymentscheduleno,sanctionloanamount,sanctionaddonamount,khataid,securityid,firmnumber,branchcode from ( ";
                ls_sql = ls_sql + "select distinct (aplappl.application_no|| aplappl.venture_id|| aplappl.branch_id|| aplappl.account_number|| aplappl.account_type) as koid, ";
                ls_sql = ls_sql + "aplappl.dueamt,(0-aplappl.delayed_days) as delayed_days,aplappl.charges,aplappl.payment_amount ,aplappl.next_due_amt,to_char(aplappl.due_date,'dd-MM-yyyy') as next_due_date,aplappl.last_paid_amt, ";
                ls_sql = ls_sql + "aplappl.instl_number as nextinstl,aplappl.instl_amount as nextinstl_amount,to_char(aplappl.last_paid_date,'dd-MM-yyyy') as last_paid_date,aplappl.borroweragreementrepaymentscheduleno, ";
                ls_sql = ls_sql + "aplappl.sanctionloanamount,0 as sanctionaddonamount ,aplappl.khataid,aplappl.securityid,aplappl.firmnumber ";
                ls_sql = ls_sql + (tnAngleselection == 1 ? ",trim(exdet.recoveryofficenumber) as branchcode " : ",trim(bdet.branchcode) as branchcode ");
                ls_sql = ls_sql + "from ltserverttylins.aplnprcsb aplappl ";
                ls_sql = ls_sql + "left join ltserverttylins.gtexdet exdet on aplappl.firmnumber = trim(exdet.recoveryofficenumber) || trim(exdet.exchangecode) ";
                ls_sql = ls_sql + "left join ( ";
                ls_sql = ls_sql + "select * from ( ";
                ls_sql = ls_sql + "select application_no,account_type from ltserverttylins.aplnprcsb ";
                ls_sql = ls_sql + ")firmdet )firmdet ";
                ls_sql = ls_sql + "on firmdet.application_no=aplappl.application_no and firmdet.account_type=aplappl.account_type ";

                ls_sql = ls_sql + "left join ( ";
                // Unlike the second part, otconvservb is read here without a year condition, so
                // every year's mapping can join.
                ls_sql = ls_sql + "select accountno as account_id, securityid from ltserverttylins.otconvservb ";
                ls_sql = ls_sql + ")convserv ";
                ls_sql = ls_sql + "on aplappl.account_number =convserv.account_id ";

                ls_sql = ls_sql + "left join( ";
                ls_sql = ls_sql + "select mst.account_type as security_type, mst.product_code,mst.product_name ";
                ls_sql = ls_sql + "from ( select distinct account_type, trim(product_code) as product_code,product_name from ltserverttylins.aplmst ";
                ls_sql = ls_sql + "group by account_type ,product_code ,product_name)mst )prdmst ";
                ls_sql = ls_sql + "on prdmst.product_code=convserv.securityid ";
                ls_sql = ls_sql + "left join ltserverttylins.gtrdon regiondet on ltrim(rtrim(regiondet.regioncode))=ltrim(rtrim(exdet.region_code)) ";
                ls_sql = ls_sql + "left join ltserverttylins.gtbrnch bdet on trim(firmdet.firmnumber)=trim(bdet.firmnumber) ";
                ls_sql = ls_sql + "left join ltserverttylins.gtblgen bname on ltrim(rtrim(firmdet.firmnumber))=ltrim(rtrim(bname.firmnumber)) and ltrim(rtrim(bdet.branchid))=ltrim(rtrim(bname.branchid)) ";
                ls_sql = ls_sql + "left join ltserverttylins.gtacbl custdet on ltrim(rtrim(custdet.firmnumber))=ltrim(rtrim(firmdet.firmnumber)) and ltrim(rtrim(firmdet.branchid))=ltrim(rtrim(custdet.branchid)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(firmdet.acctypecode))=ltrim(rtrim(custdet.acctypecode)) and ltrim(rtrim(firmdet.acctypedesc))=ltrim(rtrim(custdet.acctypedesc)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(firmdet.ledgerfolio))=ltrim(rtrim(custdet.ledgerfolio)) and ltrim(rtrim(firmdet.subledgerfolio))=ltrim(rtrim(custdet.subledgerfolio)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(firmdet.customerid))=ltrim(rtrim(custdet.customerid)) ";
                ls_sql = ls_sql + "left join ( ";
                ls_sql = ls_sql + "select aaa.firmnumber,aaa.branchid,aaa.acctypecode,aaa.acctypedesc,aaa.ledgerfolio,aaa.subledgerfolio,aaa.customerid,aaa.name as customername, ";
                ls_sql = ls_sql + "nvl(trim(aaa.fathername),trim(aaa.husorfathername)) as c_o from ltserverttylins.gtcusdet aaa ";
                ls_sql = ls_sql + "inner join ( ";
                ls_sql = ls_sql + "select firmnumber,branchid,acctypecode,acctypedesc,ledgerfolio,subledgerfolio,customerid,max(custdetailsequenceno) as custdetailsequenceno from ltserverttylins.gtcusdet ";
                ls_sql = ls_sql + "where ltrim(rtrim(firmnumber))<>'' and ltrim(rtrim(branchid))<>'' and ltrim(rtrim(acctypecode))<>'' and ltrim(rtrim(ledgerfolio))<>'' and ltrim(rtrim(subledgerfolio))<>'' ";
                ls_sql = ls_sql + "and  ltrim(rtrim(customerid))<>'' and ltrim(rtrim(proprietororsurittyind))='P' and ltrim(rtrim(acctypedesc))<>'Sample Mutual Benefit Society' and ltrim(rtrim(name))<>'' group by firmnumber,branchid,acctypecode,acctypedesc,ledgerfolio,subledgerfolio,customerid ";
                ls_sql = ls_sql + "    )bbb on aaa.firmnumber=bbb.firmnumber and aaa.branchid=bbb.branchid and aaa.acctypecode=bbb.acctypecode and aaa.acctypedesc=bbb.acctypedesc and aaa.ledgerfolio=bbb.ledgerfolio ";
                ls_sql = ls_sql + "    and aaa.subledgerfolio=bbb.subledgerfolio and aaa.customerid=bbb.customerid and aaa.custdetailsequenceno=bbb.custdetailsequenceno )cus  ";
                ls_sql = ls_sql + "on ltrim(rtrim(cus.firmnumber))=ltrim(rtrim(firmdet.firmnumber)) and ltrim(rtrim(cus.branchid))=ltrim(rtrim(firmdet.branchid)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(cus.acctypecode))=ltrim(rtrim(firmdet.acctypecode)) and ltrim(rtrim(cus.acctypedesc))=ltrim(rtrim(firmdet.acctypedesc)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(cus.ledgerfolio))=ltrim(rtrim(firmdet.ledgerfolio)) and ltrim(rtrim(cus.subledgerfolio))=ltrim(rtrim(firmdet.subledgerfolio)) ";
                ls_sql = ls_sql + "and ltrim(rtrim(cus.customerid))=ltrim(rtrim(firmdet.customerid)) ";

                ls_sql = ls_sql + "left join ltserverttylins.gtznon zonedet on ltrim(rtrim(zonedet.zonecode))=ltrim(rtrim(regiondet.zonecode)) and ltrim(rtrim(zonedet.firmnumber))='123' ";
                ls_sql = ls_sql + "left join ltserverttylins.gtcodm codem on ltrim(rtrim(codem.code))=ltrim(rtrim(custdet.introocode)) and ltrim(rtrim(custdet.introocategory))=ltrim(rtrim(codem.category)) ";
                ls_sql = ls_sql + "left join ( ";
                ls_sql = ls_sql + "    select accountno, sum(demand) as demand,afterduedate,year,exchangecode from ltservertt.otdemndb                                                  ";
                ls_sql = ls_sql + "     where trim(schemerepaymentflag) = 'R' and trim(statusflag) = 'Y' group by accountno,afterduedate,year,exchangecode                            ";
                ls_sql = ls_sql + "    )charges on charges.accountno=aplappl.account_number  ";
                // udet is joined here too, only under access control, and after the charges join
                // rather than before firmdet.
                if (loLdcommon.gnAccessControl == 1)
                {
                    ls_sql = ls_sql + "left join ltserverttylins.gtusraxp udet ";
                    ls_sql = ls_sql + "on ltrim(rtrim(udet.firmnumber))=ltrim(rtrim(exdet.recoveryofficenumber)) and ltrim(rtrim(udet.userid))='" + loLdcommon.gcUserid.Replace("\'", "\'\'") + "' ";
                }
                // role and brancho restrict the fourth part. role uses the udet alias, which is
                // joined only when gnAccessControl is 1.
                ls_sql = ls_sql + "where au.alloid not like '%^0^%' " + role + brancho;
                // The whole union is wrapped so that a single order by applies: branchcode first,
                // then delayed_days from largest to smallest.
                ls_sql = ls_sql + ")rec ) order by branchcode,delayed_days desc";
                // The connection is already open from the first guard, so Fill leaves it open
                // until it is closed below.
                OracleDataAdapter loAdapter = new OracleDataAdapter(ls_sql, loLdcommon.gcConn);
                // The same :prodN names appear in both of the first two parts. Binding by name
                // lets one parameter fill every occurrence; positional binding would need a
                // parameter for each position.
                loAdapter.SelectCommand.BindByName = true;
                loAdapter.SelectCommand.Parameters.AddRange(productParams);
                // The adapter is stored on the shared object so the finally block can dispose it
                // whichever way the method exits.
                loLdcommon.moDataadapter = loAdapter;
                loLdcommon.moDataadapter.Fill(ldt_regisdetail);
                // The fill table gets the name "Regisdet" before the copy is made from its default
                // view.
                ldt_regisdetail.TableName = "Regisdet";
                // The status message is the success constant followed directly by the row count.
                // For example, 42 rows append "42".
                loLdcommon.gcErrormessage = DALInitconnect.iguconstants.recordsreadsuccessfu + ldt_regisdetail.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                ls_sql = null;
                // The default view of this new table has no filter or sort set here, so the copy
                // holds every filled row in the order returned by the query.
                return ldt_regisdetail.DefaultView.ToTable();

            }
            catch (Exception e)
            {
                // The number stays 0 unless the stack trace matches the textLinenumber pattern at
                // an index greater than 0. In that case the text after the first txtln marker is
                // converted to an integer.
                Int32 linenumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(e.StackTrace, DALInitconnect.iguconstants.textLinenumber))
                {
                    if (System.Text.RegularExpressions.Regex.Match(e.StackTrace, DALInitconnect.iguconstants.textLinenumber).Index > 0)
                    {
                        linenumber = Convert.ToInt32(e.StackTrace.Substring(e.StackTrace.IndexOf(DALInitconnect.iguconstants.txtln, 0) + DALInitconnect.iguconstants.txtln.Length));
                    }
                }
                // The message is built from the failure constant, the exception message, a
                // newline, the module constant, this method's name, the error constant and the
                // extracted number.
                loLdcommon.gcErrormessage = DALInitconnect.iguconstants.errorsoccurredwhilterecordmsg
                    + e.Message + System.Environment.NewLine + DALInitconnect.iguconstants.moduleorfunctionnameorproceduer
                    + System.Reflection.MethodBase.GetCurrentMethod().Name + DALInitconnect.iguconstants.error
                    + linenumber.ToString();
                // The SQL text built so far goes to the log with the firm and user, so a failure
                // during Fill records the full query.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, ls_sql);
                // This closes the connection before returning null. The finally block then
                // disposes it and clears the reference.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // This runs on every exit, including the early returns before any adapter is
                // built, when moDataadapter may still be null.
                loLdcommon.moDataadapter?.Dispose();
                // Clearing the adapter reference means the next call starts without an old adapter
                // on the shared object.
                loLdcommon.moDataadapter = null;
                // The connection is disposed on every exit. After the call, loLdcommon.gcConn is
                // null, and the caller must supply and open a new connection before calling again.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
