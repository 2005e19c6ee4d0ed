using System;
using System.Runtime.InteropServices;

namespace DordeZo.OutlookAddin
{
    /// <summary>
    /// Reading the selected message or conversation from a context menu.
    /// Everything a context menu hands over is COM; nothing is passed on
    /// beyond plain strings.
    /// </summary>
    public static class Selected
    {
        /// <summary>The first item of a context menu's selection.</summary>
        private static object FirstItem(object context)
        {
            if (context == null) return null;
            try
            {
                dynamic selection = context;
                // Outlook collections are 1-based, so [1] is the first selected item.
                return selection.Count > 0 ? selection[1] : null;
            }
            finally
            {
                // The selection is released here; the item returned is the caller's to release.
                Marshal.ReleaseComObject(context);
            }
        }

        /// <summary>from: of the selected message: the sender's SMTP address,
        /// else the sender's quoted name.</summary>
        public static string FromQuery(object context)
        {
            dynamic item = FirstItem(context);
            if (item == null) return null;
            try
            {
                string address = "", name = "";
                try
                {
                    // Exchange senders carry an internal address type, so the SMTP address comes
                    // from the Exchange user; any COM failure leaves the address empty and the
                    // name decides.
                    address = ((string)item.SenderEmailType != "EX"
                        ? (string)item.SenderEmailAddress
                        : (string)item.Sender.GetExchangeUser().PrimarySmtpAddress) ?? "";
                }
                catch { }

                try { name = (string)item.SenderName ?? ""; }
                catch { }

                return FromQuery(address, name);
            }
            finally
            {
                Marshal.ReleaseComObject(item);
            }
        }

        /// <summary>The pure form: the address when it is one, else the quoted name.</summary>
        public static string FromQuery(string address, string name)
        {
            address = (address ?? "").Trim();
            // An address counts only with an '@' past the first character and no spaces; an
            // Exchange legacy DN or display text falls back to the name.
            if (address.IndexOf('@') > 0 && address.IndexOf(' ') < 0)
                return "from:" + address;

            // Quotes are stripped so the name cannot close the quoted phrase early; an empty
            // result gives null rather than a bare from:.
            name = (name ?? "").Replace("\"", "").Trim();
            return name.Length > 0 ? "from:\"" + name + "\"" : null;
        }

        /// <summary>thread: of the selected conversation, or a subject: query
        /// on its topic.</summary>
        public static string ConversationQuery(object context)
        {
            dynamic item = FirstItem(context);
            if (item == null) return null;
            try
            {
                string id = "", index = "", topic = "";
                try { id    = (string)item.ConversationID    ?? ""; } catch { }
                try { index = (string)item.ConversationIndex ?? ""; } catch { }
                try { topic = (string)item.ConversationTopic ?? ""; } catch { }
                return ConversationQuery(id, index, topic);
            }
            finally
            {
                Marshal.ReleaseComObject(item);
            }
        }

        /// <summary>The pure form, so it is testable without Outlook: the
        /// ConversationID when there is one, else the first 16 bytes of the
        /// ConversationIndex, else the quoted topic.</summary>
        public static string ConversationQuery(string conversationId, string conversationIndex, string topic)
        {
            conversationId = conversationId ?? "";
            conversationIndex = conversationIndex ?? "";
            // A 32-character hex ConversationID is used whole; anything else, including an empty
            // one, falls through to the index.
            if (conversationId.Length == 32 && IsHex(conversationId))
                return "thread:c" + conversationId.ToUpperInvariant();

            // The conversation index is hex text; characters 12 to 43 are the 16 bytes after its
            // 6-byte header, so a 44-character index yields the same 32-character key.
            if (conversationIndex.Length >= 44 && IsHex(conversationIndex))
                return "thread:c" + conversationIndex.Substring(12, 32).ToUpperInvariant();

            // Like the name, quotes are removed; no ID, index or topic gives null.
            topic = (topic ?? "").Replace("\"", "").Trim();
            return topic.Length > 0 ? "subject:\"" + topic + "\"" : null;
        }

        private static bool IsHex(string s)
        {
            foreach (char c in s)
                if (!Uri.IsHexDigit(c)) return false;
            // An empty string is not hex, so an empty ID or index never passes.
            return s.Length > 0;
        }
    }
}
