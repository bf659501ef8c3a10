/*
 * Answers each text message received on a WebSocket with a reply carrying the connection id,
 * request trace id and the text, until the client closes.
 */
using System.Net.WebSockets;
using System.Text;

namespace SolviRo.Handlers
{
    public class WebSocketHandler
    {
        public async Task HandleWebSocketAsync(HttpContext context, WebSocket webSocket)
        {
            var buffer = new byte[1024 * 4];
            WebSocketReceiveResult result;
            do
            {
                result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);

                if (result.MessageType == WebSocketMessageType.Text)
                {
                    // Each receive reads at most 4096 bytes, so a longer message arrives in pieces
                    // that are answered one by one; binary frames get no reply.
                    var receivedMessage = Encoding.UTF8.GetString(buffer, 0, result.Count);
                    var replyBytes = Encoding.UTF8.GetBytes("Hi websocket client, your ID is: " + context.Connection.Id + ", " + context.TraceIdentifier + ", msg: " + receivedMessage);
                    await webSocket.SendAsync(new ArraySegment<byte>(replyBytes), WebSocketMessageType.Text, endOfMessage: true, CancellationToken.None);
                }
            } while (result.CloseStatus == null);

            // Answers the client's close frame with the same status and description.
            await webSocket.CloseAsync(result.CloseStatus.Value, result.CloseStatusDescription, CancellationToken.None);
        }
    }
}
