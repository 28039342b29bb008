// Stand-in for Jarvis.Connections.Bluetooth.Thermal.Printer: renders each call as text lines of the paper's width and writes them to the device.
using Jarvis.Connections.Bluetooth.Abstractions;
using Jarvis.Connections.Bluetooth.Thermal.Printer.Utils;
using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;

namespace Jarvis.Connections.Bluetooth.Thermal.Printer.Utils
{
    public enum PrintFontSize
    {
        Normal,
        Tiny,
        Large
    }

    public enum PrintAlignment
    {
        Left,
        Center
    }

    /// <summary>Paper of 32 (MM58) or 48 (MM80) characters a line.</summary>
    public enum PrinterType
    {
        MM58,
        MM80
    }
}

namespace Jarvis.Connections.Bluetooth.Thermal.Printer
{
    /// <summary>
    /// Every call throws InvalidOperationException when the device is null or not connected. Text longer than a
    /// line is cut into lines of the paper's width; centred lines are padded on the left; Large wraps the
    /// text in "**"; null text prints an empty line.
    /// </summary>
    public class Printer
    {
        readonly IDevice device;

        public Printer(IDevice device)
        {
            this.device = device;
        }

        public static PrinterType Type { get; set; }

        static int Width => Type == PrinterType.MM80 ? 48 : 32;

        public Task PrintCustom(string text, PrintFontSize size = PrintFontSize.Normal, PrintAlignment alignment = PrintAlignment.Center) =>
            Send(Lines(size == PrintFontSize.Large ? $"**{text}**" : text, alignment));

        /// <summary>No line end: the next call continues the same line.</summary>
        public Task PrintText(string text, PrintAlignment alignment = PrintAlignment.Left) => Send(Align(text ?? "", alignment));

        public Task PrintTextNewLine(string text, PrintAlignment alignment = PrintAlignment.Left) => Send(Lines(text, alignment));

        public Task PrintNewLine() => Send("\n");

        public Task PrintLineDivider() => Send(new string('-', Width) + "\n");

        /// <summary>Left and right on one line; when they don't fit, right goes on its own line.</summary>
        public Task PrintLeftRightAlign(string left, string right)
        {
            left = left ?? "";
            right = right ?? "";
            var gap = Width - left.Length - right.Length;
            if (gap > 0)
                return Send(left + new string(' ', gap) + right + "\n");
            return Send(Lines(left, PrintAlignment.Left) + new string(' ', Math.Max(0, Width - right.Length)) + right + "\n");
        }

        public Task PrintDateTime(PrintAlignment alignment = PrintAlignment.Left) =>
            Send(Lines(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture), alignment));

        /// <summary>One centred line "[IMAGEM n bytes]", or "[IMAGEM]" when image is null.</summary>
        public Task PrintImage(byte[] image, int width = 384) =>
            Send(Lines(image == null ? "[IMAGEM]" : $"[IMAGEM {image.Length} bytes]", PrintAlignment.Center));

        /// <summary>Prints nothing.</summary>
        public Task PrintUnicode() => Send("");

        static string Lines(string text, PrintAlignment alignment)
        {
            text = text ?? "";
            var lines = new StringBuilder();
            for (int i = 0; i == 0 || i < text.Length; i += Width)
                lines.Append(Align(text.Substring(i, Math.Min(Width, text.Length - i)), alignment)).Append('\n');
            return lines.ToString();
        }

        static string Align(string text, PrintAlignment alignment) =>
            alignment == PrintAlignment.Left ? text : new string(' ', Math.Max(0, (Width - text.Length) / 2)) + text;

        Task Send(string text)
        {
            if (device == null || !device.IsConnected)
                throw new InvalidOperationException("A impressora não está conectada.");
            return device.Write(text);
        }
    }
}
