using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using CaldaRio.Host;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaldaRio.Tests
{
    /// <summary>
    /// One run of the app in the host, against a server stand-in of its own on 127.0.0.1.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public const string Balcao = "00:11:22:33:44:55";
        public const string Bilheteria = "00:11:22:33:44:66";
        public const string Estranha = "AA:BB:CC:DD:EE:FF";

        readonly string dir = Path.Combine(Path.GetTempPath(), "caldario-" + Guid.NewGuid().ToString("N"));
        readonly WebApplication server;
        public readonly int Port;
        Phone phone;

        public string Started { get; private set; }

        /// <summary>
        /// The phone's zone, three hours behind UTC, so that a local time taken for UTC shows.
        /// </summary>
        static Session()
        {
            Environment.SetEnvironmentVariable("TZ", "America/Sao_Paulo");
            TimeZoneInfo.ClearCachedData();
        }

        public Session(bool server = true)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            if (server)
                this.server = CaldaRio.Server.Server.StartAsync(Port).Result;
            Restart();
        }

        /// <summary>
        /// Starts the app again on the same data, as a second run on the phone.
        /// </summary>
        public void Restart()
        {
            phone?.Dispose();
            var options = new PhoneOptions { Server = $"http://127.0.0.1:{Port}/", Data = Path.Combine(dir, "data"), Out = Path.Combine(dir, "out") };
            options.Printers.Add(new("Impressora Balcao", Balcao));
            options.Printers.Add(new("Impressora Bilheteria", Bilheteria));
            options.Printers.Add(new("Estranha", Estranha));
            phone = Phone.Start(options);
            Started = string.Join("\n", phone.Started);
        }

        /// <summary>
        /// Runs the commands in order and returns what they printed, a line each.
        /// </summary>
        public string Run(params string[] commands) => string.Join("\n", commands.SelectMany(c => phone.Run(c)));

        /// <summary>
        /// The date and time pickers of a report set from an hour ago to an hour ahead.
        /// </summary>
        public static string[] Periodo => new[]
        {
            $"set dataInicio {DateTime.Now.AddHours(-1):dd/MM/yyyy}", $"set horaInicio {DateTime.Now.AddHours(-1):HH:mm}",
            $"set dataTermino {DateTime.Now.AddHours(1):dd/MM/yyyy}", $"set horaTermino {DateTime.Now.AddHours(1):HH:mm}"
        };

        /// <summary>
        /// Asks the server stand-in directly, and returns the answer's data.
        /// </summary>
        public JsonElement Post(string path, object body)
        {
            using var http = new HttpClient();
            var answer = http.PostAsJsonAsync($"http://127.0.0.1:{Port}/{path}", body).Result.Content.ReadFromJsonAsync<JsonElement>().Result;
            Assert.True(answer.GetProperty("IsSuccess").GetBoolean(), answer.ToString());
            return answer.GetProperty("Data");
        }

        public string Printed(string mac = Balcao)
        {
            var file = Path.Combine(dir, "out", mac.Replace(':', '-') + ".txt");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        public string SignIn(string login, string senha = "1234") => Run($"type usuário {login}", $"type senha {senha}", "tap ENTRAR");

        public string Connect(string menu = "Configurações", string mac = Balcao, string nome = "Impressora Balcao") =>
            Run($"tap {menu}", "tap Conectar", $"answer {nome} ({mac})", "answer OK");

        /// <summary>
        /// Signed in as the POS operator with the counter's printer connected, on Categorias.
        /// </summary>
        public static Session Pdv()
        {
            var s = new Session();
            s.SignIn("operador");
            s.Connect();
            s.Run("tap Vender");
            return s;
        }

        /// <summary>
        /// Sells the products of one category and confirms with the payment given.
        /// </summary>
        public string Sell(string categoria, string forma, params string[] produtos) =>
            Run(new[] { "tap Vender", $"tap {categoria}" }.Concat(produtos.Select(p => $"tap {p}"))
                .Concat(new[] { "tap PEDIDOS", "tap CONFIRMAR", $"pick Forma {forma}", "tap Confirmar", "answer Sim" }).ToArray());

        public void Dispose()
        {
            phone.Dispose();
            server?.StopAsync().Wait();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}
