// Stand-in for Pomelo's NetTopologySuite plugin (not served by NuGet): stores NetTopologySuite
// geometries in MariaDB spatial columns through the server's internal format (a 4-byte
// little-endian SRID followed by the WKB), which MariaDB accepts and returns as a binary value.
using System.Buffers.Binary;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Pomelo.EntityFrameworkCore.MySql.NetTopologySuite;

/// <summary>
/// Finds the mapping for NetTopologySuite geometry types and for the spatial store types.
/// </summary>
public class MySqlGeometryTypeMappingSourcePlugin : IRelationalTypeMappingSourcePlugin
{
    private static readonly Dictionary<string, Type> _storeTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["geometry"] = typeof(Geometry),
        ["point"] = typeof(Point),
        ["linestring"] = typeof(LineString),
        ["polygon"] = typeof(Polygon),
        ["multipoint"] = typeof(MultiPoint),
        ["multilinestring"] = typeof(MultiLineString),
        ["multipolygon"] = typeof(MultiPolygon),
        ["geometrycollection"] = typeof(GeometryCollection),
    };

    public RelationalTypeMapping? FindMapping(in RelationalTypeMappingInfo mappingInfo)
    {
        var clrType = mappingInfo.ClrType;
        var storeType = mappingInfo.StoreTypeNameBase ?? mappingInfo.StoreTypeName;

        if (clrType == null)
        {
            if (storeType == null || !_storeTypes.TryGetValue(storeType, out clrType))
            {
                return null;
            }
        }
        else if (!typeof(Geometry).IsAssignableFrom(clrType))
        {
            return null;
        }

        storeType ??= _storeTypes.FirstOrDefault(p => p.Value == clrType).Key ?? "geometry";
        return (RelationalTypeMapping)Activator.CreateInstance(
            typeof(MySqlGeometryTypeMapping<>).MakeGenericType(clrType), storeType)!;
    }
}

/// <summary>
/// Maps a geometry type to a spatial column; values travel as the server's internal format.
/// </summary>
public class MySqlGeometryTypeMapping<TGeometry> : RelationalTypeMapping
    where TGeometry : Geometry
{
    public MySqlGeometryTypeMapping(string storeType)
        : base(new RelationalTypeMappingParameters(
            new CoreTypeMappingParameters(
                typeof(TGeometry),
                new ValueConverter<TGeometry, byte[]>(g => ToInternal(g), b => FromInternal(b)),
                new ValueComparer<TGeometry>(
                    (a, b) => a == null ? b == null : b != null && a.EqualsExact(b),
                    g => g.GetHashCode(),
                    g => (TGeometry)g.Copy())),
            storeType,
            StoreTypePostfix.None,
            System.Data.DbType.Binary))
    {
    }

    protected MySqlGeometryTypeMapping(RelationalTypeMappingParameters parameters)
        : base(parameters)
    {
    }

    protected override RelationalTypeMapping Clone(RelationalTypeMappingParameters parameters)
        => new MySqlGeometryTypeMapping<TGeometry>(parameters);

    protected override string GenerateNonNullSqlLiteral(object value)
    {
        var bytes = value as byte[] ?? ToInternal((Geometry)value);
        return "X'" + Convert.ToHexString(bytes) + "'";
    }

    /// <summary>
    /// SRID (4 bytes, little endian) followed by the little-endian WKB.
    /// </summary>
    public static byte[] ToInternal(Geometry geometry)
    {
        var wkb = new WKBWriter(ByteOrder.LittleEndian, handleSRID: false, emitZ: false, emitM: false).Write(geometry);
        var result = new byte[wkb.Length + 4];
        BinaryPrimitives.WriteInt32LittleEndian(result, geometry.SRID);
        wkb.CopyTo(result, 4);
        return result;
    }

    public static TGeometry FromInternal(byte[] value)
    {
        var geometry = new WKBReader().Read(value.AsSpan(4).ToArray());
        geometry.SRID = BinaryPrimitives.ReadInt32LittleEndian(value);
        return (TGeometry)geometry;
    }
}
