// Stands in for the HTTP servers the service calls, each recording what it accepted in the outbox:
// - the WhatsApp Business API (/v1/users/login, /v1/contacts, /v1/media, /v1/messages) with its one
//   user; login hands out a fresh token, which every later call must carry;
// - the sender API (GET /senderapi), which hands out that WhatsApp user and this server's address;
// - the SMS gateway (GET /sms/send?API_Key=..&Message=..&MobileNos=..), which checks its key and
//   the numbers;
// - the Telegram Bot API (POST /bot<token>/sendMessage?chat_id=..&text=..), which knows one bot;
// - the mailer API (POST /ObdaRio/MailRuleLog), which takes a rule log as JSON.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace ObdaRio.Stubs;

public static class HttpStandIn
{
    public const string WhatsAppUser = "obdario";
    public const string WhatsAppPassword = "obdario-whatsapp";
    public const string WhatsAppNamespace = "obdario_namespace";
    public const string SmsApiKey = "obdario-sms-key";
    public const string TelegramBotToken = "4242:obdario-bot";

    /// <summary>
    /// Tokens here stay valid for as long as the process runs, although login reports an expiry
    /// seven days out; the real API rejects a token once it has expired.
    /// </summary>
    private static readonly ConcurrentDictionary<string, bool> tokens = new();
    private static readonly ConcurrentDictionary<string, string> media = new();
    private static readonly JsonSerializerOptions json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    // Kestrel, which takes a POST with neither Content-Length nor a body as an empty one, as the
    // real servers do (the service's Telegram call sends such a POST).
    public static Task RunAsync(Outbox outbox, int port)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseKestrel(options => options.Listen(IPAddress.Loopback, port));
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        app.Run(async context =>
        {
            MemoryStream read = new MemoryStream();
            await context.Request.Body.CopyToAsync(read);
            (int status, object answer) = Answer(context.Request, read.ToArray(), outbox);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            await context.Response.Body.WriteAsync(JsonSerializer.SerializeToUtf8Bytes(answer, json));
        });
        return app.RunAsync();
    }

    private static (int, object) Answer(HttpRequest request, byte[] body, Outbox outbox)
    {
        string path = request.Path.Value.TrimEnd('/');
        string method = request.Method;
        Match telegram = Regex.Match(path, "^/bot(.+)/sendMessage$");
        if (method == "GET" && path == "/senderapi")
        {
            string endpoint = "http://" + request.Host.Value;
            return (200, new { WhatsAppData = new { Table = new[] { new { UserName = WhatsAppUser, Passwords = WhatsAppPassword, EndsPoint = endpoint, NameSpaces = WhatsAppNamespace } } } });
        }
        if (method == "POST" && path == "/v1/users/login")
        {
            return Login(request);
        }
        if (method == "POST" && path.StartsWith("/v1/"))
        {
            string auth = request.Headers.Authorization.ToString();
            if (!auth.StartsWith("Bearer ") || !tokens.ContainsKey(auth.Substring(7)))
            {
                return Error(401, "invalid or missing token");
            }
            switch (path)
            {
                case "/v1/contacts":
                    return Contacts(body);
                case "/v1/media":
                    string id = Guid.NewGuid().ToString();
                    media[id] = outbox.Save("whatsapp", "media-" + id + Extension(request.ContentType), body);
                    return (201, new { media = new[] { new { id } } });
                case "/v1/messages":
                    return Message(body, outbox);
            }
        }
        if (method == "GET" && path == "/sms/send")
        {
            return Sms(request, outbox);
        }
        if (method == "POST" && telegram.Success)
        {
            return Telegram(telegram.Groups[1].Value, request, outbox);
        }
        if (method == "POST" && path == "/ObdaRio/MailRuleLog")
        {
            JsonNode log = Parse(body);
            if (log?["MailRuleID"] == null)
            {
                return Error(400, "a rule log needs MailRuleID");
            }
            outbox.Save("mailrulelog", "rulelog.json", body);
            return (200, new { Status = "Saved" });
        }
        return Error(404, "no such call: " + method + " " + path);
    }

    private static (int, object) Login(HttpRequest request)
    {
        string auth = request.Headers.Authorization.ToString();
        string credentials = "";
        if (auth.StartsWith("Basic "))
        {
            try
            {
                credentials = Encoding.ASCII.GetString(Convert.FromBase64String(auth.Substring(6)));
            }
            catch (FormatException)
            {
            }
        }
        if (credentials != WhatsAppUser + ":" + WhatsAppPassword)
        {
            return Error(401, "wrong user name or password");
        }
        string token = Guid.NewGuid().ToString("N");
        tokens[token] = true;
        return (200, new { users = new[] { new { token, expires_after = DateTime.UtcNow.AddDays(7).ToString("yyyy-MM-dd HH:mm:ss+00:00") } } });
    }

    // A number is valid when it is a country code and number: 10 to 15 digits after the plus.
    private static (int, object) Contacts(byte[] body)
    {
        JsonArray asked = Parse(body)?["contacts"] as JsonArray;
        if (asked == null)
        {
            return Error(400, "contacts missing");
        }
        // Validity here depends only on the number's shape, whereas the real contacts call also
        // reports numbers not registered on WhatsApp as invalid.
        var contacts = asked.Select(c => (string)c).Select(input => Regex.IsMatch(input ?? "", @"^\+\d{10,15}$")
            ? new { input, status = "valid", wa_id = input.Substring(1) }
            : new { input, status = "invalid", wa_id = (string)null }).ToArray();
        return (200, new { contacts });
    }

    // A template message to a number, whose media ids (if any) must be uploaded ones.
    private static (int, object) Message(byte[] body, Outbox outbox)
    {
        JsonNode message = Parse(body);
        string to = (string)message?["to"];
        if (to == null || !Regex.IsMatch(to, @"^\d{10,15}$") || message["template"]?["name"] == null)
        {
            return Error(400, "a message needs a valid 'to' and a template name");
        }
        foreach (Match id in Regex.Matches(message.ToJsonString(), "\"id\":\"([^\"]*)\""))
        {
            if (!media.ContainsKey(id.Groups[1].Value))
            {
                return Error(404, "unknown media id " + id.Groups[1].Value);
            }
        }
        // Nothing is delivered; the accepted message is only saved to the outbox.
        outbox.Save("whatsapp", "message.json", body);
        return (201, new { messages = new[] { new { id = "gBEG" + Guid.NewGuid().ToString("N") } } });
    }

    private static (int, object) Sms(HttpRequest request, Outbox outbox)
    {
        if ((string)request.Query["API_Key"] != SmsApiKey)
        {
            return Error(401, "invalid API_Key");
        }
        string message = (string)request.Query["Message"];
        string mobiles = (string)request.Query["MobileNos"];
        if (string.IsNullOrEmpty(message) || string.IsNullOrEmpty(mobiles))
        {
            return Error(400, "Message and MobileNos are needed");
        }
        if (mobiles.Split(',').Any(n => !Regex.IsMatch(n, @"^\d{10,15}$")))
        {
            return Error(400, "MobileNos takes 10 to 15 digit numbers");
        }
        string record = string.Join("\n", request.Query.Select(q => q.Key + "=" + q.Value));
        outbox.Save("sms", "sms.txt", Encoding.UTF8.GetBytes(record + "\n"));
        return (200, new { ErrorCode = "000", ErrorMessage = "Done", MessageData = mobiles.Split(',').Select(n => new { Number = n, MessageId = Guid.NewGuid().ToString("N") }) });
    }

    private static (int, object) Telegram(string token, HttpRequest request, Outbox outbox)
    {
        // Only this one bot token is known, and chat_id must be numeric; the real Bot API serves
        // every bot's token and also takes a channel's @username as chat_id.
        if (token != TelegramBotToken)
        {
            return (401, new { ok = false, error_code = 401, description = "Unauthorized" });
        }
        string chat = (string)request.Query["chat_id"] ?? "";
        string text = (string)request.Query["text"];
        if (!Regex.IsMatch(chat, @"^-?\d+$") || string.IsNullOrEmpty(text))
        {
            return (400, new { ok = false, error_code = 400, description = "Bad Request: chat not found or text is empty" });
        }
        var sent = new { message_id = Environment.TickCount64, chat = new { id = long.Parse(chat) }, date = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), text };
        outbox.Save("telegram", "message.json", JsonSerializer.SerializeToUtf8Bytes(sent, json));
        return (200, new { ok = true, result = sent });
    }

    private static JsonNode Parse(byte[] body)
    {
        try
        {
            return JsonNode.Parse(body);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static string Extension(string contentType)
    {
        switch (contentType)
        {
            case "image/png": return ".png";
            case "application/pdf": return ".pdf";
            case "video/mp4": return ".mp4";
            default: return ".bin";
        }
    }

    private static (int, object) Error(int status, string text)
    {
        return (status, new { errors = new[] { new { code = status, title = text } } });
    }
}
