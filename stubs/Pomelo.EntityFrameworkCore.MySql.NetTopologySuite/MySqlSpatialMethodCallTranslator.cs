// Stand-in for Pomelo's NetTopologySuite plugin (not served by NuGet): translates the spatial
// calls the queries make to MariaDB's ST_Distance_Sphere, which measures in metres on a sphere,
// taking X as the longitude and Y as the latitude.
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using NetTopologySuite.Geometries;

namespace Pomelo.EntityFrameworkCore.MySql.NetTopologySuite;

public class MySqlSpatialMethodCallTranslatorPlugin(ISqlExpressionFactory sqlExpressionFactory) : IMethodCallTranslatorPlugin
{
    public IEnumerable<IMethodCallTranslator> Translators { get; } = [new MySqlSpatialMethodCallTranslator(sqlExpressionFactory)];
}

/// <summary>
/// <c>a.Distance(b)</c> becomes <c>ST_Distance_Sphere(a, b)</c> and
/// <c>a.IsWithinDistance(b, d)</c> becomes <c>ST_Distance_Sphere(a, b) &lt;= d</c>.
/// </summary>
public class MySqlSpatialMethodCallTranslator(ISqlExpressionFactory sqlExpressionFactory) : IMethodCallTranslator
{
    public SqlExpression? Translate(SqlExpression? instance, MethodInfo method, IReadOnlyList<SqlExpression> arguments,
        IDiagnosticsLogger<DbLoggerCategory.Query> logger)
    {
        if (instance == null || method.DeclaringType == null || !typeof(Geometry).IsAssignableFrom(method.DeclaringType))
        {
            return null;
        }

        switch (method.Name)
        {
            case nameof(Geometry.Distance) when arguments.Count == 1:
                return DistanceSphere(instance, arguments[0]);
            case nameof(Geometry.IsWithinDistance) when arguments.Count == 2:
                return sqlExpressionFactory.LessThanOrEqual(
                    DistanceSphere(instance, arguments[0]),
                    sqlExpressionFactory.ApplyDefaultTypeMapping(arguments[1]));
            default:
                return null;
        }
    }

    private SqlExpression DistanceSphere(SqlExpression left, SqlExpression right)
    {
        var typeMapping = ExpressionExtensions.InferTypeMapping(left, right);
        return sqlExpressionFactory.Function(
            "ST_Distance_Sphere",
            [
                sqlExpressionFactory.ApplyTypeMapping(left, typeMapping),
                sqlExpressionFactory.ApplyTypeMapping(right, typeMapping)
            ],
            nullable: true,
            argumentsPropagateNullability: [true, true],
            typeof(double));
    }
}
