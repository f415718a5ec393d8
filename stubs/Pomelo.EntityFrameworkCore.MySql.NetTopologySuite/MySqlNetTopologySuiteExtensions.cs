// Stand-in for Pomelo's NetTopologySuite plugin (not served by NuGet): the options switch that
// registers the geometry type mapping and the spatial translations below.
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Pomelo.EntityFrameworkCore.MySql.Infrastructure;
using Pomelo.EntityFrameworkCore.MySql.NetTopologySuite;

namespace Microsoft.EntityFrameworkCore
{
    /// <summary>
    /// Adds NetTopologySuite geometry support to the MySQL/MariaDB provider.
    /// </summary>
    public static class MySqlNetTopologySuiteExtensions
    {
        /// <summary>
        /// Maps NetTopologySuite geometry properties to spatial columns and translates
        /// <c>Distance</c> and <c>IsWithinDistance</c> to <c>ST_Distance_Sphere</c> (metres, X is the
        /// longitude and Y the latitude).
        /// </summary>
        public static MySqlDbContextOptionsBuilder UseNetTopologySuite(this MySqlDbContextOptionsBuilder optionsBuilder)
        {
            var coreOptionsBuilder = ((IRelationalDbContextOptionsBuilderInfrastructure)optionsBuilder).OptionsBuilder;
            var extension = coreOptionsBuilder.Options.FindExtension<MySqlNetTopologySuiteOptionsExtension>()
                ?? new MySqlNetTopologySuiteOptionsExtension();
            ((IDbContextOptionsBuilderInfrastructure)coreOptionsBuilder).AddOrUpdateExtension(extension);
            return optionsBuilder;
        }
    }
}

namespace Pomelo.EntityFrameworkCore.MySql.NetTopologySuite
{
    /// <summary>
    /// Registers the geometry type mapping and the spatial method translations.
    /// </summary>
    public class MySqlNetTopologySuiteOptionsExtension : IDbContextOptionsExtension
    {
        private DbContextOptionsExtensionInfo? _info;

        public DbContextOptionsExtensionInfo Info => _info ??= new ExtensionInfo(this);

        public void ApplyServices(IServiceCollection services)
        {
            new EntityFrameworkRelationalServicesBuilder(services)
                .TryAdd<IRelationalTypeMappingSourcePlugin, MySqlGeometryTypeMappingSourcePlugin>()
                .TryAdd<IMethodCallTranslatorPlugin, MySqlSpatialMethodCallTranslatorPlugin>();
        }

        public void Validate(IDbContextOptions options)
        {
        }

        private sealed class ExtensionInfo(IDbContextOptionsExtension extension) : DbContextOptionsExtensionInfo(extension)
        {
            public override bool IsDatabaseProvider => false;

            public override string LogFragment => "using NetTopologySuite ";

            public override int GetServiceProviderHashCode() => 0;

            public override bool ShouldUseSameServiceProvider(DbContextOptionsExtensionInfo other) => other is ExtensionInfo;

            public override void PopulateDebugInfo(IDictionary<string, string> debugInfo)
                => debugInfo["MySql:UseNetTopologySuite"] = "1";
        }
    }
}
