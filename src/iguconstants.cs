namespace DALInitconnect
{
    /// <summary>
    /// Texts the report puts in gcErrormessage, and the stack-trace line marker it reads the line
    /// number after.
    /// </summary>
    public static class iguconstants
    {
        public const string databasenotopened = "The database connection is not open.";
        public const string serveratx64andiguinx86 = "The machine is 64-bit but the program runs as a 32-bit process.";
        public const string startdategreatenddatefo = "The start date is after the end date.";
        public const string recordsreadsuccessfu = "Records read successfully: ";
        public const string errorsoccurredwhilterecordmsg = "An error occurred while reading the records: ";
        public const string moduleorfunctionnameorproceduer = "Module, function or procedure name: ";
        public const string error = ", error at line ";
        /// <summary>
        /// The report reads the line number after this marker.
        /// </summary>
        public const string txtln = ":line ";
        public const string textLinenumber = ":line \\d+";
    }
}
