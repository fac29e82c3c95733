/*
 * Integration tests for running a camp play. They call the campPlay endpoints over HTTP on the
 * shared host, then check the CampPlayLogInfo rows in SQLite and the SignalR messages pushed to
 * the play's group, which is named by its invitation code. Each test builds its own play through
 * NewPlayAsync, so tests sharing the "host" collection do not touch each other's rows. Where the
 * engine would move a play on, the tests set state by SQL; SetRunning gives PlayState 2, round 1
 * and running info. A play marked running in the database but never started in the engine shows
 * how failures are logged and retried.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using MQTTnet;
using Xunit;
using static WeOnlineApp.Tests.HostFixture;

namespace WeOnlineApp.Tests
{
    /// <summary>Camp plays, running: start, restart, rounds, flow nodes, commands, chat, scene feedback.</summary>
    [Collection("host")]
    public class CampPlayRunTests
    {
        private readonly HostFixture _host;

        public CampPlayRunTests(HostFixture host) => _host = host;

        /// <summary>
        /// Because of IFNULL, the default message "" matches rows with a null or empty message.
        /// Logs(id, cmd) therefore counts successful entries, and Logs(id, cmd, text) counts the
        /// failure entries that carry that text. The long cast relies on SQLite returning COUNT as
        /// a 64-bit integer.
        /// </summary>
        private long Logs(string id, string command, string message = "") =>
            (long)_host.Sql("SELECT COUNT(*) FROM CampPlayLogInfo WHERE PlayNo = @p0 AND LogCommand = @p1 AND IFNULL(LogMessage, '') = @p2", id, command, message);

        [Fact]
        public async Task Start_runs_only_a_ready_play_and_logs_an_engine_refusal()
        {
            // The new play is ready but not running, and the engine has not been asked to start
            // its group yet.
            var (creator, id, _, _) = await _host.NewPlayAsync();
            // The first start succeeds and writes one start row with an empty message and LogState
            // 1.
            Ok(await CallAsync(creator, "campPlay/start", new { id }));
            Assert.Equal(1L, Logs(id, "开始演练"));
            Assert.Equal(1, _host.Sql("SELECT LogState FROM CampPlayLogInfo WHERE PlayNo = @p0", id));

            // the engine refuses a group it already started: logged and reported
            Refused(await CallAsync(creator, "campPlay/start", new { id }), "演练启动失败");
            // The refused second start adds a separate row carrying the failure text, so the count
            // of successful start rows from the check above stays at 1.
            Assert.Equal(1L, Logs(id, "开始演练", "启动失败"));

            // Once the database says running, the refusal comes from the play's state, as its
            // different message shows.
            _host.SetRunning(id);
            Refused(await CallAsync(creator, "campPlay/start", new { id }), "演练已运行或结束");
            Refused(await CallAsync(creator, "campPlay/start", new { id = "NO-SUCH-PLAY" }), "未查询到演练");
        }

        [Fact]
        public async Task ReStart_needs_a_running_play_with_running_info()
        {
            var (creator, id, _, _) = await _host.NewPlayAsync();
            // A ready play (PlayState 1) cannot be restarted.
            Refused(await CallAsync(creator, "campPlay/reStart", new { id }), "演练未运行，不能重启");

            // PlayState 2 without RunningInfo, and the engine never started the group, so the
            // restart fails and is logged as a failed start.
            _host.Sql("UPDATE CampPlayInfo SET PlayState = 2 WHERE Id = @p0", id);
            Refused(await CallAsync(creator, "campPlay/reStart", new { id }), "演练启动失败");
            Assert.Equal(1L, Logs(id, "开始演练", "启动失败"));

            // SetRunning supplies RunningInfo, so the restart succeeds, returns true and logs one
            // start row with an empty message.
            _host.SetRunning(id);
            Assert.True((bool)Ok(await CallAsync(creator, "campPlay/reStart", new { id }))["result"]);
            Assert.Equal(1L, Logs(id, "开始演练"));
        }

        [Fact]
        public async Task NextRound_and_NextFlowNode_move_a_running_play_on_and_tell_the_group()
        {
            // With running: true the creator has already started the play in the engine and
            // SetRunning has been applied.
            var (creator, id, code, _) = await _host.NewPlayAsync(running: true);
            // Messages for the play's group arrive as the client method getDisabledLog.
            var disabled = await _host.ListenAsync(code, "getDisabledLog");
            var draft = await WriteCmdAsync(creator, id);
            var submitted = await WriteCmdAsync(creator, id, submit: true);
            // A third command row is moved back to round 0, so it belongs to an earlier round than
            // the current round 1.
            var earlier = await WriteCmdAsync(creator, id);
            _host.Sql("UPDATE CampPlayLogInfo SET RoundIndex = 0 WHERE Id = @p0", earlier);

            // nextRound logs once and pushes a message carrying the play number to the group.
            Ok(await CallAsync(creator, "campPlay/nextRound", new { id }));
            Assert.Equal(1L, Logs(id, "下一轮次"));
            Assert.Equal(id, (string)Next(disabled)["PlayNo"]);

            Ok(await CallAsync(creator, "campPlay/nextFlowNode", new { id }));
            Assert.Equal(1L, Logs(id, "下一节点"));
            Assert.Equal(id, (string)Next(disabled)["PlayNo"]);
            // After both moves, the current round's draft ends in state 4 and its submitted row in
            // state 5, while the round-0 row keeps state 1.
            Assert.Equal(4, _host.Sql("SELECT LogState FROM CampPlayLogInfo WHERE Id = @p0", draft));
            Assert.Equal(5, _host.Sql("SELECT LogState FROM CampPlayLogInfo WHERE Id = @p0", submitted));
            Assert.Equal(1, _host.Sql("SELECT LogState FROM CampPlayLogInfo WHERE Id = @p0", earlier));
        }

        [Fact]
        public async Task NextRound_and_NextFlowNode_restart_once_on_an_engine_failure_and_need_a_running_play()
        {
            // running in the database, but never started in the engine: the first call fails, a restart mends it
            var (creator, id, _, _) = await _host.NewPlayAsync();
            _host.SetRunning(id);
            // Trace: nextRound fails in the engine, which logs a failure row; the play is
            // restarted, which logs one start row; the retry then succeeds and logs one row with
            // an empty message. The call still reports success.
            Ok(await CallAsync(creator, "campPlay/nextRound", new { id }));
            Assert.Equal(1L, Logs(id, "下一轮次", "下一轮次失败"));
            Assert.Equal(1L, Logs(id, "开始演练"));
            Assert.Equal(1L, Logs(id, "下一轮次"));

            // without running info the restart fails too
            var (_, other, _, _) = await _host.NewPlayAsync();
            // This play has PlayState 2 but no RunningInfo, so the restart after the failed
            // nextFlowNode also fails and the call is refused.
            _host.Sql("UPDATE CampPlayInfo SET PlayState = 2 WHERE Id = @p0", other);
            Refused(await CallAsync(creator, "campPlay/nextFlowNode", new { id = other }), "演练启动失败");
            Assert.Equal(1L, Logs(other, "下一节点", "下一情景流节点失败"));

            var (_, ready, _, _) = await _host.NewPlayAsync();
            foreach (var method in new[] { "nextRound", "nextFlowNode" })
            {
                // A ready play is refused by both methods before any engine call.
                Refused(await CallAsync(creator, "campPlay/" + method, new { id = ready }), "演练未运行或结束");
                Refused(await CallAsync(creator, "campPlay/" + method, new { id = "NO-SUCH-PLAY" }), "未查询到演练");
            }
        }

        /// <summary>
        /// The helper posts a role command through the plain or the submitting endpoint, always
        /// with scene S001 and role R01. It returns the newest LogType 2 row of the play, so calls
        /// for one play must not overlap.
        /// </summary>
        private async Task<long> WriteCmdAsync(HttpClient client, string id, bool submit = false, string word = "evacuate")
        {
            Ok(await CallAsync(client, "campPlay/" + (submit ? "writeSubmitCmdLog" : "writeCmdLog"), new { groupNo = id, scenePath = "S001", behaviorRole = "R01", behaviorWord = word }));
            return (long)_host.Sql("SELECT MAX(Id) FROM CampPlayLogInfo WHERE PlayNo = @p0 AND LogType = 2", id);
        }

        [Fact]
        public async Task Role_commands_are_written_submitted_and_updated()
        {
            var (creator, id, code, _) = await _host.NewPlayAsync(running: true);
            var cmdLogs = await _host.ListenAsync(code, "getCmdLog");
            var submits = await _host.ListenAsync(code, "getCmdLogSubmit");

            var draft = await WriteCmdAsync(creator, id);
            // The draft takes state 1, the current round 1 set by SetRunning, and the role and
            // word from the input.
            Assert.Equal(1L, _host.Sql("SELECT COUNT(*) FROM CampPlayLogInfo WHERE Id = @p0 AND LogState = 1 AND RoundIndex = 1 AND RoleName = 'R01' AND LogMessage = 'evacuate'", draft));
            var pushed = Next(cmdLogs);
            Assert.Equal(draft, (long)pushed["Id"]);
            Assert.Equal(1, (int)pushed["LogState"]);

            // submitCmd binds id and scenePath from the query string of a POST. It sets state 2,
            // overwrites the scene with S002, and pushes the log id through getCmdLogSubmit.
            Ok(await SendAsync(creator, HttpMethod.Post, $"/api/services/app/campPlay/submitCmd?id={draft}&scenePath=S002", null));
            Assert.Equal(1L, _host.Sql("SELECT COUNT(*) FROM CampPlayLogInfo WHERE Id = @p0 AND LogState = 2 AND ScenePath = 'S002'", draft));
            Assert.Equal(draft, (long)Next(submits)["LogId"]);

            // writeSubmitCmdLog writes and submits in one call: the row keeps scene S001 and both
            // pushes occur, the getCmdLog one already showing state 2.
            var both = await WriteCmdAsync(creator, id, submit: true);
            Assert.Equal(1L, _host.Sql("SELECT COUNT(*) FROM CampPlayLogInfo WHERE Id = @p0 AND LogState = 2 AND ScenePath = 'S001'", both));
            Assert.Equal(both, (long)Next(submits)["LogId"]);
            Assert.Equal(2, (int)Next(cmdLogs)["LogState"]);

            Ok(await CallAsync(creator, "campPlay/updateLog", new { id = draft, text = "hold the line" }));
            Assert.Equal("hold the line", _host.Sql("SELECT LogMessage FROM CampPlayLogInfo WHERE Id = @p0", draft));
            // A different user's update still reports success, but the text stays unchanged.
            Ok(await CallAsync(await _host.SignInNewUserAsync(), "campPlay/updateLog", new { id = draft, text = "not mine" }));
            Assert.Equal("hold the line", _host.Sql("SELECT LogMessage FROM CampPlayLogInfo WHERE Id = @p0", draft));
        }

        [Fact]
        public async Task Role_commands_need_a_running_play_and_a_known_log()
        {
            var (creator, id, _, _) = await _host.NewPlayAsync();
            foreach (var method in new[] { "writeCmdLog", "writeSubmitCmdLog" })
            {
                // Both write endpoints refuse a play that is not running; an unknown group is
                // refused with a message that contains its number.
                Refused(await CallAsync(creator, "campPlay/" + method, new { groupNo = id, behaviorWord = "x" }), "演练未运行");
                Refused(await CallAsync(creator, "campPlay/" + method, new { groupNo = "NO-SUCH-PLAY", behaviorWord = "x" }), "NO-SUCH-PLAY");
            }
            // An unknown log id (-1) is refused.
            Refused(await SendAsync(creator, HttpMethod.Post, "/api/services/app/campPlay/submitCmd?id=-1&scenePath=S001", null), "未查询到处理记录");

            // running in the database but unknown to the engine and without running info: matching fails
            _host.Sql("UPDATE CampPlayInfo SET PlayState = 2 WHERE Id = @p0", id);
            Refused(await CallAsync(creator, "campPlay/writeSubmitCmdLog", new { groupNo = id, scenePath = "S001", behaviorRole = "R01", behaviorWord = "x" }), "演练启动失败");
        }

        [Fact]
        public async Task Chat_and_SendChatMessage_log_the_message_and_push_it_to_the_group()
        {
            // Chat works on a ready play; no running state is needed.
            var (creator, id, code, _) = await _host.NewPlayAsync();
            var chats = await _host.ListenAsync(code, "getChat");
            // chat pushes the text as "Word" and sendChatMessage pushes it as "Msg". Each writes
            // one LogType 4 row with the chat command, which gives the count of 2 below.
            Ok(await CallAsync(creator, "campPlay/chat", new { id, msg = "hello" }));
            Assert.Equal("hello", (string)Next(chats)["Word"]);
            Ok(await CallAsync(creator, "campPlay/sendChatMessage", new { id, msg = "again" }));
            Assert.Equal("again", (string)Next(chats)["Msg"]);
            Assert.Equal(2L, _host.Sql("SELECT COUNT(*) FROM CampPlayLogInfo WHERE PlayNo = @p0 AND LogType = 4 AND LogCommand = '聊天信息'", id));

            var outsider = await _host.SignInNewUserAsync();
            foreach (var method in new[] { "chat", "sendChatMessage" })
            {
                Refused(await CallAsync(creator, "campPlay/" + method, new { id = "NO-SUCH-PLAY", msg = "x" }), "未查询编号为【NO-SUCH-PLAY】到演练");
                // A signed-in user who never joined is refused.
                Refused(await CallAsync(outsider, "campPlay/" + method, new { id, msg = "x" }), "您还未加入到演练");
            }
            // The count is still 2, so refused chats write no log row.
            Assert.Equal(2L, _host.Sql("SELECT COUNT(*) FROM CampPlayLogInfo WHERE PlayNo = @p0 AND LogType = 4", id));
        }

        [Fact]
        public async Task StartFeedback_subscribes_and_a_published_scene_reaches_the_group()
        {
            // The unique value serves both as the SignalR group and as the MQTT topic.
            var topic = Unique("topic-");
            var pushed = await _host.ListenAsync(topic, "getPushScene");
            using var publisher = new MqttClientFactory().CreateMqttClient();
            // The publisher connects to the broker on port 18830, the port the fixture waits for
            // before tests run.
            await publisher.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 18830).WithClientId(Unique("test-")).Build());
            // startFeedback is called by a client that is not signed in. It subscribes the host to
            // the topic and returns true.
            Assert.True((bool)Ok(await SendAsync(_host.CreateClient(), HttpMethod.Post, "/api/services/app/campPlay/startFeedback?no=" + topic, null))["result"]);
            // Publishing comes after the listener and the subscription, because a plain MQTT
            // message is not delivered to a subscriber that joins later; the host relays it to the
            // group as getPushScene.
            await publisher.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload("{\"Scene\":\"S001\"}").Build());
            Assert.Equal("S001", (string)Next(pushed)["Scene"]);
        }
    }
}
