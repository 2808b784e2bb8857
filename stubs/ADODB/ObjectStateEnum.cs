// Stand-in for the ADODB COM interop assembly (Microsoft ActiveX Data Objects), which no NuGet
// package serves. The callers only compare RecordSet.State() (015 Db, 1 = open) with the
// "open" state constant, so only that constant is given here.
namespace ADODB
{
    public enum ObjectStateEnum
    {
        adStateOpen = 1
    }
}
