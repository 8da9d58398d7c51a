using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GT.Core.Games;
using GT.Core.Models;
using GT.Core.Typing;
using Newtonsoft.Json.Linq;

namespace GT.Core.Api
{
    /// <summary>The client of the site's API, with a disk cache and the bundled data as fallback.</summary>
    public class GtApi
    {
        /// <summary>Today's live test: its window, tracks and board limits.</summary>
        public class LiveInfo
        {
            public bool Open { get; set; }
            public bool Closed { get; set; }
            public DateTime Now { get; set; }
            public DateTime OpensAt { get; set; }
            public DateTime ClosesAt { get; set; }
            public string Day { get; set; }
            public string Yesterday { get; set; }
            public int From { get; set; }
            public int To { get; set; }
            public int Attempts { get; set; }
            public List<LiveTest> Tests { get; set; } = new List<LiveTest>();
            public List<LivePeople> YesterdayPeople { get; set; } = new List<LivePeople>();
            public Dictionary<string, double> BoardLimit { get; set; } = new Dictionary<string, double>();
        }

        /// <summary>One exam track of the day's live test.</summary>
        public class LiveTest
        {
            public string TrackId { get; set; }
            public string Exam { get; set; }
            public string Variant { get; set; }
            public string ExamName { get; set; }
            public string VariantLabel { get; set; }
            public string Language { get; set; }
            public string NewsDay { get; set; }
            public string PassageId { get; set; }
            public string PassageTitle { get; set; }
            public double DurationSec { get; set; }
            public int People { get; set; }
        }

        /// <summary>How many students took a live track's test.</summary>
        public class LivePeople
        {
            public string TrackId { get; set; }
            public int People { get; set; }
        }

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

        public GtApi(string baseUrl, string cacheDir, Func<string, string> readBundled)
        {
            throw new NotImplementedException();
        }

        public bool Online { get; private set; }
        public string SessionToken { get; set; }

        public Task<List<Exam>> Exams()
        {
            throw new NotImplementedException();
        }

        public Task<List<Passage>> PassagesFor(string examSlug, ExamVariant variant)
        {
            throw new NotImplementedException();
        }

        public Task<Passage> Passage(string idOrSlug)
        {
            throw new NotImplementedException();
        }

        public Task<Passage> RandomPassage(PassageQuery query, string exclude = null, CancellationToken ct = default)
        {
            throw new NotImplementedException();
        }

        public Task<List<string>> HomeOrder()
        {
            throw new NotImplementedException();
        }

        public Task<List<string>> PopularExams()
        {
            throw new NotImplementedException();
        }

        public Task<Showcase> Showcase()
        {
            throw new NotImplementedException();
        }

        public Task<string> StartAttempt(string examSlug, string variantId, string passageId)
        {
            throw new NotImplementedException();
        }

        public Task<int> PostResult(JObject body)
        {
            throw new NotImplementedException();
        }

        public Task<Board> ExamBoard(string examSlug, string variantId, string period, string clientId)
        {
            throw new NotImplementedException();
        }

        public Task<Board> PassageBoard(string passageId, string examSlug, string variantId, string clientId, double? net, double? accuracy, bool? qualified)
        {
            throw new NotImplementedException();
        }

        public Task<LiveInfo> Live(string clientId = null)
        {
            throw new NotImplementedException();
        }

        public Task<Board> LiveBoardOf(string trackId, string day, string clientId = null)
        {
            throw new NotImplementedException();
        }

        public Task<Board> GameBoard(string game, string mode, string keyboard, string period, string clientId)
        {
            throw new NotImplementedException();
        }

        public Task<List<RealCar>> Cars()
        {
            throw new NotImplementedException();
        }

        public Task<List<Ghost>> Ghosts(string trackId, string clientId, double? nearWpm, CancellationToken ct)
        {
            throw new NotImplementedException();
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
