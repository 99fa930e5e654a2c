/*
 * Declares the native entry points: GDAL functions that take opaque dataset and band handles as
 * void pointers, plus the C runtime's malloc and free for scratch buffers. Drivers are registered
 * once before any open, a dataset handle yields band handles, and closing the dataset ends their
 * use.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

internal class NativeMethods
{
    [DllImport("gdal.dll")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CPLErr GDALRasterIO(void* hBand, GDALRWFlag rwFlag, int xOff, int yOff, int xSize, int ySize, void* data, int bufXSize, int bufYSize, GDALDataType bufType, int pixelSpace, int lineSpace);

    [DllImport("gdal.dll")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double GDALGetRasterNoDataValue(void* hBand, Int32* success);

    [DllImport("gdal.dll")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe SByte* GDALGetMetadataItem(void* hObject, SByte* name, SByte* domain);

    [DllImport("gdal.dll")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* GDALGetRasterBand(void* hDataset, int bandIndex);

    [DllImport("gdal.dll")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GDALGetRasterCount(void* hDataset);

    [DllImport("gdal.dll")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GDALGetRasterYSize(void* hDataset);

    [DllImport("gdal.dll")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GDALGetRasterXSize(void* hDataset);

    /// <summary>
    /// Only pointers from AllocNativeMemory may be passed here, since both bind the same msvcrt
    /// heap.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "free", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FreeNativeMemory(void* memory);

    [DllImport("gdal.dll")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CPLErr GDALGetGeoTransform(void* hDataset, Double* transform);

    [DllImport("msvcrt.dll", EntryPoint = "malloc", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* AllocNativeMemory(UInt32 size);

    /// <summary>
    /// Band handles from GDALGetRasterBand must not be used after this call.
    /// </summary>
    [DllImport("gdal.dll")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void GDALClose(void* hDataset);

    [DllImport("gdal.dll")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* GDALOpen(SByte* fileName, GDALAccess access);

    /// <summary>
    /// Must run before GDALOpen, or no driver can recognise the file.
    /// </summary>
    [DllImport("gdal.dll")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void GDALAllRegister();
}
