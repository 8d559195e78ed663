// Stands in for the PostgREST-style REST data server the client calls (tables, /rpc/ functions, analytics events)
// and for the mailing-list proxy on port 8200; the rows live in PostgreSQL (db/schema.sql), contacts in memory. It also
// answers the billing service's (Xsolla) token request, unpaid: nothing is paid or recorded there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Npgsql;
using NpgsqlTypes;

// Settings: --DataUrls, --MailUrl, --Db on the command line, or BACKEND_DATAURLS, BACKEND_MAILURL, BACKEND_DB.
WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Configuration.AddEnvironmentVariables("BACKEND_");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
string[] dataUrls = (builder.Configuration["DataUrls"] ?? "http://127.0.0.1:3000;http://127.0.0.1:3001").Split(';');
string mailUrl = builder.Configuration["MailUrl"] ?? "http://127.0.0.1:8200";
string connection = builder.Configuration["Db"] ?? "Host=127.0.0.1;Port=54329;Username=postgres;Database=game;Include Error Detail=true";

WebApplication app = builder.Build();
foreach (string url in dataUrls.Append(mailUrl))
{
    app.Urls.Add(url);
}
string[] dataHosts = dataUrls.Select(_url => "*:" + new Uri(_url).Port).ToArray();
string mailHost = "*:" + new Uri(mailUrl).Port;

DataApi data = new DataApi(NpgsqlDataSource.Create(connection));
MailingList mail = new MailingList();

app.Use(async (HttpContext _context, Func<Task> _next) =>
{
    try
    {
        await _next();
    }
    catch (RequestFailed e)
    {
        await Http.Reply(_context, e.status, Http.Error(null, e.Message, null));
    }
    catch (PostgresException e)
    {
        // Only unique and foreign-key violations map to 409, as in PostgREST; every other SQL
        // state gives 400 here, while PostgREST gives some of them other statuses, such as 401 or
        // 403 for insufficient privilege (42501).
        int status = e.SqlState == "23505" || e.SqlState == "23503" ? 409 : 400;
        await Http.Reply(_context, status, Http.Error(e.SqlState, e.MessageText, e.Detail));
    }
    catch (NpgsqlException e)
    {
        await Http.Reply(_context, 503, Http.Error(null, "database unavailable: " + e.Message, null));
    }
});

// Routes are told apart only by port and no request header is read, so every call runs as the
// connection string's user; PostgREST instead picks the database role from the JWT in the
// Authorization header, or its anonymous role without one.
app.MapGet("/{table}", data.Get).RequireHost(dataHosts);
app.MapPost("/{table}", data.Post).RequireHost(dataHosts);
app.MapMethods("/{table}", new[] { "PATCH" }, data.Patch).RequireHost(dataHosts);
app.MapDelete("/{table}", data.Delete).RequireHost(dataHosts);
// Functions are called only by POST; PostgREST also accepts GET /rpc/function with the arguments
// in the query, which finds no route here.
app.MapPost("/rpc/{function}", data.Call).RequireHost(dataHosts);
app.MapPost("/analytics/{event}", data.Analytics).RequireHost(dataHosts);
// A Pay Station token for the merchant API's request; the purchase reaches the user's rows only through a test's own call.
app.MapPost("/merchant/v2/merchants/{merchant}/token", (HttpContext _context) => Http.Reply(_context, 200, JsonSerializer.Serialize(new { token = Guid.NewGuid().ToString("N") }))).RequireHost(dataHosts);
app.MapGet("/get/", mail.Handle).RequireHost(mailHost);
app.MapPost("/post/", mail.Handle).RequireHost(mailHost);
app.MapMethods("/patch/", new[] { "PATCH" }, mail.Handle).RequireHost(mailHost);

Console.WriteLine($"Backend stand-in: tables on {string.Join(", ", dataUrls)}, mailing list on {mailUrl}, database {connection}");
app.Run();

/// <summary>A request that cannot be carried out, with its HTTP status and reason.</summary>
class RequestFailed : Exception
{
    public readonly int status;

    public RequestFailed(int _status, string _message) : base(_message)
    {
        status = _status;
    }
}

