// Stand-in for Jarvis.Utils: the server's answer envelope, image files, logging and the extension methods the views call.
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Jarvis.Utils
{
    public class JsonResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public JToken Data { get; set; }

        public T Deserialize<T>() => Data == null ? default : Data.ToObject<T>();
    }

    public enum ImageFormat
    {
        Png,
        Jpeg
    }

    public static class FileService
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>Throws when the image can't be downloaded.</summary>
        public static async Task<byte[]> DownloadImage(string url)
        {
            using (var response = await client.GetAsync(url))
                return await response.EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync();
        }

        public static async Task<byte[]> TryDownloadImage(string url)
        {
            try
            {
                return await DownloadImage(url);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Writes LocalApplicationData/folder/name.png (.jpg for Jpeg) and returns its path.</summary>
        public static Task<string> SaveImage(string name, byte[] data, string folder, ImageFormat format)
        {
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), folder);
            Directory.CreateDirectory(directory);
            var path = Path.Combine(directory, name + (format == ImageFormat.Png ? ".png" : ".jpg"));
            File.WriteAllBytes(path, data);
            return Task.FromResult(path);
        }

        public static bool TryReadImage(string path, out byte[] data)
        {
            data = File.Exists(path) ? File.ReadAllBytes(path) : null;
            return data != null;
        }
    }

    public static class Print
    {
        public static void Error(string message, string tag)
        {
            Console.Error.WriteLine($"[{tag}] {message}");
            System.Diagnostics.Debug.WriteLine($"[{tag}] {message}");
        }
    }

    public static class Extensions
    {
        static readonly NumberFormatInfo brazil = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." };

        /// <summary>Brazilian money: 1234.5m.ToCash() is "R$ 1.234,50", ToCash(0) gives "R$ 1.235".</summary>
        public static string ToCash(this decimal value, int decimals = 2) => "R$ " + value.ToString("N" + decimals, brazil);

        public static T ToEnum<T>(this int value) where T : struct, Enum => (T)Enum.ToObject(typeof(T), value);

        /// <summary>"Pão de Açúcar" becomes "Pao de Acucar".</summary>
        public static string RemoveAccentuation(this string text) =>
            new string(text.Normalize(NormalizationForm.FormD)
                .Where(x => CharUnicodeInfo.GetUnicodeCategory(x) != UnicodeCategory.NonSpacingMark).ToArray())
                .Normalize(NormalizationForm.FormC);

        public static bool IsStringNullOrEmpty(this string text) => string.IsNullOrEmpty(text);
    }
}
