using System;
using System.Collections.Generic;

namespace GT.Core.Api
{
    /// <summary>One message of the support chat.</summary>
    public class ChatMsg
    {
        public ChatMsg(string from, string text)
        {
            From = from;
            Text = text;
        }

        public string From { get; set; }
        public string Text { get; set; }
    }

    /// <summary>The candidate's support tickets.</summary>
    public class TicketList
    {
        public List<Ticket> Tickets { get; set; } = new List<Ticket>();
    }

    /// <summary>A support ticket with its thread.</summary>
    public class Ticket
    {
        public string Id { get; set; }
        public string Status { get; set; }
        public bool Unread { get; set; }
        public string Subject { get; set; }
        public DateTime UpdatedAt { get; set; }
        public List<TicketMessage> Messages { get; set; } = new List<TicketMessage>();
    }

    /// <summary>One message of a support ticket.</summary>
    public class TicketMessage
    {
        public string From { get; set; }
        public string Text { get; set; }
        public List<string> Images { get; set; } = new List<string>();
    }

    /// <summary>The answer to a ticket change: a problem code, or the updated ticket.</summary>
    public class TicketResult
    {
        public string Problem { get; set; }
        public Ticket Ticket { get; set; }
    }

    /// <summary>The answer to a support question: a problem code, or the reply.</summary>
    public class AskResult
    {
        public string Problem { get; set; }
        public AskReply Reply { get; set; }
    }

    /// <summary>The support assistant's reply.</summary>
    public class AskReply
    {
        public string Reply { get; set; }
        public bool Offline { get; set; }
        public bool Handoff { get; set; }
    }
}