static class Http
{
    public static async Task Reply(HttpContext _context, int _status, string _json)
    {
        _context.Response.StatusCode = _status;
        if (_json != null)
        {
            _context.Response.ContentType = "application/json";
            await _context.Response.WriteAsync(_json);
        }
    }

    public static string Error(string _code, string _message, string _details)
    {
        // The error object has code, message and details but no hint, a field that PostgREST's
        // error bodies also carry.
        return JsonSerializer.Serialize(new { code = _code, message = _message, details = _details }, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
    }

    public static async Task<string> Body(HttpContext _context)
    {
        using (StreamReader reader = new StreamReader(_context.Request.Body))
        {
            return await reader.ReadToEndAsync();
        }
    }

    /// <summary>The body's objects: a single object or an array of objects.</summary>
    public static List<JsonElement> Objects(string _body)
    {
        JsonElement root;
        try
        {
            root = JsonDocument.Parse(_body).RootElement;
        }
        catch (JsonException e)
        {
            throw new RequestFailed(400, "body is not JSON: " + e.Message);
        }
        List<JsonElement> objects = root.ValueKind == JsonValueKind.Array ? root.EnumerateArray().ToList() : new List<JsonElement> { root };
        if (objects.Any(_item => _item.ValueKind != JsonValueKind.Object))
        {
            throw new RequestFailed(400, "body must be an object or an array of objects");
        }
        return objects;
    }
}

/// <summary>Turns the client's PostgREST-style table, function and analytics requests into parameterised SQL.</summary>
class DataApi
{
    readonly NpgsqlDataSource m_db;

    public DataApi(NpgsqlDataSource _db)
    {
        m_db = _db;
    }

    /// <summary>GET /table?filters: the rows as a JSON array, one object per line.</summary>
    public async Task Get(HttpContext _context)
    {
        (string table, HashSet<string> columns) = await Table(_context);
        await using NpgsqlCommand command = m_db.CreateCommand();
        string where = Where(_context.Request.Query, columns, command);
        command.CommandText = $"select coalesce(json_agg(t), '[]')::text from (select * from {table} as t{where}) t";
        await Http.Reply(_context, 200, (string)await command.ExecuteScalarAsync());
    }

    /// <summary>POST /table with one object or an array; filters in the query are ignored, as PostgREST does.</summary>
    public async Task Post(HttpContext _context)
    {
        (string table, HashSet<string> columns) = await Table(_context);
        List<JsonElement> rows = Http.Objects(await Http.Body(_context));
        string names = string.Join(", ", Names(rows, columns));
        await using NpgsqlCommand command = m_db.CreateCommand();
        command.CommandText = $"insert into {table} ({names}) select {names} from jsonb_populate_recordset(null::{table}, $1)";
        command.Parameters.Add(new NpgsqlParameter { Value = JsonSerializer.Serialize(rows), NpgsqlDbType = NpgsqlDbType.Jsonb });
        await command.ExecuteNonQueryAsync();
        // Always an empty 201; a Prefer: return=representation header, with which PostgREST sends
        // back the inserted rows, is ignored.
        await Http.Reply(_context, 201, null);
    }

    /// <summary>PATCH /table?filters with one object: sets the columns present in it on the matching rows.</summary>
    public async Task Patch(HttpContext _context)
    {
        (string table, HashSet<string> columns) = await Table(_context);
        List<JsonElement> rows = Http.Objects(await Http.Body(_context));
        if (rows.Count != 1)
        {
            throw new RequestFailed(400, "a PATCH body must be one object");
        }
        await using NpgsqlCommand command = m_db.CreateCommand();
        command.Parameters.Add(new NpgsqlParameter { Value = rows[0].GetRawText(), NpgsqlDbType = NpgsqlDbType.Jsonb });
        string where = Required(Where(_context.Request.Query, columns, command), "PATCH");
        string sets = string.Join(", ", Names(rows, columns).Select(_name => $"{_name} = r.{_name}"));
        command.CommandText = $"update {table} as t set {sets} from jsonb_populate_record(null::{table}, $1) as r{where}";
        await command.ExecuteNonQueryAsync();
        // Likewise always an empty 204, where PostgREST with Prefer: return=representation answers
        // 200 with the updated rows.
        await Http.Reply(_context, 204, null);
    }

