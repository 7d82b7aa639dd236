/*
 * Items for the scanner option lists: a device, a resolution and a colour mode, each with the text
 * that ToString returns so list controls can show it.
 */
using Vintasoft.WpfTwain;

namespace Mailroom.Models.Scan
{
    public class ScanDevice
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public override string ToString() => Name;
    }

    public class ScanDPI
    {
        public short DPI { get; set; }
        public string Text { get; set; }

        public override string ToString() => Text;
    }

    public class ScanColorType
    {
        public PixelType Code { get; set; }
        public string Text { get; set; }

        public override string ToString() => Text;
    }
}
