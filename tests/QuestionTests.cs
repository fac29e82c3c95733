/*
 * Drives the subject category and question services through signed-in clients, reading the
 * database directly to get generated numbers and to check stored state. CreateCategoryAsync and
 * AskAsync call the create endpoints, then look up the new row by its unique name or title,
 * because the number is read from the table. The tests cover category paths, deleting a branch,
 * HTML-escaped select strings, listing by category path, favourites and search conditions, and the
 * rules for answering and selecting an answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static WeOnlineApp.Tests.HostFixture;

namespace WeOnlineApp.Tests
{
    /// <summary>Subject categories, questions and answers.</summary>
    [Collection("host")]
    public class QuestionTests
    {
        private readonly HostFixture _host;

        public QuestionTests(HostFixture host) => _host = host;

        /// <summary>
        /// Converts the scalar from Sql to long, so integer columns can be compared with 1L and 2L
        /// whatever type the query returns.
        /// </summary>
        private long Number(string sql, string id) => Convert.ToInt64(_host.Sql(sql, id));

        /// <summary>
        /// Shortens HostFixture.CallAsync, passing an optional input body.
        /// </summary>
        private static Task<JObject> Call(HttpClient client, string method, object input = null) => HostFixture.CallAsync(client, method, input);

        /// <summary>Creates a category under the parent; returns its number.</summary>
        private async Task<string> CreateCategoryAsync(HttpClient admin, string parent, string name, int sort = 0)
        {
            // Names passed in are made unique, so the lookup by CategoryName finds only the new
            // row.
            Ok(await Call(admin, "subjectCategory/create", new { parentNo = parent, categoryName = name, sort, description = "d" }));
            return (string)_host.Sql("SELECT Id FROM SubjectCategoryInfo WHERE CategoryName = @p0", name);
        }

        /// <summary>Asks a question in the category (and camp); returns its number.</summary>
        private async Task<string> AskAsync(HttpClient client, string category, string title, string camp = null)
        {
            Ok(await Call(client, "question/create", new { subjectCategoryNo = category, campNo = camp, title, contentInfo = "c" }));
            // Titles are unique, so the lookup returns the question just created.
            return (string)_host.Sql("SELECT Id FROM QuestionInfo WHERE Title = @p0", title);
        }

        [Fact]
        public async Task Subject_categories_form_a_tree_that_is_kept_listed_and_deleted_with_its_branch()
        {
            var admin = await _host.SignInAsync();
            var top = await CreateCategoryAsync(admin, "root", Unique("top"), 5);
            // The name holds "<", "&" and ">", so the HTML escaping of the select string can be
            // checked below.
            var subName = Unique("<sub&>");
            var sub = await CreateCategoryAsync(admin, top, subName, 7);
            var other = await CreateCategoryAsync(admin, "root", Unique("other"));
            // A null parent stores a path that is just the category's own number, with no "root,"
            // prefix.
            var rootLevel = await CreateCategoryAsync(admin, null, Unique("rootLevel"));
            Assert.Equal(rootLevel, _host.Sql("SELECT CategoryPath FROM SubjectCategoryInfo WHERE Id = @p0", rootLevel));
            Assert.StartsWith("COM", top);
            Assert.Equal("root," + top, _host.Sql("SELECT CategoryPath FROM SubjectCategoryInfo WHERE Id = @p0", top));
            // Paths chain every ancestor. For example, a sub category under top under root gets
            // "root,top,sub".
            Assert.Equal($"root,{top},{sub}", _host.Sql("SELECT CategoryPath FROM SubjectCategoryInfo WHERE Id = @p0", sub));

            // The update changes name, sort and description, while the path stays "root,<top>".
            Ok(await Call(admin, "subjectCategory/update", new { id = top, categoryName = "renamed" + top, sort = 9, description = "new" }));
            var dto = Ok(await Call(admin, "subjectCategory/getDtoById", new { id = top }))["result"];
            Assert.Equal(("renamed" + top, 9, "new", "root," + top), ((string)dto["categoryName"], (int)dto["sort"], (string)dto["description"], (string)dto["categoryPath"]));
            Assert.Equal(sub, (string)Ok(await Call(admin, "subjectCategory/getDtoByNo", new { no = sub }))["result"]["id"]);
            Assert.Equal(top, (string)Ok(await Call(admin, "subjectCategory/getDto", new { id = top }))["result"]["id"]);

            var all = Ok(await Call(admin, "subjectCategory/getAll", new { maxResultCount = 1000, sorting = "Sort" }))["result"];
            var sorts = all["items"].Select(i => (int)i["sort"]).ToList();
            // Sorting by "Sort" comes back in descending order, and a page of 1000 holds every
            // item, so totalCount equals the number of items.
            Assert.Equal(sorts.OrderByDescending(s => s), sorts);
            Assert.Equal((int)all["totalCount"], sorts.Count);

            var list = Ok(await Call(admin, "subjectCategory/getSelectList"))["result"];
            Assert.Equal("", (string)list[0]["value"]);
            Assert.Contains(list, i => (string)i["value"] == sub && (string)i["text"] == subName);
            var str = (string)Ok(await Call(admin, "subjectCategory/getSelectStr"))["result"];
            // "&" is replaced first, so the "&lt;" and "&gt;" it adds afterwards aren't escaped a
            // second time.
            Assert.Contains($"<option value=\"{sub}\">{subName.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")}</option>", str);

            Ok(await Call(admin, "subjectCategory/delete", new { id = top }));
            // Deleting the top category also removes its sub category, leaving only the unrelated
            // one, so the count is 1.
            Assert.Equal(1L, _host.Sql("SELECT COUNT(*) FROM SubjectCategoryInfo WHERE Id IN (@p0, @p1, @p2)", top, sub, other));
            // Once deleted, both a second delete and an update of the category are refused.
            Refused(await Call(admin, "subjectCategory/delete", new { id = top }), "");
            Refused(await Call(admin, "subjectCategory/update", new { id = top, categoryName = "x" }), "");
        }

        [Fact]
        public async Task Questions_are_asked_updated_listed_and_deleted()
        {
            var admin = await _host.SignInAsync();
            var category = await CreateCategoryAsync(admin, "root", Unique("cat"));
            var title = Unique("q<&>");
            var no = await AskAsync(admin, category, title);
            // New question numbers start with "QUES", and a new question is stored with state 1.
            Assert.StartsWith("QUES", no);
            Assert.Equal(1L, Number("SELECT QuestionState FROM QuestionInfo WHERE Id = @p0", no));

            var campCategory = await CreateCategoryAsync(admin, "root", Unique("campcat"));
            var camp = await _host.CreateCampAsync(admin);
            // Gives the camp its own subject category, which must win over the category passed
            // when asking.
            _host.Sql("UPDATE CampInfo SET SubjectType = @p0 WHERE Id = @p1", campCategory, camp);
            var inCamp = await AskAsync(admin, category, Unique("q"), camp);
            // A question asked in a camp takes the camp's SubjectType as its category.
            Assert.Equal(campCategory, _host.Sql("SELECT SubjectCategoryNo FROM QuestionInfo WHERE Id = @p0", inCamp));

            Ok(await Call(admin, "question/update", new { id = no, subjectCategoryNo = category, title, contentInfo = "changed" }));
            Assert.Equal("changed", _host.Sql("SELECT ContentInfo FROM QuestionInfo WHERE Id = @p0", no));
            Assert.Equal(no, (string)Ok(await Call(admin, "question/getDtoById", new { id = no }))["result"]["id"]);

            var list = Ok(await Call(admin, "question/getSelectList"))["result"];
            Assert.Contains(list, i => (string)i["value"] == no && (string)i["text"] == title);
            var str = (string)Ok(await Call(admin, "question/getSelectStr"))["result"];
            // The question title is HTML-escaped in the option text, with "&" replaced first.
            Assert.Contains($"<option value=\"{no}\">{title.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")}</option>", str);

            Ok(await Call(admin, "question/delete", new { id = no }));
            Assert.Equal(0L, _host.Sql("SELECT COUNT(*) FROM QuestionInfo WHERE Id = @p0", no));
            // A second delete of the same question is refused.
            Refused(await Call(admin, "question/delete", new { id = no }), "");
        }

        [Fact]
        public async Task Questions_are_listed_by_category_path_favourites_and_search_conditions()
        {
            var admin = await _host.SignInAsync();
            var top = await CreateCategoryAsync(admin, "root", Unique("top"));
            var subName = Unique("sub");
            var sub = await CreateCategoryAsync(admin, top, subName);
            var q1 = await AskAsync(admin, top, Unique("q1"));
            var q2 = await AskAsync(admin, sub, Unique("q2"));

            // Keywords match by category path, so a question in the top category and one in its
            // sub category both count. The total is 2 while a page of one returns a single item.
            var byPath = Ok(await Call(admin, "question/getAll", new { keyWords = top, maxResultCount = 1 }))["result"];
            Assert.Equal(2, (int)byPath["totalCount"]);
            Assert.Single(byPath["items"]);
            var bySub = Ok(await Call(admin, "question/getAll", new { keyWords = sub }))["result"];
            // Keywords naming the sub category return only its question, along with the category
            // name.
            Assert.Equal((q2, subName), ((string)bySub["items"].Single()["id"], (string)bySub["items"].Single()["subjectCategoryName"]));

            Ok(await Call(admin, "question/favorite", new { id = q1, isFavorite = true }));
            // keyField "mine" lists only the caller's favourites within the category path, and
            // removing the favourite empties the list.
            var favourites = Ok(await Call(admin, "question/getAll", new { keyWords = top, keyField = "mine" }))["result"];
            Assert.Equal(q1, (string)favourites["items"].Single()["id"]);
            Ok(await Call(admin, "question/favorite", new { id = q1, isFavorite = false }));
            Assert.Empty(Ok(await Call(admin, "question/getAll", new { keyWords = top, keyField = "mine" }))["result"]["items"]);
            Refused(await Call(admin, "question/favorite", new { id = "nope", isFavorite = true }), "未查询到问题");

            // Adds a search condition on Id with q1's number, which narrows the two path matches
            // down to q1.
            var search = Ok(await Call(admin, "question/getAll", new { keyWords = top, searchList = new[] { new { keyField = "Id", keyWords = q1, fieldType = 0, expType = 0 } } }))["result"];
            Assert.Equal(q1, (string)search["items"].Single()["id"]);
        }

        [Fact]
        public async Task Answers_are_added_read_and_one_is_selected()
        {
            var admin = await _host.SignInAsync();
            var category = await CreateCategoryAsync(admin, "root", Unique("cat"));
            var camp = await _host.CreateCampAsync(admin);
            _host.Sql("UPDATE CampInfo SET SubjectType = @p0 WHERE Id = @p1", category, camp);
            var no = await AskAsync(admin, category, Unique("q"), camp);

            var answers = new List<JToken>();
            // The 5 ms delays keep the creation times of the six answers apart, so ordering newest
            // first is stable.
            for (var i = 0; i < 6; i++)
            {
                answers.Add(Ok(await Call(admin, "question/addAnswer", new { questionNo = no, contentInfo = "a" + i }))["result"]);
                await Task.Delay(5);
            }
            var ids = answers.Select(a => (string)a["id"]).ToList();
            // Passing answerNo makes this a reply to the first answer rather than a new top-level
            // answer.
            var reply = Ok(await Call(admin, "question/addAnswer", new { questionNo = no, answerNo = ids[0], contentInfo = "r" }))["result"];
            Assert.StartsWith("QA", ids[0]);
            // A new answer has state 1 and carries the admin's user name and display name.
            Assert.Equal((1, "admin", _host.Sql("SELECT Name FROM [User] WHERE UserName = 'admin'")),
                ((int)answers[0]["answerState"], (string)answers[0]["userName"], (object)(string)answers[0]["realName"]));

            Ok(await Call(admin, "question/favorite", new { id = no, isFavorite = true }));
            var detail = Ok(await Call(admin, $"question/geQuestionDetail?no={no}"))["result"];
            Assert.Equal((camp, category, true), ((string)detail["camp"]["id"], (string)detail["subjectCategoryNo"], (bool)detail["isFavorite"]));
            // The detail lists five answers, newest first: ids[5] down to ids[1]. Neither ids[0]
            // nor the reply appears.
            Assert.Equal(ids.Skip(1).Reverse(), detail["answers"].Select(a => (string)a["id"]));
            Refused(await Call(admin, "question/geQuestionDetail?no=nope"), "未查询到问题");
            var noCamp = await AskAsync(admin, category, Unique("q"));
            // A question asked without a camp has a null campName.
            Assert.Null(Ok(await Call(admin, $"question/geQuestionDetail?no={noCamp}"))["result"]["campName"].ToObject<string>());

            // Child answers of the first answer are exactly the reply.
            var children = Ok(await Call(admin, "question/getChildAnswer", new { answerNo = ids[0] }))["result"];
            Assert.Equal((string)reply["id"], (string)children.Single()["id"]);
            // Listing by question, newest first, the order is ids[5], ids[4], ids[3] and so on.
            // Skipping 1 and taking 2 gives ids[4] and ids[3].
            var page = Ok(await Call(admin, "question/getChildAnswer", new { questionNo = no, skip = 1, take = 2 }))["result"];
            Assert.Equal(new[] { ids[4], ids[3] }, page.Select(a => (string)a["id"]));

            // Selecting an answer sets the question's state to 2 and stores the answer's number
            // and the time. The chosen answer's state becomes 2.
            Ok(await Call(admin, "question/selectAnswer", new { id = no, answerNo = ids[2] }));
            Assert.Equal(2L, Number("SELECT QuestionState FROM QuestionInfo WHERE Id = @p0", no));
            Assert.Equal(ids[2], _host.Sql("SELECT AnswerNo FROM QuestionInfo WHERE Id = @p0", no));
            Assert.NotNull(_host.Sql("SELECT AnswerDateTime FROM QuestionInfo WHERE Id = @p0", no));
            Assert.Equal(2L, Number("SELECT AnswerState FROM QuestionAnswerInfo WHERE Id = @p0", ids[2]));
            // Only the user who asked may select an answer, so another user is refused and the
            // stored AnswerNo is unchanged.
            Refused(await Call(await _host.SignInNewUserAsync(), "question/selectAnswer", new { id = no, answerNo = ids[1] }), "只能采纳自己提出的问题");
            Assert.Equal(ids[2], _host.Sql("SELECT AnswerNo FROM QuestionInfo WHERE Id = @p0", no));
            // An unknown question and an unknown answer are each refused with their own message.
            Refused(await Call(admin, "question/selectAnswer", new { id = "nope", answerNo = ids[2] }), "未查询到问题");
            Refused(await Call(admin, "question/selectAnswer", new { id = no, answerNo = "nope" }), "未查询到答疑");
        }
    }
}