    /// <summary>DELETE /table?filters; the body is ignored.</summary>
    public async Task Delete(HttpContext _context)
    {
        (string table, HashSet<string> columns) = await Table(_context);
        await using NpgsqlCommand command = m_db.CreateCommand();
        string where = Required(Where(_context.Request.Query, columns, command), "DELETE");
        command.CommandText = $"delete from {table} as t{where}";
        await command.ExecuteNonQueryAsync();
        await Http.Reply(_context, 204, null);
    }

    /// <summary>POST /rpc/function with the arguments by name: a set as a JSON array (one object per line), else the value.</summary>
    public async Task Call(HttpContext _context)
    {
        string function = (string)_context.Request.RouteValues["function"];
        bool returnsSet;
        await using (NpgsqlCommand lookup = m_db.CreateCommand("select p.proretset from pg_proc p join pg_namespace n on n.oid = p.pronamespace where n.nspname = 'public' and p.proname = $1"))
        {
            lookup.Parameters.Add(new NpgsqlParameter { Value = function });
            returnsSet = (bool?)await lookup.ExecuteScalarAsync() ?? throw new RequestFailed(404, $"unknown function {function}");
        }

        string body = await Http.Body(_context);
        List<JsonElement> arguments = Http.Objects(string.IsNullOrWhiteSpace(body) ? "{}" : body);
        await using NpgsqlCommand command = m_db.CreateCommand();
        List<string> sqlArguments = new List<string>();
        foreach (JsonProperty argument in arguments[0].EnumerateObject())
        {
            command.Parameters.Add(Value(argument.Value));
            sqlArguments.Add($"{Quote(argument.Name)} := ${command.Parameters.Count}");
        }
        command.CommandText = $"select to_json(f)::text from {Quote(function)}({string.Join(", ", sqlArguments)}) as f";
        List<string> results = new List<string>();
        await using (NpgsqlDataReader reader = await command.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync())
            {
                results.Add(reader.IsDBNull(0) ? "null" : reader.GetString(0));
            }
        }
        await Http.Reply(_context, 200, returnsSet ? "[" + string.Join(", \n", results) + "]" : results.FirstOrDefault() ?? "null");
    }

    /// <summary>POST /analytics/event: each posted object is kept as one row of analyticsevent.</summary>
    public async Task Analytics(HttpContext _context)
    {
        List<JsonElement> events = Http.Objects(await Http.Body(_context));
        await using NpgsqlCommand command = m_db.CreateCommand("insert into analyticsevent (eventname, data) select $1, e from jsonb_array_elements($2) as e");
        command.Parameters.Add(new NpgsqlParameter { Value = (string)_context.Request.RouteValues["event"] });
        command.Parameters.Add(new NpgsqlParameter { Value = JsonSerializer.Serialize(events), NpgsqlDbType = NpgsqlDbType.Jsonb });
        await command.ExecuteNonQueryAsync();
        await Http.Reply(_context, 201, null);
    }

