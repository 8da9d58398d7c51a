// Plain stand-ins for billing and ads. Billing lists the passes on sale with payments not switched on: every
// account is unpaid, and no endpoint grants a pass. Ads are switched off for everyone.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

namespace GtServer
{
    /// <summary>The passes on sale (payments off) and the ads switch (off).</summary>
    public static class BillingApi
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapGet("/billing/plans", () => new
            {
                plans = new[]
                {
                    new { id = "pass_7d", name = "7-day pass", amount = 4900, days = 7 },
                    new { id = "pass_30d", name = "30-day pass", amount = 9900, days = 30 },
                    new { id = "pass_6m", name = "6-month pass", amount = 29900, days = 182 },
                    new { id = "pass_365d", name = "1-year pass", amount = 49900, days = 365 },
                    new { id = "pass_life", name = "Lifetime pass", amount = 99900, days = 36500 },
                },
                configured = false,
            });

            api.MapGet("/ads", () => new { on = false });
        }
    }
}
