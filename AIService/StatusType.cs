/*
 * Classes of service error codes, as mapped by AIActionFun.
 */
namespace AIService
{
    public enum StatusType
    {
        Normal,
        Unauthorized,
        NotBalance
    }
}
