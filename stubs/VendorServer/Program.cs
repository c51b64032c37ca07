// Stand-in replacement of the vendor's web API: the fidelity card server that the library's
// APICalls talks to (login, customer lists, movements, rewards, stores, password, customer sheet,
// images), as APICalls sends them. Seeded from a JSON data file; state in memory; 127.0.0.1 only.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VendorServer {
    public static class Program {
        // A blank white 8x8 PNG, served for every image.
        private static readonly byte[] Placeholder = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAAAAADhZOFXAAAADklEQVR42mP4DwUMlDEA98A/wa9cD80AAAAASUVORK5CYII=");

        // Customer fields an update leaves as they are.
        private static readonly string[] Kept = { "CustomerID", "CustomersGroupID", "BussinesAdministratorID",
            "CompanyOwnerID", "CardCode", "Points", "Credit", "DiscountCredit" };

        private static Data db;
        private static readonly Dictionary<string, Account> Sessions = new();

        public static void Main(string[] args) {
            var cmd = new ConfigurationBuilder().AddCommandLine(args).Build();
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseUrls(cmd["urls"] ?? "http://127.0.0.1:5080");
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => Configure(o.SerializerOptions));
            var json = new JsonSerializerOptions();
            Configure(json);
            db = JsonSerializer.Deserialize<Data>(File.ReadAllText(cmd["data"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json")), json);

            var app = builder.Build();
            app.UseStatusCodePages(c => c.HttpContext.Response.WriteAsJsonAsync(
                Err(c.HttpContext.Response.StatusCode == 404 ? "Risorsa non trovata" : "Richiesta non valida")));
            // One request at a time: the in-memory state needs no other lock.
            var gate = new SemaphoreSlim(1);
            app.Use(async (ctx, next) => {
                await gate.WaitAsync();
                try { await next(ctx); } finally { gate.Release(); }
            });

            app.MapPost("/api/login", (LoginRequest r) => {
                int baID = r?.BussinessAdministratorID ?? 0;
                var named = db.Customers.Where(a => string.Equals(a.Username, r?.Username, StringComparison.OrdinalIgnoreCase)).ToList();
                var acc = named.Count == 1 ? named[0] : named.FirstOrDefault(a => a.Customer.BussinesAdministratorID == baID);
                if (named.Count > 1 && acc == null)
                    return Results.BadRequest(new { ErrorMsg = "Utente registrato presso più esercizi: indicare il codice esercizio", BAIDRequired = true });
                if (acc == null || acc.Password != r.Password || (baID != 0 && baID != acc.Customer.BussinesAdministratorID))
                    return Results.BadRequest(new { ErrorMsg = "Nome utente o password non validi", BAIDRequired = false });
                acc.LoginCount++;
                string token = Guid.NewGuid().ToString("N");
                Sessions[token] = acc;
                var ba = BA(acc);
                return Results.Ok(new {
                    ErrorMsg = "", Token = token, acc.Customer, BADescription = ba.Name, ba.BAFlags,
                    BAResellerID = ba.ResellerID, ba.ShowWebPageMode, ba.WebPageUrl, acc.LoginCount,
                    db.CurrentVFCVersionCode, BAIDRequired = false
                });
            });

            var api = app.MapGroup("/api").AddEndpointFilter(async (ctx, next) => {
                var h = ctx.HttpContext;
                string auth = h.Request.Headers.Authorization;
                string token = auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : "";
                if (!Sessions.TryGetValue(token, out var acc))
                    return Results.Json(Err("Sessione scaduta"), statusCode: 401);
                h.Items["acc"] = acc;
                return await next(ctx);
            });

            api.MapGet("/customer/rewards", (HttpContext h) => {
                var acc = Me(h);
                return BA(acc).Rewards.Where(r => acc.Customer.Points >= Need(r)).ToList();
            });
            api.MapGet("/customer/subscriptions", (HttpContext h) => Me(h).Subscriptions);
            api.MapGet("/customer/repeatpurchases", (HttpContext h) => Me(h).RepeatPurchases);
            api.MapGet("/rewards", (HttpContext h) => BA(Me(h)).Rewards);

            api.MapPost("/customer/moviments", (HttpContext h, PeriodFilterModel p) => {
                DateTime from = PeriodStart(p?.PeriodType ?? 0);
                return Me(h).Movements.Where(m => m.Date >= from).OrderByDescending(m => m.Date).ToList();
            });

            api.MapGet("/stores", (HttpContext h, string text) => BA(Me(h)).Stores
                .Where(s => string.IsNullOrWhiteSpace(text) || Has(s.StoreName, text) || Has(s.Address, text) || Has(s.City, text))
                .ToList());

            api.MapPost("/customer/password", (HttpContext h, PasswordChange p) => {
                var acc = Me(h);
                if (p == null || p.OldPassword != acc.Password)
                    return Results.BadRequest(Err("La password attuale non è corretta"));
                acc.Password = p.NewPassword;
                return Results.Ok(Err(""));
            });

            api.MapPost("/customer", (HttpContext h, Customer sent) => {
                if (sent == null || string.IsNullOrWhiteSpace(sent.FirstName) || string.IsNullOrWhiteSpace(sent.LastName))
                    return Results.BadRequest(Err("Nome e cognome sono obbligatori"));
                var stored = Me(h).Customer;
                foreach (var f in typeof(Customer).GetFields())
                    if (!Kept.Contains(f.Name))
                        f.SetValue(stored, f.GetValue(sent));
                return Results.Ok(Err(""));
            });

            api.MapPost("/customer/rewards/{rewardID:int}", (HttpContext h, int rewardID, RewardAction a) => {
                var acc = Me(h);
                var reward = BA(acc).Rewards.FirstOrDefault(r => r.RewardID == rewardID);
                if (reward == null)
                    return Results.NotFound(Err("Premio non trovato"));
                decimal need = Need(reward);
                if (acc.Customer.Points < need)
                    return Results.BadRequest(Err("Punti insufficienti"));
                bool retire = a != null && a.Retire && !a.Book;
                acc.Customer.Points -= need;
                acc.Movements.Add(new CustomerMoviment {
                    Date = DateTime.Now, PointsMoviment = -need,
                    OperationTypeDescription = retire ? "Ritiro premio" : "Prenotazione premio"
                });
                if (!retire)
                    acc.Booked[reward.RewardID] = BookedStatusType.BookedByCustomer;
                return Results.Ok(new { ErrorMsg = "", acc.Customer.Points });
            });

            app.MapGet("/images/card/{baID:int}", (int baID) => Results.File(Placeholder, "image/png"));
            app.MapGet("/images/{imageID:int}", (int imageID) => Results.File(Placeholder, "image/png"));

            app.Run();
        }

        private static void Configure(JsonSerializerOptions o) {
            o.PropertyNamingPolicy = null;
            o.PropertyNameCaseInsensitive = true;
            o.IncludeFields = true;
            o.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            o.Converters.Add(new LocalDateConverter());
        }

        private static object Err(string msg) => new { ErrorMsg = msg };
        private static Account Me(HttpContext h) => (Account)h.Items["acc"];
        private static Business BA(Account acc) => db.Businesses.First(b => b.BAID == acc.Customer.BussinesAdministratorID);
        private static bool Has(string s, string text) => s != null && s.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase);

        // Points a reward takes (PointsWithClaime when it needs a payment too).
        private static decimal Need(Reward r) => r.ClaimingMode == 2 ? r.PointsWithClaime : r.Points;

        // First day of a StatisticPeriodTypes period; LastNDays include today.
        private static DateTime PeriodStart(int period) {
            DateTime t = DateTime.Today;
            int[] days = { 7, 30, 60, 90, 180, 365 };
            return period switch {
                1 => t.AddDays(-(((int)t.DayOfWeek + 6) % 7)),
                2 => new DateTime(t.Year, t.Month, 1),
                3 => new DateTime(t.Year, 1, 1),
                >= 4 and <= 9 => t.AddDays(1 - days[period - 4]),
                _ => DateTime.MinValue
            };
        }

        // Dates as ISO 8601 without offset.
        private class LocalDateConverter : JsonConverter<DateTime> {
            public override DateTime Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o) =>
                DateTime.SpecifyKind(r.GetDateTime(), DateTimeKind.Unspecified);
            public override void Write(Utf8JsonWriter w, DateTime d, JsonSerializerOptions o) =>
                w.WriteStringValue(d.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
        }

        private enum BookedStatusType { BookedByCustomer = 1 }

        private class Data { public int CurrentVFCVersionCode; public List<Business> Businesses; public List<Account> Customers; }

        private class Business {
            public int BAID, BAFlags, ResellerID, ShowWebPageMode;
            public string Name, WebPageUrl;
            public List<Reward> Rewards = new();
            public List<Store> Stores = new();
        }

        private class Account {
            public string Username, Password;
            public int LoginCount;
            public Customer Customer;
            public List<CustomerSubscription> Subscriptions = new();
            public List<CustomerRepeatPurchas> RepeatPurchases = new();
            public List<CustomerMoviment> Movements = new();
            public Dictionary<int, BookedStatusType> Booked = new();
        }

        private class Customer {
            public int CustomerID, CustomersGroupID, BussinesAdministratorID, CompanyOwnerID;
            public string CardCode;
            public decimal Points, Credit, DiscountCredit;
            public int Flags;
            public string FirstName, LastName, Address, ZipCode, City, Province, Country;
            public bool Male;
            public DateTime? BornDate;
            public string EMail, MobilePhone, Telephone;
            public int DocumentTypeID;
            public string DocumentNumber, DocumentIssuedBy;
            public DateTime? DocumentIssuedDate;
            public string TaxCode;
            public int SMSSendType, EMailSendType;
            public bool AllowProfiling;
        }

        private class Product { public int ImageID; }

        private class Reward {
            public int RewardID;
            public string Name;
            public Product Product = new();
            public int ClaimingMode = 1;
            public decimal Points, PointsWithClaime, Claime;
        }

        private class Named { public string Name; }
        private class CustomerSubscription { public Named Subscription; public int AvailableProducts; }
        private class CustomerRepeatPurchas { public Named RepeatPurchas; public int ProductsConsumed; }

        private class Store { public string StoreName, Address, City, Province; public double? Latitude, Longitude; }

        private class CustomerMoviment {
            public DateTime Date;
            public string OperationTypeDescription;
            public decimal AmountOfPurchase, AmountReceived, PointsMoviment, CreditMoviment, DiscountMoviment;
            // Seed only: the date as days before the server's today.
            public int DaysAgo { set { Date = DateTime.Today.AddDays(-value); } }
        }

        private class LoginRequest { public string Username, Password; public int BussinessAdministratorID; }

        private class PeriodFilterModel { public int PeriodType; }
        private class PasswordChange { public string OldPassword, NewPassword; }
        private class RewardAction { public bool Retire, Book; }
    }
}