    /// <summary>The quoted name of the route's table or view, with its column names from the catalogue.</summary>
    async Task<(string, HashSet<string>)> Table(HttpContext _context)
    {
        string table = (string)_context.Request.RouteValues["table"];
        HashSet<string> columns = new HashSet<string>();
        await using (NpgsqlCommand command = m_db.CreateCommand("select column_name from information_schema.columns where table_schema = 'public' and table_name = $1"))
        {
            command.Parameters.Add(new NpgsqlParameter { Value = table });
            await using NpgsqlDataReader reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                columns.Add(reader.GetString(0));
            }
        }
        if (columns.Count == 0)
        {
            throw new RequestFailed(404, $"unknown table {table}");
        }
        return (Quote(table), columns);
    }

    /// <summary>The quoted column names used by the objects, each checked against the table.</summary>
    static List<string> Names(List<JsonElement> _rows, HashSet<string> _columns)
    {
        List<string> names = _rows.SelectMany(_row => _row.EnumerateObject().Select(_property => _property.Name)).Distinct().ToList();
        string unknown = names.FirstOrDefault(_name => !_columns.Contains(_name));
        if (unknown != null)
        {
            throw new RequestFailed(400, $"unknown column {unknown}");
        }
        if (names.Count == 0)
        {
            throw new RequestFailed(400, "the body names no column");
        }
        return names.Select(Quote).ToList();
    }

    /// <summary>
    /// A PATCH or DELETE without a filter fails here with 400, while PostgREST applies it to every
    /// row of the table unless the database itself blocks it.
    /// </summary>
    static string Required(string _where, string _verb)
    {
        if (_where.Length == 0)
        {
            throw new RequestFailed(400, $"a {_verb} needs a filter");
        }
        return _where;
    }

    /// <summary>" where ..." for the query's filters (col=op.value, and=(...), or=(...)), or "" when there are none.</summary>
    static string Where(IQueryCollection _query, HashSet<string> _columns, NpgsqlCommand _command)
    {
        List<string> conditions = new List<string>();
        foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> pair in _query)
        {
            foreach (string value in pair.Value)
            {
                // Every key other than and/or is taken as a column, so PostgREST's select, order,
                // limit and offset parameters fail as an unknown column here (unless a column has
                // that name) instead of choosing, sorting or paging the rows.
                conditions.Add(pair.Key == "and" || pair.Key == "or" ? Group(pair.Key, value, _columns, _command) : Condition(pair.Key, value, _columns, _command));
            }
        }
        return conditions.Count == 0 ? "" : " where " + string.Join(" and ", conditions);
    }

    /// <summary>"(a.eq.x, or(b.eq.y, c.eq.z))" joined by the operator.</summary>
    static string Group(string _operator, string _list, HashSet<string> _columns, NpgsqlCommand _command)
    {
        if (_list.Length < 2 || _list[0] != '(' || _list[^1] != ')')
        {
            throw new RequestFailed(400, $"{_operator} needs a list in parentheses: {_list}");
        }
        List<string> conditions = new List<string>();
        foreach (string part in Split(_list[1..^1]))
        {
            string item = part.Trim();
            if (item.StartsWith("and(") || item.StartsWith("or("))
            {
                int open = item.IndexOf('(');
                conditions.Add(Group(item.Substring(0, open), item.Substring(open), _columns, _command));
            }
            else
            {
                int dot = item.IndexOf('.');
                if (dot < 0)
                {
                    throw new RequestFailed(400, $"not a filter: {item}");
                }
                conditions.Add(Condition(item.Substring(0, dot), item.Substring(dot + 1), _columns, _command));
            }
        }
        return "(" + string.Join(_operator == "and" ? " and " : " or ", conditions) + ")";
    }

    /// <summary>The comma-separated items of a list, keeping nested parentheses and quoted values whole.</summary>
    static List<string> Split(string _list)
    {
        List<string> items = new List<string>();
        int depth = 0;
        int start = 0;
        bool quoted = false;
        for (int i = 0; i < _list.Length; i++)
        {
            char c = _list[i];
            if (c == '"') quoted = !quoted;
            else if (!quoted && c == '(') depth++;
            else if (!quoted && c == ')') depth--;
            else if (!quoted && depth == 0 && c == ',')
            {
                items.Add(_list[start..i]);
                start = i + 1;
            }
        }
        items.Add(_list[start..]);
        return items;
    }

    /// <summary>One filter "[not.]op.value" on a column, with the value as a parameter.</summary>
    static string Condition(string _column, string _filter, HashSet<string> _columns, NpgsqlCommand _command)
    {
        if (!_columns.Contains(_column))
        {
            throw new RequestFailed(400, $"unknown column {_column}");
        }
        bool negate = _filter.StartsWith("not.");
        if (negate)
        {
            _filter = _filter.Substring(4);
        }
        int dot = _filter.IndexOf('.');
        string op = dot < 0 ? _filter : _filter.Substring(0, dot);
        string value = dot < 0 ? "" : _filter.Substring(dot + 1);
        if (value.Length >= 2 && value[0] == '"' && value[^1] == '"')
        {
            value = value[1..^1];
        }
        // Only eq, gt and like are known; PostgREST's other operators, such as neq, gte, lt, lte,
        // ilike, in and is, give 400 here.
        string sqlOperator = op switch
        {
            "eq" => "=",
            "gt" => ">",
            "like" => "like",
            _ => throw new RequestFailed(400, $"unknown operator {op} in {_column}={_filter}")
        };
        // The value goes as an untyped parameter, so PostgreSQL reads it as the column's type, as it would a literal.
        _command.Parameters.Add(new NpgsqlParameter { Value = op == "like" ? value.Replace('*', '%') : value, NpgsqlDbType = NpgsqlDbType.Unknown });
        string condition = $"t.{Quote(_column)} {sqlOperator} ${_command.Parameters.Count}";
        return negate ? $"not ({condition})" : condition;
    }

    /// <summary>A JSON argument as an untyped parameter (null as NULL), so PostgreSQL reads it as the argument's type.</summary>
    static NpgsqlParameter Value(JsonElement _value)
    {
        object value = _value.ValueKind switch
        {
            JsonValueKind.Null => DBNull.Value,
            JsonValueKind.String => _value.GetString(),
            _ => _value.GetRawText()
        };
        return new NpgsqlParameter { Value = value, NpgsqlDbType = NpgsqlDbType.Unknown };
    }

    static string Quote(string _identifier)
    {
        return "\"" + _identifier.Replace("\"", "\"\"") + "\"";
    }
}

