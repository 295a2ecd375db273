/*
 * Declares part of a partial class deriving from BLL.BllDisposable, with a parameterless
 * constructor that does nothing itself.
 */
namespace crossmonth {
    public partial class crmth : BLL.BllDisposable
    {
        public crmth() { }
    }
}
