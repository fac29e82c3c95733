// Stands in for the outside servers the application calls: the WeEngine engine API
// (api/services/Engine/Run/...), the data center's package API (api/services/DataCenter/Package/...,
// served from the JSON files in Data/) and the MQTT broker. A plain stand-in: it keeps the started
// groups in memory and simulates nothing.
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using MQTTnet.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Answers every call in a single envelope of success, result and error. Start refuses the request
// if any listed group is already started. ReStart takes the group number from the Id inside
// RunningInfo. NextRound, NextGroupFlowNodes and MatchWord only check that the group was started.
// The package calls return the Detail or Tree part of a loaded file, and GetAll lists only the
// list fields of each Detail.
var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var app = builder.Build();
app.Urls.Add(config["Url"]);

// Packages: each Data/*.json file is {"Detail": WePackageDetailDto, "Tree": PackageDataNode}.
var packages = Directory.GetFiles(Path.Combine(app.Environment.ContentRootPath, "Data"), "*.json").OrderBy(f => f)
    .Select(f => JObject.Parse(File.ReadAllText(f)))
    .ToDictionary(p => (string)p["Detail"]["Id"]);
// Started groups (play numbers) and their package.
var groups = new ConcurrentDictionary<string, string>();

static IResult Answer(object result, string error = null) => Results.Content(
    new JObject
    {
        ["success"] = error == null,
        ["result"] = result == null ? null : JToken.FromObject(result),
        ["error"] = error == null ? null : new JObject { ["code"] = 0, ["message"] = error }
    }.ToString(Formatting.None), "application/json");

static async Task<JObject> ReadBody(HttpRequest request)
{
    var text = await new StreamReader(request.Body).ReadToEndAsync();
    return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
}

const string Engine = "/api/services/Engine/Run/";
app.MapPost(Engine + "Start", async (HttpRequest request) =>
{
    var dto = await ReadBody(request);
    var packageId = (string)dto["PackageId"];
    var groupNos = dto["GroupNos"]?.Values<string>().ToList() ?? new();
    if (packageId == null || !packages.ContainsKey(packageId)) return Answer(null, $"方案包【{packageId}】不存在！");
    if (groupNos.Count == 0) return Answer(null, "没有演练编号！");
    var started = groupNos.FirstOrDefault(groups.ContainsKey);
    if (started != null) return Answer(null, $"演练{started}已初始化，请退出修改或演练！");
    foreach (var no in groupNos) groups[no] = packageId;
    return Answer(null);
});
app.MapPost(Engine + "ReStart", async (HttpRequest request) =>
{
    var dto = await ReadBody(request);
    var packageId = (string)dto["PackageId"];
    var runningInfo = (string)dto["RunningInfo"];
    var groupNo = string.IsNullOrEmpty(runningInfo) ? null : (string)JObject.Parse(runningInfo)["Id"];
    if (packageId == null || !packages.ContainsKey(packageId)) return Answer(null, $"方案包【{packageId}】不存在！");
    if (groupNo == null) return Answer(null, "没有运行信息，不能重启！");
    groups[groupNo] = packageId;
    return Answer(null);
});
IResult ForGroup(string groupNo) =>
    groupNo != null && groups.ContainsKey(groupNo) ? Answer(null) : Answer(null, $"演练【{groupNo}】未启动！");
app.MapPost(Engine + "NextRound", (string groupNo) => ForGroup(groupNo));
app.MapPost(Engine + "NextGroupFlowNodes", (string groupNo) => ForGroup(groupNo));
app.MapPost(Engine + "MatchWord", async (HttpRequest request) => ForGroup((string)(await ReadBody(request))["PlayNo"]));

const string DataCenter = "/api/services/DataCenter/Package/";
string[] listFields = { "Id", "PackageName", "EngineModelType", "EngineModelName", "AssessAuto", "Variable", "AllRoles" };
IResult Package(string no, string part) =>
    no != null && packages.TryGetValue(no, out var p) ? Answer(p[part]) : Answer(null, $"方案包【{no}】不存在！");
app.MapGet(DataCenter + "GetAll", () => Answer(packages.Values
    .Select(p => new JObject(listFields.Select(f => new JProperty(f, p["Detail"][f])))).ToList()));
app.MapGet(DataCenter + "GetDetail", (string no) => Package(no, "Detail"));
app.MapGet(DataCenter + "GetTree", (string no) => Package(no, "Tree"));

// The MQTT broker the application's message client and the engine's pushes meet on.
var mqttOptions = new MqttServerOptionsBuilder()
    .WithDefaultEndpoint()
    .WithDefaultEndpointBoundIPAddress(IPAddress.Parse(config["MqttHost"]))
    .WithDefaultEndpointBoundIPV6Address(IPAddress.None) // loopback only: no IPv6 listener
    .WithDefaultEndpointPort(int.Parse(config["MqttPort"]))
    .Build();
var mqttServer = new MqttServerFactory().CreateMqttServer(mqttOptions);
await mqttServer.StartAsync();
app.Lifetime.ApplicationStopping.Register(() => mqttServer.StopAsync().Wait());

app.Run();
