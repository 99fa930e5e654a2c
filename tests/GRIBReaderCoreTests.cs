/*
 * xUnit tests that open the two-band fixture through GRIBReaderCore and check open results, raster
 * size, band count, geo transform, band metadata and band reads against the known grid contents.
 * Each test but the first opens its own reader through OpenReader and closes it at the end.
 */
using System;
using System.IO;
using GDALCustom;
using Xunit;

namespace GDALCustom.Tests
{
    public class GRIBReaderCoreTests
    {
        // data/two-bands.grb2: two 5 x 4 ASCII grids (band 1 holds 1..20, band 2 holds 21..40, row by
        // row, lower left corner 10,40, cell size 0.5), made with
        //   gdalbuildvrt -separate two.vrt b1.asc b2.asc
        //   gdal_translate -of GRIB -a_srs EPSG:4326 -co "PDS_TEMPLATE_ASSEMBLED_VALUES=1 1 2 0 96 0 0 1 0 1 0 0 255 0 0" two.vrt two-bands.grb2
        private static readonly string DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "two-bands.grb2");

        /// <summary>
        /// Fails the calling test at once if the fixture cannot be opened, so later assertions
        /// never run on an unopened reader.
        /// </summary>
        private static GRIBReaderCore OpenReader()
        {
            var reader = new GRIBReaderCore();
            Assert.True(reader.gdalOpen(DataFile));
            return reader;
        }

        [Fact]
        public void OpenTellsWhetherTheFileIsReadable()
        {
            string notGrib = Path.GetTempFileName();
            File.WriteAllText(notGrib, "this is not a GRIB file");
            var reader = new GRIBReaderCore();
            // A missing path and a non-GRIB text file must each yield false rather than an
            // exception.
            Assert.False(reader.gdalOpen(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "missing.grb2")));
            Assert.False(reader.gdalOpen(notGrib));
            File.Delete(notGrib);

            // The same reader opens after two failed opens, and closing it twice must not throw.
            Assert.True(reader.gdalOpen(DataFile));
            reader.gdalClose();
            reader.gdalClose();
        }

        [Fact]
        public void SizeBandCountAndTransform()
        {
            var reader = OpenReader();
            Assert.Equal(5, reader.gdalRasterXSize());
            Assert.Equal(4, reader.gdalRasterYSize());
            Assert.Equal(2, reader.gdalRasterCount());

            // Only the first six slots should be overwritten, so 99 and 98 show nothing is written
            // past them.
            double[] transform = { -1, -1, -1, -1, -1, -1, 99, 98 };
            reader.gdalTransform(transform);
            // The top edge is 40 + 4 rows * 0.5 = 42, and the pixel height is negative because
            // rows run from north to south.
            Assert.Equal(new double[] { 10, 0.5, 0, 42, 0, -0.5, 99, 98 }, transform);
            reader.gdalClose();
        }

        [Fact]
        public void BandMetadataItems()
        {
            var reader = OpenReader();
            for (int band = 1; band <= 2; ++band)
            {
                IntPtr hBand = reader.gdalGetBandWithIndex(band);
                Assert.NotEqual(IntPtr.Zero, hBand);
                Assert.Equal("RH", reader.gdalGetBandMetadata(hBand, "GRIB_ELEMENT"));
                Assert.Null(reader.gdalGetBandMetadata(hBand, "NO_SUCH_ITEM"));
            }
            reader.gdalClose();
        }

        [Fact]
        public void ReadsAWholeBand()
        {
            var reader = OpenReader();
            var values = new double[20];
            reader.gdalReadBand(reader.gdalGetBandWithIndex(2), 0, 0, 5, 4, values, 0, 5, 4, 5);
            for (int i = 0; i < 20; ++i)
            {
                Assert.Equal(21 + i, values[i]);
            }
            reader.gdalClose();
        }

        [Fact]
        public void ReadsAWindowIntoRowsOfALargerBuffer()
        {
            var reader = OpenReader();
            var buffer = new double[14];
            for (int i = 0; i < buffer.Length; ++i) buffer[i] = -1;
            // Reads the 3 x 2 window at column 1, row 1, starting at index 2 with a line stride of
            // 6. Row 1 columns 1..3 (7, 8, 9) land at indexes 2..4 and row 2 (12, 13, 14) at
            // 8..10.
            reader.gdalReadBand(reader.gdalGetBandWithIndex(1), 1, 1, 3, 2, buffer, 2, 3, 2, 6);
            Assert.Equal(new double[] { -1, -1, 7, 8, 9, -1, -1, -1, 12, 13, 14, -1, -1, -1 }, buffer);

            // A window that runs past the raster's right edge fails in GDAL and leaves the buffer as it was.
            var before = (double[])buffer.Clone();
            // Column 4 plus a width of 3 reaches past the five columns, and the failure surfaces
            // as an IOException.
            Assert.Throws<IOException>(() => reader.gdalReadBand(reader.gdalGetBandWithIndex(1), 4, 0, 3, 1, buffer, 0, 3, 1, 3));
            Assert.Equal(before, buffer);
            reader.gdalClose();
        }
    }
}
