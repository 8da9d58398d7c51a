using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace GT.Core.Api
{
    public partial class GtApi
    {
        /// <summary>One pass on sale.</summary>
        public class Plan
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public int Amount { get; set; }
            public int Days { get; set; }
        }

        /// <summary>The passes on sale, and whether payments are switched on.</summary>
        public class PlanList
        {
            public List<Plan> Plans { get; set; }
            public bool Configured { get; set; }
        }

        public Task<(Me me, int status)> GetMe()
        {
            throw new NotImplementedException();
        }

        public Task<Answer<Me>> PasswordLogin(string email, string password)
        {
            throw new NotImplementedException();
        }

        public Task<Answer<Me>> PasswordSignup(string name, string email, string password)
        {
            throw new NotImplementedException();
        }

        public Task<Answer<Me>> PasswordReset(string email, string code, string password, string by)
        {
            throw new NotImplementedException();
        }

        public Task<Answer<bool>> SendResetCode(string email)
        {
            throw new NotImplementedException();
        }

        public Task<Answer<Me>> PatchMe(object fields)
        {
            throw new NotImplementedException();
        }

        public Task<bool> Logout()
        {
            throw new NotImplementedException();
        }

        public Task<bool> LogoutEverywhere()
        {
            throw new NotImplementedException();
        }

        public static (string verifier, string challenge) NewPkce()
        {
            throw new NotImplementedException();
        }

        public string GoogleAppStartUrl(int port, string challenge)
        {
            throw new NotImplementedException();
        }

        public Task<Answer<Me>> GoogleAppExchange(string code, string verifier)
        {
            throw new NotImplementedException();
        }

        public Task<JObject> Achievements()
        {
            throw new NotImplementedException();
        }

        public Task<List<SessionInfo>> Sessions()
        {
            throw new NotImplementedException();
        }

        public Task<bool> RevokeSession(string id)
        {
            throw new NotImplementedException();
        }

        public static string DescribeDevice(string userAgent)
        {
            throw new NotImplementedException();
        }

        public Task<PlanList> Plans()
        {
            throw new NotImplementedException();
        }

        public Task<bool> AdsOn()
        {
            throw new NotImplementedException();
        }

        public Task<TicketList> MyTickets()
        {
            throw new NotImplementedException();
        }

        public Task<TicketResult> NewTicket(string text, List<ChatMsg> transcript, string lang, string context, List<byte[]> shots)
        {
            throw new NotImplementedException();
        }

        public Task<Ticket> GetTicket(string id)
        {
            throw new NotImplementedException();
        }

        public Task<TicketResult> ReplyTicket(string id, string text, List<byte[]> shots)
        {
            throw new NotImplementedException();
        }

        public Task<TicketResult> CloseTicket(string id)
        {
            throw new NotImplementedException();
        }

        public Task<AskResult> AskSupport(List<ChatMsg> chat)
        {
            throw new NotImplementedException();
        }
    }
}
