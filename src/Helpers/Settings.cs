/*
 * Stores settings as keys of one JSON object in a file. Every getter re-reads and parses the whole
 * file, and every setter reads it, replaces one key and writes it all back. Nothing is cached, so
 * a value set anywhere is read back at once everywhere. A missing file, a missing key or a JSON
 * null all give the getter's default.
 */
using System;
using System.IO;
using CaldaRio.App.Models;
using CaldaRio.App.Utils;
using Jarvis.Connections.Bluetooth.Thermal.Printer.Utils;
using Newtonsoft.Json.Linq;

namespace CaldaRio.App.Helpers
{
    /// <summary>
    /// The app's settings, kept in a JSON file in the app's data folder so they outlive a restart.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Path is the LocalApplicationData folder plus CaldaRio/settings.json; the CaldaRio folder
        /// is created on the first write.
        /// </summary>
        static string Arquivo => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CaldaRio", "settings.json");

        /// <summary>
        /// A missing file reads as an empty object, so every property returns its default until
        /// something has been set.
        /// </summary>
        static JObject Ler() => File.Exists(Arquivo) ? JObject.Parse(File.ReadAllText(Arquivo)) : new JObject();

        static T Get<T>(string nome, T padrao)
        {
            var valor = Ler()[nome];
            // A key holding null counts as missing. For example, after Operador = null, Operador
            // reads back null, and SenhaProducao reads 0 before any write. ToObject converts the
            // stored token back, so enums and Usuario round-trip through their JSON form.
            return valor == null || valor.Type == JTokenType.Null ? padrao : valor.ToObject<T>();
        }

        static void Set<T>(string nome, T valor)
        {
            var dados = Ler();
            // A null value is written as an explicit JSON null, which Get then treats like a
            // missing key.
            dados[nome] = valor == null ? JValue.CreateNull() : JToken.FromObject(valor);
            Directory.CreateDirectory(Path.GetDirectoryName(Arquivo));
            // The object read just above is written back whole, so keys other than nome keep the
            // values they had when it was read.
            File.WriteAllText(Arquivo, dados.ToString());
        }

        /// <summary>
        /// The server's base address; every request goes there.
        /// </summary>
        public static string Servidor { get => Get(nameof(Servidor), "https://api.salesnet.example/"); set => Set(nameof(Servidor), value); }
        public static bool Logado { get => Get(nameof(Logado), false); set => Set(nameof(Logado), value); }
        public static Usuario Operador { get => Get<Usuario>(nameof(Operador), null); set => Set(nameof(Operador), value); }
        public static bool AtivarModoAmbulante { get => Get(nameof(AtivarModoAmbulante), false); set => Set(nameof(AtivarModoAmbulante), value); }
        public static bool AtivarSenhaProducao { get => Get(nameof(AtivarSenhaProducao), false); set => Set(nameof(AtivarSenhaProducao), value); }
        public static string LetraProducao { get => Get(nameof(LetraProducao), string.Empty); set => Set(nameof(LetraProducao), value); }
        public static int SenhaProducao { get => Get(nameof(SenhaProducao), 0); set => Set(nameof(SenhaProducao), value); }
        public static decimal Suprimento { get => Get(nameof(Suprimento), 0m); set => Set(nameof(Suprimento), value); }
        public static decimal Sangria { get => Get(nameof(Sangria), 0m); set => Set(nameof(Sangria), value); }
        public static TipoFicha TipoFicha { get => Get(nameof(TipoFicha), TipoFicha.País); set => Set(nameof(TipoFicha), value); }
        public static string MAC { get => Get<string>(nameof(MAC), null); set => Set(nameof(MAC), value); }
        public static PrinterType TipoImpressora { get => Get(nameof(TipoImpressora), default(PrinterType)); set => Set(nameof(TipoImpressora), value); }
    }
}
