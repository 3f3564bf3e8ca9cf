/*
 * Unit tests for the shared utilities library: string, collection, type, enum, date, size and JSON
 * helpers, HTTP context and form extensions, the API controller's error overloads and the
 * client-credential token helper. The constructor sets the invariant culture, so expected text
 * with decimal points and thousands separators is the same on any machine. Most tests call static
 * helpers or extensions directly. The token test starts a local HttpListener on a free port and
 * answers exactly two requests, checking the grant form of each.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using BriteRa.Infrastructure.Utilities.Controllers;
using BriteRa.Infrastructure.Utilities.DTOs.Responses;
using BriteRa.Infrastructure.Utilities.Extensions;
using BriteRa.Infrastructure.Utilities.Helpers;
using BriteRa.Infrastructure.Utilities.Types;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Xunit;

namespace Tests;

public class UtilitiesTests
{
    public UtilitiesTests()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
    }

    public class Person
    {
        public string Name { get; set; }
        /// <summary>
        /// Nick is virtual; the copy test expects DeepCopy to leave it null while Name and Age are
        /// copied.
        /// </summary>
        public virtual string Nick { get; set; }
        public int Age { get; set; }
    }

    /// <summary>
    /// One value has a Description attribute and the other has none, so both outcomes of
    /// GetEnumDescription are covered.
    /// </summary>
    enum Described
    {
        [Description("with text")] WithText,
        Plain
    }

    [Fact]
    public void StringExtensionsTransformText()
    {
        Assert.Equal("ab", "abc".Left(2));
        // Asking for more characters than the string has returns the whole string.
        Assert.Equal("abc", "abc".Left(5));
        // Leading and trailing spaces, inner spaces and "!" are removed, while the extension's dot
        // stays.
        Assert.Equal("HelloWorld.txt", " Hello World!.txt ".ToURLFriendly());
        Assert.Equal("helloWorld", "HelloWorld".ToCamelCase());
        Assert.Equal("john", "john@example.com".GetEmailUser());
        // Text without an at sign gives an empty string, not null.
        Assert.Equal("", "not an email".GetEmailUser());
        Assert.Equal("Ana B Cruz Diaz", StringExtensions.ParseFullName(" Ana ", "B", "Cruz", "Diaz "));
        // Blank and null parts are dropped, so no double spaces appear.
        Assert.Equal("Ana Diaz", StringExtensions.ParseFullName("Ana", " ", null, "Diaz"));
        // Malformed JSON yields null instead of throwing.
        Assert.Null("{bad".Deserialize<Person>());
        Assert.Equal("Al", "{\"Name\":\"Al\"}".Deserialize<Person>().Name);
        // Passing true keeps spaces; the hyphen and "!" are removed either way.
        Assert.Equal("ab c", "a-b c!".RemoveSpecialCharacters(true));
        Assert.Equal("abc", "a-b c!".RemoveSpecialCharacters());
        Assert.Equal("Cafe nino", "Café niño".RemoveDiacritics());
        Assert.Equal("a&lt;b", "a<b".GetHtmlEncodedMetadata("k")["k"]);
        // An empty input gives null, not an empty dictionary.
        Assert.Null("".GetHtmlEncodedMetadata("k"));
    }

    [Fact]
    public void CollectionExtensionsSwapAndReplace()
    {
        Assert.Equal(new[] { 3, 2, 1 }, new[] { 1, 2, 3 }.Swap(0, 2));
        Assert.Equal(new[] { 1, 9, 3 }, new List<int> { 1, 2, 3 }.Replace(1, 9));
        // A null array passes through as null.
        Assert.Null(((int[])null).Swap(0, 1));
    }

    [Fact]
    public void TypeExtensionsCopyAndCombine()
    {
        var person = new Person { Name = "Al", Nick = "A", Age = 3 };
        Assert.True(person.HasProperty("Age"));
        Assert.False(person.HasProperty("Missing"));

        var copy = person.DeepCopy();
        Assert.NotSame(person, copy);
        Assert.Equal(("Al", 3), (copy.Name, copy.Age));
        Assert.Null(copy.Nick);
        Assert.Null(((Person)null).DeepCopy());

        Expression<Func<int, bool>> small = x => x < 3;
        Expression<Func<int, bool>> odd = y => y % 2 == 1;
        var numbers = Enumerable.Range(0, 6);
        // The two lambdas combine although their parameters differ. Over 0 to 5, "x < 3 or odd"
        // gives 0, 1, 2, 3, 5, and "x < 3 and odd" leaves only 1.
        Assert.Equal(new[] { 0, 1, 2, 3, 5 }, numbers.Where(small.OrElse(odd).Compile()));
        Assert.Equal(new[] { 1 }, numbers.Where(small.AndAlso(odd).Compile()));
    }

    [Fact]
    public void EnumDescriptionFallsBackToName()
    {
        Assert.Equal("with text", Described.WithText.GetEnumDescription());
        Assert.Equal("Plain", Described.Plain.GetEnumDescription());
        Assert.Equal("client_credentials", OAuthGrantType.ClientCredentials.GetEnumDescription());
        // A value with no enum member falls back to its number as text.
        Assert.Equal("5", ((Described)5).GetEnumDescription());
    }

    [Fact]
    public void ObjectDateRandomAndResourceHelpers()
    {
        var person = new Person();
        person.SetPropertyValue("Name", "Al");
        Assert.Equal("Al", person.GetPropertyValue<string>("Name"));
        // The non-generic overload returns null for a property that does not exist.
        Assert.Null(person.GetPropertyValue("Missing"));

        Assert.True(DateTime.Today.IsValid());
        Assert.False(DateTime.MinValue.IsValid());
        // Puerto Rico keeps UTC-4 in the summers when other UTC-4 zones moved their clocks (Canada, Brazil).
        Assert.Equal(new DateTime(2024, 7, 1, 12, 0, 0), DateTimeHelpers.ConvertToPRTimezone(new DateTime(2024, 7, 1, 16, 0, 0, DateTimeKind.Utc)));
        // The winter case has the same four-hour offset as the summer one.
        Assert.Equal(new DateTime(1999, 12, 14, 12, 0, 0), DateTimeHelpers.ConvertToPRTimezone(new DateTime(1999, 12, 14, 16, 0, 0, DateTimeKind.Utc)));

        Assert.Matches("^[0-9]{6}$", RandomHelpers.GenerateRandomNumber(6));
        // The resource name is the namespace, folder and file joined by dots; this is the first
        // script the migration test reads.
        Assert.Equal("CREATE TABLE A (Id INTEGER);\n", EmbeddedResourceHelper.Read("Tests.Scripts.TestMigration.001_first.sql"));
    }

    [Fact]
    public void SizesAreFormattedInBinaryUnits()
    {
        // Below 1024 the value stays in bytes, and the exact-count suffix is not added.
        Assert.Equal("512 Bytes", 512L.ToSize(true));
        Assert.Equal("1.5 KB", 1536L.ToSize());
        // Here 1536 / 1024 gives 1.5 KB, and true appends the exact count with a thousands
        // separator.
        Assert.Equal("1.5 KB (1,536 bytes)", 1536L.ToSize(true));
        Assert.Equal("0.01 MB", 1536L.ToSize(SizeUnits.MB));
        Assert.Equal("0 B", StringHelpers.GetFileSizeString(0));
        Assert.Equal("1.5 MB", StringHelpers.GetFileSizeString(1572864));
        // 2^50 / 2^40 = 1024, so TB is the largest unit and a higher count stays in TB.
        Assert.Equal("1024 TB", StringHelpers.GetFileSizeString(1L << 50));
    }

    private static object ReadDate(string json, Type type, object existing)
    {
        // DateParseHandling.None keeps the reader from turning the string into a DateTime, so the
        // converter's ReadJson sees the raw text.
        using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
        reader.Read();
        return new NewtonsoftHelper.UnixTimestampConverter().ReadJson(reader, type, existing, JsonSerializer.CreateDefault());
    }

    [Fact]
    public void UnixTimestampConverterWritesAndReads()
    {
        var converter = new NewtonsoftHelper.UnixTimestampConverter();
        var day = new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc);
        // 86400000 ms is exactly one day after the Unix epoch, matching day. DateTime and
        // DateTimeOffset serialize alike.
        Assert.Equal("\"/Date(86400000)/\"", JsonConvert.SerializeObject(day, converter));
        Assert.Equal("\"/Date(86400000)/\"", JsonConvert.SerializeObject(new DateTimeOffset(day), converter));

        Assert.Equal(day, ReadDate("\"/Date(86400000)/\"", typeof(DateTime), null));
        Assert.Equal(new DateTimeOffset(day), JsonConvert.DeserializeObject<DateTimeOffset>("\"/Date(86400000)/\"", converter));
        // A plain ISO date string is also accepted and read as UTC.
        Assert.Equal(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), ReadDate("\"2020-01-01\"", typeof(DateTime), null));
        // An empty string returns the existing value unchanged.
        Assert.Equal(day, ReadDate("\"\"", typeof(DateTime), day));
        // Text in neither format throws JsonException.
        Assert.Throws<JsonException>(() => ReadDate("\"not a date\"", typeof(DateTime), null));
    }

    [Fact]
    public void CollectionResponseRefusesNegativeCountAndLeavesOutMissingEntries()
    {
        var items = new[] { new Person() }.AsQueryable();
        Assert.Throws<ArgumentOutOfRangeException>(() => new GetCollectionResponse<Person>(items, null, -1));

        // With no next link and no count, only the items entry is emitted.
        Assert.Equal(new[] { "items" }, new GetCollectionResponse<Person>(items, null, null).ToDictionary().Keys);

        var full = new GetCollectionResponse<Person>(items, new Uri("http://localhost/next"), 7).ToDictionary();
        Assert.Equal("http://localhost/next", full["nextpagelink"]);
        // The count comes back boxed as a long, not as an int.
        Assert.Equal(7L, full["count"]);
    }

    [Fact]
    public void ChunkInfoReadsFormKeys()
    {
        // Index 2 of 3 counts as last and not first, so chunk indexes start at zero.
        var chunked = new FormCollection(new Dictionary<string, StringValues> { ["Chunk-Index"] = "2", ["total-chunk"] = "3" }).GetChunkInfo();
        Assert.True(chunked.HasChunkInfo);
        Assert.Equal((2L, 3L), (chunked.ChunkIndex, chunked.TotalChunks));
        Assert.False(chunked.IsFirstChunk);
        Assert.True(chunked.IsLastChunk);

        // A form with no chunk keys is treated as a single upload that is both first and last.
        var single = new FormCollectionChunkInfo(new FormCollection(new Dictionary<string, StringValues>()));
        Assert.False(single.HasChunkInfo);
        Assert.True(single.IsFirstChunk && single.IsLastChunk);
    }

    [Fact]
    public void HttpContextExtensionsReadHeadersAndClaims()
    {
        var userId = Guid.NewGuid();
        var headerUserId = Guid.NewGuid();
        var accountId = Guid.NewGuid();
        var context = new DefaultHttpContext();
        context.Request.Headers["Authorization"] = "Bearer abc.def";
        context.Request.Headers["AccountId"] = accountId.ToString();
        context.Request.Headers["EnvironmentId"] = "not a guid";
        context.Request.Headers["UserId"] = headerUserId.ToString();
        var accessor = new HttpContextAccessor { HttpContext = context };

        // The "Bearer " prefix is stripped.
        Assert.Equal("abc.def", accessor.GetAuthorizationToken());
        Assert.Equal(accountId, accessor.GetAccountId());
        // A header value that is not a GUID gives Guid.Empty rather than throwing.
        Assert.Equal(Guid.Empty, accessor.GetEnvironmentId());
        Assert.Equal(headerUserId, accessor.GetUserId());

        context.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, userId.ToString()) }));
        // Once the user carries a NameIdentifier claim, the claim wins over the UserId header.
        Assert.Equal(userId, accessor.GetUserId());
        // A null accessor yields null.
        Assert.Null(((IHttpContextAccessor)null).GetAuthorizationToken());
    }

    [Fact]
    public void IpAddressFallsBackThroughHeadersToConnection()
    {
        var context = new DefaultHttpContext();
        var accessor = new HttpContextAccessor { HttpContext = context };
        // Each header added below overrides the sources set before it. The precedence is
        // X-FORWARDED-FOR, then CF-CONNECTING-IP, then HTTP_X_FORWARDED_FOR, then the connection's
        // remote address.
        context.Connection.RemoteIpAddress = IPAddress.Loopback;
        Assert.Equal("127.0.0.1", accessor.GetIpAddress());

        context.Request.Headers["HTTP_X_FORWARDED_FOR"] = "10.0.0.3";
        Assert.Equal("10.0.0.3", accessor.GetIpAddress());
        context.Request.Headers["CF-CONNECTING-IP"] = "10.0.0.2";
        Assert.Equal("10.0.0.2", accessor.GetIpAddress());
        context.Request.Headers["X-FORWARDED-FOR"] = "10.0.0.1";
        Assert.Equal("10.0.0.1", accessor.GetIpAddress());
    }

    [Fact]
    public void ApiControllerErrorOverloadsReturnTheirStatus()
    {
        var controller = new ApiController { ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext() } };
        var error = new InvalidOperationException("boom");

        Assert.Equal(409, controller.Conflict(error).StatusCode);
        Assert.Equal(400, controller.BadRequest(error).StatusCode);
        Assert.Equal(404, controller.NotFound(error).StatusCode);
    }

    internal static int FreePort()
    {
        // Port 0 makes the system pick a free port. The probe is stopped so the HttpListener can
        // bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Fact]
    public async Task ClientCredentialTokenIsRequestedWithTheGrantForm()
    {
        var port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();

        var server = Task.Run(async () =>
        {
            // Serves exactly two requests, one per token call, so awaiting the task confirms both
            // calls arrived.
            for (var i = 0; i < 2; i++)
            {
                var context = await listener.GetContextAsync();
                var form = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                // The request is accepted only when every client-credentials field is present. The
                // wrong secret in the second call gets 401 and an empty body.
                var ok = form.Contains("grant_type=client_credentials") && form.Contains("client_id=id")
                    && form.Contains("client_secret=secret") && form.Contains("scope=api");
                context.Response.StatusCode = ok ? 200 : 401;
                using (var writer = new StreamWriter(context.Response.OutputStream))
                    await writer.WriteAsync(ok ? "{\"access_token\":\"token\"}" : "");
            }
        });

        Assert.Equal("token", await AuthenticationHelper.GetClientCredentialTokenAsync($"http://localhost:{port}/token", "id", "secret", "api"));
        // A rejected request yields null rather than an exception.
        Assert.Null(await AuthenticationHelper.GetClientCredentialTokenAsync($"http://localhost:{port}/token", "id", "wrong", "api"));
        await server;
    }
}
