// Stand-in for the OxyPlot.Wpf package, which is not served here. It draws no chart: the
// exported PNG is the background colour alone.
using System.IO;

namespace OxyPlot.Wpf
{
    public static class PngExporter
    {
        /// <summary>
        /// Writes a width x height PNG filled with the background colour, through OxyPlot's own
        /// PngEncoder.
        /// </summary>
        public static void Export(IPlotModel model, Stream stream, int width, int height, OxyColor background, double resolution = 96)
        {
            OxyColor[,] pixels = new OxyColor[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    pixels[x, y] = background;
                }
            }
            PngEncoder encoder = new PngEncoder(new PngEncoderOptions { DpiX = resolution, DpiY = resolution });
            byte[] png = encoder.Encode(pixels);
            stream.Write(png, 0, png.Length);
        }
    }
}
