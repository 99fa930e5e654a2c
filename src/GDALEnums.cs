/// <summary>
/// The GDAL C enums that the P/Invoke declarations in NativeMethods use, at GDAL's own values.
/// </summary>
internal enum CPLErr
{
    CE_None = 0
}

internal enum GDALRWFlag
{
    GF_Read = 0
}

internal enum GDALDataType
{
    GDT_Float64 = 7
}

internal enum GDALAccess
{
    GA_ReadOnly = 0
}
