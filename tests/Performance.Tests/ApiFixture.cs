/*
 * Starts the application once on a fixed local port in the Localhost environment, with the test
 * database connection string and an upload folder under the system temp directory. Tests reach it
 * over real HTTP through one shared HttpClient. Post sends JSON and Upload sends multipart forms;
 * both block on the reply and parse the ApiResponse body into a JsonNode. Login posts credentials
 * and returns the token those calls need. The collection definition makes xUnit share one fixture
 * across every class marked "api", run those classes one after another, and dispose it at the end,
 * which stops the host.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Performance.Api;
using Xunit;

namespace Performance.Tests
{
    /// <summary>
    /// 按 Program.CreateWebHostBuilder 启动程序（测试库、Localhost 环境），所有用它的测试类在同一集合中依次运行
    /// </summary>
    public class ApiFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:5190";

        public IWebHost Host { get; }
        /// <summary>
        /// The five-minute timeout allows long calls such as a synchronous generate.
        /// </summary>
        public HttpClient Client { get; } = new HttpClient { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(5) };

        public ApiFixture()
        {
            Host = Program.CreateWebHostBuilder(new string[0])
                .UseEnvironment("Localhost")
                .ConfigureAppConfiguration((context, config) => config.AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["ConnectionStrings:PerformanceConnectionString"] = TestDb.ConnectionString,
                    ["Application:AbsolutePath"] = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "perf_files"),
                }))
                .UseUrls(Url)
                .Build();
            // Start returns once the server is listening, so requests can follow straight away.
            Host.Start();
        }

        /// <summary>
        /// 程序的服务（每次调用新建作用域）
        /// </summary>
        public IServiceProvider Scope() => Host.Services.CreateScope().ServiceProvider;

        /// <summary>
        /// Resolves from a new scope on every call, so scoped services are never shared between
        /// calls.
        /// </summary>
        public T Get<T>() => Scope().GetRequiredService<T>();

        /// <summary>
        /// POST JSON，返回 ApiResponse（State、Message、Data）
        /// </summary>
        public JsonNode Post(string path, object body, string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path)
            {
                Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")
            };
            // Without a token no Authorization header is sent, which lets tests check anonymous
            // calls.
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var response = Client.Send(request);
            // The body is parsed whatever the HTTP status, since outcomes are read from the State
            // field.
            return JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// 仓库根目录（含 Performance.sln）
        /// </summary>
        public static string Root
        {
            get
            {
                var dir = new System.IO.DirectoryInfo(AppContext.BaseDirectory);
                // Walks up from the test binaries' folder, one parent at a time, until the
                // solution file is found.
                while (!System.IO.File.Exists(System.IO.Path.Combine(dir.FullName, "Performance.sln")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <summary>
        /// 以表单上传 tests/data 下的工作簿（字段 idName = id 与 file，name 为 null 时不带文件），返回 ApiResponse
        /// </summary>
        public JsonNode Upload(string path, string idName, int id, string name, string token)
        {
            // The ID goes as a text field under the name the endpoint expects, such as "ID" or
            // "AgainAllotID".
            var form = new MultipartFormDataContent { { new StringContent(id.ToString()), idName } };
            if (name != null)
                form.Add(new ByteArrayContent(System.IO.File.ReadAllBytes(System.IO.Path.Combine(Root, "tests", "data", name))), "file", name);
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = form };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return JsonNode.Parse(Client.Send(request).Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// 登录，返回令牌
        /// </summary>
        public string Login(string login = "admin", string password = "123456")
        {
            // Without arguments, logs in as the seeded "admin" account.
            var result = Post("api/account/login", new { account = login, password, appname = "test", device = "test" });
            return (string)result["Data"]["Token"];
        }

        public void Dispose()
        {
            Host.StopAsync().Wait();
            Host.Dispose();
        }
    }

    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFixture>
    {
    }
}
