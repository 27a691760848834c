using static Porter.Data.Models.Constants;

namespace Porter.Data.Models.UI;

/// <summary>
/// One message shown at the top of a page; bound from the "message" route values too.
/// </summary>
public class Message
{
    public MessageType MessageType { get; set; } = MessageType.Info;
    public string? MessageText { get; set; }
    public string? Title { get; set; }
}
