/*
 * Declares FailData, an empty class with no members.
 */
namespace MaintenanceLog
{
    public class FailData
    {
    }
}
