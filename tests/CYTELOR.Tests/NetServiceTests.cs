/*
 * Runs NetService over HTTP against the in-memory TesterServer. A registered tester signs in by
 * real name and phone and comes back as the same JSON. An unknown phone gives true with no user
 * and no message. A second registration with a taken card ID gives false, no user and the server's
 * message. An unreachable port gives false, no user and a message.
 */
using System.Collections.Generic;
using CYTELOR.Interface;
using CYTELOR.Runtime;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYTELOR.Tests
{
    public class NetServiceTests
    {
        private class Scene : IScene
        {
            public string Name { get { return "DefaultScene"; } }
        }

        private static Dictionary<string, object> Tester(string cardID, string phone)
        {
            return new Dictionary<string, object> { { "realName", "李雷" }, { "gender", "男" }, { "birthday", "1990-05-01" }, { "cardID", cardID }, { "phone", phone } };
        }

        [Fact]
        public void RegisteredTesterSignsInAndUnknownOrRefusedGetNoUser()
        {
            var port = TestPorts.Free();
            using (var server = new TesterServer.TesterServer(port))
            {
                server.Start();
                var netService = new NetService(null, null, "http://127.0.0.1:" + port + "/");

                Assert.True(netService.RegistTester(Tester("110101199005010011", "13800000000"), new Scene(), out var registered, out var message));
                Assert.Null(message);
                var login = new Dictionary<string, string> { { "realName", "李雷" }, { "phone", "13800000000" } };
                Assert.True(netService.QueryTesterInfoByUserKeyDatas(login, new Scene(), out var signedIn, out message));
                Assert.Null(message);
                var json = JObject.Parse(signedIn.SerializeToJSON());
                // Compared as parsed JSON with JToken.EqualityComparer, so property order and
                // whitespace do not matter; the sign-in result must match the registration result
                // field for field.
                Assert.Equal(JObject.Parse(registered.SerializeToJSON()), json, JToken.EqualityComparer);
                Assert.Equal("李雷", (string)json["realName"]);
                Assert.Equal("1990-05-01", (string)json["birthday"]);
                Assert.Equal("110101199005010011", (string)json["cardID"]);

                login["phone"] = "13900000000";
                // An unknown tester is still a successful query, told apart from a failure only by
                // the null user.
                Assert.True(netService.QueryTesterInfoByUserKeyDatas(login, new Scene(), out var unknown, out message));
                Assert.Null(unknown);
                Assert.Null(message);

                // Same card ID with a new phone: TesterServer refuses when either field is taken,
                // and NetService must pass on its message.
                Assert.False(netService.RegistTester(Tester("110101199005010011", "13700000000"), new Scene(), out var refused, out message));
                Assert.Null(refused);
                Assert.Contains("already registered", message);
            }
        }

        [Fact]
        public void UnreachableServiceGivesNoUserAndAMessage()
        {
            // No server is started on this port, so the request cannot connect.
            var netService = new NetService(null, null, "http://127.0.0.1:" + TestPorts.Free());
            var login = new Dictionary<string, string> { { "realName", "李雷" }, { "phone", "13800000000" } };
            Assert.False(netService.QueryTesterInfoByUserKeyDatas(login, new Scene(), out var user, out var message));
            Assert.Null(user);
            Assert.False(string.IsNullOrEmpty(message));
        }
    }
}
