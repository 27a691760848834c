using Porter.Data.Models.UI;
using static Porter.Data.Models.Constants;

namespace Porter.App.ViewModels
{
    /// <summary>
    /// A view model that carries messages for _MessagePartial.
    /// </summary>
    public class Messageable
    {
        public List<Message> Messages { get; set; } = new List<Message>();

        public void AddMessage(MessageType messageType, string message, string? title = null)
        {
            Messages.Add(new Message { MessageType = messageType, MessageText = message, Title = title });
        }
    }
}