/// <summary>The mailing-list proxy: "/get/?contacts?search=email:..", "/post/?contacts/new", "/post/?segments/S/contact/C/add",
/// "/post/?contacts/C/dnc/email/add", "/patch/?contacts/C/edit"; contacts are kept in memory.</summary>
class MailingList
{
    /// <summary>A contact; "id" comes first and "points" right after it, as the client's id extraction expects.</summary>
    class Contact
    {
        public int id;
        public int points = 0;
        public string email;
        public string firstname;
        public bool donotcontact;
        public List<string> segments = new List<string>();
    }

    readonly List<Contact> m_contacts = new List<Contact>();
    static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { IncludeFields = true };

    public async Task Handle(HttpContext _context)
    {
        // The proxied request is the whole query string, e.g. "contacts?search=email:a%40b.c".
        string target = Uri.UnescapeDataString(_context.Request.QueryString.Value.TrimStart('?'));
        string[] path = target.Split('?')[0].Split('/');
        string search = target.Contains("?search=email:") ? target.Substring(target.IndexOf("?search=email:") + 14) : null;
        string body = await Http.Body(_context);
        int status = 200;
        object reply;
        lock (m_contacts)
        {
            int idIndex = path[0] == "segments" ? 3 : 1;
            Contact contact = path.Length > idIndex ? m_contacts.Find(_contact => _contact.id.ToString() == path[idIndex]) : null;
            switch (_context.Request.Method + " " + string.Join("/", path.Select(_part => _part.All(char.IsDigit) && _part.Length > 0 ? "N" : _part)))
            {
                case "GET contacts" when search != null:
                    List<Contact> found = m_contacts.FindAll(_contact => string.Equals(_contact.email, search, StringComparison.OrdinalIgnoreCase));
                    reply = new { total = found.Count, contacts = found.ToDictionary(_contact => _contact.id.ToString()) };
                    break;
                case "POST contacts/new":
                    contact = new Contact { id = m_contacts.Count + 1 };
                    Fill(contact, body);
                    m_contacts.Add(contact);
                    status = 201;
                    reply = new { contact };
                    break;
                case "PATCH contacts/N/edit" when contact != null:
                    Fill(contact, body);
                    reply = new { contact };
                    break;
                case "POST segments/N/contact/N/add" when contact != null:
                    contact.segments.Add(path[1]);
                    reply = new { success = 1 };
                    break;
                case "POST contacts/N/dnc/email/add" when contact != null:
                    contact.donotcontact = true;
                    reply = new { contact };
                    break;
                default:
                    status = 404;
                    reply = new { error = $"no contact or unknown request: {_context.Request.Method} {target}" };
                    break;
            }
        }
        await Http.Reply(_context, status, JsonSerializer.Serialize(reply, s_options));
    }

    static void Fill(Contact _contact, string _body)
    {
        foreach (JsonProperty property in Http.Objects(_body)[0].EnumerateObject())
        {
            if (property.Name == "email") _contact.email = property.Value.GetString();
            if (property.Name == "firstname") _contact.firstname = property.Value.GetString();
        }
    }
}
