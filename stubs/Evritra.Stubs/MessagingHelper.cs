// Stand-in for the maker's messaging helper. The toast itself is Windows': each queued message
// is appended as one JSON line to LocalApplicationData\Evritra\Messages\queue.jsonl.
using System.Collections.Generic;
using Evritra.Stubs;
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.Messaging
{
    public static class MessagingHelper
    {
        public static bool QueueMessage(string messageId, Dictionary<string, string> content, string appId)
        {
            StubPaths.AppendLine(StubPaths.LocalData("Evritra", "Messages", "queue.jsonl"), JsonConvert.SerializeObject(new { messageId, content, appId }));
            return true;
        }
    }
}
