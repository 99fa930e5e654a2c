using System;
using System.Runtime.InteropServices;
using System.IO;

namespace GDALCustom
{
    public class Class1
    {
    }


    /// <summary>
    /// Wraps one native GDAL dataset handle; the handle is null until gdalOpen succeeds and again
    /// after gdalClose, and every query method passes it straight to GDAL.
    /// </summary>
    public class GRIBReaderCore
    {
        private unsafe void* hDataset;
        private static bool gdalRegistered = false;

        /// <summary>
        /// Creates the reader and registers the GDAL drivers.
        /// </summary>
        public GRIBReaderCore()
        {
            // gdalRegistered is never set to true in this class, so each new reader calls
            // GDALAllRegister again.
            if (!gdalRegistered) NativeMethods.GDALAllRegister();
        }

        /// <summary>
        /// Opens the specified GRIB file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>True for success, False for error.</returns>
        public unsafe bool gdalOpen(string fileName)
        {
            // A missing file returns false before any native call is made.
            if (!File.Exists(fileName))
            {
                return false;
            }

            try
            {
                // GDALOpen takes a narrow char string, so the path is copied into unmanaged memory
                // as ANSI.
                IntPtr p = Marshal.StringToHGlobalAnsi(fileName);
                // A dataset this reader already holds is closed before its handle is replaced.
                gdalClose();
                hDataset = NativeMethods.GDALOpen((sbyte*)p, GDALAccess.GA_ReadOnly);
                // The copied path is freed once GDALOpen returns; the handle does not depend on
                // that buffer.
                Marshal.FreeHGlobal(p);
                // GDALOpen returns null when no registered driver can read the file, which is
                // reported as false.
                return hDataset != null;
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine("There was an exception reading a GRIB file!" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public unsafe void gdalClose()
        {
            // Clearing the field after closing makes a second call a no-op instead of closing the
            // same handle twice.
            if (hDataset != null)
            {
                NativeMethods.GDALClose(hDataset);
                hDataset = null;
            }
        }

        /// <summary>
        /// Gets the GDAL geo transform.
        /// </summary>
        /// <param name="transform">The transform.</param>
        public void gdalTransform(double[] transform)
        {
            unsafe
            {
                double* t;
                int size = transform.Length;
                // The byte count must fit in an int; 0x7FFFFFFF / 8 is 268435455 elements, so
                // longer arrays fall to -1, which becomes a huge value once cast to uint.
                if (size <= (int.MaxValue / sizeof(double)))
                {
                    size *= sizeof(double);
                }
                else
                {
                    size = -1;
                }

                t = (double*)NativeMethods.AllocNativeMemory((uint)size);

                try
                {
                    // The caller's values are copied in first, so any element GDAL does not write
                    // comes back unchanged.
                    Marshal.Copy(transform, 0, (IntPtr)t, transform.Length);
                    // GDAL writes six coefficients, so transform should hold at least six
                    // elements.
                    NativeMethods.GDALGetGeoTransform(hDataset, t);
                    Marshal.Copy((IntPtr)t, transform, 0, transform.Length);
                }
                finally
                {
                    NativeMethods.FreeNativeMemory(t);
                }
            }
        }

        /// <summary>
        /// Gets the GDAL raster width.
        /// </summary>
        /// <returns></returns>
        public unsafe int gdalRasterXSize()
        {
            return NativeMethods.GDALGetRasterXSize(hDataset);
        }

        /// <summary>
        /// Gets the GDAL raster height.
        /// </summary>
        /// <returns></returns>
        public unsafe int gdalRasterYSize()
        {
            return NativeMethods.GDALGetRasterYSize(hDataset);
        }

        /// <summary>
        /// Gets the GDAL raster band count.
        /// </summary>
        /// <returns></returns>
        public unsafe int gdalRasterCount()
        {
            return NativeMethods.GDALGetRasterCount(hDataset);
        }

        /// <summary>
        /// Gets the <see cref="IntPtr"/> to the specified band.
        /// </summary>
        /// <param name="bandIndex">The 1-based band number.</param>
        /// <returns></returns>
        unsafe public IntPtr gdalGetBandWithIndex(int bandIndex)
        {
            return (IntPtr)NativeMethods.GDALGetRasterBand(hDataset, bandIndex); 
        }

        /// <summary>
        /// Gets the metadata for a band.
        /// </summary>
        /// <param name="hBand">The <see cref="IntPtr"/> for the selected band.</param>
        /// <param name="metadata">The metadata type (eg "long_name".</param>
        /// <returns></returns>
        unsafe public string gdalGetBandMetadata(IntPtr hBand, string metadata)
        {
            System.SByte *p;
            p = (sbyte*)Marshal.StringToHGlobalAnsi(metadata);
            // A null domain looks the item up in the band's default metadata domain; a null result
            // means the item is absent and the method returns null.
            sbyte* m = NativeMethods.GDALGetMetadataItem((void*)hBand, p, null);
            string mStr = null;
            if(m!= null)
            {
                // The returned string belongs to GDAL and is copied, not freed.
                mStr = Marshal.PtrToStringAnsi((IntPtr)m);
            }
            Marshal.FreeHGlobal((IntPtr)p);
            return mStr;
        }

        /// <summary>
        /// Reads a region of a band into the buffer as doubles.
        /// </summary>
        /// <param name="hBand">The <see cref="IntPtr"/> to the specified band.</param>
        /// <param name="x">The X coordinate to read from.</param>
        /// <param name="y">The Y coordinate to read from.</param>
        /// <param name="width">The desired width.</param>
        /// <param name="height">The desired height.</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="bufferOffset">The buffer offset.</param>
        /// <param name="bufferWidth">Width of the buffer.</param>
        /// <param name="bufferHeight">Height of the buffer.</param>
        /// <param name="bufferStride"></param>
        unsafe public void gdalReadBand(IntPtr hBand, int x, int y, int width, int height, double[] buffer, int bufferOffset, int bufferWidth, int bufferHeight, int bufferStride)
        {
            // Sizes the native buffer as bufferWidth * bufferHeight doubles; for example 100 x 50
            // gives 5000 values, or 40000 bytes.
            int size = (bufferWidth * bufferHeight);
            if (size <= (int.MaxValue / sizeof(double)))
            {
                size *= sizeof(double);
            }
            else
            {
                size = -1;
            }

            double * p;
            p = (double*)NativeMethods.AllocNativeMemory((uint)size);

            try
            {
                // GDAL resamples the width x height window into a bufferWidth x bufferHeight grid
                // of doubles; pixel spacing 0 means the type size and each line is bufferWidth * 8
                // bytes. A failed read, such as a window outside the raster, throws and leaves the
                // caller's buffer untouched.
                if (NativeMethods.GDALRasterIO((void*)hBand, GDALRWFlag.GF_Read, x, y, width, height, p, bufferWidth, bufferHeight, GDALDataType.GDT_Float64, 0, bufferWidth * sizeof(double)) != CPLErr.CE_None)
                {
                    throw new IOException("GDAL could not read the requested window of the band.");
                }
                for (int i = 0; i < bufferHeight; ++i)
                {
                    // Copies one line at a time so rows land bufferStride elements apart in the
                    // managed array, starting at bufferOffset; for example stride 120 and offset
                    // 10 put row 2 at index 250.
                    Marshal.Copy((IntPtr)(p + i * bufferWidth), buffer, i * bufferStride + bufferOffset, bufferWidth);
                }
            }
            finally
            {
                NativeMethods.FreeNativeMemory(p);
            }
        }
     }
}
