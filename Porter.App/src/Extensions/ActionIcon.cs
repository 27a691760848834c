/*
 * Lists the four record actions that an icon can represent.
 */
namespace Porter.App.Extensions
{
    public enum ActionIcon
    {
        Create,
        Edit,
        View,
        Delete
    }
}
