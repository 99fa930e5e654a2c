/*
 * Opens the GRIB file given as the only argument and prints its size, band count and six geo
 * transform values. It then reads each band in full into one shared buffer and prints the band's
 * element and comment metadata with the buffer's minimum, maximum and mean, closing the reader at
 * the end.
 */
using System;
using System.Linq;
using GDALCustom;

namespace GribInfo
{
    /// <summary>
    /// Prints a GRIB file's raster size, band count, geo transform and, for each band, its element,
    /// comment and value statistics.
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            var reader = new GRIBReaderCore();
            // Short-circuiting means gdalOpen is tried only when exactly one argument is given,
            // and either failure exits with code 1.
            if (args.Length != 1 || !reader.gdalOpen(args[0]))
            {
                Console.Error.WriteLine("Cannot open a GRIB file. Usage: GribInfo <file>");
                return 1;
            }

            int width = reader.gdalRasterXSize();
            int height = reader.gdalRasterYSize();
            int count = reader.gdalRasterCount();
            var transform = new double[6];
            reader.gdalTransform(transform);
            Console.WriteLine("Size: {0} x {1}, {2} band(s)", width, height, count);
            Console.WriteLine("Transform: {0}", string.Join(" ", transform));

            // One buffer serves every band, since each read fills all width * height cells.
            var values = new double[width * height];
            for (int band = 1; band <= count; ++band)
            {
                IntPtr hBand = reader.gdalGetBandWithIndex(band);
                reader.gdalReadBand(hBand, 0, 0, width, height, values, 0, width, height, width);
                Console.WriteLine("Band {0}: {1} ({2}) min {3} max {4} mean {5}", band,
                    reader.gdalGetBandMetadata(hBand, "GRIB_ELEMENT"), reader.gdalGetBandMetadata(hBand, "GRIB_COMMENT"),
                    values.Min(), values.Max(), values.Average());
            }

            reader.gdalClose();
            return 0;
        }
    }
}
