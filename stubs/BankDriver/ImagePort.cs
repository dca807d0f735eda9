/*
 * Stand-in for the bank-device scanner's image port, part of the same driver: it draws plain
 * images of the check in the feed, its MICR line on the front and the endorsement image, when
 * one was set, on the back.
 */
using System.Drawing;
using com.epson.bank.driver;

namespace Epson.TWAIN.DSPort;

public class ImagePort
{
    private readonly BNKLib device;

    public ImagePort(BNKLib device)
    {
        this.device = device;
    }

    public Image Front()
    {
        var image = Blank(out var graphics);

        using (graphics)
        using (var font = new Font(FontFamily.GenericMonospace, 28))
        {
            graphics.DrawString(device.Micr, font, Brushes.Black, 80, 460);
        }

        return image;
    }

    public Image Back()
    {
        var image = Blank(out var graphics);

        using (graphics)
        {
            if (device.EndorseImage != "")
            {
                using var endorsement = Image.FromFile(device.EndorseImage);
                graphics.DrawImage(endorsement, 40, 40);
            }
        }

        return image;
    }

    /// <summary>
    /// A white check six by two and three quarter inches at 200 dpi, with a border.
    /// </summary>
    private static Bitmap Blank(out Graphics graphics)
    {
        var image = new Bitmap(1200, 550);
        graphics = Graphics.FromImage(image);
        graphics.Clear(Color.White);
        graphics.DrawRectangle(Pens.Black, 10, 10, 1179, 529);

        return image;
    }
}
